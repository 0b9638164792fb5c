/*
 * Reads a texture-atlas XML file, loads its image through TextureFactory, and turns each
 * subtexture entry into a pixel size and four UV corners keyed by name. SetTile copies one entry
 * onto a sprite, and ToCharFont repackages all entries as per-character font metrics.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using System.Xml;
using System.IO;

namespace LorvaRia
{
	public class TileSheet
	{
		internal Texture textureId;

		Dictionary<string, TileInfo> tiles = new Dictionary<string, TileInfo>();

		public TileSheet(string SheetFile)
		{
			var doc = new XmlDocument();
			doc.Load(SheetFile);

			// Exactly two top-level nodes are accepted and the second must be the atlas element;
			// anything else throws.
			if (doc.ChildNodes.Count != 2)
				throw new DataMisalignedException();

			var mainNode = doc.ChildNodes[1];
			if (mainNode.Name.ToLower() != "textureatlas")
				throw new DataMisalignedException();

			// Load texture
			textureId = TextureFactory.GetTexture("/Application/Content/Textures/" + mainNode.Attributes["imagePath"].Value, false, false, true);

			// Get texture info
			float texW = textureId.texWidth;
			float texH = textureId.texHeight;

			// Get meta tiles information
			foreach (XmlNode n in mainNode.ChildNodes)
			{
				if (n.Name.ToLower() != "subtexture")
					continue;

				// float.Parse follows the current culture's number format.
				var tileX = float.Parse(n.Attributes["x"].Value);
				var tileY = float.Parse(n.Attributes["y"].Value);
				var tileW = float.Parse(n.Attributes["width"].Value);
				var tileH = float.Parse(n.Attributes["height"].Value);

				// For example, x 64 and width 32 in a 256-wide texture give u from 0.25 to 0.375.
				var uvX = tileX / texW;
				var uvWx = (tileX + tileW) / texW;

				var uvY = tileY / texH;
				var uvWy = (tileY + tileH) / texH;

				var tileInfo = new TileInfo();
				tileInfo.Width = tileW;
				tileInfo.Height = tileH;
				// The corners go top-left, top-right, bottom-left, bottom-right; SetTile and
				// ToCharFont rely on that order.
				tileInfo.Uv = new Vector2[]
				{
					new Vector2() { X = uvX, Y = uvY},
					new Vector2() { X = uvWx, Y = uvY },
					new Vector2() { X = uvX, Y = uvWy },
					new Vector2() { X = uvWx, Y = uvWy }
				};

				// Get full name
				var texName = n.Attributes["name"].Value;
				// Names containing a dot lose their extension, so "coin.png" becomes "coin"; a
				// repeated name makes Add throw.
				if (texName.IndexOf(".") != -1)
					texName = Path.GetFileNameWithoutExtension(texName);

				tiles.Add(texName, tileInfo);
			}
		}

		public void SetTile(string TileName, Sprite SpriteToSet, bool StayOnGround = false, bool PreserveSize = false)
		{
			// An unknown name throws KeyNotFoundException.
			var t = tiles[TileName];

			if (StayOnGround && !PreserveSize)
			{
				// Hack: Stay on ground (middle Y)
				var delta = SpriteToSet.Height - t.Height;
				// Keeps Y + Height unchanged across the resize; for example, a height going from
				// 64 to 48 moves Y by 16.
				SpriteToSet.Y += delta;
			}

			if (!PreserveSize)
			{
				// Set sprite size
				SpriteToSet.Width = t.Width;
				SpriteToSet.Height = t.Height;
			}

			// Set sprite UV
			SpriteToSet.UV[0] = t.Uv[0];
			SpriteToSet.UV[1] = t.Uv[1];
			SpriteToSet.UV[2] = t.Uv[2];
			SpriteToSet.UV[3] = t.Uv[3];
		}

		public Dictionary<char, CharFont> ToCharFont()
		{
			var dic = new Dictionary<char, CharFont>();
			foreach (var s in tiles)
			{
				var font = new CharFont() 
				{ 
					UV = new Vector4(s.Value.Uv[0].X, s.Value.Uv[1].X, s.Value.Uv[0].Y, s.Value.Uv[2].Y),
					Height = (int)s.Value.Height,
					Width = (int)s.Value.Width
				};

				// The key is the tile name's first character, so two names starting with the same
				// character make Add throw.
				dic.Add(s.Key[0], font);
			}

			return dic;
		}
	}

	public class TileInfo
	{
		public float Width;
		public float Height;

		public Vector2[] Uv;
	}
}
