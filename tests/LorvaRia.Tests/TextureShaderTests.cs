/*
 * Builds small texture files in the temp directory: a PNG written chunk by chunk, and GST files
 * holding a length-prefixed header string, the width, the height and RGBA bytes. The texture tests
 * check how TextureFactory and Texture load, cache and dispose these files. The shader tests load
 * programs through ShaderFactory and read their attribute and uniform lists. They then build
 * ShaderParameters, whose entries are typed by each uniform, and check the values that reach the
 * bound program.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using LorvaRia;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Textures and shaders.</summary>
	public class TextureShaderTests
	{
		const string Touch = "/Application/Content/Textures/touch.png";
		const string Shaders = "/Application/Content/Shaders/";

		static string Png(string Name, int Width, int Height)
		{
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
				z.Write(new byte[(Width * 4 + 1) * Height], 0, (Width * 4 + 1) * Height);
			var header = new MemoryStream();
			var w = new BinaryWriter(header);
			w.Write(BinaryPrimitives.ReverseEndianness(Width));
			w.Write(BinaryPrimitives.ReverseEndianness(Height));
			// The IHDR chunk holds the width and height big-endian, then bit depth 8, colour type
			// 6 (RGBA), and zero for the compression, filter and interlace methods.
			w.Write(new byte[] { 8, 6, 0, 0, 0 });

			string file = Device.Temp(Name);
			using (var f = new BinaryWriter(File.Create(file)))
			{
				f.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
				foreach (var chunk in new Tuple<string, byte[]>[] {
					Tuple.Create("IHDR", header.ToArray()), Tuple.Create("IDAT", pixels.ToArray()), Tuple.Create("IEND", new byte[0]) })
				{
					var body = Encoding.ASCII.GetBytes(chunk.Item1).Concat(chunk.Item2).ToArray();
					// This is a bitwise CRC-32 over the chunk type and data, inverted at the end
					// as PNG specifies. The length written before it counts the data only.
					uint crc = 0xffffffff;
					foreach (byte b in body)
					{
						crc ^= b;
						for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
					}
					f.Write(BinaryPrimitives.ReverseEndianness(chunk.Item2.Length));
					f.Write(body);
					f.Write(BinaryPrimitives.ReverseEndianness(~crc));
				}
			}
			return file;
		}

		static string Gst(string Name, string Header, int Width, int Height)
		{
			string file = Device.Temp(Name);
			using (var f = File.Create(file))
			{
				var w = new BinaryWriter(f);
				// BinaryWriter writes the header as a length-prefixed string, then the width and
				// height as little-endian ints.
				w.Write(Header);
				w.Write(Width);
				w.Write(Height);
				w.Flush();
				var pixels = Enumerable.Repeat((byte)200, Width * Height * 4).ToArray();
				// Only GST10CMP pixel data is deflated, and any other header gets raw bytes. GST99
				// therefore still produces a file, which the loader then rejects.
				if (Header == "GST10CMP")
					using (var z = new Ionic.Zlib.DeflateStream(f, Ionic.Zlib.CompressionMode.Compress))
						z.Write(pixels, 0, pixels.Length);
				else
					f.Write(pixels, 0, pixels.Length);
			}
			return file;
		}

		[Fact]
		public void FactoryCachesPngByFileWithItsSizeAndFilter()
		{
			string png = Png("image.png", 24, 40);
			TextureFactory.DeleteTexture(png);
			var t = TextureFactory.GetTexture(png, false, false, true);
			// The cache is keyed by file, so the second call, with default options, returns the
			// Nearest-filtered texture from the first.
			Assert.Same(t, TextureFactory.GetTexture(png));
			Assert.Equal(24, t.texWidth);
			Assert.Equal(40, t.texHeight);
			Assert.Equal(png, t.TextureFile);
			Assert.Equal(TextureFilterMode.Nearest, t.textureId.MagFilter);

			TextureFactory.DeleteTexture(png);
			// Deleting disposes the cached texture, and the next request loads it anew with the
			// default Linear filter.
			Assert.True(t.textureId.IsDisposed);
			var again = TextureFactory.GetTexture(png);
			Assert.NotSame(t, again);
			Assert.Equal(TextureFilterMode.Linear, again.textureId.MagFilter);
			Assert.Throws<FileNotFoundException>(() => TextureFactory.GetTexture("/Application/Content/Textures/none.png"));

			TextureFactory.Clear();
			Assert.True(again.textureId.IsDisposed);
		}

		[Fact]
		public void GstTexturesLoadPlainOrCompressedWithWrapBySize()
		{
			var plain = new Texture(Gst("plain.gst", "GST10FLT", 4, 8), false, true, false);
			Assert.Equal(4, plain.texWidth);
			Assert.Equal(8, plain.texHeight);
			Assert.Equal(TextureWrapMode.Repeat, plain.textureId.Wrap);
			// This is half a texel in each direction: 0.5 / 4 = 1/8 across and 0.5 / 8 = 1/16
			// down.
			Assert.Equal(new Vector2(1f / 8, 1f / 16), plain.offsetTexel);

			var packed = new Texture(Gst("packed.gst", "GST10CMP", 3, 2), false, false, true);
			Assert.Equal(3, packed.texWidth);
			Assert.Equal(TextureWrapMode.ClampToEdge, packed.textureId.Wrap);
			Assert.Equal(TextureFilterMode.Nearest, packed.textureId.MinFilter);

			// The low resolution set is taken where it exists.
			string both = Gst("both.gst", "GST10FLT", 8, 8);
			Gst("both-lo.gst", "GST10CMP", 2, 2);
			// The 8-wide main file would give 8, so a width of 2 shows the -lo file was read.
			Assert.Equal(2, new Texture(both, false, false, false).texWidth);

			Assert.Throws<InvalidOperationException>(() => new Texture(Gst("bad.gst", "GST99", 1, 1), false, false, false));
		}

		[Fact]
		public void SetDataChoosesWrapFromTheTextureSize()
		{
			var t = new Texture(Gst("data.gst", "GST10FLT", 3, 4), false, false, false);
			t.SetData(new byte[16 * 4], 4, 4);
			// The 3-by-4 texture keeps ClampToEdge even though the uploaded data is 4 by 4.
			Assert.Equal(TextureWrapMode.ClampToEdge, t.textureId.Wrap);
		}

		[Fact]
		public void ShadersAreCachedAndListTheirAttributesAndUniforms()
		{
			var sprite = ShaderFactory.GetShader(Shaders + "SpriteShader.cgx", Shaders + "SpriteShader.cgx");
			Assert.Same(sprite, ShaderFactory.GetShader(Shaders + "SpriteShader.cgx", Shaders + "SpriteShader.cgx"));
			Assert.Equal(new string[] { "position", "uv" }, sprite.attributes.Select(a => a.AttributeName));
			Assert.Equal(new string[] { "viewProj", "colortexture", "color" }, sprite.uniforms.Select(u => u.UniformName));
			Assert.Equal(new ShaderUniformType[] { ShaderUniformType.FloatMatrix4, ShaderUniformType.Sampler2D, ShaderUniformType.FloatVector4 },
				sprite.uniforms.Select(u => u.UniformType));

			var odd = ShaderFactory.GetShader(Shaders + "BasicShader.cgx", Shaders + "PassThruShader.cgx");
			ShaderFactory.DestroyShader(Shaders + "BasicShader.cgx", Shaders + "PassThruShader.cgx");
			// A pair of two different files is cached like any other. Destroying it disposes its
			// program, so the next request builds a new one.
			Assert.True(odd.prog.IsDisposed);
			Assert.NotSame(odd, ShaderFactory.GetShader(Shaders + "BasicShader.cgx", Shaders + "PassThruShader.cgx"));
		}

		[Fact]
		public void ParametersAreTypedByUniformAndUploadedToTheBoundProgram()
		{
			var context = Device.Context();
			var gauss = ShaderFactory.GetShader(Shaders + "GaussianShader.cgx", Shaders + "GaussianShader.cgx");
			var parameters = new ShaderParameters(gauss);
			Assert.IsType<TextureShaderParameter>(parameters["colortexture"]);
			// Array uniforms become array parameters with five entries each here, and asking for
			// the wrong type throws.
			Assert.Equal(5, parameters["offsets"].Cast<Vector2[]>().Value.Length);
			Assert.Equal(5, parameters["weights"].Cast<float[]>().Value.Length);
			Assert.Throws<InvalidCastException>(() => parameters["weights"].Cast<float>());

			var lm = new ShaderParameters(ShaderFactory.GetShader(Shaders + "BasicShaderLM.cgx", Shaders + "BasicShaderLM.cgx"));
			Assert.Equal(0, ((TextureShaderParameter)lm["colortexture"]).TextureIndex);
			// The samplers get texture indices colortexture 0 and lightMap 1.
			Assert.Equal(1, ((TextureShaderParameter)lm["lightMap"]).TextureIndex);

			// The program is enabled first because SetParameters uploads to whichever program the
			// context has bound.
			gauss.Enable(context);
			parameters["colortexture"].Cast<Texture>().Value = TextureFactory.GetTexture(Touch);
			// Value returns the parameter's own array, so writing one element changes what is
			// uploaded.
			parameters["weights"].Cast<float[]>().Value[2] = 0.5f;
			parameters.SetParameters(context);
			Assert.Equal(0.5f, ((float[])Device.Uploaded(context, "weights"))[2]);
			Assert.Same(gauss.prog, context.GetShaderProgram());

			// A uniform of a type with no parameter kind is passed over; the others still upload.
			File.WriteAllText(Device.Temp("turn.vcg"), "uniform float3x3 turn;\nuniform float scale;\n");
			File.WriteAllText(Device.Temp("turn.fcg"), "");
			var turn = ShaderFactory.GetShader(Device.Temp("turn.cgx"), Device.Temp("turn.cgx"));
			var turnParameters = new ShaderParameters(turn);
			turn.Enable(context);
			turnParameters["scale"].Cast<float>().Value = 3;
			turnParameters.SetParameters(context);
			Assert.Equal(3f, Device.Uploaded(context, "scale"));
		}
	}
}
