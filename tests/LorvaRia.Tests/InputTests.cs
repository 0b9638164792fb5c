/*
 * Drives the static InputController from text lines read through Console.In, one line per frame,
 * running SystemEvents.CheckEvents before InputController.Update in each frame. Each raised event
 * is recorded as a string and compared with the expected sequence. The handlers are attached
 * before the frames and detached in finally, because the events are static and would otherwise
 * fire into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorvaRia;
using Sce.PlayStation.Core.Environment;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Touches and pad buttons from the stand-in's standard-input panel.</summary>
	public class InputTests
	{
		List<string> events = new List<string>();

		/// <summary>
		/// The reader holds every line up front and the loop only counts them, so each frame's
		/// CheckEvents takes the next line in turn.
		/// </summary>
		void Frames(params string[] Lines)
		{
			Console.SetIn(new StringReader(string.Join("\n", Lines) + "\n"));
			foreach (var line in Lines)
			{
				SystemEvents.CheckEvents();
				InputController.Update(true, true);
			}
		}

		[Fact]
		public void TouchesBeginMoveAndEndInScreenPixels()
		{
			EventHandler<EventTouch> began = (s, e) => events.Add("began " + e.ID + " " + e.X + " " + e.Y);
			EventHandler<EventTouch> moved = (s, e) => events.Add("moved " + e.ID + " " + e.X + " " + e.Y);
			EventHandler<EventTouch> ended = (s, e) => events.Add("ended " + e.ID + " " + e.X + " " + e.Y);
			InputController.Init(960, 544);
			InputController.TouchesBegan += began;
			InputController.TouchesMoved += moved;
			InputController.TouchesEnded += ended;
			try
			{
				// Each pair of numbers is one finger, numbered by its place in the line. An
				// unchanged point still raises moved, the second pair begins finger 1, and the
				// empty line ends both fingers.
				Frames("", "240 136", "300 200", "300 200 720 408", "");
			}
			finally
			{
				InputController.TouchesBegan -= began;
				InputController.TouchesMoved -= moved;
				InputController.TouchesEnded -= ended;
			}
			Assert.Equal(new string[] {
				"began 0 240 136", "moved 0 300 200", "moved 0 300 200", "began 1 720 408",
				"ended 0 300 200", "ended 1 720 408" }, events);
		}

		[Fact]
		public void ButtonsAndDirectionsRaiseChangesOnly()
		{
			EventHandler<EventButton> cross = (s, e) => events.Add("cross " + e.ButtonStatus);
			EventHandler<EventButton> start = (s, e) => events.Add("start " + e.ButtonStatus);
			EventHandler<EventPad> pad = (s, e) => events.Add("pad " + e.X + " " + e.Y);
			InputController.ButtonAChanged += cross;
			InputController.ButtonStartChanged += start;
			InputController.PadMoved += pad;
			try
			{
				// The repeated line raises nothing. Up with Down reports Y 1, and Left gives X -1.
				// The Start line releases Cross and recentres the pad.
				Frames("", "Cross Up", "Cross Up", "Cross Up Down Left", "Start", "");
			}
			finally
			{
				InputController.ButtonAChanged -= cross;
				InputController.ButtonStartChanged -= start;
				InputController.PadMoved -= pad;
			}
			Assert.Equal(new string[] {
				"cross True", "pad 0 -1", "pad -1 1", "cross False", "start True", "pad 0 0", "start False" }, events);
		}
	}
}
