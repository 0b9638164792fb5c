/*
 * Produces a pixelated look. The scene is rendered into a target shrunk by an integer divider, and
 * a screen quad then stretches that target over the full screen. Begin binds the small target.
 * Pause switches back to the full screen, and Continue rebinds the target with different Enable
 * flags than Begin. End unbinds the target and draws the quad. These calls are meant to bracket
 * scene drawing in that order.
 */
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class PixelizerEffect
	{
		RenderTarget sceneTarget;
		ScreenQuadMesh quad;

		FrameBuffer fbo;

		float width;
		float height;
		float divider;

		public PixelizerEffect(int Width, int Height, int Divider, FrameBuffer BaseFrameBuffer)
		{
			fbo = BaseFrameBuffer;

			width	= Width;
			height	= Height;
			divider = Divider;

			// For example, 960×544 with divider 4 gives a 240×136 target; the division is done in
			// float and then truncated.
			sceneTarget	= new RenderTarget((int)(width / divider), (int)(height / divider), fbo, true);
			quad		= MeshFactory.GetQuad<ScreenQuadMesh>();

			// The quad samples the target's texture, so End shows whatever was rendered into the
			// target.
			quad.Texture.Value = sceneTarget.RenderTexture;
		}

		public void Begin(GraphicsContext Context)
		{
			sceneTarget.Enable(Context, true, true);
			// The viewport must match the small target's size, or drawing would cover only part of
			// it.
			SetPixelViewport(Context);
		}

		public void Pause(GraphicsContext Context)
		{
			sceneTarget.Disable(Context);
			SetOriginalViewport(Context);
		}

		public void Continue(GraphicsContext Context)
		{
			sceneTarget.Enable(Context, false, false);
			SetPixelViewport(Context);
		}

		public void SetOriginalViewport(GraphicsContext Context)
		{
			Context.SetViewport(0, 0, (int)width, (int)height);
		}

		public void SetPixelViewport(GraphicsContext Context)
		{
			Context.SetViewport(0, 0, (int)(width / divider), (int)(height / divider));
		}

		public void End(GraphicsContext Context)
		{
			sceneTarget.Disable(Context);

			SetOriginalViewport(Context);

			// With depth testing off and a Never function without depth writes, the quad covers
			// everything and leaves the depth buffer untouched; the earlier depth function is
			// restored afterward.
			Context.Disable(EnableMode.DepthTest);
			var curDepth = Context.GetDepthFunc();
			Context.SetDepthFunc(DepthFuncMode.Never, false);

			quad.Render(null, Context);

			Context.Enable(EnableMode.DepthTest);
			Context.SetDepthFunc(curDepth);
		}
	}
}
