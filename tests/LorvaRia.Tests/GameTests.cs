/*
 * Plays the game through the Game helper: Start, taps at screen points and runs of frames, with
 * music and sound lines gathered in Game.Log. Settings sets the four GameStatus.Current values a
 * test starts from; a new GameStatus reads what was saved, so the tests use it to check that
 * toggles and scores persist. Runs whose landings and deaths must repeat are made inside a
 * ZeroRandom scope, and the shown score is checked against the digit tiles and the sprite's
 * position.
 */
using System;
using System.Diagnostics;
using System.Linq;
using LorvaRia;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>
	/// The game from AppMain, fed through the standard-input panel. On the intro the
	/// settings icon is at (480, 347); in settings the audio icon at (480, 300), the video icon
	/// at (480, 420).
	/// </summary>
	public class GameTests
	{
		const string Music = "/Application/Content/Music/";
		const string Sounds = "/Application/Content/Sounds/";

		static void Settings(bool Audio, bool Bloom, int Score, bool Tutorial)
		{
			GameStatus.Current.EnableAudio = Audio;
			GameStatus.Current.EnableBloom = Bloom;
			GameStatus.Current.Score = Score;
			GameStatus.Current.TutorialFinished = Tutorial;
		}

		/// <summary>The score sprite was last drawn as the fourth digit of Score, at the fourth place.</summary>
		static void AssertScoreShown(Map Map, int Score)
		{
			var digits = new TileSheet("/Application/Content/Tiles/fuentenumeros.xml");
			// With a score of 42 the expected tile is "2", drawn at x = 35 + 3 × its width.
			var expected = new Sprite(digits.textureId);
			digits.SetTile((Score % 10).ToString(), expected);
			var shown = Device.Field<Sprite>(Map, "puntuacion");
			Assert.Equal(expected.UV[0], shown.UV[0]);
			Assert.Equal(35 + 3 * expected.Width, shown.X);
		}

		[Fact]
		public void IntroShowsTitleBestScoreAndBobbingAlienWithMusic()
		{
			Settings(true, false, 42, true);
			Game.Start();
			var player = Device.Field<Sprite>(Game.Map, "playerSprite");
			float y = player.Y;
			// Ten frames make the alien bob away from its starting height.
			Game.Frames(10);

			Assert.True(Game.Map.IsIntro);
			Assert.Contains("bgm play " + Music + "gus", Game.Log.ToString());
			Assert.NotEqual(y, player.Y);
			AssertScoreShown(Game.Map, 42);
			Assert.NotEmpty(AppMain.graphics.LastFrame);
		}

		[Fact]
		public void SettingsToggleAudioAndGlowAndClose()
		{
			Settings(true, true, 0, true);
			Game.Start();
			Game.Tap(480, 347);
			Assert.True(Game.Map.enConfig);

			// The log is emptied so the counts below see only lines from these taps.
			Game.Log.GetStringBuilder().Clear();
			// Turning audio off stops the music once, saves the flag and shows the "audiono" icon.
			Game.Tap(480, 300);
			Assert.False(GameStatus.Current.EnableAudio);
			Assert.False(new GameStatus().EnableAudio);
			Assert.Equal(1, Game.Log.ToString().Split('\n').Count(l => l.StartsWith("bgm stop")));
			var intro = new TileSheet("/Application/Content/Tiles/intro.xml");
			var off = new Sprite(intro.textureId);
			intro.SetTile("audiono", off);
			Assert.Equal(off.UV[0], Device.Field<Sprite>(Game.Map, "audio").UV[0]);

			// On again: the music starts once more, the only play line since the log was cleared.
			Game.Tap(480, 300);
			Assert.True(new GameStatus().EnableAudio);
			Assert.Equal(1, Game.Log.ToString().Split('\n').Count(l => l.StartsWith("bgm play")));

			Game.Tap(480, 420);
			Assert.False(GameStatus.Current.EnableBloom);
			Assert.False(new GameStatus().EnableBloom);

			// A tap away from the icons closes settings and stays on the intro.
			Game.Tap(100, 100);
			Assert.False(Game.Map.enConfig);
			Assert.True(Game.Map.IsIntro);
		}

		[Fact]
		public void TapOnIntroStartsRunWithRunMusic()
		{
			Settings(true, false, 0, true);
			Game.Start();
			var intro = Game.Map;
			// The tap leaves the intro for a new map whose music is one of the four run tracks.
			Game.Tap(100, 100);

			Assert.NotSame(intro, Game.Map);
			Assert.False(Game.Map.IsIntro);
			string last = Game.Log.ToString().Split('\n').Last(l => l.StartsWith("bgm play"));
			Assert.Contains(last.Substring(last.LastIndexOf('/') + 1).Trim(),
				new string[] { "foheny.mp3", "gusretro.mp3", "happyflight.mp3", "mobodance.mp3" });
		}

		[Fact]
		public void TutorialWaitsForTapOnEachLandingAndEndsAfterThird()
		{
			Settings(false, false, 0, false);
			using (ZeroRandom.Use())
			{
				Game.Start();
				Game.Tap(100, 100);
				var player = Device.Field<Sprite>(Game.Map, "playerSprite");
				var touch = Device.Field<Sprite>(Game.Map, "touch");
				for (int wait = 1; wait <= 3; wait++)
				{
					// 80 frames are enough to reach the next landing.
					Game.Frames(80);
					// Waiting: the alien stays put while the indicator blinks.
					float y = player.Y, alpha = touch.Color.W;
					Game.Frames(2);
					Assert.Equal(y, player.Y);
					Assert.NotEqual(alpha, touch.Color.W);
					// The tutorial counts as finished on reaching the third landing, before its
					// tap.
					Assert.Equal(wait == 3, GameStatus.Current.TutorialFinished);
					Game.Tap(480, 272);
				}
				Assert.True(new GameStatus().TutorialFinished);
			}
		}

		[Fact]
		public void TapsOnLandingJumpAndScoreUntilALandingWithoutTapKills()
		{
			Settings(true, false, 0, true);
			using (ZeroRandom.Use())
			{
				Game.Start();
				Game.Tap(100, 100);
				// None of these 100 centre taps leads to an ouch.
				for (int i = 0; i < 100; i++)
					Game.Tap(480, 272);
				Assert.Equal(0, Game.Count("sound play " + Sounds + "ouch.wav"));

				// Without taps the next landing kills: up to 400 frames until the map changes,
				// with exactly one ouch, and the score equals the jump1 sounds played.
				var intro = Game.UntilNextMap(400);
				int jumps = Game.Count("sound play " + Sounds + "jump1.wav");
				Assert.True(jumps > 1);
				Assert.True(Game.Count("sound play " + Sounds + "jump2.wav") > 0);
				Assert.Equal(1, Game.Count("sound play " + Sounds + "ouch.wav"));
				Assert.True(intro.IsIntro);
				Assert.Equal(jumps, GameStatus.Current.Score);
			}
		}

		[Fact]
		public void DeathSavesBestScoreClearsCachesAndReturnsToIntro()
		{
			Settings(true, false, 0, true);
			using (ZeroRandom.Use())
			{
				Game.Start();
				Game.Tap(100, 100);
				var run = Game.Map;
				for (int i = 0; i < 60; i++)
					Game.Tap(480, 272);
				// Runs frame by frame, up to 200, until the ouch sound appears.
				for (int i = 0; i < 200 && Game.Count("sound play " + Sounds + "ouch.wav") == 0; i++)
					Game.Frames(1);

				// Once the alien has moved to the centre, a tap cuts the death animation short.
				Game.Frames(15);
				// One input line with a tap at the centre, then two empty frames.
				Game.Play("480 272", "", "");
				var intro = Game.Map;
				Assert.NotSame(run, intro);
				Assert.True(intro.IsIntro);

				int jumps = Game.Count("sound play " + Sounds + "jump1.wav");
				Assert.True(jumps > 0);
				Assert.Equal(jumps, new GameStatus().Score);
				// The run's tile sheet texture is disposed once the caches are cleared at death.
				Assert.True(Device.Field<TileSheet>(run, "tilesMapa").textureId.textureId.IsDisposed);
				// One frame draws the intro so the saved score is shown.
				Game.Frames(1);
				AssertScoreShown(intro, jumps);
			}
		}

		[Fact]
		public void GlowDrawsThroughBloomPassesAndFramesArePaced()
		{
			Settings(false, true, 0, true);
			Game.Start();
			var stopwatch = Stopwatch.StartNew();
			Game.Frames(10);
			stopwatch.Stop();
			// Ten frames paced at about 33 ms must take at least 9 × 33 = 297 ms.
			Assert.True(stopwatch.ElapsedMilliseconds >= 9 * 33, stopwatch.ElapsedMilliseconds + " ms");

			// Scene target, bright pass into the first target, blur into the second and back,
			// then the combine onto the screen.
			var frame = AppMain.graphics.LastFrame;
			var screen = AppMain.graphics.Screen;
			int n = frame.Count;
			// Counting from the end: n−1 is the screen, n−2 and n−4 the same small target, n−3 the
			// other, n−5 the scene target.
			Assert.Same(screen, frame[n - 1]);
			Assert.Same(frame[n - 4], frame[n - 2]);
			Assert.NotSame(frame[n - 4], frame[n - 3]);
			Assert.NotSame(screen, frame[n - 5]);
			Assert.NotSame(frame[n - 4], frame[n - 5]);
			Assert.NotSame(frame[n - 3], frame[n - 5]);

			// With bloom off the very next frame draws only to the screen.
			GameStatus.Current.EnableBloom = false;
			Game.Frames(1);
			Assert.All(AppMain.graphics.LastFrame, f => Assert.Same(screen, f));
		}
	}
}
