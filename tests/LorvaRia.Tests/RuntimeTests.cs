/*
 * Checks that Invoker queues actions from another thread and runs them only when ExecuteInvokes is
 * called, and that Randomizer.Main keeps its values in range.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LorvaRia;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>The invoker and the random numbers.</summary>
	public class RuntimeTests
	{
		[Fact]
		public async Task QueuedActionsRunOnTheThreadThatExecutesThem()
		{
			var ran = new List<int>();
			await Task.Run(() => {
				Invoker.BeginInvoke(() => ran.Add(Thread.CurrentThread.ManagedThreadId));
				Invoker.BeginInvoke(() => ran.Add(Thread.CurrentThread.ManagedThreadId));
			});
			Assert.Empty(ran);

			Invoker.ExecuteInvokes();
			// Both actions ran on the thread that called ExecuteInvokes, and the next call finds
			// nothing left to run.
			Assert.Equal(new int[] { Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId }, ran);
			Invoker.ExecuteInvokes();
			Assert.Equal(2, ran.Count);
		}

		[Fact]
		public void RandomNumbersStayInTheirRanges()
		{
			var seen = new HashSet<int>();
			for (int i = 0; i < 2000; i++)
			{
				double d = Randomizer.Main.NextDouble();
				Assert.InRange(d, 0, 1);
				// The upper bound is exclusive, giving -1, 0 and 1, and all three must appear in
				// 2000 draws.
				int n = Randomizer.Main.Next(-1, 2);
				Assert.InRange(n, -1, 1);
				seen.Add(n);
				Assert.InRange(Randomizer.Main.Next(5), 0, 4);
			}
			Assert.Equal(3, seen.Count);
		}
	}
}
