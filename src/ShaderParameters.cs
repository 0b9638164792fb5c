/*
 * Builds one typed handle for each uniform a shader reports, stored by name for lookup and in an
 * array for upload. A mesh fetches a handle by name, casts it to ShaderParameter<T> and writes its
 * Value. SetParameters then sends every value to the program bound on the context. Each subclass
 * pairs one value type with the matching SetUniformValue overload.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public sealed class ShaderParameters
	{
		/// <summary>
		/// Holds the same handles as the dictionary, in uniform order, so the per-frame upload can
		/// loop over a plain array.
		/// </summary>
		private BaseShaderParameter[]	arrayParameters;
		
		public BaseShaderParameter this[ string Key ]
		{
			// Throws KeyNotFoundException for a name the shader lacks.
			get{ return parameters[Key]; }
		}  
		
		private Dictionary<string, BaseShaderParameter> parameters 	= new Dictionary<string, BaseShaderParameter>();
		
		public ShaderParameters ( Shader SourceShader )
		{
			// Samplers get texture units in the order they appear: the first Sampler2D uses unit
			// 0, the next unit 1, and so on.
			int textureCount	= 0;
			
			List<BaseShaderParameter> newParametersList = new List<BaseShaderParameter>();

			foreach( ShaderUniform uniform in SourceShader.uniforms )
			{
				BaseShaderParameter newParameter	= null;
				
				switch( uniform.UniformType )
				{
					case ShaderUniformType.Float:
						// A size above 1 means an array uniform, which starts as a zero-filled
						// array of that length; size 1 gets a scalar handle.
						if( uniform.UniformSize == 1)
							newParameter = new FloatShaderParameter(uniform.UniformIndex, 0.0f);
						else
							newParameter = new FloatArrayShaderParameter(uniform.UniformIndex, new float[uniform.UniformSize]);
						break;
					case ShaderUniformType.Int:
						if( uniform.UniformSize == 1)
							newParameter = new IntShaderParameter(uniform.UniformIndex, 0);
						else
							newParameter = new IntArrayShaderParameter(uniform.UniformIndex, new int[uniform.UniformSize]);
						break;
					case ShaderUniformType.FloatVector2:
						if( uniform.UniformSize == 1)
							newParameter = new Vector2ShaderParameter(uniform.UniformIndex, Vector2.Zero);
						else
							newParameter = new Vector2ArrayShaderParameter(uniform.UniformIndex, new Vector2[uniform.UniformSize]);
						break;
					case ShaderUniformType.FloatVector3:
						if( uniform.UniformSize == 1)
							newParameter = new Vector3ShaderParameter(uniform.UniformIndex, Vector3.Zero);
						else
							newParameter = new Vector3ArrayShaderParameter(uniform.UniformIndex, new Vector3[uniform.UniformSize]);
						break;
					case ShaderUniformType.FloatVector4:
						if( uniform.UniformSize == 1)
							newParameter = new Vector4ShaderParameter(uniform.UniformIndex, Vector4.Zero);
						else
							newParameter = new Vector4ArrayShaderParameter(uniform.UniformIndex, new Vector4[uniform.UniformSize]);
						break;
					case ShaderUniformType.FloatMatrix4:
						if( uniform.UniformSize == 1)
							newParameter = new Matrix4ShaderParameter(uniform.UniformIndex, Matrix4.Identity);
						else
							newParameter = new Matrix4ArrayShaderParameter(uniform.UniformIndex, new Matrix4[uniform.UniformSize]);
						break;
					case ShaderUniformType.Sampler2D:
						// A texture handle starts with no texture.
						newParameter = new TextureShaderParameter(uniform.UniformIndex, null, textureCount++);
						break;
				}
				
				// Uniform types with no case get no parameter, so SetParameters passes them over.
				if( newParameter == null ) continue;
				newParametersList.Add(newParameter);
				// Two uniforms with the same name would make Add throw an ArgumentException.
				parameters.Add(uniform.UniformName, newParameter);
			}
			
			// Convert to array
			arrayParameters = newParametersList.ToArray();
		}
		
		/// <summary>
		/// The shader must already be enabled on the context, because each SetValue writes into the
		/// context's current program.
		/// </summary>
		public void SetParameters(GraphicsContext Context)
		{
			for (int i = 0; i < arrayParameters.Length; i++)
				arrayParameters[i].SetValue(Context);
		}
	}

	
	//-- SHADER PARAMETER
	
	public abstract class BaseShaderParameter
	{
		public abstract void SetValue(GraphicsContext Context);
		
		public ShaderParameter<T>	Cast<T>()
		{
			// An explicit cast; asking for the wrong type, such as Cast<Vector3>() on a float
			// uniform, throws InvalidCastException.
			return (ShaderParameter<T>)this;
		}
	}
	
	public abstract class ShaderParameter<T> : BaseShaderParameter
	{
		/// <summary>
		/// The uniform's index in the program, taken from the Shader's reflected list.
		/// </summary>
		protected int		parameterId;
		
		/// <summary>
		/// A public field: value types are changed by writing through the handle, and arrays are
		/// held by reference.
		/// </summary>
		public T Value;
		
		public ShaderParameter(int ParameterId, T Value)
		{
			this.Value		= Value;
			
			parameterId		= ParameterId;
		}
	}
	
	// --
	
	public sealed class IntShaderParameter : ShaderParameter<int>
	{
		public IntShaderParameter(int ParameterId, int Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			Context.GetShaderProgram().SetUniformValue(parameterId, Value);
		}
	}
	
	public sealed class IntArrayShaderParameter : ShaderParameter<int[] >
	{
		public IntArrayShaderParameter(int ParameterId, int[]  Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			Context.GetShaderProgram().SetUniformValue(parameterId, Value);
		}
	}
	
	public sealed class FloatShaderParameter : ShaderParameter<float>
	{
		public FloatShaderParameter(int ParameterId, float Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			Context.GetShaderProgram().SetUniformValue(parameterId, Value);
		}
	}
	
	public sealed class FloatArrayShaderParameter : ShaderParameter<float[] >
	{
		public FloatArrayShaderParameter(int ParameterId, float[]  Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			Context.GetShaderProgram().SetUniformValue(parameterId, Value);
		}
	}
	
	//-- VECTOR 2
		
	public sealed class Vector2ShaderParameter : ShaderParameter<Vector2>
	{
		public Vector2ShaderParameter(int ParameterId, Vector2 Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			// Value is passed by reference to the vector overload.
			Context.GetShaderProgram().SetUniformValue(parameterId, ref Value);
		}
	}
	
	public sealed class Vector2ArrayShaderParameter : ShaderParameter<Vector2[] >
	{
		public Vector2ArrayShaderParameter(int ParameterId, Vector2[]  Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			// Uploads Value.Length elements, starting at element 0 of both the array and the
			// uniform. The count follows the array currently assigned, not the uniform's declared
			// size.
			Context.GetShaderProgram().SetUniformValue(parameterId, Value, 0, 0, Value.Length);
		}
	}
	
	//-- VECTOR 3
	
	public sealed class Vector3ShaderParameter : ShaderParameter<Vector3>
	{
		public Vector3ShaderParameter(int ParameterId, Vector3 Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			Context.GetShaderProgram().SetUniformValue(parameterId, ref Value);
		}
	}
	
	public sealed class Vector3ArrayShaderParameter : ShaderParameter<Vector3[] >
	{
		public Vector3ArrayShaderParameter(int ParameterId, Vector3[]  Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			Context.GetShaderProgram().SetUniformValue(parameterId, Value, 0, 0, Value.Length);
		}
	}
	
	//-- VECTOR 4
	
	public sealed class Vector4ShaderParameter : ShaderParameter<Vector4>
	{
		public Vector4ShaderParameter(int ParameterId, Vector4 Value) : base(ParameterId, Value)
		{
		}
		
		public override void SetValue( GraphicsContext Context )
		{
			Context.GetShaderProgram().SetUniformValue(parameterId, ref Value);
		}
	}
}
