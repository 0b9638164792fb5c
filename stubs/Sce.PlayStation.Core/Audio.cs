// Stands in for the device SDK (Sce.PlayStation.Core.Audio): players that make no sound. They
// keep their settings, report Playing from Play until Stop (or until the file's length has passed
// when not looping) and write a line to standard error when they start or stop.
using System;
using System.Diagnostics;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
	public enum BgmStatus { Stopped, Playing, Paused }
	public enum SoundStatus { Stopped, Playing }

	public class Bgm : IDisposable
	{
		internal string file;
		internal float duration;

		public Bgm(string FileName)
		{
			using (var mp3 = new NLayer.MpegFile(FileName))
				duration = (float)mp3.Duration.TotalSeconds;
			file = FileName;
		}

		public BgmPlayer CreatePlayer()
		{
			return new BgmPlayer(this);
		}

		public void Dispose()
		{
		}
	}

	public class Sound : IDisposable
	{
		internal string file;
		internal float duration;

		public Sound(string FileName)
		{
			using (var wav = new NAudio.Wave.WaveFileReader(FileName))
				duration = (float)wav.TotalTime.TotalSeconds;
			file = FileName;
		}

		public SoundPlayer CreatePlayer()
		{
			return new SoundPlayer(this);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Time and state shared by both players.</summary>
	public abstract class AudioPlayer : IDisposable
	{
		string kind, file;
		Stopwatch clock = new Stopwatch();
		public float Volume = 1, PlaybackRate = 1, LoopStart, LoopEnd, Duration;
		public bool Loop;

		internal AudioPlayer(string Kind, string File, float Duration)
		{
			kind = Kind;
			file = File;
			this.Duration = Duration;
		}

		internal bool Playing
		{
			get { return clock.IsRunning && (Loop || clock.Elapsed.TotalSeconds * PlaybackRate < Duration); }
		}

		public void Play()
		{
			clock.Restart();
			Console.Error.WriteLine(kind + " play " + file);
		}

		public void Stop()
		{
			if (kind == "bgm" && clock.IsRunning)
				Console.Error.WriteLine(kind + " stop " + file);
			clock.Reset();
		}

		public void Dispose()
		{
		}
	}

	public class BgmPlayer : AudioPlayer
	{
		internal BgmPlayer(Bgm Music) : base("bgm", Music.file, Music.duration)
		{
		}

		public BgmStatus Status { get { return Playing ? BgmStatus.Playing : BgmStatus.Stopped; } }
	}

	public class SoundPlayer : AudioPlayer
	{
		internal SoundPlayer(Sound Effect) : base("sound", Effect.file, Effect.duration)
		{
		}

		public SoundStatus Status { get { return Playing ? SoundStatus.Playing : SoundStatus.Stopped; } }
	}
}
