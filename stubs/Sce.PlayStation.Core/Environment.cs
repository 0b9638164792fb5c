// Stands in for the device SDK (Sce.PlayStation.Core.Environment): system events. Each call reads
// one frame of input from standard input; at its end the process ends, as the device ends an app.
using System;

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		public static void CheckEvents()
		{
			string line = Console.In.ReadLine();
			if (line == null)
				System.Environment.Exit(0);
			Sce.PlayStation.Core.Input.Panel.Read(line);
		}
	}
}
