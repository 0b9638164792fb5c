/*
 * Resizes a TransformationController from one scale vector to another over Duration through
 * SetScale, with T shaping progress and the exact end scale applied on the final step.
 */
using Sce.PlayStation.Core;
using System;

namespace LorvaRia
{
	public class ScaleAnimation<T> : AnimationComponent where T : Interpolator, new()
	{
		private Vector3 from, to;
		private Vector3 location;
		private TransformationController target;
		private float totalTime;
		private float timeLeft;
		private Interpolator inp;
		
		public ScaleAnimation(ref Vector3 From, ref Vector3 To, TransformationController Target, float Duration)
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
				target.SetScale( ref to);
				return returned;
			}
			
			float amt = 1.00f - (timeLeft / totalTime);
			// Each axis scales on its own, e.g. from (1,1,1) to (2,2,2) at eased progress 0.25
			// sets (1.25,1.25,1.25).
			Vector3.Lerp( ref from, ref to, inp.Interpolate( 0.00f, 1.00f, amt), out location);
			target.SetScale( ref location);
            return 0.00f;
		}
		
		public override float TimeLeft
		{
			get { return timeLeft; }
		}
	}
}
