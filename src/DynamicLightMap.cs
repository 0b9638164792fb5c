using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	/// <summary>
	/// A special kind of texture used to render lightmaps or shadowing.
	/// </summary>
	public class DynamicLightMap : IDisposable
	{
		/// <summary>
		/// The size in game units of the area to render.
		/// </summary>
		public Vector2 MapSize;

		/// <summary>
		/// The current position of the Lightmap in the world.
		/// </summary>
		public Vector2 Position;

		/// <summary>
		/// Defines whether the Lightmap has to be updated.
		/// </summary>
		public bool NeedsUpdate;

		/// <summary>
		/// The target to render to
		/// </summary>
		public RenderTarget LightMapTarget;

		// created lights
		private List<DynamicLightMapLight> lights = new List<DynamicLightMapLight>();

		// matrices creadas por cada luz
		private List<Matrix4> lightWorlds = new List<Matrix4>();

		// mallado del render
		private TransformedQuadMesh lightRenderer;

		// indica si el render target ya se limpió al no haber luces activas
		private bool clear = false;

		/// <summary>
		/// Creates a new lightmap that uses the specified backbuffer.
		/// </summary>
		/// <param name="TextureWidth">The target texture width.</param>
		/// <param name="TextureHeight">The target texture height.</param>
		/// <param name="LightMapSize">The size in game units of the area to render.</param>
		/// <param name="LightMapPosition">The position of the lightmap in the world.</param>
		/// <param name="baseFBO">The base frame buffer.</param>
		public DynamicLightMap(int TextureWidth, int TextureHeight, Vector2 LightMapSize, Vector2 LightMapPosition, FrameBuffer baseFBO)
		{
			// copy values
			this.Position = LightMapPosition;
			this.MapSize = LightMapSize;

			// creates render target
			this.LightMapTarget = new RenderTarget(TextureWidth, TextureHeight, baseFBO, false);
			// creates rendering mesh
			this.lightRenderer = MeshFactory.GetQuad<TransformedQuadMesh>();
		}

		/// <summary>
		/// Adds a new light to the object.
		/// </summary>
		/// <param name="Position">The position of the light in world space.</param>
		/// <param name="Size">The size in world space units of the light.</param>
		/// <param name="LightTexture">Texture of the light.</param>
		/// <returns>Returns the created light object.</returns>
		public DynamicLightMapLight AddLight (Vector2 Position, Vector2 Size, Texture LightTexture)
		{
			DynamicLightMapLight l = new DynamicLightMapLight() {
				Position = Position, LightSize = Size, LightTexture = LightTexture, Enabled = true, NeedsUpdate = 1 };

			this.lights.Add(l);

			// Maps world units to the -1..1 quad space: a light as wide as MapSize gives scale 2.
			// Negative scale flips the quad on both axes.
			Vector3 lightSize = new Vector3(
				-l.LightSize.X * 2f / this.MapSize.X,
				-l.LightSize.Y * 2f / this.MapSize.Y, 1);

			// Offset from the map's centre, scaled so a light at Position + MapSize / 2 lands at
			// the corner +1.
			Vector3 lightCenter = new Vector3(
				(l.Position.X - this.Position.X) * 2f / MapSize.X,
				(l.Position.Y - this.Position.Y) * 2f / MapSize.Y,
				0);

			// Applied right to left: scale, then rotate about the light's centre, then translate.
			this.lightWorlds.Add(
				Matrix4.Translation(lightCenter) *
				Matrix4.RotationZ(-l.Rotation) *
				Matrix4.Scale(lightSize));

			return l;
		}

		/// <summary>
		/// Adds a light to the LightMap, the position, size, etc are those already defined in the object.
		/// </summary>
		/// <param name="light">The light object to add.</param>
		public void AddLight (DynamicLightMapLight light)
		{
			// The light's NeedsUpdate is kept as is, so its matrix is refreshed in Render only if
			// it is above 0 or the map needs updating.
			this.lights.Add(light);

			Vector3 lightSize = new Vector3(
				-light.LightSize.X * 2f / this.MapSize.X,
				-light.LightSize.Y * 2f / this.MapSize.Y, 1);

			Vector3 lightCenter = new Vector3(
				(light.Position.X - this.Position.X) * 2f / MapSize.X,
				(light.Position.Y - this.Position.Y) * 2f / MapSize.Y,
				0);

			this.lightWorlds.Add(
				Matrix4.Translation(lightCenter) *
				Matrix4.RotationZ(-light.Rotation) *
				Matrix4.Scale(lightSize));
		}

		/// <summary>
		/// Removes the given light from the object.
		/// </summary>
		/// <param name="Light">The light object to remove.</param>
		public void RemoveLight (DynamicLightMapLight Light)
		{
			// lights and lightWorlds are parallel lists; both must lose the same index to stay
			// aligned.
			int index = this.lights.IndexOf(Light);

			if (index == -1) return;

			this.lights.RemoveAt(index);
			this.lightWorlds.RemoveAt(index);
		}

		/// <summary>
		/// Renders the DynamicLightMap.
		/// </summary>
		/// <param name="Context">The graphics context to use.</param>
		public void Render (GraphicsContext Context)
		{
			// actualizamos las matrices mundo que tengan flag de update
			int size = this.lights.Count;

			for (int i = 0; i < size; i++)
			{
				var l = this.lights[i];

				// NeedsUpdate counts down one per Render, so a value of 2 refreshes the matrix
				// over two frames. It keeps falling below zero afterwards, which still reads as no
				// update.
				if (l.NeedsUpdate > 0 || this.NeedsUpdate)
				{
					Vector3 lightSize = new Vector3(
						-l.LightSize.X * 2f / this.MapSize.X,
						-l.LightSize.Y * 2f / this.MapSize.Y, 1);

					Vector3 lightCenter = new Vector3(
						(l.Position.X - this.Position.X) * 2f / MapSize.X,
						(l.Position.Y - this.Position.Y) * 2f / MapSize.Y,
						0);

					this.lightWorlds[i] =
						Matrix4.Translation(lightCenter) *
						Matrix4.RotationZ(-l.Rotation) *
						Matrix4.Scale(lightSize);

					// A map-wide update also decrements lights that were already at 0.
					l.NeedsUpdate--;
				}
			}

			// comprobamos si hay alguna luz activa
			bool anyEnabled = false;

			for (int i = 0; i < size; i++)
			{
				if (this.lights[i].Enabled)
				{
					anyEnabled = true;
					break;
				}
			}

			// Without enabled lights the target is cleared once and left alone until a light is
			// enabled again.
			if (!anyEnabled)
			{
				// sin luces activas, limpiamos el render target una sola vez
				if (!this.clear)
				{
					this.LightMapTarget.Enable(Context, true, false);
					this.LightMapTarget.Disable(Context);
					this.clear = true;
				}

				return;
			}

			// Reset so the target is cleared again the next time all lights go off.
			this.clear = false;

			// activamos render target
			this.LightMapTarget.Enable(Context, true, false);

			// activamos modo blending
			Context.Enable(EnableMode.Blend);
			// Additive One/One blending lets overlapping lights sum their brightness.
			Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.One);

			for (int i = 0; i < size; i++)
			{
				var l = this.lights[i];

				if (!l.Enabled) continue;

				// renderizamos el quad con la matriz actual
				var q = this.lightWorlds[i];

				// All lights share one quad mesh, so the transform and texture must be set before
				// each Render call.
				this.lightRenderer.UpdateTransform (ref q);
				this.lightRenderer.Texture.Value = l.LightTexture;
				this.lightRenderer.Render (null, Context);
			}

			// desactivamos y reactivamos los BackBuffers
			this.LightMapTarget.Disable(Context);
			Context.Disable(EnableMode.Blend);

			// Cleared only after a full render; with no lights enabled it stays set until one is
			// enabled.
			this.NeedsUpdate = false;
		}

		/// <summary>
		/// Dispose the Lightmap.
		/// </summary>
		public void Dispose ()
		{
			// The shared quad mesh from MeshFactory is not disposed here.
			this.LightMapTarget.Dispose();
		}
	}

	/// <summary>
	/// A simple light object containing information about a dynamic lightmap light.
	/// </summary>
	public sealed class DynamicLightMapLight
	{
		/// <summary>
		/// Is this light on?
		/// </summary>
		public bool Enabled;
		/// <summary>
		/// The location of the light.
		/// </summary>
		public Vector2 Position;
		/// <summary>
		/// The bounding size of the light. This value modifies how much of the lightmap affects the light.
		/// </summary>
		public Vector2 LightSize;
		/// <summary>
		/// Rotation in radians of the light.
		/// </summary>
		public float Rotation;
		/// <summary>
		/// The texture of the light.
		/// </summary>
		public Texture LightTexture;
		/// <summary>
		/// Indicates whether the light needs to be redrawn, as it changed.
		/// </summary>
		public int NeedsUpdate;
	}
}
