/*
 * Moves a camera and its look target together from start to end positions over a fixed duration,
 * easing progress with the interpolator T and applying each step through Camera.Change.
 */
using Sce.PlayStation.Core;
using System;

namespace LorvaRia
{
	public class CameraAnimation<T> : AnimationComponent where T : Interpolator, new()
	{
		private Vector3 cStart, tStart;
		private Vector3 cEnd, tEnd;
		private Vector3 cPos, tPos;
		private float totalTime;
		private float timeLeft;
        private Camera camera;
		private Interpolator inp;
		
		public CameraAnimation(ref Vector3 CameraStart, ref Vector3 TargetStart, ref Vector3 CameraEnd, ref Vector3 TargetEnd, float Duration, Camera TargetCamera)
		{
			this.cStart = CameraStart;
			this.cEnd = CameraEnd;
			this.tStart = TargetStart;
			this.tEnd = TargetEnd;
			this.totalTime = this.timeLeft = Duration;
			this.camera = TargetCamera;
			this.inp = new T();
		}
		
		
		public override float Update (float Time)
		{
			// When a step passes the end, the camera snaps to the end pose and the overshoot is
			// returned as leftover time, e.g. 0.1 left and a 0.25 step returns 0.15.
			timeLeft -= Time;
			if(timeLeft <= 0.00f) {
				float returned = Math.Abs(timeLeft);
				timeLeft = 0.00f;
				camera.Change( ref cEnd, ref tEnd);
				return returned;
			}
			
			// Progress runs from 0 toward 1, e.g. a duration of 2 with 0.5 left gives 0.75 before
			// easing.
			float amt = 1.00f - (timeLeft / totalTime);
			amt = inp.Interpolate( 0.00f, 1.00f, amt);
			Vector3.Lerp( ref cStart, ref cEnd, amt, out cPos);
			Vector3.Lerp( ref tStart, ref tEnd, amt, out tPos);
			camera.Change( ref cPos, ref tPos);
            return 0.00f;
		}
		
		public override float TimeLeft
		{
			get { return timeLeft; }
		}
	}
}
