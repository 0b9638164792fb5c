/*
 * Fades a LightController's light position, light color and ambient color from start to end values
 * over Duration, writing results straight into its shader parameters. All three pairs share one
 * eased progress value, so they change in step and reach their end values in the same Update,
 * which returns the overshoot as leftover time.
 */
using Sce.PlayStation.Core;
using System;

namespace LorvaRia
{
	public class IlluminationAnimation<T> : AnimationComponent where T : Interpolator, new()
	{
		private Vector3 fromLightPos, toLightPos, fromLightColor, toLightColor, fromAmbientColor, toAmbientColor;
		private Vector3 location;
		private LightController target;
		private float totalTime;
		private float timeLeft;
		private Interpolator inp;
		
		public IlluminationAnimation(ref Vector3 FromLightPos, ref Vector3 ToLightPos, ref Vector3 FromLightColor, ref Vector3 ToLightColor, ref Vector3 FromAmbientColor, ref Vector3 ToAmbientColor, LightController Target, float Duration)
		{
			this.totalTime = this.timeLeft = Duration;
			this.fromLightPos = FromLightPos;
			this.toLightPos = ToLightPos;
			this.fromLightColor = FromLightColor;
			this.toLightColor = ToLightColor;
			this.fromAmbientColor = FromAmbientColor;
			this.toAmbientColor = ToAmbientColor;
			this.target = Target;
			this.inp = new T();
		}
		
		
		public override float Update (float Time)
		{
			timeLeft -= Time;
            if (timeLeft <= 0.00f) {
				float returned = Math.Abs(timeLeft);
				timeLeft = 0.00f;
				target.LightPosition.Value = toLightPos;
				target.LightColor.Value = toLightColor;
				target.AmbientColor.Value = toAmbientColor;
				return returned;
			}
			
			// With a duration of 4 and 1 left, progress is 0.75; after easing it drives the three
			// lerps, which write through out directly into each parameter's Value field.
			float amt = 1.00f - (timeLeft / totalTime);
			amt = inp.Interpolate( 0.00f, 1.00f, amt);
			Vector3.Lerp( ref fromLightPos, ref toLightPos, amt, out target.LightPosition.Value);
			Vector3.Lerp( ref fromLightColor, ref toLightColor, amt, out target.LightColor.Value);
			Vector3.Lerp( ref fromAmbientColor, ref toAmbientColor, amt, out target.AmbientColor.Value);
            return 0.00f;
		}
		
		public override float TimeLeft
		{
			get { return timeLeft; }
		}
	}
}
