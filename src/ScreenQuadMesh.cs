using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	/// <summary>
	/// Full-screen quad for the post effects: the quad's -1..1 corners are already clip space, so
	/// it draws as it stands and never reads the camera, which may be null.
	/// </summary>
	public class ScreenQuadMesh : Mesh
	{
		public ShaderParameter<Texture> Texture;

		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/PassThruShader.cgx",
											"/Application/Content/Shaders/PassThruShader.cgx" ));
		}

		public override void InitParameters()
		{
			Texture	= parameters["colortexture"].Cast<Texture>();
		}
	}
}
