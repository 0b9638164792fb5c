using Sce.PlayStation.Core;
using System;

namespace LorvaRia
{
	/// <summary>
	/// TimeLeft here is whatever the function last returned, so it stays 0 until the first Update
	/// and until the function finishes.
	/// </summary>
	public class CustomAnimation : AnimationComponent
	{
		private float timeLeft;
        private Func<float,float> animFunc;

        /// <summary>
        /// Create a new animation which calls the specified function
        /// every frame.
        /// </summary>
        /// <param name="AnimationFunction">
        /// A function which receives the elapsed time and returns the time
        /// left over once the animation has finished, or a value not greater
        /// than 0 while the animation is in progress.
        /// </param>
		public CustomAnimation(Func<float, float> AnimationFunction)
		{
			this.animFunc = AnimationFunction;
		}
		
		public override float Update (float Time)
		{
            timeLeft = animFunc.Invoke(Time);
            return timeLeft;
		}
		
		public override float TimeLeft
		{
			get { return timeLeft; }
		}
	}
}
