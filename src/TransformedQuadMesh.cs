/*
 * Screen quad whose vertices pass through a world matrix uniform. The matrix can be set directly,
 * or copied from the Transform controller when it reports a change. Render also copies it on
 * change, which replaces a matrix set directly.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class TransformedQuadMesh : ScreenQuadMesh
	{
		protected ShaderParameter<Matrix4> world;
		
		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/PassThruTransformedShader.cgx",
											"/Application/Content/Shaders/PassThruShader.cgx" ));
		}
		
		public override void InitParameters()
		{
			world	= parameters	["world"].Cast<Matrix4> ();
		
			world.Value	= Matrix4.Identity;
			
			base.InitParameters();
		}

		public void UpdateTransform(ref Matrix4 World)
		{
			world.Value	= World;
		}
		
		/// <summary>
		/// ForceUpdate copies the matrix even when the controller reports no change.
		/// </summary>
		public void UpdateTransformFromTransformController( bool ForceUpdate = false )
		{
			if( Transform.UpdateWorld() || ForceUpdate )
				world.Value	= Transform.World;
		}
			
		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			if( Transform.UpdateWorld() )
				world.Value	= Transform.World;
			
			base.Render(CurrentCamera, Context);
		}
	}
}
