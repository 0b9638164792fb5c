/*
 * Projects a mesh onto a surface as a semi-transparent shadow. Its vertices pass through the
 * shadow controller's matrix, then World, then the camera. Render draws it with a depth offset,
 * blending and a stencil test, so overlapping triangles shade each pixel once. Afterwards it
 * switches those states back off.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using Sce.PlayStation.Core.Environment;

namespace LorvaRia
{
	public class ProjectedShadow : Mesh
	{
		public ShadowController Shadow	= new ShadowController();
		
		protected ShaderParameter<Matrix4> worldViewProjection;
		
		public ShaderParameter<float>		ShadowOpacity;
		
		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/ShadowShader.cgx", "/Application/Content/Shaders/ShadowShader.cgx"));
		}
		
		public override void InitParameters()
		{
			worldViewProjection 	= parameters["worldViewProjection"].Cast<Matrix4>();
			
			ShadowOpacity			= parameters["opacity"].Cast<float>();
		}
		
		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// Opacity starts at zero, so nothing draws until it is set above 0. While it is
			// hidden, Shadow.Update is not called either.
			if( ShadowOpacity.Value <= 0 ) return;
			
			// Update matrix (every check runs, so the shadow matrix is rebuilt even when the
			// transform changed too)
			if( Transform.UpdateWorld() | Shadow.Update() | CurrentCamera.CameraUpdated )
			{
				// Final matrix = ViewProjection × ShadowMatrix × World; the intermediate result is
				// kept in the uniform's own value.
				Matrix4.Multiply(ref Shadow.ShadowMatrix,ref Transform.World, out worldViewProjection.Value);
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref worldViewProjection.Value, out worldViewProjection.Value);
			}
			
			// Polygon offset
			PolygonOffset polygonOffset = Context.GetPolygonOffset();
			Context.Enable(EnableMode.PolygonOffsetFill);
			// A negative offset pulls the shadow toward the camera so it does not depth-fight the
			// surface it lies on.
			Context.SetPolygonOffset(-6.0f, 1.0f);
			
			// Alpha blending
			Context.Enable(EnableMode.Blend);
			// Source colour is added as is, and the destination is scaled by (1 − source alpha).
			Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.OneMinusSrcAlpha );
			
			// Stencil
			Context.Enable(EnableMode.StencilTest);
			
			// Passes only where the stencil is 0. Incr on pass raises the value to 1, so a second
			// shadow triangle over the same pixel fails and does not darken it again.
			Context.SetStencilFunc(StencilFuncMode.Equal, 0x0, 0xff, 0xff);
			Context.SetStencilOp(StencilOpMode.Keep, StencilOpMode.Keep, StencilOpMode.Incr);
			
			base.Render(CurrentCamera, Context);
			
			// Polygon offset
			Context.Disable(EnableMode.PolygonOffsetFill);
			// Only the polygon offset value is restored; blending and stencil are just disabled.
			Context.SetPolygonOffset(polygonOffset);
			
			// Alpha blending
			Context.Disable(EnableMode.Blend);
			
			// Stencil
			Context.Disable(EnableMode.StencilTest);
		}
	}
}
