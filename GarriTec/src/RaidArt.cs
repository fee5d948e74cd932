using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    /// <summary>Tile + sprite art for the extraction raid. Everything is generated at
    /// runtime with the shared HeroArt pixel rasteriser and the shared palette, so the
    /// whole dungeon reads as one hand-drawn pixel-art set.</summary>
    public static class RaidArt
    {
        private const int N = 16; // tile size in pixels
        private static Color32 H(string s) => HeroArt.Hex(s);
        private static Color32 Dark(Color32 c, float k = .75f) => HeroArt.Mul(c, k);
        private static Color32 Light(Color32 c, float t = .25f) => HeroArt.Lerp(c, new Color32(255, 255, 255, 255), t);
        private static readonly Dictionary<(string kind, int variant), Texture2D> Cache
            = new Dictionary<(string, int), Texture2D>();

        /// <summary>Square tile art keyed by kind: "wall", "solid", "crate", "brick",
        /// "ladder", "dirt", "rockwall", "hedge". Variants vary the speckle pattern so
        /// tiles don't repeat.</summary>
        public static Texture2D Tile(string kind, int variant)
        {
            // Folds any int, negatives included, into 0..3, so the cache holds at most four
            // textures per kind; for example variant 5 and variant 1 share one texture.
            variant &= 3;
            // A cached texture that Unity has destroyed compares equal to null, so it is rebuilt
            // instead of returned.
            if (Cache.TryGetValue((kind, variant), out var t) && t != null) return t;
            var g = new PixelGrid(N, N);
            int v = variant;
            switch (kind)
            {
                case "wall":     Block(g, H("#6f7883"), v); break;
                case "solid":    Block(g, H("#5d646e"), v); break;
                case "crate":    Crate(g, v); break;
                case "brick":    Brick(g, v); break;
                case "ladder":   Ladder(g); break;
                case "dirt":     Dirt(g, v); break;
                case "rockwall": RockWall(g, v); break;
                case "hedge":    Hedge(g, v); break;
            }
            // An unknown kind falls through the switch and caches a texture of the blank grid.
            return Cache[(kind, variant)] = g.ToTexture();
        }

        /// <summary>The raid's main enemy: a stocky dark-stone golem.</summary>
        private static Texture2D _golem;
        public static Texture2D Golem()
        {
            if (_golem != null) return _golem;
            const int S = 48;
            var g = new PixelGrid(S, S);
            var body = H("#5b606b");
            g.Ellipse(24, 26, 22, 21, body); // big squat body
            // chunky shoulders / arms
            var bumps = new[] { (15f, 14f, 10f, 8f), (33f, 15f, 10f, 7f), (24f, 30f, 14f, 9f), (12f, 36f, 8f, 7f), (37f, 37f, 8f, 7f) };
            foreach (var (cx, cy, rx, ry) in bumps)
            {
                g.Ellipse(cx, cy, rx, ry, H("#7c828e"));
                g.Ellipse(cx - rx * .2f, cy - ry * .35f, rx * .6f, ry * .4f, H("#9aa1ad")); // highlight
                // Runs after every bump, so the predicate sees all base colour drawn so far; the
                // shadow applies to base-colour pixels lower than this bump's threshold, which can
                // include earlier bumps.
                g.Shade((x, y, c) => HeroArt.Same(c, H("#7c828e")) && y > cy + ry * .4f, H("#646a75")); // shadow underside
            }
            // angry brow + mouth
            for (int i = 0; i < 9; i++) { g.Set(20 + i, 22 + i % 3, H("#3a3e46")); g.Set(30 - i / 2, 40 - i, H("#3a3e46")); }
            // mossy cracks
            foreach (var (mx, my) in new[] { (10, 20), (11, 21), (12, 20), (36, 9), (37, 10), (38, 9), (22, 42), (23, 43) })
                g.Set(mx, my, H("#5a8a4a"));
            // Outline runs last so it wraps the finished silhouette, mossy pixels included.
            g.Outline(HeroArt.Outline);
            return _golem = g.ToTexture();
        }

        /// <summary>A few subtle colour specks over a fill so repeated tiles don't look
        /// flat. Positions derive from the variant seed.</summary>
        private static void Speckle(PixelGrid g, Color32 c, int count, int seed)
        {
            for (int i = 0; i < count; i++)
            {
                // Positions are fixed by i and seed alone, so a given variant always draws the
                // same specks. The multiply can overflow int and wrap.
                int h = (i * 73 + seed * 151 + 17) * 2654435;
                // Masking to 8 bits keeps the value non-negative even when h is negative, so % N
                // lands in 0..15. Different shifts decorrelate x from y.
                int x = ((h >> 3) & 255) % N, y = ((h >> 11) & 255) % N;
                g.Set(x, y, c);
            }
        }

        private static void Block(PixelGrid g, Color32 c, int v)
        {
            g.Rect(0, 0, N, N, c);
            g.Rect(0, 0, N, 2, Light(c, .3f));
            g.Rect(0, 0, 2, N, Light(c, .18f));
            g.Rect(0, N - 2, N, 2, Dark(c, .7f));
            g.Rect(N - 2, 0, 2, N, Dark(c, .78f));
            // Refills the interior with the base colour, leaving the two-pixel bevel bands as a
            // frame; speckles drawn after may still land on the bevel.
            g.Rect(2, 2, 12, 12, c);
            // Offsetting the seed by 7 keeps the light specks from reusing the dark specks'
            // positions.
            Speckle(g, Dark(c, .85f), 5, v); Speckle(g, Light(c, .15f), 3, v + 7);
            if (v == 2) { g.Set(13, 2, Dark(c, .6f)); g.Set(12, 3, Dark(c, .6f)); }
        }

        private static void Crate(PixelGrid g, int v)
        {
            var wood = H("#b07a3f");
            g.Rect(1, 1, 14, 14, wood);
            for (int y = 1; y < 15; y += 4) g.Rect(1, y, 14, 1, Dark(wood, .78f)); // plank lines
            g.Rect(1, 1, 14, 2, H("#8a5a2a")); g.Rect(1, 13, 14, 2, H("#8a5a2a")); // rim shading
            g.Rect(1, 1, 2, 14, H("#8a5a2a")); g.Rect(13, 1, 2, 14, H("#8a5a2a"));
            for (int i = 2; i < 14; i++) g.Set(i, i, H("#8a5a2a")); // cross-brace
            g.Rect(1, 1, 14, 1, H("#d49a5a")); // light top edge
            foreach (var (sx, sy) in new[] { (2, 2), (13, 2), (2, 13), (13, 13) }) g.Set(sx, sy, H("#d8d0c0")); // nails
            g.Outline(Dark(wood, .45f));
        }

        private static void Brick(PixelGrid g, int v)
        {
            var brick = H("#a4553a"); var mortar = H("#6b3524");
            g.Rect(0, 0, N, N, mortar);
            for (int row = 0; row < 4; row++)
            {
                int y = row * 4;
                int off = row % 2 == 0 ? 0 : 4;
                // Odd rows start at x = -4 so bricks are staggered by half a brick; the first
                // brick is partly off the left edge.
                for (int x = -off; x < N; x += 8)
                {
                    g.Rect(x + 1, y + 1, 7, 3, brick);
                    g.Rect(x + 1, y + 1, 7, 1, Light(brick, .2f));
                    // Only about one brick in four gets a dent, and the variant shifts which ones.
                    if (((row + x + v) & 3) == 0) g.Rect(x + 3, y + 2, 2, 1, Dark(brick, .85f));
                }
            }
        }

        private static void Ladder(PixelGrid g)
        {
            var rail = H("#d8b06a");
            g.Rect(3, 0, 2, N, rail); g.Rect(11, 0, 2, N, rail);
            g.Rect(4, 0, 1, N, Dark(rail, .8f)); g.Rect(12, 0, 1, N, Dark(rail, .8f));
            // Rungs at y = 2, 7, 12 draw two rows each, so the last one ends at 13 inside the
            // tile.
            for (int y = 2; y < N; y += 5) { g.Rect(3, y, 10, 2, rail); g.Rect(3, y + 1, 10, 1, Dark(rail, .8f)); }
        }

        private static void Dirt(PixelGrid g, int v)
        {
            var soil = H("#6b4a2f");
            g.Rect(0, 0, N, N, soil);
            Speckle(g, H("#7d5838"), 10, v);
            Speckle(g, H("#523621"), 9, v + 11);
            // Variant 3 gives px = 12, py = 6; the two-pixel pebble then reaches x = 13, still
            // within 16.
            int px = 3 + v * 3, py = 5 + (v * 5 % 7);
            g.Rect(px, py, 2, 2, H("#8a7a6a")); g.Set(px, py, H("#a89888")); // pebble
        }

        private static void RockWall(PixelGrid g, int v)
        {
            var stone = H("#3b3f47");
            g.Rect(0, 0, N, N, stone);
            g.Rect(0, 7, N, 1, H("#2b2e34"));            // horizontal join
            // The two vertical joins sit seven pixels apart and wrap at N, so variant parity
            // mirrors the pattern (5/12 or 11/2).
            int jx = v % 2 == 0 ? 5 : 11;
            g.Rect(jx, 0, 1, 7, H("#2b2e34"));            // irregular vertical joins
            g.Rect((jx + 7) % N, 8, 1, 8, H("#2b2e34"));
            g.Rect(1, 1, 3, 1, H("#4e535c")); g.Rect(jx + 2, 9, 3, 1, H("#4e535c"));
            Speckle(g, H("#33363d"), 6, v);
        }

        private static void Hedge(PixelGrid g, int v)
        {
            var leaf = H("#1f4a2a");
            g.Rect(0, 0, N, N, leaf);
            for (int i = 0; i < 7; i++)
            {
                // Same wrapping hash as Speckle, with different constants so leaf clumps don't
                // line up with the specks.
                int h = (i * 97 + v * 31) * 2654435;
                float x = ((h >> 4) & 255) % N, y = ((h >> 12) & 255) % N;
                g.Ellipse(x, y, 2.4f, 2.0f, i % 3 == 0 ? H("#2e6b3a") : (i % 3 == 1 ? H("#27593a") : H("#163820")));
            }
            Speckle(g, H("#4a8a50"), 4, v + 3);
        }
    }
}
