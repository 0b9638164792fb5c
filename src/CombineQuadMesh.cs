using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	/// <summary>
	/// Last pass of the glow: the blurred bright parts are added back over the scene, each with
	/// its own intensity and saturation.
	/// </summary>
	public class CombineQuadMesh : ScreenQuadMesh
	{
		public ShaderParameter<Texture> BaseTexture;
		public ShaderParameter<Texture> BloomTexture;
		public ShaderParameter<float> BloomIntensity;
		public ShaderParameter<float> BaseIntensity;
		public ShaderParameter<float> BloomSaturation;
		public ShaderParameter<float> BaseSaturation;

		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/PassThruShader.cgx",
											"/Application/Content/Shaders/CombineShader.cgx" ));
		}

		public override void InitParameters()
		{
			BaseTexture		= parameters["baseTexture"].Cast<Texture>();
			BloomTexture	= parameters["bloomTexture"].Cast<Texture>();
			BloomIntensity	= parameters["bloomIntensity"].Cast<float>();
			BaseIntensity	= parameters["baseIntensity"].Cast<float>();
			BloomSaturation	= parameters["bloomSaturation"].Cast<float>();
			BaseSaturation	= parameters["baseSaturation"].Cast<float>();
		}
	}
}
