/*
 * Applies a bloom post-process around a block of drawing. Begin redirects rendering into a
 * full-size scene target. End runs the high-pass quad into a reduced target, blurs that with a
 * horizontal then a vertical Gaussian pass that ping-pong between two reduced targets, and draws
 * the combine quad, which mixes scene and blur, into the base framebuffer. Pause and Continue
 * switch to the base framebuffer and back into the scene target without clearing it.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
    public class BloomEffect {
        RenderTarget sceneTarget, firstTarget, secondTarget;
        ScreenQuadMesh quad;
        GaussianQuadMesh gQuad;
        HighPassQuadMesh hQuad;
        CombineQuadMesh cQuad;
        FrameBuffer fbo;
        int width, height;

        /// <summary>
        /// When true, End adds this frame's high-pass output onto firstTarget without clearing;
        /// since firstTarget is left holding the vertical blur result after every End, the previous
        /// frame's bloom feeds into the next.
        /// </summary>
        public bool Accumulative = false;

        public BloomEffect(FrameBuffer BaseFrameBuffer, int Width, int Height, int Divider, BloomPresets Preset) {
            fbo = BaseFrameBuffer;
            width = Width;
            height = Height;

            sceneTarget = new RenderTarget(Width, Height, fbo, true);
            // Divider shrinks the blur targets by integer division, e.g. 960x544 with Divider 4
            // gives 240x136.
            firstTarget = new RenderTarget(Width / Divider, Height / Divider, fbo);
            secondTarget = new RenderTarget(Width / Divider, Height / Divider, fbo);
            
            quad = MeshFactory.GetQuad<ScreenQuadMesh>();
            quad.Texture.Value = sceneTarget.RenderTexture;

            gQuad = MeshFactory.GetQuad<GaussianQuadMesh>();
            gQuad.BlurAmount = PresetSettings[(int)Preset][1];
            // The blur parameters are computed once for firstTarget's size; secondTarget has the
            // same size, so both passes can share them.
            gQuad.ComputeParameters(firstTarget.Width, firstTarget.Height);

            hQuad = MeshFactory.GetQuad<HighPassQuadMesh>();
            hQuad.Texture.Value = sceneTarget.RenderTexture;
            hQuad.Threshold.Value = PresetSettings[(int)Preset][0];
            
            cQuad = MeshFactory.GetQuad<CombineQuadMesh>();
            cQuad.BaseTexture.Value = sceneTarget.RenderTexture;
            cQuad.BloomTexture.Value = firstTarget.RenderTexture;
            cQuad.BloomIntensity.Value = PresetSettings[(int)Preset][2];
            cQuad.BaseIntensity.Value = PresetSettings[(int)Preset][3];
            cQuad.BloomSaturation.Value = PresetSettings[(int)Preset][4];
            cQuad.BaseSaturation.Value = PresetSettings[(int)Preset][5];
        }

        public void Begin(GraphicsContext Context) {
            sceneTarget.Enable(Context, true);
        }

        public void Pause(GraphicsContext Context) {
            sceneTarget.Disable(Context);
        }

        /// <summary>
        /// Unlike Begin, Continue does not clear, so drawing resumes on top of what was drawn
        /// before Pause.
        /// </summary>
        public void Continue(GraphicsContext Context) {
            sceneTarget.Enable(Context);
        }

        /// <summary>
        /// RenderTarget.Disable leaves the viewport at the target's size, so drawing to the base
        /// framebuffer after Pause can use this to restore the full size.
        /// </summary>
        public void SetViewport(GraphicsContext Context) {
            Context.SetViewport(0, 0, width, height);
        }

        public void End(GraphicsContext Context) {
            sceneTarget.Disable(Context);

            // The full-screen quads are drawn with depth testing off and depth writes disabled;
            // the previous depth function is saved here and restored at the end.
            Context.Disable(EnableMode.DepthTest);
            DepthFunc oldDepth = Context.GetDepthFunc();
            Context.SetDepthFunc(DepthFuncMode.Always, false);

            if (Accumulative) {
                Context.Enable(EnableMode.Blend);
                Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.One);
            } else
                Context.Disable(EnableMode.Blend);

            // The clear flag is !Accumulative: in accumulative mode the high-pass output is
            // blended additively (One, One) onto the existing contents.
            firstTarget.Enable(Context, !Accumulative, true);
            hQuad.Render(null, Context);

            // Blending is off for the blur and combine passes in either mode.
            if (Accumulative)
                Context.Disable(EnableMode.Blend);

            firstTarget.Disable(Context);
            // Each blur pass samples the target the previous one wrote: firstTarget into
            // secondTarget horizontally, then back into firstTarget vertically, which is the
            // texture cQuad was bound to in the constructor.
            gQuad.Texture.Value = firstTarget.RenderTexture;

            secondTarget.Enable(Context, true, true);
            gQuad.RenderHorizontal(null, Context);
            secondTarget.Disable(Context);
            gQuad.Texture.Value = secondTarget.RenderTexture;

            firstTarget.Enable(Context, true, true);
            gQuad.RenderVertical(null, Context);
            firstTarget.Disable(Context);

            // Disable only rebinds the base framebuffer, so the viewport is reset from the reduced
            // size before the full-screen combine pass.
            Context.SetViewport(0, 0, width, height);
            Context.Clear(ClearMask.ColorDepthStencil);
            
            cQuad.Render(null, Context);

            // Depth testing is re-enabled whatever its state was before End.
            Context.Enable(EnableMode.DepthTest);
            Context.SetDepthFunc(oldDepth);
        }

        /// <summary>
        /// Rows are indexed by the preset's ordinal; column 0 is the high-pass threshold, 1 the
        /// blur amount, 2 and 3 the bloom and base intensity, 4 and 5 the bloom and base
        /// saturation.
        /// </summary>
        public static float[][] PresetSettings = new float[][] { 
            new float[] { 0.25f, 4.00f, 1.25f, 1.00f, 1.00f, 1.00f }, // Default
            new float[] { 0.0f , 3.00f, 1.00f, 1.00f, 1.00f, 1.00f }, // Soft
            new float[] { 0.50f, 8.00f, 2.00f, 1.00f, 0.00f, 1.00f }, // Desaturated
            new float[] { 0.25f, 4.00f, 2.00f, 1.00f, 2.00f, 0.00f }, // Saturated
            new float[] { 0.0f , 2.00f, 1.00f, 0.10f, 1.00f, 1.00f }, // Blurry
            new float[] { 0.50f, 2.00f, 1.00f, 1.00f, 1.00f, 1.00f }, // Subtle
            new float[] { 0.50f, 4.00f, 1.20f, 1.00f, 1.20f, 1.00f } // Extra
        };

        /// <summary>
        /// The member order must match the rows of PresetSettings, because the constructor casts
        /// the preset to an int index.
        /// </summary>
        public enum BloomPresets {
            Default, Soft, Desaturated, Saturated, Blurry, Subtle, Extra
        }

    }
}
