using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia {
	/// <summary>
	/// Texture corners of one glyph or named sprite in a sheet, with its size in pixels.
	/// </summary>
	public struct CharInfo {
		public float X1;		// Coordenada de la esquina superior izquierda
		public float X2;		// Coordenada de la esquina superior derecha
		public float Y1;		// Coordenada de la esquina superior izquierda
		public float Y2;		// Coordenada de la esquina inferior derecha
		public float Width;		// Ancho del caracter en pixeles
		public float Height;	// Altura del caracter en pixeles
		public string Character;// Caracter / nombre del sprite
	}

	/// <summary>
	/// Visibility states of an overlay, including the two transitions between hidden and visible.
	/// </summary>
	public enum OverlayStatus { Hidden, Visible, Showing, Hidding };

}
