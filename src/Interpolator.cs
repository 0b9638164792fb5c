/*
 * Easing curves for the animation classes: each maps a progress Amount to a shaped fraction and
 * blends A toward B with it, returning the fraction directly when A is 0 and B is 1, which is how
 * the animations call them. Amount is not clamped. At Amount 0.5 the curves give 0.25
 * (PowerOfTwo), 0.875 (PowerOfThree), 0.75 (InversePowerOfTwo), 0.125 (InversePowerOfThree) and
 * 0.5 (SmoothStep, Cosine and Linear).
 */
using System;

namespace LorvaRia
{
	public abstract class Interpolator
	{
		protected Interpolator ()
		{
		}
		
		public abstract float Interpolate (float A, float B, float Amount);
	}
	
	public class PowerOfTwoInterpolator : Interpolator
	{
		public override float Interpolate (float A, float B, float Amount)
		{
			float i = Amount * Amount;
            // For A of 0 and B of 1 the shortcut equals the general blend, 0*(1-i)+1*i, and only
            // skips the arithmetic.
            return (A == 0.00f && B == 1.00f) ? i : A * (1.00f - i) + B * i;
		}
	}
	
	public class PowerOfThreeInterpolator : Interpolator
	{
		public override float Interpolate (float A, float B, float Amount)
		{
			float i = 1.00f - ((1.00f - Amount) * (1.00f - Amount) * (1.00f - Amount));
            return (A == 0.00f && B == 1.00f) ? i : A * (1.00f - i) + B * i;
		}
	}
	
	public class InversePowerOfTwoInterpolator : Interpolator
	{
		public override float Interpolate (float A, float B, float Amount)
		{
			float i = 1.00f - ((1.00f - Amount) * (1.00f - Amount));
            return (A == 0.00f && B == 1.00f) ? i : A * (1.00f - i) + B * i;
		}
	}
	
	public class InversePowerOfThreeInterpolator : Interpolator
	{
		public override float Interpolate (float A, float B, float Amount)
		{
			float i = Amount * Amount * Amount;
            return (A == 0.00f && B == 1.00f) ? i : A * (1.00f - i) + B * i;
		}
	}
	
	public class SmoothStepInterpolator : Interpolator
	{
		public override float Interpolate (float A, float B, float Amount)
		{
            // 3t² − 2t³ has zero slope at both ends.
            float i = Amount * Amount * (3.00f - 2.00f * Amount);
            return (A == 0.00f && B == 1.00f) ? i : A * (1.00f - i) + B * i;
		}
	}
	
	public class CosineInterpolator : Interpolator
	{
		public override float Interpolate (float A, float B, float Amount)
		{
			// Half a cosine wave rises from 0 at Amount 0 to 1 at Amount 1.
			float i = (float)(1.00 - Math.Cos(Amount * Math.PI)) / 2.00f;
            return (A == 0.00f && B == 1.00f) ? i : A * (1.00f - i) + B * i;
		}
	}
	
	public class LinearInterpolator : Interpolator
	{
		public override float Interpolate (float A, float B, float Amount)
		{
            return (A == 0.00f && B == 1.00f) ? Amount : A * (1.00f - Amount) + B * Amount;
		}
	}
}
