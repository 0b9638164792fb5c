using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	/// <summary>
	/// Hands out one shared quad mesh per mesh type, built on its first request.
	/// </summary>
	public static class MeshFactory
	{
		static Dictionary<Type, Mesh> quads = new Dictionary<Type, Mesh>();

		public static T GetQuad<T>() where T : Mesh, new()
		{
			if (quads.ContainsKey(typeof(T)))
				return (T)quads[typeof(T)];

			T quad = new T();
			// Two counter-clockwise triangles over (-1,-1) to (1,1) facing +Z.
			Vector3[] positions = new Vector3[] {
				new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0),
				new Vector3(-1, -1, 0), new Vector3(1, 1, 0), new Vector3(-1, 1, 0)
			};
			Vector2[] uvs = new Vector2[positions.Length];
			Vector3[] normals = new Vector3[positions.Length];
			Vector3[] tangents = new Vector3[positions.Length];
			Vector3[] bitangents = new Vector3[positions.Length];
			for (int i = 0; i < positions.Length; i++)
			{
				uvs[i] = new Vector2((positions[i].X + 1) / 2, (positions[i].Y + 1) / 2);
				normals[i] = Vector3.UnitZ;
				tangents[i] = Vector3.UnitX;
				bitangents[i] = Vector3.UnitY;
			}

			// Streams in ShaderStreams' order: position, uv, normal, tangent, bitangent.
			var buffer = new VertexBuffer(positions.Length, VertexFormat.Float3, VertexFormat.Float2,
				VertexFormat.Float3, VertexFormat.Float3, VertexFormat.Float3);
			buffer.SetVertices(0, positions, 0, 0, positions.Length);
			buffer.SetVertices(1, uvs, 0, 0, positions.Length);
			buffer.SetVertices(2, normals, 0, 0, positions.Length);
			buffer.SetVertices(3, tangents, 0, 0, positions.Length);
			buffer.SetVertices(4, bitangents, 0, 0, positions.Length);
			quad.buffers = new MeshBuffers() { vertexBuffer = buffer, vertexCount = positions.Length };

			quad.BoundingSphere.Radius = quad.BoundingSphere.CurrentRadius = (float)Math.Sqrt(2);
			quad.BoundingBox.Min = quad.BoundingBox.CurrentMin = new Vector3(-1, -1, 0);
			quad.BoundingBox.Max = quad.BoundingBox.CurrentMax = new Vector3(1, 1, 0);

			quads.Add(typeof(T), quad);
			return quad;
		}

		/// <summary>
		/// Forgets the cached quads so the next request builds fresh ones; meshes still held, such
		/// as the glow's, are not disposed and keep rendering.
		/// </summary>
		public static void Clear()
		{
			quads.Clear();
		}
	}
}
