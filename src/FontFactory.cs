/*
 * Caches glyph tables per font file path: each font is read from XML once, turned into a
 * character-to-CharFont map and kept until unloaded or cleared, and GetFont loads a font on its
 * first request.
 */
using Sce.PlayStation.Core;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LorvaRia {
    public static class FontFactory {
        private static Dictionary<string, Dictionary<char,CharFont>> fonts = new Dictionary<string, Dictionary<char, CharFont>>();
        public static void PreloadFont(string FontFile) {
            if (!fonts.ContainsKey(FontFile)) {
                var xml = new XmlSerializer(typeof(List<CharInfo>));
                List<CharInfo> ff;
                using (var lstream = File.OpenRead(FontFile))
                    ff = (List<CharInfo>)xml.Deserialize(lstream);
                Dictionary<char, CharFont> dc = new Dictionary<char, CharFont>();
                foreach (var item in ff) {
                    // UV packs X1, X2, Y1, Y2 into x, y, z, w in that order, so readers must take
                    // both X bounds from the first two components.
                    CharFont cf = new CharFont{ UV=new Vector4(item.X1,item.X2,item.Y1,item.Y2), Height=item.Height, Width=item.Width};
                    // An empty Character string becomes a space; a repeated character makes Add
                    // throw, so that file is then never added to the cache.
                    dc.Add(item.Character==""?' ':item.Character[0],cf);
                }
                fonts.Add(FontFile, dc);
            }
        }
        public static void UnloadFont(string FontFile) {
            fonts.Remove(FontFile);
        }
        public static Dictionary<char, CharFont> GetFont(string ArchivoFuente) {
            if(!fonts.ContainsKey(ArchivoFuente))PreloadFont(ArchivoFuente);
            return fonts[ArchivoFuente];
        }
        public static void ClearFonts() {
            fonts.Clear();
        }
    }
    public class CharFont {
        public Vector4 UV;
        public float Width;
        public float Height;
    }
}
