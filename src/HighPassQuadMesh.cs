/*
 * Screen quad that runs the high-pass fragment shader over a pass-through vertex stage, with
 * Threshold starting at 0.3.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class HighPassQuadMesh : ScreenQuadMesh
	{
		public ShaderParameter<float> Threshold;

		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/PassThruShader.cgx",
											"/Application/Content/Shaders/HighPassShader.cgx" ));		
		}

		public override void InitParameters()
		{
			Threshold	= parameters["threshold"].Cast<float>();
			Threshold.Value 		= 0.3f;
			
			base.InitParameters();
		}
	}
	
}
