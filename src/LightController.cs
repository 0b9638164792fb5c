/*
 * Holds the three shader parameters that IlluminationAnimation writes the light position and
 * colors into.
 */
using Sce.PlayStation.Core;

namespace LorvaRia
{
	public class LightController
	{
		public ShaderParameter<Vector3> LightPosition;
		public ShaderParameter<Vector3> LightColor;
		public ShaderParameter<Vector3> AmbientColor;
		
		public LightController ()
		{
		}
	}
}
