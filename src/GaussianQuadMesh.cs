/*
 * Blurs a screen quad with a separable Gaussian filter in two passes, one horizontal and one
 * vertical. ComputeParameters fills the per-pass offset and weight arrays from the render target
 * size and BlurAmount. It must run before either render call, or the arrays stay all zero. Each
 * render call points the shader's offset and weight uniforms at that pass's arrays and draws the
 * quad.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class GaussianQuadMesh : ScreenQuadMesh
	{
		protected ShaderParameter<Vector2[]> offsets;
		protected ShaderParameter<float[]> weights;
		
		/// <summary>
		/// Serves as sigma in ComputeGaussian; a change takes effect only at the next
		/// ComputeParameters call.
		/// </summary>
		public float BlurAmount 		= 4.0f;
		/// <summary>
		/// One centre sample plus two mirrored pairs.
		/// </summary>
		private const int SampleCount 	= 5;
		
		private Vector2[] horizontalOffsets	= new Vector2[SampleCount];
		private Vector2[] verticalOffsets		= new Vector2[SampleCount];
		
		private float[] horizontalWeights = new float[SampleCount];
		private float[] verticalWeights		= new float[SampleCount];
		
		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/GaussianShader.cgx",
											"/Application/Content/Shaders/GaussianShader.cgx" ));
		}
		
		public override void InitParameters()
		{
			offsets	= parameters["offsets"].Cast<Vector2[] >();
			weights	= parameters["weights"].Cast<float[]> ();
			
			base.InitParameters();
		}
		
		public void ComputeParameters( float TargetWidth, float TargetHeight)
		{
			// Offsets are in texture coordinates: for a width of 512, one texel is 1/512. A zero
			// size gives infinite offsets.
			ComputeSide(1.0f / TargetWidth, 0.0f, horizontalOffsets, horizontalWeights);
			ComputeSide(0.0f, 1.0f / TargetHeight, verticalOffsets, verticalWeights);
		}
		
		private void ComputeSide(float dx, float dy, Vector2[] sampleOffsets, float[] sampleWeights)
		{
			int radius = SampleCount;
			
			// Compute gaussian weights
			sampleWeights[0] = ComputeGaussian(0.0f);
			sampleOffsets[0] = Vector2.Zero;
			
			float totalWeights = sampleWeights[0];
			
			// With SampleCount 5 this runs twice and fills indices 1–4 in ± pairs.
			for (int i = 0; i < radius / 2; i++)
	      {
				float weight = ComputeGaussian(i + 1);
	
				sampleWeights[i * 2 + 1] = weight;
			    sampleWeights[i * 2 + 2] = weight;
			
				totalWeights += weight * 2.0f;
	
			    // The pairs sit at ±1.5 and ±3.5 texels, while their weights use n = 1 and n = 2.
			    float sampleOffset = i * 2 + 1.5f;
	
				Vector2 delta = new Vector2(dx, dy) * sampleOffset;
	
				sampleOffsets[i * 2 + 1] = delta;
				sampleOffsets[i * 2 + 2] = -delta;
	      }
			
			// Normalizing makes the weights sum to 1. With sigma 4 the raw values are about 1,
			// 0.969 and 0.882, the total is about 4.70, and the weights come out near 0.213, 0.206
			// and 0.188.
			for (int i = 0; i < sampleWeights.Length; i++)
			    sampleWeights[i] /= totalWeights;
		}
		
		private float ComputeGaussian (float n)
		{
			// The leading factor is the same for every sample and cancels in the normalization;
			// only the exponential shapes the weights.
			return (float)(1.0 / Math.Sqrt(2 * Math.PI * BlurAmount)
	                                     * Math.Exp(-(n * n) / (2 * BlurAmount * BlurAmount)));
		}
		
		public void RenderHorizontal(Camera CurrentCamera, GraphicsContext Context)
		{
			// The arrays are assigned by reference, so a later ComputeParameters call is picked up
			// without reassigning them.
			offsets.Value	= horizontalOffsets;
			weights.Value	= horizontalWeights;
			
			base.Render(CurrentCamera, Context);
		}

		public void RenderVertical(Camera CurrentCamera, GraphicsContext Context)
		{
			offsets.Value	= verticalOffsets;
			weights.Value	= verticalWeights;
			
			base.Render(CurrentCamera, Context);
		}
	}
}
