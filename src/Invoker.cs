/*
 * Queues actions from any thread and runs them in the order added when ExecuteInvokes is called,
 * then empties the queue; the lock holds back BeginInvoke while a batch runs.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace LorvaRia {
    public static class Invoker {
        static List<Action> tasksToInvoke = new List<Action>();
        public static void BeginInvoke(Action Task) {
            lock (tasksToInvoke) tasksToInvoke.Add(Task);
        }
        public static void ExecuteInvokes() {
            if (tasksToInvoke.Count < 1) return;
            lock (tasksToInvoke) {
				for(int i = 0; i < tasksToInvoke.Count; i++) tasksToInvoke[i].Invoke();
				tasksToInvoke.Clear();
			}
        }
    }
}
