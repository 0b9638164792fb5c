// Stands in for the device SDK (Sce.PlayStation.Core.Input): the touch panel and the pad, fed
// from standard input one line per frame (see Environment.SystemEvents.CheckEvents).
using System;
using System.Collections.Generic;

namespace Sce.PlayStation.Core.Input
{
	public enum TouchStatus { None, Down, Up, Move, Canceled }

	[Flags]
	public enum GamePadButtons
	{
		Left = 1, Up = 2, Right = 4, Down = 8, Square = 16, Cross = 32, Circle = 64, Triangle = 128,
		L = 256, R = 512, Start = 1024, Select = 2048
	}

	public struct TouchData
	{
		public int ID;
		public TouchStatus Status;
		/// <summary>-0.5 (left, top) to 0.5 (right, bottom).</summary>
		public float X, Y;
	}

	public struct GamePadData
	{
		public GamePadButtons Buttons;
	}

	public static class Touch
	{
		public static List<TouchData> GetData(int DeviceIndex)
		{
			return new List<TouchData>(Panel.touches);
		}
	}

	public static class GamePad
	{
		public static GamePadData GetData(int DeviceIndex)
		{
			return new GamePadData() { Buttons = Panel.buttons };
		}
	}

	/// <summary>
	/// One line is one frame: each pair of numbers "X Y" (screen pixels) is a finger held there,
	/// IDs by order; words naming GamePadButtons hold those buttons; an empty line is no input.
	/// </summary>
	internal static class Panel
	{
		const float Width = 960, Height = 544;
		internal static List<TouchData> touches = new List<TouchData>();
		internal static GamePadButtons buttons;

		internal static void Read(string Line)
		{
			var numbers = new List<float>();
			buttons = 0;
			foreach (string word in Line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			{
				float n;
				if (float.TryParse(word, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out n))
					numbers.Add(n);
				else
					buttons |= (GamePadButtons)Enum.Parse(typeof(GamePadButtons), word, true);
			}

			var held = new List<TouchData>();
			for (int id = 0; id * 2 + 1 < numbers.Count; id++)
			{
				bool wasDown = id < touches.Count && touches[id].Status != TouchStatus.Up;
				held.Add(new TouchData() {
					ID = id,
					Status = wasDown ? TouchStatus.Move : TouchStatus.Down,
					X = numbers[id * 2] / Width - 0.5f,
					Y = numbers[id * 2 + 1] / Height - 0.5f
				});
			}
			// A finger held last frame and missing now is reported Up once, where it was.
			for (int id = held.Count; id < touches.Count; id++)
				if (touches[id].Status != TouchStatus.Up)
				{
					var up = touches[id];
					up.Status = TouchStatus.Up;
					held.Add(up);
				}
			touches = held;
		}
	}
}
