using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	/// <summary>
	/// Base of every drawable mesh: a shader, its parameters, the vertex streams and the bounds.
	/// Subclasses pick the shader in InitShaders and read their parameters in InitParameters.
	/// </summary>
	public abstract class Mesh
	{
		public TransformationController Transform = new TransformationController();
		public Sphere BoundingSphere;
		public AABB BoundingBox;

		protected Shader renderShader;
		protected ShaderParameters parameters;
		protected bool useBB = false;
		protected internal MeshBuffers buffers;

		/// <summary>
		/// Subclass field initialisers have already run here, so InitParameters can fill them.
		/// </summary>
		protected Mesh()
		{
			InitShaders();
			InitParameters();
		}

		public abstract void InitShaders();
		public abstract void InitParameters();

		public void SetShader(Shader RenderShader)
		{
			renderShader = RenderShader;
			parameters = new ShaderParameters(RenderShader);
		}

		/// <summary>
		/// Draws the triangles with the values already in the parameters; the camera is only used
		/// by the subclasses.
		/// </summary>
		public virtual void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			renderShader.Enable(Context);
			Context.SetVertexBuffer(0, buffers.vertexBuffer);
			parameters.SetParameters(Context);
			Context.DrawArrays(DrawMode.Triangles, 0, buffers.vertexCount);
		}
	}

	/// <summary>
	/// Vertex streams in ShaderStreams' order, drawn as a triangle list.
	/// </summary>
	public class MeshBuffers
	{
		public VertexBuffer vertexBuffer;
		public int vertexCount;
	}
}
