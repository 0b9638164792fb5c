/*
 * Maps each shader attribute, by its name, to a fixed vertex stream number: position 0, uv 1,
 * normal 2, tangent 3 and bitangent 4. Meshes must lay out their streams in that order for the
 * inputs to line up.
 */
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public sealed class ShaderStreams
	{
		public static void SetStreams(Shader RenderShader)
		{
			for (int i = 0; i < RenderShader.attributes.Count; i++)
			{
				var a = RenderShader.attributes[i];
				int streamId = -1;

				switch (a.AttributeName)
				{
				 case "position":
						streamId = 0;
						break;
					case "uv":
						streamId = 1;
						break;
					case "normal":
						streamId = 2;
						break;
					case "tangent":
						streamId = 3;
						break;
                    case "bitangent":
                        streamId = 4;
                        break;
					default:
						// Attributes with any other name skip SetAttributeStream and are left
						// unmapped.
						continue;
				}
				RenderShader.prog.SetAttributeStream(a.AttributeIndex, streamId);
			}
		}
	}
}
