// Stands in for the device SDK (Sce.PlayStation.Core.Graphics): a plain graphics device that
// draws nothing. It keeps the state the game reads back, and like the device it refuses to draw
// with a buffer, texture or program after its Dispose.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Sce.PlayStation.Core.Graphics
{
	public enum EnableMode { Blend, CullFace, DepthTest, PolygonOffsetFill, StencilTest }
	[Flags]
	public enum ClearMask { Color = 1, Depth = 2, Stencil = 4, ColorDepth = 3, ColorDepthStencil = 7 }
	public enum DepthFuncMode { Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
	public enum CullFaceMode { None, Front, Back, FrontAndBack }
	public enum CullFaceDirection { Cw, Ccw }
	public enum BlendFuncMode { Add, Subtract, ReverseSubtract }
	public enum BlendFuncFactor { Zero, One, SrcColor, OneMinusSrcColor, SrcAlpha, OneMinusSrcAlpha, DstColor, OneMinusDstColor, DstAlpha, OneMinusDstAlpha }
	public enum StencilFuncMode { Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
	public enum StencilOpMode { Keep, Zero, Replace, Invert, Incr, Decr }
	public enum DrawMode { Points, Lines, LineStrip, Triangles, TriangleStrip, TriangleFan }
	public enum VertexFormat { Float, Float2, Float3, Float4 }
	public enum PixelFormat { Rgba, Depth16 }
	public enum PixelBufferOption { None, Renderable }
	public enum TextureFilterMode { Nearest, Linear, Disabled }
	public enum TextureWrapMode { ClampToEdge, Repeat }
	public enum ShaderAttributeType { Float, FloatVector2, FloatVector3, FloatVector4 }
	public enum ShaderUniformType { Float, FloatVector2, FloatVector3, FloatVector4, FloatMatrix3, FloatMatrix4, Int, Sampler2D }

	public struct DepthFunc
	{
		public DepthFuncMode Mode;
		public bool WriteMask;
	}

	public struct PolygonOffset
	{
		public float Factor;
		public float Units;
	}

	/// <summary>What can be disposed and is then refused for drawing.</summary>
	public abstract class GraphicsResource : IDisposable
	{
		public bool IsDisposed;

		/// <summary>
		/// Only marks the resource, unlike the device, which frees its memory; later draws with it
		/// throw ObjectDisposedException through CheckAlive.
		/// </summary>
		public void Dispose()
		{
			IsDisposed = true;
		}

		internal void CheckAlive()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
		}
	}

	public class FrameBuffer : GraphicsResource
	{
		public int Width = 960, Height = 544;

		/// <summary>
		/// Keeps no target, unlike the device, which renders into the given texture, so Width and
		/// Height stay 960 by 544.
		/// </summary>
		public void SetColorTarget(Texture2D Texture, int Level)
		{
		}

		public void SetDepthTarget(DepthBuffer Buffer)
		{
		}
	}

	public class DepthBuffer : GraphicsResource
	{
		public DepthBuffer(int Width, int Height, PixelFormat Format)
		{
		}
	}

	public class Texture2D : GraphicsResource
	{
		public int Width, Height;
		public TextureFilterMode MagFilter = TextureFilterMode.Linear, MinFilter = TextureFilterMode.Linear, MipmapFilter = TextureFilterMode.Disabled;
		public TextureWrapMode Wrap = TextureWrapMode.Repeat;

		/// <summary>Reads the size from the image file; a missing file throws FileNotFoundException.</summary>
		public Texture2D(string FileName, bool Mipmap)
		{
			using (var f = File.OpenRead(FileName))
			{
				var info = StbImageSharp.ImageInfo.FromStream(f).Value;
				Width = info.Width;
				Height = info.Height;
			}
		}

		public Texture2D(int Width, int Height, bool Mipmap, PixelFormat Format, PixelBufferOption Option = PixelBufferOption.None)
		{
			this.Width = Width;
			this.Height = Height;
		}

		public void SetFilter(TextureFilterMode Mag, TextureFilterMode Min, TextureFilterMode Mipmap)
		{
			MagFilter = Mag;
			MinFilter = Min;
			MipmapFilter = Mipmap;
		}

		public void SetFilter(TextureFilterMode Mode)
		{
			SetFilter(Mode, Mode, MipmapFilter);
		}

		public void SetWrap(TextureWrapMode Mode)
		{
			Wrap = Mode;
		}

		/// <summary>
		/// Drops the pixels, where the device uploads them into the texture.
		/// </summary>
		public void SetPixels(int Level, Array Pixels)
		{
		}

		public void SetPixels(int Level, Array Pixels, int X, int Y, int Width, int Height)
		{
		}
	}

	public class VertexBuffer : GraphicsResource
	{
		public int VertexCount;

		public VertexBuffer(int VertexCount, params VertexFormat[] Formats) : this(VertexCount, 0, Formats)
		{
		}

		public VertexBuffer(int VertexCount, int IndexCount, params VertexFormat[] Formats)
		{
			this.VertexCount = VertexCount;
		}

		public void SetIndices(ushort[] Indices)
		{
		}

		/// <summary>
		/// Ignores the data, which the device copies into the stream; only VertexCount is kept.
		/// </summary>
		public void SetVertices(int Stream, Array Vertices, int To, int From, int Count)
		{
		}
	}

	/// <summary>
	/// On the device NAME.cgx is built from the Cg sources NAME.vcg and NAME.fcg. This stand-in
	/// reads those sources: the attributes are the vertex program's `in` parameters, the uniforms
	/// every `uniform TYPE NAME` or `uniform TYPE NAME[N]`, vertex stage first.
	/// </summary>
	public class ShaderProgram : GraphicsResource
	{
		List<string> attributeNames = new List<string>();
		List<ShaderAttributeType> attributeTypes = new List<ShaderAttributeType>();
		List<string> uniformNames = new List<string>();
		List<ShaderUniformType> uniformTypes = new List<ShaderUniformType>();
		List<int> uniformSizes = new List<int>();
		/// <summary>The last value uploaded to each uniform.</summary>
		public object[] UniformValues;

		public ShaderProgram(string VertexFile, string FragmentFile)
		{
			string vertex = File.ReadAllText(Path.ChangeExtension(VertexFile, ".vcg"));
			string fragment = File.ReadAllText(Path.ChangeExtension(FragmentFile, ".fcg"));

			foreach (Match m in Regex.Matches(vertex, @"\b(float[234]?)\s+in\s+(\w+)"))
			{
				attributeNames.Add(m.Groups[2].Value);
				attributeTypes.Add(AttributeType(m.Groups[1].Value));
			}
			foreach (string source in new string[] { vertex, fragment })
				foreach (Match m in Regex.Matches(source, @"\buniform\s+(\w+)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?"))
				{
					if (uniformNames.Contains(m.Groups[2].Value)) continue;
					uniformNames.Add(m.Groups[2].Value);
					uniformTypes.Add(UniformType(m.Groups[1].Value));
					uniformSizes.Add(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 1);
				}
			UniformValues = new object[uniformNames.Count];
			SamplerCount = uniformTypes.FindAll(t => t == ShaderUniformType.Sampler2D).Count;
		}

		static ShaderAttributeType AttributeType(string Type)
		{
			switch (Type)
			{
				case "float": return ShaderAttributeType.Float;
				case "float2": return ShaderAttributeType.FloatVector2;
				case "float3": return ShaderAttributeType.FloatVector3;
				default: return ShaderAttributeType.FloatVector4;
			}
		}

		static ShaderUniformType UniformType(string Type)
		{
			switch (Type)
			{
				case "float": return ShaderUniformType.Float;
				case "float2": return ShaderUniformType.FloatVector2;
				case "float3": return ShaderUniformType.FloatVector3;
				case "float4": return ShaderUniformType.FloatVector4;
				case "float3x3": return ShaderUniformType.FloatMatrix3;
				case "float4x4": return ShaderUniformType.FloatMatrix4;
				case "int": return ShaderUniformType.Int;
				case "sampler2D": return ShaderUniformType.Sampler2D;
				default: throw new NotSupportedException("uniform type " + Type);
			}
		}

		public int AttributeCount { get { return attributeNames.Count; } }
		public int UniformCount { get { return uniformNames.Count; } }
		public string GetAttributeName(int Index) { return attributeNames[Index]; }
		public ShaderAttributeType GetAttributeType(int Index) { return attributeTypes[Index]; }
		public string GetUniformName(int Index) { return uniformNames[Index]; }
		public ShaderUniformType GetUniformType(int Index) { return uniformTypes[Index]; }
		public int GetUniformSize(int Index) { return uniformSizes[Index]; }

		internal int SamplerCount;

		public void SetAttributeStream(int Index, int Stream)
		{
		}

		public void SetUniformValue(int Index, int Value) { UniformValues[Index] = Value; }
		public void SetUniformValue(int Index, float Value) { UniformValues[Index] = Value; }
		public void SetUniformValue(int Index, int[] Value) { UniformValues[Index] = Value.Clone(); }
		public void SetUniformValue(int Index, float[] Value) { UniformValues[Index] = Value.Clone(); }
		public void SetUniformValue(int Index, ref Vector2 Value) { UniformValues[Index] = Value; }
		public void SetUniformValue(int Index, ref Vector3 Value) { UniformValues[Index] = Value; }
		public void SetUniformValue(int Index, ref Vector4 Value) { UniformValues[Index] = Value; }
		public void SetUniformValue(int Index, ref Matrix4 Value) { UniformValues[Index] = Value; }

		public void SetUniformValue(int Index, Array Value, int To, int From, int Count)
		{
			Array copy = Array.CreateInstance(Value.GetType().GetElementType(), Count);
			Array.Copy(Value, From, copy, 0, Count);
			UniformValues[Index] = copy;
		}
	}

	/// <summary>
	/// The device's graphics context, drawing nothing. It keeps the program, depth function,
	/// polygon offset, frame buffer, vertex buffer and textures it is given.
	/// </summary>
	public class GraphicsContext : IDisposable
	{
		public FrameBuffer Screen = new FrameBuffer();
		FrameBuffer frameBuffer;
		ShaderProgram program;
		VertexBuffer vertexBuffer;
		Texture2D[] textures = new Texture2D[8];
		DepthFunc depthFunc = new DepthFunc() { Mode = DepthFuncMode.Less, WriteMask = true };
		PolygonOffset polygonOffset;
		List<FrameBuffer> draws = new List<FrameBuffer>();
		/// <summary>The frame buffer of each draw call of the last frame shown.</summary>
		public List<FrameBuffer> LastFrame = new List<FrameBuffer>();
		/// <summary>The last stencil function set.</summary>
		public StencilFuncMode StencilMode = StencilFuncMode.Always;

		public GraphicsContext()
		{
			frameBuffer = Screen;
		}

		public FrameBuffer GetFrameBuffer() { return frameBuffer; }
		public void SetFrameBuffer(FrameBuffer Buffer) { frameBuffer = Buffer == null ? Screen : Buffer; }

		public ShaderProgram GetShaderProgram() { return program; }
		public void SetShaderProgram(ShaderProgram Program) { program = Program; }

		public DepthFunc GetDepthFunc() { return depthFunc; }
		public void SetDepthFunc(DepthFunc Func) { depthFunc = Func; }
		public void SetDepthFunc(DepthFuncMode Mode, bool WriteMask)
		{
			depthFunc = new DepthFunc() { Mode = Mode, WriteMask = WriteMask };
		}

		public PolygonOffset GetPolygonOffset() { return polygonOffset; }
		public void SetPolygonOffset(PolygonOffset Offset) { polygonOffset = Offset; }
		public void SetPolygonOffset(float Factor, float Units)
		{
			polygonOffset = new PolygonOffset() { Factor = Factor, Units = Units };
		}

		public void SetVertexBuffer(int Index, VertexBuffer Buffer) { vertexBuffer = Buffer; }
		public void SetTexture(int Index, Texture2D Texture) { textures[Index] = Texture; }

		/// <summary>
		/// Draws nothing, unlike the device. It only checks that the program, the vertex buffer and
		/// the first SamplerCount texture units are alive, then records the current frame buffer
		/// for LastFrame.
		/// </summary>
		public void DrawArrays(DrawMode Mode, int First, int Count)
		{
			program.CheckAlive();
			vertexBuffer.CheckAlive();
			for (int i = 0; i < program.SamplerCount; i++)
				textures[i].CheckAlive();
			draws.Add(frameBuffer);
		}

		/// <summary>
		/// Blend, depth, cull and stencil switches are not kept, unlike on the device, where they
		/// change what is drawn.
		/// </summary>
		public void Enable(EnableMode Mode) { }
		public void Disable(EnableMode Mode) { }
		/// <summary>
		/// Clears nothing, where the device fills the masked buffers with the clear values.
		/// </summary>
		public void Clear(ClearMask Mask) { }
		public void SetClearColor(Vector4 Color) { }
		public void SetClearDepth(float Depth) { }
		public void SetClearStencil(int Stencil) { }
		public void SetViewport(int X, int Y, int Width, int Height) { }
		public void SetCullFace(CullFaceMode Mode, CullFaceDirection Direction) { }
		public void SetBlendFunc(BlendFuncMode Mode, BlendFuncFactor Source, BlendFuncFactor Destination) { }
		public void SetStencilFunc(StencilFuncMode Mode, int Reference, int CompareMask, int WriteMask) { StencilMode = Mode; }
		public void SetStencilOp(StencilOpMode Fail, StencilOpMode DepthFail, StencilOpMode Pass) { }
		/// <summary>
		/// Shows nothing, unlike the device, which presents the frame; it only moves this frame's
		/// recorded draws to LastFrame and starts a new list.
		/// </summary>
		public void SwapBuffers()
		{
			LastFrame = draws;
			draws = new List<FrameBuffer>();
		}
		public void Dispose() { }
	}
}
