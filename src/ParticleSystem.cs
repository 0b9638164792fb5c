/*
 * Emits, simulates and draws a cloud of point sprites around Position. The constructor stores the
 * ranges, loads the texture and the point shader, maps three attribute streams, and sizes the CPU
 * arrays and one vertex buffer to maxParticles. Each Render call, unless frozen, spawns particles,
 * ages and moves the live ones, and packs them into the arrays. It then uploads them and draws
 * them as additive points with depth writes off. A static list tracks every constructed system so
 * Clear can dispose them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class ParticleSystem : IDisposable
	{
		/// <summary>
		/// Iterates over a copy because each Dispose removes its system from parts while the loop
		/// runs.
		/// </summary>
		public static void Clear()
		{
			// Clear particles
			foreach (var p in parts.ToArray())
				p.Dispose();
		
			parts.Clear();
		}

        /// <summary>
        /// Live particles; entries are removed in place once their life runs out.
        /// </summary>
        internal List<Particle> particles = new List<Particle>();

		/// <summary>
		/// Number of array entries filled this frame, which is also the vertex count that is drawn.
		/// </summary>
		private int particlesToRender = 0;

		/// <summary>
		/// A value of -1 means there is no limit on how many particles are generated in total.
		/// </summary>
		private int totalParticles = 0;
		private int generatedParticles = 0;
		private int minParticles = 0;
		internal int maxParticles = 0;

		internal float minLife = 0;
		internal float maxLife = 0;

		internal float minSize = 0;
		internal float maxSize = 0;

		private float minSpeed = 0;
		private float maxSpeed = 0;

		private float friction = 0;
		private Vector3 gravity = Vector3.Zero;

		public Vector3 Position = Vector3.Zero;

		public bool Finished = false;
		public bool Enabled = false;
		public bool Freezed = false;

		/// <summary>
		/// Each attribute index equals its stream index, so position reads stream 0, colour stream
		/// 1 and size stream 2.
		/// </summary>
		const int positionAttributeIndex = 0;
		const int positionStreamIndex = 0;

		const int colorAttributeIndex = 1;
		const int colorStreamIndex = 1;

		const int sizeAttributeIndex = 2;
		const int sizeStreamIndex = 2;

		private float[] sizes;
		private Vector4[] colors;
		private Vector3[] positions;

		private Texture particleTexture;

		Shader pointsShader;
		ShaderParameters pointsParameters;

		ShaderParameter<Texture> currentTexture;
		ShaderParameter<Matrix4> viewProjection;
		ShaderParameter<Vector3> cameraPosition;

		private VertexBuffer pointsBuffer;

		public ParticleSystem(int TotalParticles, int MinParticles, int MaxParticles, 
			float MinLife, float MaxLife, float MinSize, float MaxSize,
			float MinSpeed, float MaxSpeed, float Friction, Vector3 Gravity, string ParticleTexture)
		{
			minSpeed = MinSpeed;
			maxSpeed = MaxSpeed;

			friction = Friction;
			gravity = Gravity;

			totalParticles = TotalParticles;

			minParticles = MinParticles;
			maxParticles = MaxParticles;

			minLife = MinLife;
			maxLife = MaxLife;

			minSize = MinSize;
			maxSize = MaxSize;

			particleTexture = TextureFactory.GetTexture(ParticleTexture, false, true);

			pointsShader = ShaderFactory.GetShader("/Application/Content/Shaders/PointShader.cgx", "/Application/Content/Shaders/PointShader.cgx");
			pointsParameters = new ShaderParameters(pointsShader);

			pointsShader.prog.SetAttributeStream(positionAttributeIndex, positionStreamIndex);
			pointsShader.prog.SetAttributeStream(colorAttributeIndex, colorStreamIndex);
			pointsShader.prog.SetAttributeStream(sizeAttributeIndex, sizeStreamIndex);

			currentTexture = pointsParameters["colortexture"].Cast<Texture>();
			viewProjection = pointsParameters["viewProjection"].Cast<Matrix4>();
			cameraPosition = pointsParameters["cameraPos"].Cast<Vector3>();

			// Both the arrays and the vertex buffer hold maxParticles entries.
			sizes = new float[maxParticles];
			positions = new Vector3[maxParticles];
			colors = new Vector4[maxParticles];

			// The vertex formats follow the stream order: Float3 position, Float4 colour, Float
			// size.
			pointsBuffer = new VertexBuffer(maxParticles, new VertexFormat[]{ VertexFormat.Float3, VertexFormat.Float4, VertexFormat.Float  });

			// Joins the list that Clear disposes
			parts.Add(this);
		}

		public void Render(Camera Camera, float Time, GraphicsContext Context)
		{
			// A disabled system neither updates nor draws.
			if (!Enabled)
				return;

			// A frozen system skips spawning and simulation but still draws the arrays packed last
			// time.
			if (!Freezed)
			{
				// A limited system finishes only after it has generated its total and every
				// particle has died; the return also skips drawing.
				if (totalParticles != -1)
				{
					if (particles.Count == 0 && generatedParticles >= totalParticles)
					{
						Finished = true;
						return;
					}
				}

				// Spawning first fills up to minParticles. Below maxParticles, each further pass
				// adds one more particle with a 50% chance, so the extra count per frame varies.
				// Generation stops at totalParticles unless that is -1.
				while ((particles.Count < minParticles || (particles.Count < maxParticles && Randomizer.Main.NextDouble() < 0.5)) && (generatedParticles < totalParticles || totalParticles == -1))
				{
                    generatedParticles++;

					// Generate dir
					var dir = new Vector3((float)Randomizer.Main.NextDouble() - 0.5f, (float)Randomizer.Main.NextDouble() - 0.5f, (float)Randomizer.Main.NextDouble() - 0.5f);
					dir = dir.Normalize();

					// The speed is uniform between minSpeed and maxSpeed; life and size below
					// follow the same pattern.
					var speed = (float)Randomizer.Main.NextDouble() * (maxSpeed - minSpeed) + minSpeed;

					var p = new Particle()
					{
						LifeLeft = (float)Randomizer.Main.NextDouble() * (maxLife - minLife) + minLife,
                        Impulse = speed,
						Direction = dir,
						Color = Vector4.One,
						Position = Position,
						Size = (float)Randomizer.Main.NextDouble() * (maxSize - minSize) + minSize
					};

					// InitialLife is kept so the alpha can fade as a ratio of the remaining life.
					p.InitialLife = p.LifeLeft;

					particles.Add(p);
				}

				particlesToRender = 0;
				for (int i = 0; i < particles.Count; i++)
				{
					// Particle is a class, so changes made through p update the particle stored in
					// the list.
					var p = particles[i];

					// Update life
					p.LifeLeft -= Time;
					if (p.LifeLeft <= 0)
					{
						particles.RemoveAt(i);
						// After RemoveAt, the next particle shifts into slot i; decrementing keeps
						// it from being skipped.
						i--;
						continue;
					}

					// Update speed
					p.GravityImpulse += gravity * Time;
					// Both impulses decay by friction*Time each frame; for example, friction 0.5
					// with Time 0.1 removes 5%.
					p.GravityImpulse -= p.GravityImpulse * (friction * Time);

					p.Impulse -= p.Impulse * (friction * Time);

					// Update pos
					p.Position += p.Impulse * Time * p.Direction - p.GravityImpulse;

					// Time tinting
					p.Color.W = p.LifeLeft / p.InitialLife;

					sizes[particlesToRender] = p.Size;
					positions[particlesToRender] = p.Position;
					colors[particlesToRender] = p.Color;

					particlesToRender++;
				}
			}
			// The One/One additive blend brightens overlapping points, so draw order does not
			// matter.
			Context.Enable(EnableMode.Blend);
            Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.One);

			// Depth writes are turned off so particles are tested against the scene but do not
			// hide each other.
			var currentFunc = Context.GetDepthFunc();
			currentFunc.WriteMask = false;
			Context.SetDepthFunc(currentFunc);

			// Set shader parameters
			pointsShader.Enable(Context);
			currentTexture.Value = particleTexture;
			viewProjection.Value = Camera.ViewProjection;
			cameraPosition.Value = Camera.Position;
			pointsParameters.SetParameters(Context); 

			Context.SetVertexBuffer(0, null);

			// Only the first particlesToRender entries are uploaded and drawn; older data past
			// that point is ignored.
			pointsBuffer.SetVertices(0, positions, 0, 0, particlesToRender);
			pointsBuffer.SetVertices(1, colors, 0, 0, particlesToRender);
			pointsBuffer.SetVertices(2, sizes, 0, 0, particlesToRender);

			Context.SetVertexBuffer(0, pointsBuffer);
			Context.DrawArrays(DrawMode.Points, 0, particlesToRender);
			Context.Disable(EnableMode.Blend);

			// Depth writes are switched back on, rather than restored to the mask read earlier.
			currentFunc.WriteMask = true;
			Context.SetDepthFunc(currentFunc);
		}

		/// <summary>
		/// Frees only the vertex buffer; the texture stays in the shared TextureFactory cache.
		/// </summary>
		public void Dispose()
		{
			pointsBuffer.Dispose();
			parts.Remove(this);
		}

		static List<ParticleSystem> parts = new List<ParticleSystem>();
	}

	/// <summary>
	/// Impulse is a scalar speed along Direction, while GravityImpulse is a separate vector built
	/// up from gravity and applied as a displacement.
	/// </summary>
	public class Particle
	{
		public float LifeLeft;
		public float InitialLife;

		public float Impulse;
		public Vector3 GravityImpulse;
		public Vector3 Direction;
		public Vector4 Color;
		public Vector3 Position;
		public float Size;
	}
}
