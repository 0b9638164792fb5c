/*
 * Abstract base for animations that Update steps by elapsed time, exposing TimeLeft.
 */
using Sce.PlayStation.Core;

namespace LorvaRia
{
	public abstract class AnimationComponent
	{
		protected AnimationComponent ()
		{
		}
		public abstract float TimeLeft {
			get;
		}
		public abstract float Update (float Time);
	}
}
