using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    /// <summary>
    /// The bitmap font of the pixel plates (name labels, bubbles, door signs): capitals 8 px
    /// tall, digits and the punctuation the plates show, Latin and Cyrillic. Lower case is drawn
    /// with the capitals. Text with any other character can't be drawn, and the plate falls back
    /// to a pill.
    /// </summary>
    public static class PixelFont
    {
        /// <summary>Glyph height in font pixels: rows 0-6 hold the capitals, row 7 descenders.</summary>
        public const int Height = 8;

        const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789БГДЖЗИЙЛПУФЦЧШЩЪЫЬЭЮЯЁ .,:;!?-—+=()[]'\"/«»·←→<>_#%*×";

        // Eight characters per glyph, one per row from the top: the row's pixels as a base-32
        // digit (0-9, a-v), bit 0 the leftmost column. A glyph is as wide as its rightmost lit
        // column; the blank space is 3 wide.
        const string Bits = "699f9990799799706911196079999970f11711f0f1171110691d99e0999f999072222270c888996099535990111111f0"
            + "hrllhhh09bbdd9906999996079971110699995a079975990e1168870v444444099999960hhhhaa40hhhllla0hha4ahh0"
            + "hha44440f84621f069db996023222270698421f078868870ca9f8880f178896061179960f844222069969960699e8860"
            + "f1179970f1111110caaaahvhlle4ell07886887099ddbb90609db990eaaaaa90f9999990999e88704ellle40999999vg"
            + "999e8880llllllv0llllllvg322eiie0hhhnppn011179970698e89609llnll90e99ea99090f171f00000000000000010"
            + "000000210010010000200210111110106984202000070000000v00000027200000707000211111201222221031111130"
            + "3222223011000000550000008846211000a5a000005a500000010000002v2000008v800004212400012421000000000f"
            + "aavavaa0h9842ih00level0000525000";

        // Cyrillic capitals drawn with the Latin glyph of the same shape.
        const string Alike = "АВЕКМНОРСТХ", AlikeLatin = "ABEKMHOPCTX";

        static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

        static int Glyph(char c)
        {
            c = char.ToUpperInvariant(c);
            int a = Alike.IndexOf(c);
            return Chars.IndexOf(a >= 0 ? AlikeLatin[a] : c);
        }

        static int Row(int glyph, int y)
        {
            char c = Bits[glyph * Height + y];
            return c <= '9' ? c - '0' : c - 'a' + 10;
        }

        static int GlyphWidth(int glyph)
        {
            int lit = 0, w = 0;
            for (int y = 0; y < Height; y++) lit |= Row(glyph, y);
            while (lit >> w != 0) w++;
            return w == 0 ? 3 : w;
        }

        /// <summary>True if every character of text has a glyph.</summary>
        public static bool CanDraw(string text)
        {
            foreach (char c in text)
                if (Glyph(c) < 0) return false;
            return true;
        }

        /// <summary>Width of text in font pixels, with 1 px between glyphs.</summary>
        public static int Width(string text)
        {
            int w = 0;
            foreach (char c in text) w += GlyphWidth(Glyph(c)) + 1;
            return Mathf.Max(0, w - 1);
        }

        /// <summary>The text in white ink on transparent, Width x Height (at least 1 px wide), cached per text.</summary>
        public static Texture2D Texture(string text)
        {
            if (Cache.TryGetValue(text, out var have) && have != null) return have;
            // Bubbles bring new texts all the time, so the cache is emptied past 256. Plates draw
            // their texture in the same call that fetched it, so destroying the old ones is safe.
            if (Cache.Count > 256)
            {
                foreach (var t in Cache.Values)
                    if (t != null) Object.Destroy(t);
                Cache.Clear();
            }
            var g = new PixelGrid(Mathf.Max(1, Width(text)), Height);
            var ink = new Color32(255, 255, 255, 255);
            int x = 0;
            foreach (char c in text)
            {
                int glyph = Glyph(c), w = GlyphWidth(glyph);
                for (int y = 0; y < Height; y++)
                    for (int i = 0; i < w; i++)
                        if ((Row(glyph, y) >> i & 1) != 0) g.Set(x + i, y, ink);
                x += w + 1;
            }
            return Cache[text] = g.ToTexture();
        }
    }
}
