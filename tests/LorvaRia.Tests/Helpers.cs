using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using LorvaRia;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;

// The game and the engine keep their state in statics, as on the device: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorvaRia.Tests
{
	/// <summary>
	/// Runs the game in this process as AppMain.Main does: each frame reads one line of the
	/// stand-in's standard-input panel, then updates and renders. The audio lines of the stand-in
	/// are collected in Log.
	/// </summary>
	static class Game
	{
		static bool started;
		public static StringWriter Log = new StringWriter();

		public static Map Map
		{
			get { return (Map)typeof(AppMain).GetField("mainMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
		}

		/// <summary>Starts the program, or brings a started one back to a fresh intro.</summary>
		public static void Start()
		{
			Log = new StringWriter();
			Console.SetError(Log);
			// Other tests drew with contexts of their own; the program cache in RenderState is theirs.
			RenderState.NewFrame();
			if (!started)
				AppMain.Initialize();
			else
				typeof(AppMain).GetField("mainMap", BindingFlags.NonPublic | BindingFlags.Static)
					.SetValue(null, new Map(960, 544, true));
			started = true;
			Frames(1);
		}

		/// <summary>Plays the given frames, one input line each.</summary>
		public static void Play(params string[] Lines)
		{
			Play(new StringReader(string.Join("\n", Lines) + "\n"), Lines.Length);
		}

		public static void Play(TextReader Input, int Frames)
		{
			Console.SetIn(Input);
			for (int i = 0; i < Frames; i++)
			{
				Sce.PlayStation.Core.Environment.SystemEvents.CheckEvents();
				AppMain.Update();
				AppMain.Render();
			}
		}

		public static void Frames(int Count)
		{
			Play(Enumerable.Repeat("", Count).ToArray());
		}

		/// <summary>A finger down at X, Y for one frame, then lifted.</summary>
		public static void Tap(float X, float Y)
		{
			Play(X + " " + Y, "");
		}

		/// <summary>Plays frames until the map changes, at most Limit frames.</summary>
		public static Map UntilNextMap(int Limit, string Line = "")
		{
			var map = Map;
			for (int i = 0; i < Limit && Map == map; i++)
				Play(Line);
			Assert.NotSame(map, Map);
			return Map;
		}

		public static int Count(string Line)
		{
			return Device.Count(Log, Line);
		}
	}

	/// <summary>
	/// Fills every request with zeros, so Randomizer gives 0 and every range its lowest value:
	/// the terrain then has no springboards or spikes.
	/// </summary>
	class ZeroRandom : RandomNumberGenerator
	{
		public override void GetBytes(byte[] Data)
		{
			Array.Clear(Data, 0, Data.Length);
		}

		static FieldInfo source = typeof(Randomizer).GetField("r", BindingFlags.NonPublic | BindingFlags.Static);

		public static IDisposable Use()
		{
			var old = source.GetValue(null);
			source.SetValue(null, new ZeroRandom());
			return new Restore(() => source.SetValue(null, old));
		}

		class Restore : IDisposable
		{
			Action action;
			public Restore(Action Action) { action = Action; }
			public void Dispose() { action(); }
		}
	}

	static class Device
	{
		/// <summary>A fresh context; the program cache in RenderState belongs to the old one.</summary>
		public static GraphicsContext Context()
		{
			RenderState.NewFrame();
			return new GraphicsContext();
		}

		public static Camera Camera()
		{
			return new Camera(new Vector3(0, 0, 40), Vector3.Zero, new Vector2(960, 544));
		}

		public static string Temp(string Name)
		{
			string dir = Path.Combine(Path.GetTempPath(), "lorvaria-tests");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, Name);
		}

		public static T Field<T>(object Owner, string Name)
		{
			return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
		}

		/// <summary>The value last uploaded to the named uniform of the context's program.</summary>
		public static object Uploaded(GraphicsContext Context, string Uniform)
		{
			var program = Context.GetShaderProgram();
			for (int i = 0; i < program.UniformCount; i++)
				if (program.GetUniformName(i) == Uniform)
					return program.UniformValues[i];
			throw new KeyNotFoundException(Uniform);
		}

		/// <summary>How many lines of the log are Line.</summary>
		public static int Count(StringWriter Log, string Line)
		{
			return Log.ToString().Split('\n').Count(l => l.Trim() == Line);
		}

		/// <summary>Ends the frame and gives the frame buffer of each of its draw calls.</summary>
		public static List<FrameBuffer> Draws(GraphicsContext Context)
		{
			Context.SwapBuffers();
			return Context.LastFrame;
		}

		public static void Near(Matrix4 Expected, Matrix4 Actual)
		{
			foreach (var p in new Vector3[] { Vector3.Zero, Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ })
				Near(Expected.Transform(new Vector4(p, 1)).Xyz, Actual.Transform(new Vector4(p, 1)).Xyz, 1e-2f);
		}

		public static void Near(Vector3 Expected, Vector3 Actual, float Tolerance = 1e-3f)
		{
			Assert.True((Expected - Actual).Length() <= Tolerance, "expected " + Expected + " got " + Actual);
		}
	}
}
