/*
 * Typed shader parameters that push their Value to the GPU. Vector4 and Matrix4 arrays go up as
 * uniform arrays, a single Matrix4 goes up by reference, and a Texture is bound to a texture unit
 * rather than set as a uniform.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public sealed class Vector4ArrayShaderParameter : ShaderParameter<Vector4[]>
	{
		public Vector4ArrayShaderParameter(int ParameterId, Vector4[] Value)
			: base(ParameterId, Value)
		{
		}

		public override void SetValue(GraphicsContext Context)
		{
			// Uploads the whole array starting at element 0; a null Value throws on Length.
			Context.GetShaderProgram().SetUniformValue(parameterId, Value, 0, 0, Value.Length);
		}
	}

	public sealed class Matrix4ShaderParameter : ShaderParameter<Matrix4>
	{
		public Matrix4ShaderParameter(int ParameterId, Matrix4 Value)
			: base(ParameterId, Value)
		{
		}

		public override void SetValue(GraphicsContext Context)
		{
			// Passing by ref hands over the matrix struct without copying it.
			Context.GetShaderProgram().SetUniformValue(parameterId, ref Value);
		}
	}

    public sealed class Matrix4ArrayShaderParameter : ShaderParameter<Matrix4[]>
    {
        public Matrix4ArrayShaderParameter(int ParameterId, Matrix4[] Value)
            : base(ParameterId, Value)
        {
        }

        public override void SetValue(GraphicsContext Context)
        {
            Context.GetShaderProgram().SetUniformValue(parameterId, Value, 0, 0, Value.Length);
        }
    }

	public sealed class TextureShaderParameter : ShaderParameter<Texture>
	{
		/// <summary>
		/// The texture unit passed to SetTexture; SetValue does not use the parameter id.
		/// </summary>
		public int TextureIndex;

		public TextureShaderParameter(int ParameterId, Texture Value, int TextureIndex)
			: base(ParameterId, Value)
		{
			this.TextureIndex = TextureIndex;
		}

		public override void SetValue(GraphicsContext Context)
		{
			// Binds the wrapped Texture2D, so Value must be non-null when the parameter is set.
			Context.SetTexture(TextureIndex, Value.textureId);
		}
	}
}
