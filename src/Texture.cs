/*
 * Loads images into GPU textures and caches them by file name. TextureFactory returns a cached
 * Texture or creates one, and can dispose textures one at a time or all together. Texture chooses
 * a loader by file extension. PNG files go to the platform decoder. A .gst file is read as a
 * header string, a width, a height and raw RGBA bytes, optionally deflate-compressed and
 * optionally swapped for a -hi or -lo variant. The .gst loader and SetData pick repeat wrapping
 * only for power-of-two sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Ionic.Zlib;

namespace LorvaRia
{
	/// <summary>
	/// Static class for getting cached textures
	/// </summary>
	public static class TextureFactory
	{
		static Dictionary<string, Texture> loadedTextures = new Dictionary<string, Texture>();	// List of all textures

		public static Texture GetTexture(string FileName, bool FlipX = false, bool CreateMipMaps = true, bool FilterNearest = false)
		{
			// The cache key is the file name alone, so a later call with different flags gets back
			// the texture built with the first call's flags.
			if (loadedTextures.ContainsKey(FileName))
			{
				return loadedTextures[FileName];
			}
			else
			{
				Texture newTexture = new Texture(FileName, FlipX, CreateMipMaps, FilterNearest);
				loadedTextures.Add(FileName, newTexture);
				return newTexture;
			}
		}

		public static void Clear()
		{
			// Textures handed out before Clear are disposed by it, so callers holding them must
			// fetch them again.
			foreach (var l in loadedTextures.Values)
				l.Dispose();
			loadedTextures.Clear();
		}

		public static void DeleteTexture(string Texture)
		{
			if (!loadedTextures.ContainsKey(Texture)) return;

			var t = loadedTextures[Texture];
			// The entry is removed before disposal, so the cache never returns a disposed texture.
			loadedTextures.Remove(Texture);
			t.Dispose();
		}
	}

	/// <summary>
	/// Texture bitmap
	/// </summary>
	public sealed class Texture : IDisposable
	{
		/// <summary>
		/// Powers of two from 1 to 2048; larger sizes are treated as non-powers.
		/// </summary>
		public static int[] pots = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048 };
		public static bool UseDoubleTextureSet = true;
		public static bool IsRetina	= false;
		
		internal Texture2D textureId;			// Texture id
		internal string textureFile;			// Texture Asset
		
		internal int texWidth;					// Texture raw Width
		internal int texHeight;					// Texture raw Height
		/// <summary>
		/// Half a texel in UV units; only the .gst loader sets it.
		/// </summary>
		internal Vector2 offsetTexel;			// UV coordinate to correct textel half-step

		public string TextureFile
		{
			get{ return textureFile; }
		}

		/// <summary>
		/// Keeps the GPU texture from being disposed twice.
		/// </summary>
		bool disposed = false;
        // Internal constructor for effects

		internal Texture(RenderTarget Target)
		{
			// Shares the target's Texture2D, so disposing this Texture also disposes that object;
			// textureFile stays null.
			textureId = Target.textureId;
			texWidth		= Target.Width;
			texHeight		= Target.Height;
		}

		public Texture(string TextureFile, bool FlipX, bool CreateMipMaps, bool FilterNearest)
		{
			// The comparison is case-sensitive, so any other extension, ".GST" included, goes to
			// the PNG loader.
			if (Path.GetExtension(TextureFile) == ".gst")
				LoadGST(TextureFile, CreateMipMaps, FilterNearest);
			else
				LoadPNG(TextureFile, FlipX, CreateMipMaps, FilterNearest);
		}

		[Obsolete]
		public Texture(int Width, int Height)
		{
			textureId = new Texture2D(Width, Height, false, PixelFormat.Rgba);
		}

		// Load standard PNG
		void LoadPNG(string TextureFile, bool FlipX, bool CreateMipMaps, bool FilterNearest)
		{
			textureId = new Texture2D(TextureFile, CreateMipMaps);
			textureFile = TextureFile;

			texWidth  = textureId.Width;
			texHeight = textureId.Height;

			// Nearest filtering is used for all three modes, or linear filtering with mipmap
			// filtering disabled.
			if (FilterNearest)
                textureId.SetFilter(TextureFilterMode.Nearest, TextureFilterMode.Nearest, TextureFilterMode.Nearest);
			else
                textureId.SetFilter(TextureFilterMode.Linear, TextureFilterMode.Linear, TextureFilterMode.Disabled);
		}

		// Load GS Texture
		void LoadGST(string TextureFile, bool CreateMipMaps, bool FilterNearest)
		{
			// The .gst path never builds mipmaps, whatever the argument says.
			CreateMipMaps = false;

			string gstFile = "";
			if (UseDoubleTextureSet)
			{
				if (IsRetina)
					gstFile = TextureFile.Substring(0, TextureFile.Length - 4) + "-hi.gst";
				else
					gstFile = TextureFile.Substring(0, TextureFile.Length - 4) + "-lo.gst";

				if (!File.Exists(gstFile))	// If one of the low / hi res textures doesn't exist fallback to the normal one
					gstFile = TextureFile;
			}
			else
				gstFile = TextureFile;

			// Get data
			Stream randomFile = File.OpenRead(gstFile);
			BinaryReader lightReader = new BinaryReader(randomFile);

			// Check header
			string headerText = lightReader.ReadString();
			Stream InputStream;
			if (headerText == "GST10FLT")	// Float GS Texture, uncompressed
				InputStream = randomFile;
			else if (headerText == "GST10CMP")	// Compressed Integer GS Texture
				InputStream = new DeflateStream(randomFile, CompressionMode.Decompress, CompressionLevel.Level6);
			else
			{
				randomFile.Close();
				throw new InvalidOperationException();
			}

			// Get size
			texWidth = lightReader.ReadInt32();
			texHeight = lightReader.ReadInt32();

			// Four bytes per pixel; for example, 256×128 needs 131072 bytes.
			byte[] toBind = new byte[texWidth * texHeight * 4];

			int totalRead = 0;
			while (totalRead < toBind.Length)
			{
				// Read may return fewer bytes than asked, above all from the deflate stream, so
				// the loop continues until the buffer is full or the stream ends; a short file
				// leaves the remaining bytes zero.
				int read = InputStream.Read(toBind, totalRead, toBind.Length - totalRead);
				if (read <= 0)
					break;
				totalRead += read;
			}

			InputStream.Close();
			lightReader.Close();
			randomFile.Close();
			InputStream.Dispose();
			lightReader.Dispose();
			randomFile.Dispose();

			// Set data
			textureId = new Texture2D(texWidth, texHeight, false, PixelFormat.Rgba);
			textureId.SetPixels(0, toBind);

			if (FilterNearest)
                textureId.SetFilter(TextureFilterMode.Nearest, TextureFilterMode.Nearest, TextureFilterMode.Nearest);
			else
                textureId.SetFilter(TextureFilterMode.Linear, TextureFilterMode.Linear, TextureFilterMode.Disabled);

			bool isPowerY = false;
			bool isPowerX = false;

			// Set wrapping
			for (int i = 0; i < pots.Length; i++)
			{
				// For example, 256×100 finds a match for the width but not the height, so the
				// texture gets ClampToEdge.
				if (texHeight == pots[i])
					isPowerY = true;
				if (texWidth == pots[i])
					isPowerX = true;

				if (isPowerY && isPowerX)
					break;
			}

			if (!isPowerY || !isPowerX)
				textureId.SetWrap(TextureWrapMode.ClampToEdge);
			else
				textureId.SetWrap(TextureWrapMode.Repeat);

			toBind = null;
			// For example, a width of 256 gives a half-texel of 1/512.
			offsetTexel = new Vector2(1f / texWidth, 1f / texHeight) / 2f;
			textureFile = TextureFile;
		}

		public void SetData(byte[] Data, int Width, int Height)
		{
			// Writes the region at the origin of level 0; the wrap check below uses the stored
			// texWidth and texHeight, not the Width and Height arguments.
			textureId.SetPixels(0, Data, 0, 0, Width, Height);

			bool isPowerY = false;
			bool isPowerX = false;

			// Set wrapping
			for (int i = 0; i < pots.Length; i++)
			{
				if (texHeight == pots[i])
					isPowerY = true;
				if (texWidth == pots[i])
					isPowerX = true;

				if (isPowerY && isPowerX)
					break;
			}

			if (!isPowerY || !isPowerX)
				textureId.SetWrap(TextureWrapMode.ClampToEdge);
			else
				textureId.SetWrap(TextureWrapMode.Repeat);
		}

		public void Dispose()
		{
			if (disposed) return;

			disposed = true;
			textureId.Dispose();
		}
	}
}
