/*
 * Turns a TransformationController from one rotation vector to another over Duration through
 * SetRotation, easing progress with T and snapping to the end rotation when time runs out.
 */
using Sce.PlayStation.Core;
using System;

namespace LorvaRia
{
	public class RotationAnimation<T> : AnimationComponent where T : Interpolator, new()
	{
		private Vector3 from, to;
		private Vector3 location;
		private TransformationController target;
		private float totalTime;
		private float timeLeft;
		private Interpolator inp;
		
		public RotationAnimation(ref Vector3 From, ref Vector3 To, TransformationController Target, float Duration)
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
				target.SetRotation( ref to);
				return returned;
			}
			
			float amt = 1.00f - (timeLeft / totalTime);
			// Each component is interpolated on its own, e.g. from (0,0,0) to (0,90,0) at eased
			// progress 0.5 sets (0,45,0).
			Vector3.Lerp( ref from, ref to, inp.Interpolate( 0.00f, 1.00f, amt), out location);
			target.SetRotation( ref location);
            return 0.00f;
		}
		
		public override float TimeLeft
		{
			get { return timeLeft; }
		}
	}
}
