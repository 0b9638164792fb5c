/*
 * Wraps a compiled shader program. At construction it records every vertex attribute and uniform
 * the program reports, and passes itself to ShaderStreams. Enable binds the program only when
 * RenderState says another shader is current. Instances come from ShaderFactory through the
 * internal constructor.
 */
using System;

using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public sealed class Shader : IDisposable
	{
		internal ShaderProgram prog;
		
		internal List<ShaderAttribute> attributes 	= new List<ShaderAttribute>();
		internal List<ShaderUniform> uniforms 		= new List<ShaderUniform>();
		
		internal Shader (string VertexShaderFile, string FragmentShaderFile)
		{
			prog = new ShaderProgram(VertexShaderFile, FragmentShaderFile);
	
			int attributeCount 	= prog.AttributeCount;
			int uniformCount 	= prog.UniformCount;
			
			for( int i = 0; i < attributeCount; i++ )
			{
				ShaderAttribute attribute = new ShaderAttribute ();
				attribute.AttributeIndex 	= i;
				attribute.AttributeName 	= prog.GetAttributeName(i);
				attribute.AttributeType 	= prog.GetAttributeType(i);
					
				attributes.Add(attribute);
			}

			// The uniform list keeps the program's index order, and ShaderParameters later builds
			// its handles from it.
			for( int i = 0; i < uniformCount; i++ )
			{
				ShaderUniform uniform = new ShaderUniform ();
				uniform.UniformIndex 	= i;
				uniform.UniformName 	= prog.GetUniformName(i);
				uniform.UniformType 	= prog.GetUniformType(i);
				uniform.UniformSize 	= prog.GetUniformSize(i);
					
				uniforms.Add(uniform);
			}
			
			// Runs after both lists are filled, so SetStreams sees the complete attribute list.
			ShaderStreams.SetStreams(this);
		}
		
		//----------------------------------------------------
		
		public void Enable( GraphicsContext graphics )
		{
			// The skip relies on RenderState; a program bound through the context without Enable
			// is not reflected there.
			if( RenderState.CurrentShader != this )
			{
				RenderState.CurrentShader		= this;
				graphics.SetShaderProgram(prog);
			}
		}
		
		public void Dispose()
		{
			prog.Dispose();
		}
	}
	
	public sealed class ShaderAttribute
	{
		public string					AttributeName;
		public ShaderAttributeType		AttributeType;
		public int						AttributeIndex;
	}
	
	public sealed class ShaderUniform
	{
		public string					UniformName;
		public ShaderUniformType		UniformType;
		public int						UniformIndex;
		public int						UniformSize;
	}

}
