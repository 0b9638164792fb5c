/*
 * Runs child animations in parallel, stepping each with the same elapsed time and dropping a child
 * once it returns positive leftover time.
 */
using System;
using System.Collections.Generic;

namespace LorvaRia
{
	public class CompositeAnimation : AnimationComponent
	{
        private List<AnimationComponent> items = new List<AnimationComponent>();

		public CompositeAnimation ()
		{
		}

		public void Add( AnimationComponent Item) {
			items.Add( Item);
		}

		public override float Update (float Time)
		{
			if( items.Count == 0)
				return Time;

			// The result is the smallest value seen, so any child still running (returning 0)
			// makes it 0; an empty list returns all of Time.
			float returnValue = Time;
            for (int i = 0; i < items.Count; i++) {
				float Left = items[i].Update( Time);
				if( Left > 0)
				{
					items.RemoveAt(i);
					i--;
				}
				returnValue = Math.Min( returnValue, Left);
			}
			return returnValue;
		}

		public override float TimeLeft {
			get {
				float returnValue = 0.00f;
                for (int i = 0; i < items.Count; i++)
					returnValue = Math.Max( returnValue, items[i].TimeLeft);
				
				return returnValue;
			}
		}
	}
}
