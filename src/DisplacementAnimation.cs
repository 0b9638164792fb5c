/*
 * Moves a TransformationController in a straight line from From to To over Duration, placing it at
 * each eased position and snapping it to To when time runs out.
 */
using Sce.PlayStation.Core;
using System;

namespace LorvaRia
{
	public class DisplacementAnimation<T> : AnimationComponent where T : Interpolator, new()
	{
		private Vector3 from, to;
		private Vector3 location;
		private TransformationController target;
		private float totalTime;
		private float timeLeft;
		private Interpolator inp;
		
		public DisplacementAnimation(ref Vector3 From, ref Vector3 To, TransformationController Target, float Duration)
		{
			this.totalTime = this.timeLeft = Duration;
			this.from = From;
			this.to = To;
			this.target = Target;
			this.inp = new T();
		}
		
		
		public override float Update (float Time)
		{
			timeLeft -= Time;
            if (timeLeft <= 0.00f) {
				float returned = Math.Abs(timeLeft);
				timeLeft = 0.00f;
				target.Place( ref to);
				return returned;
			}
			
			// The elapsed fraction is eased by T and then used for the lerp, e.g. from (0,0,0) to
			// (10,0,0) at 0.5 with LinearInterpolator the target is placed at (5,0,0).
			float amt = 1.00f - (timeLeft / totalTime);
			Vector3.Lerp( ref from, ref to, inp.Interpolate( 0.00f, 1.00f, amt), out location);
            target.Place(ref location);
            return 0.00f;
		}
		
		public override float TimeLeft
		{
			get { return timeLeft; }
		}
	}
}
