using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	/// <summary>
	/// Provee de métodos para mostrar Sprites de forma eficiente.
	/// </summary>
	public class SpriteBatch : IDisposable
	{
		// Vertices para el contador
		private Vector3[] vertices;
		/// <summary>
		/// Arrays sized for maxSprites quads; sprites are gathered here until a state change or a
		/// full batch forces DrawBatch.
		/// </summary>
		private Vector2[] uvs;

		// indices para crear quads con dos triangulos
		private ushort[] indices;

		// Texturas
		private ShaderParameter<Texture> currentTexture;

		// matriz ortogonal que proyecta el mundo a la pantalla
		private ShaderParameter<Matrix4> viewProjection;

		// color de la textura actual
		private ShaderParameter<Vector4> currentColor;

		// Shader a usar
		private Shader batchShader;

		// Parámetros del shader
		private ShaderParameters batchParameters;

		// VBO con vértices y UVs
		private VertexBuffer batchBuffer;

		/// <summary>
		/// Destroys all the created SpriteBatch objects.
		/// </summary>
		public static void Clear()
		{
			// Disposes every batch ever created, including ones the caller still holds; those must
			// not be drawn again.
			foreach (SpriteBatch sb in SpriteBatch.batches.ToArray())
				sb.Dispose();

			SpriteBatch.batches.Clear();
		}

		private bool additive = false;
		private int currentSprite = 0;
		private int maxSprites = 0;

		// lista que guarda todos los SpriteBatch objects para borrarlos
		private static List<SpriteBatch> batches = new List<SpriteBatch>();

		/// <summary>
		/// Crea un nuevo objeto SpriteBatch que puede habitualmente dibujar SpriteCount Sprites simultaneos de forma óptima.
		/// </summary>
		/// <param name="SpriteCount">Número de Sprites máximos a dibujar.</param>
		public SpriteBatch (int SpriteCount, int ScreenWidth, int ScreenHeight)
		{
			// lo añadimos a la lista
			SpriteBatch.batches.Add(this);

			// Generación de vertices para el sprite y la matriz ortogonal
			this.vertices = new Vector3[SpriteCount * 4];
			this.uvs = new Vector2[SpriteCount * 4];

			// valores de control
			this.maxSprites = SpriteCount;

			// generación de los indices para crear los dos triangulos
			this.indices = new ushort[SpriteCount * 2 * 3];
			// The vertex buffer holds at most maxSprites*4 vertices, so SpriteCount above 16384
			// overflows the ushort indices.
			this.batchBuffer = new VertexBuffer(this.maxSprites * 4, this.maxSprites * 6, VertexFormat.Float3, VertexFormat.Float2);
			int j = 0;
			// Each quad's corners 0,1,2,3 become triangles (0,1,2) and (0,2,3), a fan that needs
			// the corners in perimeter order.
			for (; j < SpriteCount; j++) {
				this.indices[j * 6] = (ushort)(j * 4 + 0);
				this.indices[j * 6 + 1] = (ushort)(j * 4 + 1);
				this.indices[j * 6 + 2] = (ushort)(j * 4 + 2);

				this.indices[j * 6 + 3] = (ushort)(j * 4 + 0);
				this.indices[j * 6 + 4] = (ushort)(j * 4 + 2);
				this.indices[j * 6 + 5] = (ushort)(j * 4 + 3);
			}

			// escribimos los indices en el vbo
			this.batchBuffer.SetIndices (this.indices);

			// generamos el shader a usar
			this.batchShader = ShaderFactory.GetShader("/Application/Content/Shaders/SpriteShader.cgx",
			                                           "/Application/Content/Shaders/SpriteShader.cgx");

			// parámetros del shader
			this.batchParameters = new ShaderParameters(this.batchShader);
			// textura actual
			this.currentTexture = this.batchParameters["colortexture"].Cast<Texture>();
			// proyeccion
			this.viewProjection = this.batchParameters["viewProj"].Cast<Matrix4>();
			// color de la textura
			this.currentColor = this.batchParameters["color"].Cast<Vector4>();

			// creamos la proyección y escribimos la matriz en el parámetro
			var eye = new Vector3(0, ScreenHeight, -1);
			// Camera looks down +Z with up set to -Y, so Y grows downwards as in screen
			// coordinates with the origin at the top-left.
			var target = new Vector3(0, ScreenHeight, 32768f);
			// Depth range 0 to 32768 bounds the usable sprite Z; depth testing is off while
			// batching anyway.
			var orthogonal = Matrix4.Ortho(0, ScreenWidth, 0, ScreenHeight, 0, 32768f);
			var view = Matrix4.LookAt(eye, target, new Vector3(0, -1, 0));

			this.viewProjection.Value = orthogonal * view * Matrix4.Identity;
		}

		/// <summary>
		/// Draws a sprite in the current Batch.
		/// </summary>
		/// <param name="SpriteADibujar">The sprite to draw.</param>
		/// <param name="Context">The current rendering context.</param>
		public void DrawSprite(Sprite SpriteADibujar, GraphicsContext Context)
		{
			if (!SpriteADibujar.Visible) return;

			// A change of texture, color or blend mode flushes the pending quads first, since one
			// draw call shares a single value of each. A null texture means the batch was just
			// flushed.
			if ((this.currentTexture.Value != null && this.currentTexture.Value != SpriteADibujar.texture)
				|| (this.currentColor.Value != SpriteADibujar.Color || this.additive != SpriteADibujar.Additive))
			{
				this.DrawBatch(Context);
			}

			// Set after the flush because DrawBatch clears the texture back to null.
			this.currentTexture.Value = SpriteADibujar.texture;
			this.currentColor.Value = SpriteADibujar.Color;
			this.additive = SpriteADibujar.Additive;

			int i, j, k;

			// Rellenamos la información de vértices y uvs
			// Si es un sprite de texto
			if (SpriteADibujar.textMode)
			{
				// Recorremos los caracteres
				for (i = 0; i < SpriteADibujar.textVertices.Length; i += 4)
				{
					// Each glyph takes one quad slot; the batch flushes when full so long strings
					// may span several draw calls.
					j = this.currentSprite * 4;
					k = this.currentSprite * 4;

					//vertex stuff
					this.vertices[j].X = SpriteADibujar.textVertices[i].X + SpriteADibujar.X;
					this.vertices[j].Y = SpriteADibujar.textVertices[i].Y + SpriteADibujar.Y;
					this.vertices[j].Z = SpriteADibujar.Z;

					this.vertices[j + 1].X = SpriteADibujar.textVertices[i + 1].X + SpriteADibujar.X;
					this.vertices[j + 1].Y = SpriteADibujar.textVertices[i + 1].Y + SpriteADibujar.Y;
					this.vertices[j + 1].Z = SpriteADibujar.Z;

					this.vertices[j + 2].X = SpriteADibujar.textVertices[i + 2].X + SpriteADibujar.X;
					this.vertices[j + 2].Y = SpriteADibujar.textVertices[i + 2].Y + SpriteADibujar.Y;
					this.vertices[j + 2].Z = SpriteADibujar.Z;

					this.vertices[j + 3].X = SpriteADibujar.textVertices[i + 3].X + SpriteADibujar.X;
					this.vertices[j + 3].Y = SpriteADibujar.textVertices[i + 3].Y + SpriteADibujar.Y;
					this.vertices[j + 3].Z = SpriteADibujar.Z;

					//uv stuff
					this.uvs[k] = SpriteADibujar.textUvs[i];
					this.uvs[k + 1] = SpriteADibujar.textUvs[i + 1];
					this.uvs[k + 2] = SpriteADibujar.textUvs[i + 2];
					this.uvs[k + 3] = SpriteADibujar.textUvs[i + 3];

					this.currentSprite++;

					// The flush clears the texture, so it is set again for the rest of this string.
					if (this.currentSprite >= this.maxSprites) { this.DrawBatch(Context); this.currentTexture.Value = SpriteADibujar.texture; }
				}
			}
			else
			{
				j = this.currentSprite * 4;
				k = this.currentSprite * 4;

				if (SpriteADibujar.Rotation != 0f)
				{
					// Rotation is about the sprite's center; corners are built relative to it,
					// rotated, then shifted back.
					Vector3 center = new Vector3 (){ X = SpriteADibujar.X + SpriteADibujar.Width / 2f,
						Y = SpriteADibujar.Y + SpriteADibujar.Height / 2f, Z = 0 };

					Vector3 si = new Vector3 (){ X = -SpriteADibujar.Width / 2f,
						Y = -SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };
				
					Vector3 sd = new Vector3 (){ X = SpriteADibujar.Width / 2f,
						Y = -SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };

					Vector3 id = new Vector3 (){ X = SpriteADibujar.Width / 2f,
						Y = SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };

					Vector3 ii = new Vector3 (){ X = -SpriteADibujar.Width / 2f,
						Y = SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };

					// Rotation is in radians about Z; with Y pointing down a positive angle
					// appears clockwise on screen.
					Quaternion rot = Quaternion.RotationAxis(Vector3.UnitZ, SpriteADibujar.Rotation);

					rot.Transform(ref si, out si);
					rot.Transform(ref sd, out sd);
					rot.Transform(ref id, out id);
					rot.Transform(ref ii, out ii);

					si += center;
					sd += center;
					id += center;
					ii += center;

					//vertex stuff
					this.vertices[j].X = si.X;
					this.vertices[j].Y = si.Y;
					this.vertices[j].Z = si.Z;

					this.vertices[j + 1].X = sd.X;
					this.vertices[j + 1].Y = sd.Y;
					this.vertices[j + 1].Z = sd.Z;

					this.vertices[j + 2].X = id.X;
					this.vertices[j + 2].Y = id.Y;
					this.vertices[j + 2].Z = id.Z;

					this.vertices[j + 3].X = ii.X;
					this.vertices[j + 3].Y = ii.Y;
					this.vertices[j + 3].Z = ii.Z;
				}
				else
				{

					//vertex stuff
					this.vertices[j].X = SpriteADibujar.X;
					this.vertices[j].Y = SpriteADibujar.Y;
					this.vertices[j].Z = SpriteADibujar.Z;

					this.vertices[j + 1].X = SpriteADibujar.X + SpriteADibujar.Width;
					this.vertices[j + 1].Y = SpriteADibujar.Y;
					this.vertices[j + 1].Z = SpriteADibujar.Z;

					this.vertices[j + 2].X = SpriteADibujar.X + SpriteADibujar.Width;
					this.vertices[j + 2].Y = SpriteADibujar.Y + SpriteADibujar.Height;
					this.vertices[j + 2].Z = SpriteADibujar.Z;

					this.vertices[j + 3].X = SpriteADibujar.X;
					this.vertices[j + 3].Y = SpriteADibujar.Y + SpriteADibujar.Height;
					this.vertices[j + 3].Z = SpriteADibujar.Z;
				}
				//uv stuff
				this.uvs[k] = SpriteADibujar.UV[0];
				this.uvs[k + 1] = SpriteADibujar.UV[1];
				this.uvs[k + 2] = SpriteADibujar.UV[3];
				this.uvs[k + 3] = SpriteADibujar.UV[2];

				this.currentSprite++;

				// Flushing here keeps currentSprite below maxSprites, so the next write never
				// indexes past the arrays.
				if (this.currentSprite == this.maxSprites) this.DrawBatch(Context);
			}
		}

		/// <summary>
		/// Draws a sprite in the current Batch with the given offset
		/// </summary>
		/// <param name="SpriteADibujar">The sprite to draw.</param>
		/// <param name="Offset">An offset to add to the drawing position.</param>
		/// <param name="Context">The current rendering context.</param>
		public void DrawSprite(Sprite SpriteADibujar, Vector2 Offset, GraphicsContext Context)
		{
			// Same as the overload above, with Offset added to every vertex after rotation, so
			// Offset does not move the rotation center.
			if (!SpriteADibujar.Visible) return;
			if ((this.currentTexture.Value != null && this.currentTexture.Value != SpriteADibujar.texture)
				|| (this.currentColor.Value != SpriteADibujar.Color || this.additive != SpriteADibujar.Additive))
			{
				this.DrawBatch(Context);
			}

			this.currentTexture.Value = SpriteADibujar.texture;
			this.currentColor.Value = SpriteADibujar.Color;
			this.additive = SpriteADibujar.Additive;

			int i, j, k;

			// Rellenamos la información de vértices y uvs
			// Si es un sprite de texto
			if (SpriteADibujar.textMode)
			{
				// Recorremos los caracteres
				for (i = 0; i < SpriteADibujar.textVertices.Length; i += 4)
				{
					j = this.currentSprite * 4;
					k = this.currentSprite * 4;

					//vertex stuff
					this.vertices[j].X = SpriteADibujar.textVertices[i].X + SpriteADibujar.X + Offset.X;
					this.vertices[j].Y = SpriteADibujar.textVertices[i].Y + SpriteADibujar.Y + Offset.Y;
					this.vertices[j].Z = SpriteADibujar.Z;

					this.vertices[j + 1].X = SpriteADibujar.textVertices[i + 1].X + SpriteADibujar.X + Offset.X;
					this.vertices[j + 1].Y = SpriteADibujar.textVertices[i + 1].Y + SpriteADibujar.Y + Offset.Y;
					this.vertices[j + 1].Z = SpriteADibujar.Z;

					this.vertices[j + 2].X = SpriteADibujar.textVertices[i + 2].X + SpriteADibujar.X + Offset.X;
					this.vertices[j + 2].Y = SpriteADibujar.textVertices[i + 2].Y + SpriteADibujar.Y + Offset.Y;
					this.vertices[j + 2].Z = SpriteADibujar.Z;

					this.vertices[j + 3].X = SpriteADibujar.textVertices[i + 3].X + SpriteADibujar.X + Offset.X;
					this.vertices[j + 3].Y = SpriteADibujar.textVertices[i + 3].Y + SpriteADibujar.Y + Offset.Y;
					this.vertices[j + 3].Z = SpriteADibujar.Z;

					//uv stuff
					this.uvs[k] = SpriteADibujar.textUvs[i];
					this.uvs[k + 1] = SpriteADibujar.textUvs[i + 1];
					this.uvs[k + 2] = SpriteADibujar.textUvs[i + 2];
					this.uvs[k + 3] = SpriteADibujar.textUvs[i + 3];

					this.currentSprite++;

					if (this.currentSprite >= this.maxSprites) { this.DrawBatch(Context); this.currentTexture.Value = SpriteADibujar.texture; }
				}
			}
			else
			{
				j = this.currentSprite * 4;
				k = this.currentSprite * 4;

				if (SpriteADibujar.Rotation != 0f)
				{
					Vector3 center = new Vector3 (){ X = SpriteADibujar.X + SpriteADibujar.Width / 2f,
						Y = SpriteADibujar.Y + SpriteADibujar.Height / 2f, Z = 0 };
					
					Vector3 si = new Vector3 (){ X = -SpriteADibujar.Width / 2f,
						Y = -SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };
					
					Vector3 sd = new Vector3 (){ X = SpriteADibujar.Width / 2f,
						Y = -SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };
					
					Vector3 id = new Vector3 (){ X = SpriteADibujar.Width / 2f,
						Y = SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };
					
					Vector3 ii = new Vector3 (){ X = -SpriteADibujar.Width / 2f,
						Y = SpriteADibujar.Height / 2f, Z = SpriteADibujar.Z };
					
					Quaternion rot = Quaternion.RotationAxis(Vector3.UnitZ, SpriteADibujar.Rotation);
					
					rot.Transform(ref si, out si);
					rot.Transform(ref sd, out sd);
					rot.Transform(ref id, out id);
					rot.Transform(ref ii, out ii);
					
					si += center;
					sd += center;
					id += center;
					ii += center;
					
					//vertex stuff
					this.vertices[j].X = si.X + Offset.X;
					this.vertices[j].Y = si.Y + Offset.Y;
					this.vertices[j].Z = si.Z;
					
					this.vertices[j + 1].X = sd.X + Offset.X;
					this.vertices[j + 1].Y = sd.Y + Offset.Y;
					this.vertices[j + 1].Z = sd.Z;
					
					this.vertices[j + 2].X = id.X + Offset.X;
					this.vertices[j + 2].Y = id.Y + Offset.Y;
					this.vertices[j + 2].Z = id.Z;
					
					this.vertices[j + 3].X = ii.X + Offset.X;
					this.vertices[j + 3].Y = ii.Y + Offset.Y;
					this.vertices[j + 3].Z = ii.Z;
				}
				else
				{

					//vertex stuff
					this.vertices[j].X = SpriteADibujar.X + Offset.X;
					this.vertices[j].Y = SpriteADibujar.Y + Offset.Y;
					this.vertices[j].Z = SpriteADibujar.Z;

					this.vertices[j + 1].X = SpriteADibujar.X + SpriteADibujar.Width + Offset.X;
					this.vertices[j + 1].Y = SpriteADibujar.Y + Offset.Y;
					this.vertices[j + 1].Z = SpriteADibujar.Z;

					this.vertices[j + 2].X = SpriteADibujar.X + SpriteADibujar.Width + Offset.X;
					this.vertices[j + 2].Y = SpriteADibujar.Y + SpriteADibujar.Height + Offset.Y;
					this.vertices[j + 2].Z = SpriteADibujar.Z;

					this.vertices[j + 3].X = SpriteADibujar.X + Offset.X;
					this.vertices[j + 3].Y = SpriteADibujar.Y + SpriteADibujar.Height + Offset.Y;
					this.vertices[j + 3].Z = SpriteADibujar.Z;
				}

				//uv stuff
				this.uvs[k] = SpriteADibujar.UV[0];
				this.uvs[k + 1] = SpriteADibujar.UV[1];
				this.uvs[k + 2] = SpriteADibujar.UV[3];
				this.uvs[k + 3] = SpriteADibujar.UV[2];

				this.currentSprite++;

				if (this.currentSprite == this.maxSprites) this.DrawBatch(Context);
			}

		}

		// Ajusta los valores del shader y dibuja el VBO. Vuelve a iniciarlo
		private void DrawBatch(GraphicsContext Context)
		{
			// si no hay ningún sprite acabamos
			if (this.currentSprite == 0)
				return;

			// activamos blending
			if (this.additive)
				Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.One);
			else 
				Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha);


			// actualizamos los parámetros del shader y los bindeamos a la gpu
			this.batchParameters.SetParameters(Context);

			// The buffer is unbound before being rewritten, so it is not updated while still
			// attached to the context.
			Context.SetVertexBuffer(0, null);

			// cargamos la formacion en el buffer
			this.batchBuffer.SetVertices (0, this.vertices, 0, 0, this.currentSprite * 4);
			this.batchBuffer.SetVertices (1, this.uvs, 0, 0, this.currentSprite * 4);

			// activamos el vertexbuffer
			Context.SetVertexBuffer(0, this.batchBuffer);

			// dibujamos el vertexbuffer
			Context.DrawArrays(DrawMode.Triangles, 0, this.currentSprite * 6);

			// acabamos de dibujar la formación, reiniciamos a 0
			this.currentSprite = 0;
			// Cleared so the next DrawSprite does not flush on a texture change when nothing is
			// pending.
			this.currentTexture.Value = null;
		}

		/// <summary>
		/// Begins a batch of sprites for drawing.
		/// </summary>
		/// <param name="Context">The current rendering context.</param>
		public void BeginDraw(GraphicsContext Context)
		{
			// Culling is turned off because the Y-flipping view reverses triangle winding; depth
			// testing is off so draw order decides overlap.
			this.batchShader.Enable(Context);

			Context.Disable(EnableMode.CullFace);
			Context.Disable(EnableMode.DepthTest);
			Context.Enable(EnableMode.Blend);

			Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha);
		}
		/// <summary>
		/// Ends a batch of sprites for drawing, and draws any remaining sprites.
		/// </summary>
		/// <param name="Context">The current rendering context.</param>
		public void EndDraw(GraphicsContext Context)
		{
			// Flush first so the last quads are drawn with the batch shader and blend state still
			// set.
			this.DrawBatch(Context);
			Context.Enable(EnableMode.CullFace);
			Context.Enable(EnableMode.DepthTest);
			Context.Disable(EnableMode.Blend);
		}

		/// <summary>
		/// Dispose the VertexBuffer.
		/// </summary>
		public void Dispose ()
		{
			// The shader is not disposed here, as it comes from ShaderFactory and may be shared.
			this.batchBuffer.Dispose();
			SpriteBatch.batches.Remove(this);
		}
	}
}
