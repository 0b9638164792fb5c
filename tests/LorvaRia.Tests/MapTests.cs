/*
 * Checks jumping, springboards, spikes, landing and death on a run Map whose private cells array
 * is overwritten by reflection with one shared column. The map is then driven by calling Touch,
 * Untouch, Render and Matar directly. Outcomes are read from the sound-play lines captured from
 * Console.Error into log, and from private fields such as velocidadY, enSuelo and muerto.
 * GameStatus.Current is static and shared, so the constructor resets the score before each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LorvaRia;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>
	/// The run's rules, on a run map driven frame by frame over terrain laid by the test:
	/// ground from row 6 down and, where given, a half cell on row 5 under the alien.
	/// </summary>
	public class MapTests
	{
		const string Sounds = "/Application/Content/Sounds/";
		GraphicsContext context = Device.Context();
		StringWriter log = new StringWriter();

		public MapTests()
		{
			Console.SetError(log);
			GameStatus.Current.EnableAudio = true;
			GameStatus.Current.TutorialFinished = true;
			GameStatus.Current.Score = 0;
		}

		Map Run(MapCell Top)
		{
			var map = new Map(960, 544, false);
			// Rows 0 to 4 stay null, and every entry of cells receives this same array, so the
			// whole run has identical terrain.
			var column = new MapCell[10];
			for (int row = 6; row < 10; row++)
				column[row] = new MapCell() { CellSprite = new Sprite("/Application/Content/Textures/mapa.png"), ColPos = 1 };
			if (Top != null)
			{
				Top.CellSprite = new Sprite("/Application/Content/Textures/objetos.png");
				Top.ColPos = .5f;
				Top.IsGround = false;
				column[5] = Top;
			}
			var cells = (MapCell[][])typeof(Map).GetField("cells", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);
			for (int i = 0; i < cells.Length; i++)
				cells[i] = column;
			return map;
		}

		/// <summary>Frames with the finger pressed on each, until the first landing is played.</summary>
		void HoldUntilLanding(Map Map)
		{
			// The 300-frame bound lets a run that never lands fail its assertions instead of
			// hanging. jump1, jump3 and ouch are the ground, springboard and spike outcomes that
			// the tests count.
			for (int i = 0; i < 300 && !log.ToString().Contains("jump1") && !log.ToString().Contains("jump3") && !log.ToString().Contains("ouch"); i++)
			{
				Map.Touch(new Vector2(480, 272));
				Map.Render(context);
			}
		}

		int Count(string Line)
		{
			return Device.Count(log, Line);
		}

		[Fact]
		public void SpringboardThrowsHigherAndScoresTwo()
		{
			var map = Run(new MapCell() { Jump = true });
			var player = Device.Field<Sprite>(map, "playerSprite");
			HoldUntilLanding(map);

			Assert.Equal(1, Count("sound play " + Sounds + "jump3.wav"));
			Assert.Equal(0, Count("sound play " + Sounds + "jump1.wav"));
			// This is faster upward than the -12 of an air jump, the value
			// OnlyOneAirJumpUntilLanding checks.
			Assert.True(Device.Field<float>(map, "velocidadY") < -12);
			map.Matar();
			Assert.Equal(2, GameStatus.Current.Score);
		}

		[Fact]
		public void GroundJumpScoresOne()
		{
			var map = Run(null);
			HoldUntilLanding(map);

			Assert.Equal(1, Count("sound play " + Sounds + "jump1.wav"));
			map.Matar();
			Assert.Equal(1, GameStatus.Current.Score);
		}

		[Fact]
		public void SpikesKillEvenWithATap()
		{
			var map = Run(new MapCell() { Kill = true });
			HoldUntilLanding(map);

			Assert.Equal(1, Count("sound play " + Sounds + "ouch.wav"));
			Assert.Equal(0, Count("sound play " + Sounds + "jump1.wav"));
		}

		[Fact]
		public void OnlyOneAirJumpUntilLanding()
		{
			var map = Run(null);
			// After one frame the alien is still in the air, so each tap here counts as an air
			// jump, and only the first is honoured.
			map.Render(context);
			map.Touch(new Vector2(480, 272));
			map.Untouch();
			map.Touch(new Vector2(480, 272));
			map.Untouch();

			Assert.Equal(1, Count("sound play " + Sounds + "jump2.wav"));
			Assert.Equal(-12f, Device.Field<float>(map, "velocidadY"));
		}

		[Fact]
		public void LandingIsForgivenForOneFrameOnly()
		{
			var map = Run(null);
			int frames = 0;
			while (!Device.Field<bool>(map, "enSuelo") && frames++ < 60)
				map.Render(context);
			Assert.False(Device.Field<bool>(map, "muerto"));
			map.Touch(new Vector2(480, 272));
			map.Render(context);
			Assert.Equal(1, Count("sound play " + Sounds + "jump1.wav"));

			// Back on the ground with no tap, one more frame is allowed, and after it the alien is
			// dead.
			while (!Device.Field<bool>(map, "enSuelo") && frames++ < 200)
				map.Render(context);
			map.Render(context);
			Assert.True(Device.Field<bool>(map, "muerto"));
		}

		[Fact]
		public void DeathWithoutTapRunsToTheEndAndKeepsHigherBestScore()
		{
			GameStatus.Current.Score = 5;
			var map = Run(null);
			map.Matar();
			int frames = 0;
			while (!map.Finished && frames++ < 1000)
				map.Render(context);

			// Over 40 frames pass between Matar and Finished, and a run with no jumps leaves the
			// earlier score of 5 in place.
			Assert.True(frames > 40);
			Assert.True(map.Finished);
			Assert.Equal(5, GameStatus.Current.Score);
		}
	}
}
