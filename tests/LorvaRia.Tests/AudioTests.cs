/*
 * Checks background music and sound effects through the lines the audio layer writes to standard
 * error, which the constructor captures after stopping any music left playing. Music fades over
 * elapsed seconds from its own volume, and a track played without looping raises FinishedPlaying
 * once at its end. Effect players sit in a private static list that is swept of finished players
 * at most every two seconds, reached here by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LorvaRia;
using Sce.PlayStation.Core.Audio;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Music and sound effects, as the stand-in's audio lines show them.</summary>
	public class AudioTests
	{
		const string Track = "/Application/Content/Music/foheny.mp3";
		const string Jump = "/Application/Content/Sounds/jump1.wav";
		StringWriter log = new StringWriter();

		public AudioTests()
		{
			BGPlayer.Stop();
			Console.SetError(log);
		}

		[Fact]
		public void MusicPlaysStopsAndFadesOutOverOneSecond()
		{
			BGPlayer.Play(Track);
			Assert.True(BGPlayer.PlayingBG.Loop);
			Assert.Equal(0.5f, BGPlayer.PlayingBG.Volume);
			BGPlayer.FadeOut();
			// From 0.5 over one second, 0.4 s in leaves 0.5 × 0.6 = 0.3.
			BGPlayer.Update(0.4f);
			// The fade starts from the track's own volume, never louder.
			Assert.Equal(0.3f, BGPlayer.PlayingBG.Volume, 4);
			// 1.1 s in all passes the second, so the track is stopped and cleared.
			BGPlayer.Update(0.7f);
			Assert.Null(BGPlayer.PlayingBG);
			Assert.Equal(new string[] { "bgm play " + Track, "bgm stop " + Track },
				log.ToString().Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray());
		}

		[Fact]
		public void TrackWithoutLoopRaisesFinishedPlayingAtItsEnd()
		{
			int finished = 0;
			EventHandler handler = (s, e) => finished++;
			BGPlayer.FinishedPlaying += handler;
			try
			{
				BGPlayer.Play(Track, false);
				BGPlayer.Update(0.033f);
				Assert.Equal(0, finished);
				// The end is found from real time, so the test sleeps past it; the two updates
				// after it must still raise the event only once.
				Thread.Sleep(1100);
				BGPlayer.Update(0.033f);
				BGPlayer.Update(0.033f);
			}
			finally
			{
				BGPlayer.FinishedPlaying -= handler;
			}
			Assert.Equal(1, finished);
			Assert.Null(BGPlayer.PlayingBG);
		}

		/// <summary>Input that takes 20 ms a line, so each frame has a known length.</summary>
		class SlowInput : StringReader
		{
			public SlowInput(string Text) : base(Text) { }
			public override string ReadLine()
			{
				Thread.Sleep(20);
				return base.ReadLine();
			}
		}

		[Fact]
		public void FadeThroughTheGameLoopCountsFramesInSeconds()
		{
			GameStatus.Current.EnableAudio = true;
			Game.Start();
			BGPlayer.FadeOut();
			// Three empty lines are three frames of at least 20 ms each; the range 0.25 to 0.475
			// allows 0.05 to 0.5 s of fade, so a frame counts as its real length, not as a whole
			// second.
			Game.Play(new SlowInput("\n\n\n"), 3);
			Assert.NotNull(BGPlayer.PlayingBG);
			Assert.InRange(BGPlayer.PlayingBG.Volume, 0.25f, 0.475f);
		}

		static List<SoundPlayer> Playing()
		{
			return (List<SoundPlayer>)typeof(SoundEffect).GetField("playing", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		[Fact]
		public void EffectsPlayLouderAndFinishedPlayersAreSweptEveryTwoSeconds()
		{
			var lastCheck = typeof(SoundEffect).GetField("lastCheck", BindingFlags.NonPublic | BindingFlags.Static);
			// Marking a sweep as just done keeps the next two plays from removing anything.
			lastCheck.SetValue(null, DateTime.Now);
			SoundEffect.PlayEffect(Jump, true);
			var first = Playing().Last();
			// The true argument doubles volume and rate; the plain call below plays at rate 1.
			Assert.Equal(2f, first.Volume);
			Assert.Equal(2f, first.PlaybackRate);
			Assert.Equal(SoundStatus.Playing, first.Status);

			Thread.Sleep(200);
			SoundEffect.PlayEffect(Jump);
			Assert.Contains(first, Playing());
			Assert.Equal(1f, Playing().Last().PlaybackRate);

			// Backdating the last sweep by 3 s makes this play sweep, and the first player is gone
			// from the list.
			lastCheck.SetValue(null, DateTime.Now.AddSeconds(-3));
			SoundEffect.PlayEffect(Jump);
			Assert.DoesNotContain(first, Playing());
			Assert.Equal(3, Device.Count(log, "sound play " + Jump));
		}
	}
}
