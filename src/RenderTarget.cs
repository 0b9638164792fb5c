/*
 * Wraps an offscreen render target: a renderable RGBA texture and a 16-bit depth buffer attached
 * to a framebuffer. Enable binds that framebuffer, sets the viewport to the target's size and
 * optionally clears. Disable rebinds the base framebuffer given at construction but leaves the
 * viewport unchanged, so callers must restore it. RenderTexture exposes the result for sampling,
 * and Dispose releases all four resources.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

#pragma warning disable 1591

namespace LorvaRia {
	/// <summary>
	/// Render target abstracted.
	/// </summary>
	public class RenderTarget : IDisposable {
		internal Texture2D textureId;
		DepthBuffer depthRenderBuffer;
		FrameBuffer fboId;
		public int Width, Height;
        FrameBuffer baseFBO;

        public Texture RenderTexture;

		public RenderTarget (int Width, int Height, FrameBuffer BaseFBO, bool FilterNearest = false) {
			this.Width = Width;
			this.Height = Height;
            this.baseFBO = BaseFBO;

            // create the texture that we'll set up depth and color for
            this.textureId = new Texture2D(Width, Height, false, PixelFormat.Rgba, PixelBufferOption.Renderable);

            // Nearest filtering samples single texels rather than blending neighbours; BloomEffect
            // requests it for its full-size scene target.
            if(FilterNearest)
                this.textureId.SetFilter(TextureFilterMode.Nearest);

            // create a depth buffer
            this.depthRenderBuffer = new DepthBuffer(Width, Height, PixelFormat.Depth16);

            RenderTexture = new Texture(this);

            // create a framebuffer to render into
            fboId = new FrameBuffer();
            fboId.SetColorTarget(this.textureId, 0);
            fboId.SetDepthTarget(this.depthRenderBuffer);
		}

        public void Enable(GraphicsContext Context, bool Clear = false, bool ClearStencil = true) {
            Context.SetFrameBuffer(fboId);
            Context.SetViewport(0, 0, this.Width, this.Height);

            // Clearing only happens on request; ClearStencil chooses between clearing color, depth
            // and stencil, or only color and depth.
            if(Clear) {
                if(ClearStencil)
                    Context.Clear(ClearMask.ColorDepthStencil);
                else
                    Context.Clear(ClearMask.ColorDepth);
            }
        }

        public void Disable(GraphicsContext Context) {
            Context.SetFrameBuffer(baseFBO);
        }

		public void Dispose () {
			this.RenderTexture.Dispose();
            this.textureId.Dispose();
            this.depthRenderBuffer.Dispose();
            this.fboId.Dispose();
		}
	}
}
