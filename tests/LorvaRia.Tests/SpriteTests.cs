/*
 * Tests SpriteBatch by counting draw calls after EndDraw and by reading its private vertices and
 * uvs arrays. It also checks TileSheet lookups from atlas XML, and how a Sprite lays out text from
 * a glyph font. A batch breaks into a new draw when the texture, colour or blend changes or its
 * buffer fills. Fonts come either from a tile sheet through ToCharFont or from a serialised
 * CharInfo list in a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LorvaRia;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Sprite batches, tile sheets and bitmap text.</summary>
	public class SpriteTests
	{
		const string Touch = "/Application/Content/Textures/touch.png";
		const string Intro = "/Application/Content/Textures/intro.png";
		GraphicsContext context = Device.Context();

		[Fact]
		public void BatchFlushesWhenTextureColourOrBlendChange()
		{
			var batch = new SpriteBatch(8, 960, 544);
			var plain = new Sprite(Touch);
			var other = new Sprite(Intro);
			var red = new Sprite(Touch) { Color = new Vector4(1, 0, 0, 1) };
			var glow = new Sprite(Touch) { Additive = true };
			batch.BeginDraw(context);
			batch.DrawSprite(plain, context);
			batch.DrawSprite(plain, new Vector2(10, 10), context);
			batch.DrawSprite(other, context);
			batch.DrawSprite(red, context);
			batch.DrawSprite(glow, context);
			batch.DrawSprite(new Sprite(Touch) { Visible = false }, context);
			batch.EndDraw(context);

			// Of the six requests, the offset plain sprite joins the first draw. The new texture,
			// the colour and the additive blend each start a draw, and the invisible sprite adds
			// nothing, for 4 in all.
			Assert.Equal(4, Device.Draws(context).Count);
		}

		[Fact]
		public void BatchFlushesWhenFull()
		{
			var batch = new SpriteBatch(2, 960, 544);
			var plain = new Sprite(Touch);
			batch.BeginDraw(context);
			for (int i = 0; i < 5; i++)
				batch.DrawSprite(plain, context);
			batch.EndDraw(context);
			Assert.Equal(3, Device.Draws(context).Count);
		}

		[Fact]
		public void RotatedAndOffsetSpritesTurnAboutTheirCentre()
		{
			var batch = new SpriteBatch(4, 960, 544);
			var s = new Sprite(Touch) { X = 10, Y = 20, Width = 100, Height = 50, Rotation = (float)Math.PI / 2 };
			s.UV[3] = new Vector2(0.5f, 0.5f);
			batch.BeginDraw(context);
			batch.DrawSprite(s, new Vector2(5, 5), context);
			var vertices = Device.Field<Vector3[]>(batch, "vertices");
			var uvs = Device.Field<Vector2[]>(batch, "uvs");
			// The corner (-50, -25) from the centre (60, 45) turns to (25, -50).
			Device.Near(new Vector3(90, 0, 0), vertices[0]);
			Device.Near(new Vector3(40, 100, 0), vertices[2]);
			Assert.Equal(new Vector2(0.5f, 0.5f), uvs[2]);

			s.Rotation = 0;
			batch.DrawSprite(s, context);
			// The second sprite fills slots 4 to 7. Without rotation or offset, its third corner
			// is (X + Width, Y + Height).
			Device.Near(new Vector3(110, 70, 0), vertices[6]);
			batch.EndDraw(context);
		}

		[Fact]
		public void TextLongerThanTheBatchIsDrawnInSeveralCalls()
		{
			var digits = new TileSheet("/Application/Content/Tiles/fuentenumeros.xml");
			var batch = new SpriteBatch(2, 960, 544);
			var text = new Sprite(digits.textureId) { Font = digits.ToCharFont(), Text = "12345", X = 100 };
			batch.BeginDraw(context);
			batch.DrawSprite(text, context);
			batch.EndDraw(context);
			// Five glyphs through a two-quad batch take 2 + 2 + 1 draws.
			Assert.Equal(3, Device.Draws(context).Count);
		}

		[Fact]
		public void ClearDisposesEveryBatch()
		{
			var batch = new SpriteBatch(2, 960, 544);
			SpriteBatch.Clear();
			batch.BeginDraw(context);
			batch.DrawSprite(new Sprite(Touch), context);
			// Drawing one sprite below capacity still works, and EndDraw is where the disposal
			// shows.
			Assert.Throws<ObjectDisposedException>(() => batch.EndDraw(context));
		}

		[Fact]
		public void TileSheetSetsSizeAndUvsByName()
		{
			var sheet = new TileSheet("/Application/Content/Tiles/jugador.xml");
			var s = new Sprite(sheet.textureId);
			sheet.SetTile("p1_jump", s);
			Assert.Equal(66, s.Width);
			Assert.Equal(92, s.Height);
			// p1_jump spans x 66 to 132 of the 396-wide sheet, so U runs from 66/396 to 132/396,
			// and V from 0 to 1.
			Assert.Equal(new Vector2(66f / 396, 0), s.UV[0]);
			Assert.Equal(new Vector2(132f / 396, 1), s.UV[3]);

			s.Height = 100;
			s.Y = 0;
			sheet.SetTile("p1_stand", s, true, false);
			Assert.Equal(8, s.Y);
			s.Width = 10;
			sheet.SetTile("p1_fall", s, false, true);
			// With these flags, the width set just before is kept while the UVs switch to p1_fall,
			// whose U starts at 132/396.
			Assert.Equal(10, s.Width);
			Assert.Equal(new Vector2(132f / 396, 0), s.UV[0]);

			Assert.Throws<KeyNotFoundException>(() => sheet.SetTile("p2_stand", s));
			string bad = Device.Temp("bad.xml");
			File.WriteAllText(bad, "<?xml version=\"1.0\"?><Atlas/>");
			Assert.Throws<DataMisalignedException>(() => new TileSheet(bad));
		}

		[Fact]
		public void SheetBecomesAGlyphFont()
		{
			var font = new TileSheet("/Application/Content/Tiles/fuentenumeros.xml").ToCharFont();
			Assert.Equal(10, font.Count);
			// UV holds left U, right U, top V and bottom V, as the corner checks in
			// GlyphCornersReachTheBatchInPerimeterOrder confirm.
			Assert.Equal(new Vector4(0.1f, 0.2f, 0, 1), font['1'].UV);
			Assert.Equal(36, font['1'].Width);
			Assert.Equal(50, font['1'].Height);
		}

		static string FontFile()
		{
			string file = Device.Temp("font.xml");
			using (var f = File.Create(file))
				new XmlSerializer(typeof(List<CharInfo>)).Serialize(f, new List<CharInfo>() {
					new CharInfo() { Character = "A", X1 = 0, X2 = 0.5f, Y1 = 0, Y2 = 1, Width = 10, Height = 20 },
					new CharInfo() { Character = "", X1 = 0.5f, X2 = 1, Y1 = 0, Y2 = 1, Width = 5, Height = 20 } });
			return file;
		}

		[Fact]
		public void FontFileLaysOutOneQuadPerGlyphAndRescales()
		{
			string file = FontFile();
			// Drops any cached font under this path, so the file just written is the one loaded.
			FontFactory.UnloadFont(file);
			var font = FontFactory.GetFont(file);
			Assert.Same(font, FontFactory.GetFont(file));
			Assert.Equal(10, font['A'].Width);
			Assert.Equal(20, font['A'].Height);

			var text = new Sprite(Touch) { Font = font, Text = "A A" };
			// Three characters give four corners each. The middle quad ends at x 15, and the line
			// is 10 + 5 + 10 = 25 wide.
			Assert.Equal(12, text.textVertices.Length);
			Assert.Equal(25, text.TextWidth);
			Assert.Equal(new Vector2(15, 20), text.textVertices[6]);
			Assert.Equal(new Vector2(0.5f, 1), text.textUvs[2]);

			// Doubling the width doubles the scale, so height 20 becomes 40 and (15, 20) becomes
			// (30, 40). Height 10 then halves the original scale, giving a width of 12.5. New text
			// keeps that 0.5 scale: two A's of 5 each make 10.
			text.TextWidth = 50;
			Assert.Equal(40, text.TextHeight);
			Assert.Equal(new Vector2(30, 40), text.textVertices[6]);
			text.TextHeight = 10;
			Assert.Equal(12.5f, text.TextWidth);
			text.Text = "AA";
			Assert.Equal(10, text.TextWidth);
		}

		[Fact]
		public void GlyphCornersReachTheBatchInPerimeterOrder()
		{
			var digits = new TileSheet("/Application/Content/Tiles/fuentenumeros.xml");
			var batch = new SpriteBatch(4, 960, 544);
			var text = new Sprite(digits.textureId) { Font = digits.ToCharFont(), Text = "1", X = 124, Y = 60 };
			var vertices = Device.Field<Vector3[]>(batch, "vertices");
			var uvs = Device.Field<Vector2[]>(batch, "uvs");
			batch.BeginDraw(context);
			batch.DrawSprite(text, context);
			batch.DrawSprite(text, new Vector2(0, 100), context);
			foreach (int j in new int[] { 0, 4 })
			{
				float y = j == 0 ? 60 : 160;
				// Corners go top left, top right, bottom right, bottom left, for a '1' that is 36
				// by 50. The second draw sits 100 lower.
				Assert.Equal(new Vector3(124, y, 0), vertices[j]);
				Assert.Equal(new Vector3(160, y, 0), vertices[j + 1]);
				Assert.Equal(new Vector3(160, y + 50, 0), vertices[j + 2]);
				Assert.Equal(new Vector3(124, y + 50, 0), vertices[j + 3]);
				Assert.Equal(new Vector2(0.2f, 1), uvs[j + 2]);
				Assert.Equal(new Vector2(0.1f, 1), uvs[j + 3]);
			}
			batch.EndDraw(context);
		}

		[Fact]
		public void MissingFontFileThrowsAndCachesNothing()
		{
			string missing = Device.Temp("missing.xml");
			Assert.ThrowsAny<IOException>(() => FontFactory.GetFont(missing));
			Assert.ThrowsAny<IOException>(() => FontFactory.PreloadFont(missing));
		}
	}
}
