/*
 * Draws pixel-art textures for trees, rocks and a cottage into a PixelGrid, colouring them from a
 * palette that maps single characters to hex strings, with a fallback hex for any missing
 * character. Each public method builds a cache key from the shape's kind, its numbers and the
 * palette's values, and hands Cached a builder that runs only on a miss. Tree sends kind 1 to
 * Spruce and every other kind to Broadleaf. When the palette's upper colour is bright and nearly
 * grey, crowns are topped with snow and apples are left off. Each builder ends with a rim pass,
 * then an outline, then conversion to a texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    /// <summary>Pixel art for the garden's bigger features,
    /// drawn from a palette.</summary>
    public static class WorldArt
    {
        /// <summary>
        /// Shared by every shape. Dropped wholesale in Cached once it holds more than 256 entries,
        /// after which textures are simply rebuilt on demand.
        /// </summary>
        static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();
        static readonly Color32 White = new Color32(255, 255, 255, 255);

        /// <summary>Variants offered for each kind.</summary>
        public const int TreeKinds = 5, RockKinds = 5;

        /// <summary>
        /// Only the palette's values go into the key, not its characters. For example, Key("tree0",
        /// pal, 2) gives "tree02x0:" followed by the comma-joined values, and a sapling of size -1
        /// gives "tree0-1x0:...".
        /// </summary>
        static string Key(string kind, Dictionary<char, string> pal, int a, int b = 0)
        {
            return kind + a + "x" + b + ":" + string.Join(",", pal.Values);
        }

        /// <summary>
        /// Returns the palette's colour for k, or the fallback when k is absent.
        /// </summary>
        static Color32 P(Dictionary<char, string> pal, char k, string fallback)
        {
            return HeroArt.Hex(pal.TryGetValue(k, out var s) ? s : fallback);
        }

        static Color32 Light(Color32 c, float t = 0.28f) { return HeroArt.Lerp(c, White, t); }
        static Color32 Dark(Color32 c, float k = 0.75f) { return HeroArt.Mul(c, k); }

        static Texture2D Cached(string key, System.Func<Texture2D> build)
        {
            // The null test also catches a texture that Unity has destroyed while its entry is
            // still in the dictionary, so the texture is rebuilt.
            if (Cache.TryGetValue(key, out var t) && t != null) return t;
            if (Cache.Count > 256) Cache.Clear();
            return Cache[key] = build();
        }

        /// <summary>A tree. width and height scale with size;
        /// size < 0 is a sapling - a small trunk and no fruit.</summary>
        public static Texture2D Tree(Dictionary<char, string> pal, int size, int kind = 0)
        {
            // Kind 1 is the spruce; 0, 2, 3 and 4 are broadleaf variants, and any other kind draws
            // a plain oak because none of Broadleaf's kind flags match.
            return Cached(Key("tree" + kind, pal, size), () =>
                kind == 1 ? Spruce(pal, size) : Broadleaf(pal, size, kind));
        }

        // a bright, nearly grey colour reads as snow
        static bool Snowy(Color32 c)
        {
            // Bright means luminance above 200, and grey means the channels differ by less than
            // 30. For example, (230,235,240) has a luminance of about 234 and a spread of 10, so
            // it counts as snow.
            return Lum(c) > 200f
                && Mathf.Max(c.r, Mathf.Max(c.g, c.b))
                 - Mathf.Min(c.r, Mathf.Min(c.g, c.b)) < 30;
        }

        /// <summary>Dome leaves. kinds: 0 oak, 2 willow, 3 apple, 4 bush.</summary>
        static Texture2D Broadleaf(Dictionary<char, string> pal, int size, int kind)
        {
            bool willow = kind == 2, apple = kind == 3, bush = kind == 4;
            // At size 0 an oak is 34x40, a size-1 bush is 50x50, and a size -1 sapling is 26x30.
            int w = 34 + size * 8 + (bush ? 8 : 0) - (willow ? 4 : 0);
            int h = 40 + size * 10 + (willow ? 4 : 0);
            var g = new PixelGrid(w, h);
            Color32 leaf = P(pal, 'g', "#3f9a4a");
            Color32 upper = P(pal, 'G', "#2f7a3b");
            Color32 bark = P(pal, 't', "#6b4a2f");
            if (willow) leaf = HeroArt.Lerp(leaf, HeroArt.Hex("#b8d85a"), 0.25f);
            if (bush) leaf = Dark(leaf, 0.86f); // a bush sits back

            // An upper colour brighter than the leaf marks the winter look: the shadow becomes a
            // darkened leaf and the upper colour is kept for the snow cap below. Otherwise the
            // upper colour itself serves as the shadow.
            bool topLit = Lum(upper) > Lum(leaf);
            Color32 shadow = topLit
                ? Dark(leaf, 0.7f) : (bush ? Dark(upper, 0.9f) : upper);
            Color32 mid = HeroArt.Lerp(shadow, leaf, 0.5f);
            Color32 lit = leaf;
            Color32 hi = Light(leaf, 0.3f);
            Color32 wood = willow ? HeroArt.Hex("#ece6d8") : bark;
            float cx = w / 2f;
            float a, cy;
            int trunkTop;
            List<(float ox, float oy, float r)> lobes;

            // Every negative size draws a sapling, but only -1 gets the taller, three-pixel-wide
            // stick; smaller sizes get a two-pixel stick.
            if (size < 0)
            {
                // a sapling is a thin stick under a small crown
                bool tall = size == -1;
                // At size -1, h is 30, so the stick starts at row 12 and runs down to the bottom
                // edge.
                int tw = tall ? 3 : 2, top = (int)(h * (tall ? 0.42f : 0.40f));
                int x0 = (int)cx - tw / 2;
                g.Rect(x0, top, tw, h - top, wood);
                g.Rect(x0 + tw - 1, top, 1, h - top, Dark(wood, 0.75f));
                g.Rect(x0 - 1, h - 1, tw + 2, 1, wood);
                a = w * (tall ? 0.26f : 0.24f);
                cy = h * 0.30f;
                trunkTop = top;
            }
            else
            {
                // The right two columns of the trunk are darkened, and the foot flares out two
                // pixels on each side.
                int th = (size >= 1 ? 5 : 4) + (bush ? 1 : 0);
                int top = (int)(h * (willow ? 0.48f : 0.52f));
                int x0 = (int)cx - th / 2;
                g.Rect(x0, top, th, h - top, wood);
                g.Rect(x0 + th - 2, top, 2, h - top, Dark(wood, 0.75f));
                g.Rect(x0 - 2, h - 1, th + 4, 1, wood);
                g.Set(x0 - 1, h - 2, wood);
                g.Set(x0 + th, h - 2, Dark(wood, 0.75f));
                // Branch stubs climb diagonally, 3 + size pixels on each side. The right-hand stub
                // sits one row higher, so the two sides do not mirror exactly.
                for (int i = 1; i <= 3 + size; i++)
                {
                    g.Set(x0 - i, top - i, wood);
                    g.Set(x0 + th - 1 + i, top - i - 1, Dark(wood, 0.75f));
                }

                // a is the base lobe radius. For a size-0 oak, w is 34, so a is 8.5 and the crown
                // centre sits at row 13.6.
                a = w * (bush ? 0.24f : 0.25f);
                cy = h * (willow ? 0.30f : 0.34f);
                trunkTop = top;
            }

            if (willow)
            {
                // dark marks up the pale trunk
                Color32 mark = HeroArt.Hex("#3a3434");
                int mx = (int)cx - (size >= 1 ? 2 : 1);
                for (int y = trunkTop + 2; y < h - 2; y += 3)
                {
                    // y advances by three each time, so y / 3 goes up by one per step and the
                    // two-pixel mark alternates sides, giving a zigzag up the bark.
                    int side = y / 3 % 2;
                    g.Set(mx + side * 2, y, mark);
                    g.Set(mx + side * 2 + 1, y, mark);
                }
            }

            if (willow)
            {
                // The willow's four lobes ignore size, so a willow sapling gets the full crown
                // layout at a smaller scale.
                lobes = new List<(float, float, float)>
                {
                    (cx - a * 0.7f,  cy + a * 0.5f,  a * 0.85f),
                    (cx + a * 0.75f, cy + a * 0.35f, a * 0.82f),
                    (cx,             cy - a * 0.3f,  a * 0.98f),
                    (cx + a * 0.1f,  cy - a * 1.1f,  a * 0.7f),
                };
            }
            else
            {
                lobes = new List<(float, float, float)>
                {
                    (cx - a * 0.95f, cy + a * 0.30f, a * 0.9f),
                    (cx + a * 0.95f, cy + a * 0.20f, a * 0.85f),
                    (cx,             cy - a * 0.45f, a * 1.05f),
                };
                // Non-willow saplings keep only the three base lobes. Size 2 and up adds a fifth,
                // upper lobe, and bushes spread two extra lobes wide to the sides.
                if (size >= 0) lobes.Add((cx - a * 0.20f, cy + a * 0.55f, a * 0.8f));
                if (size >= 2) lobes.Add((cx + a * 0.50f, cy - a * 0.9f,  a * 0.7f));
                if (bush)
                {
                    lobes.Add((cx - a * 1.6f, cy + a * 0.45f, a * 0.62f));
                    lobes.Add((cx + a * 1.6f, cy + a * 0.40f, a * 0.6f));
                }
            }

            // shaded underside first, then the leaves brightening upward;
            // overlapping growth reads as one soft crown
            foreach (var (ox, oy, r) in lobes)
                g.Ellipse(ox, oy, r, r * 0.85f, shadow);
            // Each pass draws every lobe smaller and shifted up and to the left, over the pass
            // before. The lower-right rim of each lobe is left in the darker colour, and
            // overlapping lobes merge into one crown.
            foreach (var (ox, oy, r) in lobes)
                g.Ellipse(ox - r * 0.12f, oy - r * 0.15f, r * 0.82f, r * 0.7f, mid);
            foreach (var (ox, oy, r) in lobes)
                g.Ellipse(ox - r * 0.25f, oy - r * 0.30f, r * 0.6f, r * 0.48f, lit);
            foreach (var (ox, oy, r) in lobes)
                g.Ellipse(ox - r * 0.4f, oy - r * 0.45f, r * 0.28f, r * 0.22f, hi);

            // A bright upper colour that is also snowy suppresses the apples. Apple saplings never
            // get fruit.
            bool appleRed = apple && size >= 0 && (!topLit || !Snowy(upper));
            if (appleRed)
            {
                // no apples under a snowy crown
                Color32 red = HeroArt.Hex("#d8433a");
                int placed = 0;
                // The scan visits every third row in the top 60% of the tree. Columns step by six
                // from an offset of 2 + (h0 * 3 % 5), so fruit staggers from row to row. It stops
                // after 5 + 2 * size apples, for example 9 at size 2.
                for (int h0 = 2; h0 < h * 0.6f && placed < 5 + size * 2; h0 += 3)
                    for (int wx = 2 + h0 * 3 % 5; wx < w - 2 && placed < 5 + size * 2; wx += 6)
                    {
                        // only where leaf already is
                        var c = g.At(wx, h0);
                        // Only lit or mid leaf pixels with opaque neighbours to the right and
                        // below are used, so the 2x2 fruit stays inside the crown.
                        if (c.a == 0 || (!HeroArt.Same(c, lit) && !HeroArt.Same(c, mid)))
                            continue;
                        if (g.At(wx + 1, h0).a == 0 || g.At(wx, h0 + 1).a == 0)
                            continue;
                        g.Set(wx, h0, red);
                        g.Set(wx + 1, h0, Dark(red, 0.8f));
                        g.Set(wx, h0 + 1, Dark(red, 0.8f));
                        g.Set(wx + 1, h0 + 1, Dark(red, 0.65f));
                        g.Set(wx, h0, Light(red, 0.35f)); // one sunlit corner
                        placed++;
                    }
            }

            // snow settles on top of the crown and stops short of the trunk;
            // without it a few leaves poke up above the edge
            for (int x = 1; x < w - 1; x++)
            {
                // Finds the first opaque pixel in this column within the top 70% of the height.
                // Columns whose first pixel is bark are skipped, so snow never lands on branch
                // stubs.
                int y = -1;
                for (int v = 0; v < h * 0.7f; v++)
                    if (g.At(x, v).a > 0) { y = v; break; }
                if (y < 0 || HeroArt.Same(g.At(x, y), wood)
                    || HeroArt.Same(g.At(x, y), Dark(wood, 0.75f))) continue;
                // In the winter look, every such top pixel gets snow, and about two columns in
                // three get a second row of it.
                if (topLit)
                {
                    g.Set(x, y, upper);
                    if ((x * 7 + size) % 3 != 0) g.Set(x, y + 1, upper);
                }
                else if ((x * 37 + size * 11) % 100 < 14)
                    g.Set(x, y - 1, lit);
            }

            return Finish(g);
        }

        /// <summary>A conical spruce, widest at its foot.</summary>
        static Texture2D Spruce(Dictionary<char, string> pal, int size)
        {
            // At size 0 the spruce is 26x44; every size step adds 6 to the width and 10 to the
            // height.
            int w = 26 + size * 6, h = 44 + size * 10;
            var g = new PixelGrid(w, h);
            Color32 upper = P(pal, 'G', "#2f7a3b");
            Color32 bark = P(pal, 't', "#6b4a2f");
            Color32 leaf = P(pal, 'g', "#3f9a4a");
            // Needles take a 30% tint toward the palette's leaf only when that leaf is bright and
            // clearly green, with green over red and red well over blue. Any other leaf gives a
            // fixed fir green.
            bool snowy = Snowy(upper);
            // needles keep a fir's dark green, leaning toward the
            // palette's leaf only when that is a bright green
            Color32 needle = Lum(leaf) > 120f && leaf.r > leaf.b + 40 && leaf.g > leaf.r
                ? HeroArt.Lerp(HeroArt.Hex("#3d7348"), leaf, 0.3f)
                : HeroArt.Hex("#2f6a48");
            Color32 needleDark = Dark(needle, 0.7f);
            Color32 needleLit = Light(needle, 0.18f);
            float cx = w / 2f;

            int trunkW = size >= 1 ? 4 : (size >= 0 ? 3 : 2);
            // At size 0, h is 44, so the trunk is 6 rows tall and 3 wide.
            int trunkH = Mathf.Max(4, h / 7);
            g.Rect((int)cx - trunkW / 2, h - trunkH, trunkW, trunkH, bark);
            g.Rect((int)cx - trunkW / 2 + trunkW - 1, h - trunkH, 1, trunkH,
                Dark(bark, 0.75f));

            // The silhouette is a cone with indents; a flat-sided diamond
            // read as one crude triangle.
            int tiers = size < 0 ? 3 : (size >= 2 ? 5 : 4);
            // The crown spans from row 1 to one row into the trunk. With 4 tiers at size 0 that is
            // 38 rows, so step is 7.6.
            int top = 1, crownBottom = h - trunkH + 1;
            float step = (crownBottom - top) / (float)(tiers + 1);
            float widest = w / 2f - 1f;
            for (int i = 0; i < tiers; i++)
            {
                int y0 = top + (int)(i * step);
                // Each tier spans two steps while tiers start one step apart, so every tier
                // overlaps the next by half and its lower part is painted over by the next one.
                int y1 = top + (int)((i + 2) * step);
                // Tier width grows downward: for 4 tiers, the first reaches 0.565 of the widest
                // half and the last reaches all of it, 12 pixels at size 0.
                float halfAt = widest * (0.42f + 0.58f * (i + 1) / tiers);
                for (int y = y0; y <= y1 && y < h; y++)
                {
                    // Within a tier the half-width grows linearly from 1 at its top row to halfAt
                    // at its bottom row, giving a triangle.
                    float t = (y - y0) / (float)Mathf.Max(1, y1 - y0);
                    int half = Mathf.Max(1, Mathf.RoundToInt(halfAt * t));
                    for (int x = (int)cx - half; x < (int)cx + half; x++)
                    {
                        // light from the upper left
                        Color32 col = x < cx - half * 0.35f ? needleLit
                            : x > cx + half * 0.4f || y >= y1 - 1 ? needleDark : needle;
                        g.Set(x, y, col);
                    }
                    // the dark recess under each tier, which is what
                    // breaks up the diamond
                    if (y == y1)
                        for (int x = (int)cx - half; x < (int)cx + half; x += 3)
                            g.Set(x, y + 1, needleDark);
                }
                // Snow covers the top 60% of a step using the same widening. It fills the tier's
                // first row and its left two columns, and dithers on every third diagonal.
                if (snowy) // the top of each tier
                    for (int y = y0; y <= y0 + (int)(step * 0.6f); y++)
                    {
                        float t = (y - y0) / (float)Mathf.Max(1, y1 - y0);
                        int half = Mathf.Max(1, Mathf.RoundToInt(halfAt * t));
                        for (int x = (int)cx - half; x < (int)cx + half; x++)
                            if (y == y0 || x < cx - half + 2f || (x + y) % 3 == 0)
                                g.Set(x, y, upper);
                    }
            }
            return Finish(g);
        }

        /// <summary>
        /// The weights sum to one, so the result stays in the 0 to 255 channel range.
        /// </summary>
        static float Lum(Color32 c) { return 0.3f * c.r + 0.55f * c.g + 0.15f * c.b; }

        static Texture2D Finish(PixelGrid g)
        {
            // Rock and House repeat these three calls inline in the same order.
            g.Rim(0.35f);
            g.Outline(HeroArt.Outline);
            return g.ToTexture();
        }

        /// <summary>A rock standing on the ground. kinds: 0 boulder,
        /// 1 spire, 2 layered, 3 mossy, 4 fallen. tint: 0 grey,
        /// 1 sandstone, 2 brick, 3 ore blue.</summary>
        public static Texture2D Rock(Dictionary<char, string> pal, int size,
            int kind = 0, int tint = 0)
        {
            // tint changes the colours, so it goes into the key
            return Cached(Key("rock" + kind + "t" + tint, pal, size), () =>
            {
                // A size-0 boulder is 22x14, and a size-0 spire is 22x16.
                int w = 22 + size * 8, h = 14 + size * 5;
                if (kind == 1) h += 2 + size * 2; // spires stand taller
                var g = new PixelGrid(w, h);
                Color32 stone = P(pal, 'r', "#8a8a94");
                Color32 stoneDk = P(pal, 'R', "#6b6b75");
                string[] tints = { null, "#c8a070", "#b88a84", "#6f7f94" };
                // Tint 0, or any tint outside 1 to 3, keeps the palette's stone unchanged. Valid
                // tints blend both stone shades 35% toward the tint.
                if (tint > 0 && tint < tints.Length)
                {
                    stone = HeroArt.Lerp(stone, HeroArt.Hex(tints[tint]), 0.35f);
                    stoneDk = HeroArt.Lerp(stoneDk,
                        Dark(HeroArt.Hex(tints[tint]), 0.8f), 0.35f);
                }
                Color32 lit = Light(stone, 0.3f);
                Color32 crack = Dark(stoneDk, 0.7f);

                switch (kind)
                {
                    case 1: // spire: broad foot tapering to a chipped point
                        for (int y = 0; y < h; y++)
                        {
                            // t is 0 at the top and 1 at the foot.
                            float t = y / (float)(h - 1);
                            // The left edge moves out toward the foot, and rows where y % 4 == 1
                            // are chipped in by a pixel. At w = 22 the left edge is 6 on the top
                            // row and 0 at the foot.
                            int left = Mathf.RoundToInt(w * (0.28f - 0.26f * Mathf.Sqrt(t))
                                + (y % 4 == 1 ? 1 : 0));
                            // The right edge steps out at 40% of the height and keeps widening,
                            // with a notch on rows where y % 5 == 2. At w = 22 it runs from 14 on
                            // the top row to 22 at the foot.
                            int right = Mathf.RoundToInt(w * (y < h * 0.4f ? 0.62f : 0.8f)
                                + w * 0.18f * t - (y % 5 == 2 ? 1 : 0));
                            for (int x = left; x < right; x++)
                                g.Set(x, y,
                                    x < w * 0.48f ? lit : (x > w * 0.7f ? stoneDk : stone));
                        }
                        // A crack near the middle runs from a third of the way down to just above
                        // the foot, jogging right every third row.
                        for (int y = h / 3; y < h - 1; y++)
                            g.Set((int)(w * 0.5f) + (y % 3 == 0 ? 1 : 0), y, crack);
                        break;

                    case 2: // layered: shrinking strata up the rock
                    {
                        // At size 0 there are two strata of 7 rows each. Each stratum above is
                        // inset about 11% more of the width, plus 1.5 pixels on odd layers, and
                        // shifts a pixel left or right.
                        int layers = 2 + size, each = h / layers;
                        for (int i = 0; i < layers; i++)
                        {
                            float inset = i * w * 0.11f + (i % 2) * 1.5f;
                            int y = h - (i + 1) * each;
                            g.Ellipse(w / 2f + (i % 2 == 0 ? -1 : 1),
                                y + each / 2f, w / 2f - inset,
                                each / 2f + 0.6f, stone);
                            // the crack between strata
                            g.Rect((int)inset + 1, y + each - 2,
                                (int)(w - 2 * inset - 2), 1, stoneDk);
                            g.Rect((int)inset + 2, y + 1, (int)(w * 0.3f), 1, lit);
                        }
                        break;
                    }

                    case 4: // fallen: a rounded heap lying on its side
                        // The ellipses are drawn in this order, so the small dark one overlaps the
                        // heap near its foot.
                        g.Ellipse(w * 0.42f, h * 0.6f, w * 0.30f, h * 0.45f, stone);
                        g.Ellipse(w * 0.78f, h * 0.76f, w * 0.17f, h * 0.26f, stone);
                        g.Ellipse(w * 0.14f, h * 0.82f, w * 0.12f, h * 0.20f, stone);
                        g.Ellipse(w * 0.62f, h * 0.9f, w * 0.1f, h * 0.14f, stoneDk);
                        // Stone pixels in the bottom quarter are darkened, and those in the top
                        // 45% are lit.
                        g.Shade((x, y, c) => HeroArt.Same(c, stone) && y > h * 0.75f,
                            stoneDk);
                        g.Shade((x, y, c) => HeroArt.Same(c, stone) && y < h * 0.45f, lit);
                        break;

                    // Kinds 0 and 3, and any unknown kind, take this path.
                    default: // boulder
                        // The ellipse's centre and radius are both 0.62 of the height, so it
                        // reaches past the bottom edge. The predicate clips it there, and the
                        // boulder sits flat on the ground.
                        g.Ellipse(w / 2f, h * 0.62f, w * 0.48f, h * 0.62f, stone,
                            (x, y) => y < h);
                        // The lower-right quarter is darkened. The lit test checks for plain
                        // stone, so it leaves that shade alone.
                        g.Shade((x, y, c) => x > w * 0.55f && y > h * 0.5f, stoneDk);
                        g.Shade((x, y, c) => HeroArt.Same(c, stone) && y < h * 0.35f
                            && x < w * 0.55f, lit);
                        // facets: a crack or two
                        for (int i = 0; i < 3 + size; i++)
                            g.Set((int)(w * 0.35f) + i,
                                (int)(h * 0.45f) + i % 2, crack);
                        // A short diagonal crack of 3 + size pixels runs near the left-centre, and
                        // a second two-pixel crack sits high on the right.
                        g.Set((int)(w * 0.7f), (int)(h * 0.30f), crack);
                        g.Set((int)(w * 0.7f) + 1, (int)(h * 0.30f) + 1, crack);
                        if (kind == 3) // a cap of moss across the top
                        {
                            Color32 moss = HeroArt.Hex("#5a9a45");
                            // For each column between 18% and 80% of the width, moss goes on the
                            // topmost opaque pixel. In four of every seven columns it also gets a
                            // darker pixel beneath.
                            for (int x = 0; x < w; x++)
                            {
                                int top = -1;
                                for (int y = 0; y < h; y++)
                                    if (g.At(x, y).a > 0) { top = y; break; }
                                if (top < 0 || x < w * 0.18f || x > w * 0.8f) continue;
                                g.Set(x, top, moss);
                                if ((x * 5) % 7 < 4) g.Set(x, top + 1, Dark(moss, 0.8f));
                            }
                            // Tufts along the foot, every fourth pixel.
                            for (int x = 1; x < w - 1; x += 4)
                                g.Set(x, h - 1, moss);
                        }
                        break;
                }
                g.Rim(0.35f);
                g.Outline(HeroArt.Outline);
                return g.ToTexture();
            });
        }

        /// <summary>A cottage. Styles: 0 clapboard, 1 flat walls,
        /// 2 timbered.</summary>
        public static Texture2D House(int style, Dictionary<char, string> pal,
            int w, int h)
        {
            // Width and height are part of the key, so each size of cottage is cached separately.
            return Cached(Key("house" + style, pal, w, h), () =>
            {
                var g = new PixelGrid(w, h);
                Color32 roof = P(pal, 'R', "#b5473a");
                Color32 wall = P(pal, 'W', "#eadcbc");
                Color32 wood = P(pal, 'T', "#7a4b2a");
                Color32 door = P(pal, 'D', "#7a4b2a");
                Color32 pane = P(pal, 'w', "#8fd3ff");

                // For a 60x50 house, the walls start at row 22 and span columns 7 to 52.
                int wallTop = (int)(h * 0.44f);
                int left = (int)(w * 0.12f), right = w - left;

                // walls
                g.Rect(left, wallTop, right - left, h - wallTop, wall);

                if (style == 0) // wooden siding
                {
                    // horizontal laps: each course has a lit top edge and
                    // a shadowed bottom, so it reads as clapboard
                    for (int y = wallTop; y < h; y++)
                    {
                        // Courses repeat every four rows: the first row is lit, the last is
                        // shadowed, and the middle two are plain wall.
                        int course = (y - wallTop) % 4;
                        if (course == 3)
                            g.Rect(left, y, right - left, 1, Dark(wall, 0.72f));
                        else if (course == 0)
                            g.Rect(left, y, right - left, 1, Light(wall, 0.15f));
                    }
                    // board ends along both sides
                    for (int y = wallTop + 1; y < h - 1; y += 4)
                    {
                        // Small pale rounds at both wall edges, one per course, show the board
                        // ends.
                        g.Ellipse(left - 0.5f, y + 1, 1.8f, 1.6f, Light(wall, 0.3f));
                        g.Ellipse(right + 0.5f, y + 1, 1.8f, 1.6f, Light(wall, 0.3f));
                    }
                }
                else if (style == 1) // flat walls with a deeper base course
                {
                    g.Rect(left, h - 3, right - left, 3, Dark(wall, 0.7f));
                    g.Rect(left, wallTop, right - left, 2, wood);
                }
                else // timbered: a dark frame with infill between the beams
                {
                    g.Rect(left, wallTop, right - left, 2, wood);
                    g.Rect(left, h - 2, right - left, 2, wood);
                    // Posts stand every quarter of the wall width, and a last post closes the
                    // right edge.
                    for (int x = left; x < right; x += (right - left) / 4)
                        g.Rect(x, wallTop, 2, h - wallTop, wood);
                    g.Rect(right - 2, wallTop, 2, h - wallTop, wood);
                    int rungs = 4, span = (right - left) / rungs;
                    // Braces go only in the first and third of the four bays. Each runs from just
                    // under the top beam down toward the bottom beam as c crosses the bay.
                    for (int r = 0; r < rungs; r += 2)
                        for (int c = 0; c < span; c++)
                            g.Set(left + r * span + c,
                                wallTop + 2 + c * (h - wallTop - 4) / span, wood);
                }
                // a shade down the right so the gable end has depth
                g.Shade((x, y, c) => y >= wallTop && x >= right - (right - left) / 6,
                    Dark(wall, 0.85f));

                // roof: a pediment that steps outward as it falls,
                // so each band of roofing sits proud of the wall under it
                int apex = style == 1 ? (int)(h * 0.12f) : 1;
                int eave = wallTop + 1;
                for (int y = apex; y <= eave; y++)
                {
                    float t = (y - apex) / (float)(eave - apex);
                    // For a pointed roof on a 60x50 house, eave is 23, so at row 12 t is 0.5 and
                    // the half-width is 15. The style-1 roof instead widens from 34% to 50% of the
                    // width.
                    int half = style == 1
                        ? (int)(w * (0.34f + 0.16f * t))
                        : (int)(t * w / 2f);  // a pointed pediment
                    // shingles: alternate course shades, offset each row
                    Color32 course = (y / 3) % 2 == 0 ? roof : Dark(roof, 0.88f);
                    g.Rect(w / 2 - half, y, half * 2, 1, course);
                    if (style != 1)
                        for (int x = w / 2 - half + (y / 3 % 2) * 2;
                             x < w / 2 + half; x += 5)
                            g.Set(x, y, Dark(roof, 0.7f)); // shingle joints
                }
                // the eave reads as a step: a pale lip with a deep shadow
                g.Rect(0, eave, w, 2, Dark(roof, 0.7f));
                // The eave spans the full width, past the walls, as two dark rows with the upper
                // one repainted light.
                g.Rect(0, eave, w, 1, Light(roof, 0.2f));
                // the light side of the roof
                g.Shade((x, y, c) => y <= eave && x < w / 2
                    && y > apex + (eave - apex) / 3 && HeroArt.Same(c, roof),
                    Light(roof, 0.12f));

                // chimney, snug against the pitch
                int chX = (int)(w * 0.68f), chW = 5;
                // The chimney top sits a quarter of the way down the roof less three rows, but
                // never above row 0. It is drawn after the roof so it overlaps it.
                int chTop = Mathf.Max(0, apex + (eave - apex) / 4 - 3);
                g.Rect(chX, chTop, chW, (eave - apex) / 3, HeroArt.Hex("#8a8a94"));

                // windows: panes, a sill, and flower boxes when there
                // is room for them
                int ww = Mathf.Max(6, (h - wallTop) / 3);
                float[] spots = { 0.28f, 0.72f };
                foreach (var sp in spots)
                {
                    // Both windows start a quarter of the way down the wall and are centred at 28%
                    // and 72% of the width.
                    int wx = (int)(w * sp) - ww / 2, wy = wallTop + (h - wallTop) / 4;
                    g.Rect(wx - 1, wy - 1, ww + 2, ww + 2, wood);
                    g.Rect(wx, wy, ww, ww, pane);
                    // the upper half catching the light
                    g.Rect(wx, wy, ww, ww / 2, Light(pane, 0.35f));
                    // the mullion cross
                    g.Rect(wx + ww / 2, wy, 1, ww, wood);
                    g.Rect(wx, wy + ww / 2, ww, 1, wood);
                    g.Rect(wx - 2, wy + ww + 1, ww + 4, 1, Dark(wood, 0.8f)); // sill
                    g.Set(wx + 1, wy + 1, White); // a glint
                    // A flower box goes under each window when there is room below and the style
                    // is not 1. Flowers sit on the sill row, and the box fills the two rows under
                    // it.
                    if (style != 1 && wy + ww + 4 < h)
                    {
                        g.Rect(wx - 1, wy + ww + 2, ww + 2, 2, Dark(wood, 0.9f));
                        string[] fl = { "#c2503f", "#ffd36a", "#fff4e0", "#56c1a6" };
                        // The colour cycles every other pixel. The window position adds (int)(sp *
                        // 10), 2 or 7, so the two boxes start on different colours.
                        for (int c = 0; c < ww; c += 2)
                            g.Set(wx + c, wy + ww + 1,
                                HeroArt.Hex(fl[(c / 2 + (int)(sp * 10)) % fl.Length]));
                    }
                }

                // door: a panelled leaf with a knob
                int doorW = Mathf.Max(6, w / 7), doorH = (h - wallTop) * 2 / 3;
                int doorX = w / 2 - doorW / 2;
                g.Rect(doorX, h - doorH, doorW, doorH, door);
                // A half-ellipse on the door's top edge rounds it into an arch.
                g.Ellipse(w / 2f, h - doorH, doorW / 2f, 2.5f, door);
                for (int x = doorX + 2; x < doorX + doorW - 1; x += 3)
                    g.Rect(x, h - doorH, 1, doorH, Dark(door, 0.78f));
                // The knob sits halfway up, one pixel in from the door's right edge.
                g.Set(doorX + doorW - 2, h - doorH / 2, HeroArt.Hex("#ffd23f"));

                g.Rim(0.35f);
                g.Outline(HeroArt.Outline);
                return g.ToTexture();
            });
        }
    }
}
