using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;

namespace LorvaRia
{
	/// <summary>
	/// Plain sprite drawn as one textured quad, or as a run of glyph quads when textMode is set by
	/// assigning Font and Text.
	/// </summary>
	public class Sprite
	{
		private float textHeight = 0f;
		private float textWidth = 0f;

		/// <summary>
		/// Multiplier from font pixel units to world units; changed by TextWidth or TextHeight and
		/// kept when Text or Font changes.
		/// </summary>
		internal float textScale = 1f;

		/// <summary>
		/// Once true it stays true for this instance: DrawSprite then uses textVertices/textUvs and
		/// ignores Width, Height, UV and Rotation.
		/// </summary>
		internal bool textMode = false;
		
		public float Height; // Altura del sprite
		public float Width; // Ancho del sprite
		public bool Additive = false; // El sprite usa blending aditivo
		public Vector4 Color = new Vector4(1, 1, 1, 1);
		public float X;
		public float Y;
		public float Z;
		
		public float Rotation;
		public bool Visible = true;

		/// <summary>
		/// Corner order is top-left, top-right, bottom-left, bottom-right; SpriteBatch reads them
		/// as 0,1,3,2 to match its clockwise corner order.
		/// </summary>
		public Vector2[] UV = new Vector2[] {
			new Vector2(){ X = 0, Y = 0 },
			new Vector2(){ X = 1, Y = 0 },
			new Vector2(){ X = 0, Y = 1 },
			new Vector2(){ X = 1, Y = 1 },
		};

		internal Texture texture;

		/// <summary>
		/// Dimensión en píxeles de la textura, escalada por el tama±o del texto.
		/// Cambiar provoca un recalculo de la escala
		/// </summary>
		public float TextHeight
		{
			get
			{
				return this.textHeight;
			}
			set
			{
				this.textHeight = value;
				// Width is recomputed from the new height so the text keeps the glyphs' aspect
				// ratio.
				this.CalculateTextScaleFromHeight(value);
			}
		}
		public float TextWidth
		{
			get
			{
				return this.textWidth;
			}
			set
			{
				this.textWidth = value;
				// Height is recomputed from the new width so the text keeps the glyphs' aspect
				// ratio.
				this.CalculateTextScaleFromWidth(value);
			}
		}
		public string Texture
		{
			get
			{
				return this.texture.textureFile;
			}
			set
			{
				// Width and Height are not changed here, so a new texture is stretched over the
				// old size.
				this.texture = TextureFactory.GetTexture(value, false, false, false);
			}
		}

		internal Dictionary<char, CharFont> font;

		/// <summary>
		/// Fuente de texto. Debe seleccionarse antes que el texto.
		/// </summary>
		public Dictionary<char, CharFont> Font
		{
			get
			{
				return this.font;
			}
			set
			{
				this.font = value;
				// Sizes use the current textScale, so the text keeps its scale and its width
				// changes with the content.
				this.RecalcSizes();
				this.CalculateString();
			}
		}

		internal string text;

		/// <summary>
		/// Texto del sprite
		/// </summary>
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
				this.RecalcSizes();
				this.CalculateString();
			}
		}

		private void CalculateTextScaleFromWidth (float Width)
		{
			// Text must already be set; with a font but null text the foreach throws. Every
			// character must exist in the font or the lookup throws.
			if (this.font == null) return;
			float Alto = 0, ancho = 0;

			foreach (char c in this.text)
			{
				// Height is taken from the last character, not the tallest, so all glyphs are
				// assumed equal in height.
				Alto = this.font[c].Height;
				ancho += this.font[c].Width;
			}

			// Example: target width 200 over glyph widths summing 50 gives textScale 4. Empty text
			// keeps the scale it had.
			if (ancho == 0) return;
			this.textScale = Width / ancho;

			this.textHeight = this.textScale * Alto;

			this.CalculateString();
		}

		private void CalculateTextScaleFromHeight (float Alto)
		{
			if (this.font == null) return;

			float Altomax = 0, ancho = 0;

			foreach (char c in this.text)
			{
				// Last glyph height is used as the reference. Example: Alto 32 with glyph height
				// 16 gives textScale 2.
				Altomax = this.font[c].Height;
				ancho += this.font[c].Width;
			}

			// Empty text leaves Altomax 0 and keeps the scale it had.
			if (Altomax == 0) return;
			this.textScale = Alto / Altomax;

			this.textWidth = this.textScale * ancho;

			this.CalculateString();
		}

		private void RecalcSizes ()
		{
			if (this.font == null || this.text == null) return;

			float Alto = 0, ancho = 0;

			foreach (char c in this.text)
			{
				Alto = this.font[c].Height;
				ancho += this.font[c].Width;
			}

			this.textHeight = this.textScale * Alto;
			this.textWidth = this.textScale * ancho;
		}

		internal Vector2[] textVertices;
		internal Vector2[] textUvs;

		/// <summary>
		/// Builds one quad per character in local space, with the origin at the top-left of the
		/// first glyph, advancing by glyph width.
		/// </summary>
		private void CalculateString ()
		{
			if (this.font == null || this.text == null) return;

			List<Vector2> v = new List<Vector2>();
			List<Vector2> uv = new List<Vector2>();

			float left = 0;

			CharFont obj;

			Vector2 v1, v2, v3, v4;
			float s, ss, t, tt;
			Vector2 uv1, uv2, uv3, uv4;

			foreach (char c in this.text)
			{
				obj = this.font[c];

				v1 = new Vector2() { X = left * this.textScale, Y = 0 };
				v2 = new Vector2() { X = (left + obj.Width) * this.textScale, Y = 0 };
				v3 = new Vector2() { X = left * this.textScale, Y = obj.Height * this.textScale };
				v4 = new Vector2() { X = (left + obj.Width) * this.textScale, Y = obj.Height * this.textScale };

				// CharFont.UV packs the left and right U in X and Y, and the top and bottom V in Z
				// and W.
				s = obj.UV.X;
				ss = obj.UV.Y;

				t = obj.UV.Z;
				tt = obj.UV.W;

				uv1 = new Vector2() { X = s, Y = t };
				uv2 = new Vector2() { X = ss, Y = t };
				uv3 = new Vector2() { X = s, Y = tt };
				uv4 = new Vector2() { X = ss, Y = tt };

				v.Add(v1);
				v.Add(v2);
				v.Add(v4);
				v.Add(v3);

				uv.Add(uv1);
				uv.Add(uv2);
				uv.Add(uv4);
				uv.Add(uv3);

				left += obj.Width;
			}

			this.textVertices = v.ToArray();
			this.textUvs = uv.ToArray();

			// Set even for empty text; the sprite then draws nothing.
			this.textMode = true;
		}

		/// <summary>
		/// Calculates a value indicating wether a point is inside the sprite or not.
		/// </summary>
		/// <param name="Point">The absolute world position of the vector.</param>
		/// <returns>Returns a boolean value indicating whether the point is inside the boundaries of the sprite.</returns>
		public bool Contains(ref Vector2 Point)
		{
			// Axis-aligned test on X, Y, Width and Height only; Rotation and text size are
			// ignored, and the edges count as inside.
			if (Point.X > this.X + this.Width) return false;
			if (Point.X < this.X) return false;

			if (Point.Y > this.Y + this.Height) return false;
			if (Point.Y < this.Y) return false;

			return true;
		}

		/// <summary>
		/// Creates a new Sprite object.
		/// </summary>
		/// <param name="Texture">Path to the texture to use.</param>
		public Sprite (string Texture)
		{
			this.texture = TextureFactory.GetTexture(Texture, false, false, false);

			// Sprite size starts as the texture size in pixels, so one world unit maps to one
			// texel until Width or Height are changed.
			Height = this.texture.texHeight;
			Width = this.texture.texWidth;
		}

		/// <summary>
		/// Creates a new Sprite object.
		/// </summary>
		/// <param name="Texture">The texture to use.</param>
		public Sprite(Texture Texture)
		{
			this.texture = Texture;

			this.Height = this.texture.texHeight;
			this.Width = this.texture.texWidth;
		}
	}
}
