/*
 * Turns text-grid sprite templates and char-to-hex palettes into Unity textures, and caches each
 * built texture so a repeat request reuses it. Get uploads a grid at its own size, with '.' and
 * unmapped chars left transparent. Outlined adds a one-pixel margin and a fixed dark border.
 * Refined scales each cell to a 3x3 block, softens steps, shades run edges and inks an outline.
 * HeroTex builds a hero palette and memoises Get per colour combo, while the theme helpers pick
 * the palette for tree and rock templates. The Get, Outlined and Refined caches are keyed by the
 * row array's reference, then by the palette's hex values joined with commas.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    /// <summary>
    /// Procedural pixel-art sprites for the world. Each is a character grid + a
    /// palette (char -> hex color). Rows are written top->bottom and flipped on
    /// upload so the art reads the right way up. Textures are cached per
    /// (sprite, palette) so the many sprites sharing a template stay cheap.
    /// </summary>
    public static class PixelArt
    {
        // ---- hero (10 x 14). Emblem is stamped at col 3/row 7. ----
        public static readonly string[] Hero =
        {
            "...hhhh...",
            "..hhhhhh..",
            ".hhhhhhhh.",
            ".hssssssh.",
            "..sesses..",
            "..ssssss..",
            "...ssss...",
            ".bbbbbbbb.",
            "sbbbbbbbbs",
            "sbbbbbbbbs",
            "sbbbbbbbbs",
            ".bbbbbbbb.",
            ".ll....ll.",
            ".ff....ff.",
        };
        /// <summary>
        /// Same size as Hero and differs only in the two leg rows, so both frames take the same
        /// palette. Each frame still gets its own cache entries, because the caches key on the
        /// array instance.
        /// </summary>
        public static readonly string[] HeroStep = // legs drawn closer together for a 2-frame step
        {
            "...hhhh...",
            "..hhhhhh..",
            ".hhhhhhhh.",
            ".hssssssh.",
            "..sesses..",
            "..ssssss..",
            "...ssss...",
            ".bbbbbbbb.",
            "sbbbbbbbbs",
            "sbbbbbbbbs",
            "sbbbbbbbbs",
            ".bbbbbbbb.",
            "..ll..ll..",
            "..ff..ff..",
        };
        /// <summary>
        /// Zero-based column in the Hero text rows. Column 3 of row 7 is a 'b' cell, which HeroPal
        /// maps to the shirt colour.
        /// </summary>
        public const int EmblemCol = 3;
        /// <summary>
        /// Zero-based row counted from the top text row, before Get flips rows on upload. Row 7 is
        /// the first shirt row.
        /// </summary>
        public const int EmblemRow = 7;

        // ---- trees / rocks / boar ----
        public static readonly string[] Tree =
        {
            "...ggg....",
            "..gggGg...",
            ".gggGgggg.",
            "ggggggggg.",
            "gggGgggggg",
            ".gggggGgg.",
            "..gggGgg..",
            "....tt....",
            "....tt....",
            "....tt....",
        };
        /// <summary>
        /// Its chars 'r' and 'R' are the only keys that RockPal, RockSnowPal and RockDesertPal map,
        /// so RockPalFor can swap any of them in.
        /// </summary>
        public static readonly string[] Rock =
        {
            "..rrrr..",
            ".rrRrrr.",
            "rrrrrRrr",
            "rRrrrrrr",
            "rrrrrrrr",
        };
        /// <summary>
        /// Every char here has an entry in BoarPal. A template char with no palette entry is drawn
        /// transparent by Get.
        /// </summary>
        public static readonly string[] Boar =
        {
            "....pppp..",
            "..pppppppp",
            ".ppppppppk",
            "pppppppppw",
            ".pppppppp.",
            ".l.l..l.l.",
        };

        // ---- buildings ----
        // A shared house silhouette, palette-swapped via HousePal.
        public static readonly string[] House =
        {
            "......RR......",
            ".....RRRR.....",
            "....RRRRRR....",
            "...RRRRRRRR...",
            "..RRRRRRRRRR..",
            ".RRRRRRRRRRRR.",
            "..WWWWWWWWWW..",
            "..TwwTWWTwwT..",
            "..TwwTWWTwwT..",
            "..WWWWDDWWWW..",
            "..WWWWDDWWWW..",
            "..WWWWDDWWWW..",
        };

        // Varied houses: a pitched cottage plus two other silhouettes,
        // so the neighbourhood isn't the same building repeated.
        public static readonly string[][] HouseStyles =
        {
            House,
            new[] // gabled roof over a beam, wooden sill
            {
                "....RRRRRR....",
                "..RRRRRRRRRR..",
                ".RRRRRRRRRRRR.",
                "RRRRRRRRRRRRRR",
                "TTTTTTTTTTTTTT",
                ".WWWWWWWWWWWW.",
                ".WWwwWWWWwwWW.",
                ".WWwwWWWWwwWW.",
                ".WWWWWDDWWWWW.",
                ".WWWWWDDWWWWW.",
                ".WWWWWDDWWWWW.",
                "TTTTTTTTTTTTTT",
            },
            new[] // a timbered hip cabin with paired windows
            {
                "......RR......",
                ".....RRRR.....",
                "....RRRRRR....",
                "...RRRRRRRR...",
                "..RRRRRRRRRR..",
                ".RRRRRRRRRRRR.",
                "..TTTTTTTTTT..",
                "..TWwwTTwwWT..",
                "..TWwwTTwwWT..",
                "..TTTTDDTTTT..",
                "..TWTWDDWTWT..",
                "..TTWTDDTWTT..",
            },
        };
        /// <summary>
        /// Chars Y, y and k match ChestPal's three keys. The single 'k' cell sits on the middle
        /// row.
        /// </summary>
        public static readonly string[] Chest =
        {
            ".YYYYY.",
            "YyyyyyY",
            "YYYkYYY",
            "YyyyyyY",
            "YYYYYYY",
        };
        /// <summary>
        /// Uses T, t, k and p, the four chars that both TentPal and TentPalFor map, so TentPalFor
        /// only varies the 'T' canvas colour.
        /// </summary>
        public static readonly string[] Tent =
        {
            "......p.......",
            "......TT......",
            ".....TTtT.....",
            "....TTTtTT....",
            "...TTTTtTTT...",
            "..TTTTTtTTTT..",
            ".TTTTTkkTTTTT.",
            "TTTTTkkkkTTTTT",
            "TTTTkkkkkkTTTT",
        };
        public static readonly string[] Workshop =
        {
            "....cc........",
            "..CCccCCCCCC..",
            ".CCCCCCCCCCCC.",
            "CCCCCCCCCCCCCC",
            ".WWWWWWWWWWWW.",
            ".WwwWWWWWWbbW.",
            ".WwwWWWWWWbbW.",
            ".WWWWWWWWWbbW.",
            "aaaaWWWWWWbbW.",
            "a..aWWWWWWbbW.",
        };
        /// <summary>
        /// The 'x' cells trace a diagonal cross across the wall rows, drawn with WarehousePal.
        /// </summary>
        public static readonly string[] Warehouse =
        {
            "...RRRRRR...",
            "..RRRRRRRR..",
            ".RRRRRRRRRR.",
            "RRRRRRRRRRRR",
            ".WWWWWWWWWW.",
            ".WxWWWWWWxW.",
            ".WWxWWWWxWW.",
            ".WWWxWWxWWW.",
            ".WWWWxxWWWW.",
            ".WWWxWWxWWW.",
        };

        // ---- decorations ----
        public static readonly string[] Beds =
        {
            ".g..g...g..g.",
            "gGg.gGg.gGg.g",
            ".G...G...G...",
            "sssssssssssss",
            "SSSSSSSSSSSSS",
        };
        public static readonly string[] Flowers =
        {
            ".r...y...v...",
            "rRr.yYy.vVv.r",
            ".g...g...g...",
            ".g.g.g.g.g.g.",
            "sssssssssssss",
            "SSSSSSSSSSSSS",
        };
        /// <summary>
        /// Only the char 'l' appears, so ScaffoldPal's single entry colours every filled cell.
        /// </summary>
        public static readonly string[] Scaffold =
        {
            "l..........l",
            "llllllllllll",
            "l.....l....l",
            "l....l.l...l",
            "l...l...l..l",
            "llllllllllll",
            "l.....l....l",
            "l....l.l...l",
            "l...l...l..l",
            "llllllllllll",
        };

        /// <summary>
        /// Drawn with either StallPal or BourseStallPal. Both map the same chars, and their
        /// differing values give this one template separate cache entries.
        /// </summary>
        public static readonly string[] Stall =
        {
            "rwrwrwrwrwrw",
            "rwrwrwrwrwrw",
            ".p........p.",
            ".p........p.",
            ".p.oo.gg..p.",
            "bbbbbbbbbbbb",
            ".bBBBBBBBBb.",
            ".bBBBBBBBBb.",
            ".b........b.",
        };
        public static readonly Dictionary<char, string> StallPal = new Dictionary<char, string>
        {
            {'r', "#d9453b"}, {'w', "#f3efe2"}, {'p', "#7a5230"}, {'o', "#e0a030"}, {'g', "#6cbf5a"},
            {'b', "#8a5a3c"}, {'B', "#b07a4a"},
        };

        public static readonly string[] Mine =
        {
            "....rrrr....",
            "..rrRrrrrr..",
            ".rrrrrrRrrr.",
            "rrRrbbbbrrrr",
            "rrrrbkkbrRrr",
            "rrrbkkkkbrrr",
            "rRrbkkkkbrrr",
            "rrrbkkkkbrRr",
            "rrrbkkkkbrrr",
            "rrrbkkkkbrrr",
        };
        public static readonly Dictionary<char, string> MinePal = new Dictionary<char, string>
        {
            {'r', "#8a8f99"}, {'R', "#6f7883"}, {'b', "#7a5230"}, {'k', "#1b1b1b"},
        };

        public static readonly string[] Pen =
        {
            "....pppp....",
            "..pppppppp..",
            ".pppppppppk.",
            "..pppppppp..",
            "f.l.f..l.f.f",
            "ffffffffffff",
            "f....f....f.",
            "ffffffffffff",
            "f....f....f.",
        };
        public static readonly Dictionary<char, string> PenPal = new Dictionary<char, string>
        {
            {'p', "#e8a0a0"}, {'k', "#1b1b1b"}, {'l', "#b06a6a"}, {'f', "#b08a52"},
        };

        public static readonly string[] Atelier =
        {
            ".....cc.....",
            "...RRccRR...",
            "..RRRRRRRR..",
            ".RRRRRRRRRR.",
            "RRRRRRRRRRRR",
            ".WWWWWWWWWW.",
            ".WsssWWWbbW.",
            ".WsasWWWbbW.",
            ".WWWWWWWbbW.",
            ".aaaWWWWbbW.",
        };
        public static readonly Dictionary<char, string> AtelierPal = new Dictionary<char, string>
        {
            {'R', "#5d7bd6"}, {'c', "#555b66"}, {'W', "#d8c7a0"}, {'s', "#f2d04b"}, {'a', "#3a3f48"},
            {'b', "#5a3a22"},
        };

        public static readonly string[] Board =
        {
            "bbbbbbbbbbbb",
            "bpppppppwppb",
            "bpwwppppppwb",
            "bpppppwwpppb",
            "bpwppppppppb",
            "bbbbbbbbbbbb",
            "....b..b....",
            "....b..b....",
            "....b..b....",
        };
        public static readonly Dictionary<char, string> BoardPal = new Dictionary<char, string>
        {
            {'b', "#7a5230"}, {'p', "#d8c7a0"}, {'w', "#f3efe2"},
        };

        public static readonly string[] Fountain =
        {
            ".....ww.....",
            "....sssS....",
            "......s.....",
            ".wwwwwwwwww.",
            "sSssssssssSs",
            ".ssssssssss.",
        };
        public static readonly Dictionary<char, string> FountainPal = new Dictionary<char, string>
        {
            {'w', "#8fd3ff"}, {'s', "#c3cad2"}, {'S', "#9aa3ad"},
        };
        /// <summary>
        /// Maps 'o' and 'g' to the same hex, so both goods cells render in one colour. Its joined
        /// values still differ from StallPal's.
        /// </summary>
        public static readonly Dictionary<char, string> BourseStallPal = new Dictionary<char, string>
        {
            {'r', "#2f6fc4"}, {'w', "#f3efe2"}, {'p', "#7a5230"}, {'o', "#f2d04b"}, {'g', "#f2d04b"},
            {'b', "#8a5a3c"}, {'B', "#b07a4a"},
        };
        public static readonly Dictionary<char, string> TentPal = new Dictionary<char, string>
        {
            {'T', "#c9a35a"}, {'t', "#e8cf8a"}, {'k', "#5a3a22"}, {'p', "#7a5230"},
        };
        public static readonly Dictionary<char, string> WorkshopPal = new Dictionary<char, string>
        {
            {'C', "#8a4b2a"}, {'c', "#555b66"}, {'W', "#c9a36a"}, {'w', "#8fd3ff"}, {'b', "#5a3a22"}, {'a', "#7a5230"},
        };
        public static readonly Dictionary<char, string> WarehousePal = new Dictionary<char, string>
        {
            {'R', "#b0413e"}, {'W', "#d8c7a0"}, {'x', "#8a5a3c"},
        };
        public static readonly Dictionary<char, string> BedsPal = new Dictionary<char, string>
        {
            {'g', "#6cbf5a"}, {'G', "#3f9a4a"}, {'s', "#7a5230"}, {'S', "#5a3a22"},
        };
        public static readonly Dictionary<char, string> FlowersPal = new Dictionary<char, string>
        {
            {'r', "#e0435a"}, {'R', "#ffd23f"}, {'y', "#ffd23f"}, {'Y', "#e0435a"},
            {'v', "#9b6ce0"}, {'V', "#ffffff"}, {'g', "#3f9a4a"}, {'s', "#7a5230"}, {'S', "#5a3a22"},
        };
        public static readonly Dictionary<char, string> ScaffoldPal = new Dictionary<char, string>
        {
            {'l', "#b08a52"},
        };
        public static readonly Dictionary<char, string> TreePal = new Dictionary<char, string>
        {
            {'g', "#3f9a4a"}, {'G', "#2c7438"}, {'t', "#7a5230"},
        };
        public static readonly Dictionary<char, string> RockPal = new Dictionary<char, string>
        {
            {'r', "#9aa3ad"}, {'R', "#6f7883"},
        };
        public static readonly Dictionary<char, string> BoarPal = new Dictionary<char, string>
        {
            {'p', "#8a5a3c"}, {'k', "#1e140c"}, {'l', "#5a3a26"}, {'w', "#f3efe2"},
        };
        public static readonly Dictionary<char, string> ChestPal = new Dictionary<char, string>
        {
            {'Y', "#8f5a26"}, {'y', "#d49a4a"}, {'k', "#f2d04b"},
        };

        // ---- terrain themes -----------------------------------------------------------
        // A terrain theme re-tints the trees and rocks with theme palettes and gives the
        // bourse floor its own ground colours.
        public static readonly Dictionary<string, string[]> Ground = new Dictionary<string, string[]>
        {
            // soil (bourse border / cells), grass base, grass speckle
            {"meadow", new[] { "#6b4a2e", "#4f9a45", "#6cbf5a" }},
            {"snow", new[] { "#7d8590", "#e9eef3", "#ffffff" }},
            {"desert", new[] { "#b8894a", "#e3c27a", "#cfa75a" }},
            {"autumn", new[] { "#6b4a2e", "#a8763a", "#d8903a" }},
            {"blossom", new[] { "#6b4a2e", "#5aa84a", "#7cc86a" }},
        };

        // Autumn: orange canopy with rust flecks.
        public static readonly Dictionary<char, string> TreeAutumnPal = new Dictionary<char, string>
        {
            {'g', "#e89a2c"}, {'G', "#b8541c"}, {'t', "#6a4428"},
        };

        // Blossom: pink foliage with pink-white blossom flecks.
        public static readonly Dictionary<char, string> TreeBlossomPal = new Dictionary<char, string>
        {
            {'g', "#e8a0c0"}, {'G', "#f8d8e8"}, {'t', "#7a5230"},
        };

        // Snow: evergreens gone white-capped (dark needles, snow flecks).
        public static readonly Dictionary<char, string> TreeSnowPal = new Dictionary<char, string>
        {
            {'g', "#2f6b4f"}, {'G', "#f3f7fa"}, {'t', "#7a5230"},
        };

        // Desert: scrubby olive trees on sandy trunks.
        public static readonly Dictionary<char, string> TreeDesertPal = new Dictionary<char, string>
        {
            {'g', "#8aa84a"}, {'G', "#6e8a34"}, {'t', "#9a6a3a"},
        };

        public static readonly Dictionary<char, string> RockSnowPal = new Dictionary<char, string>
        {
            {'r', "#b8c2cc"}, {'R', "#f3f7fa"},
        };

        public static readonly Dictionary<char, string> RockDesertPal = new Dictionary<char, string>
        {
            {'r', "#d0a060"}, {'R', "#a87c44"},
        };

        /// <summary>Tree palette for a terrain theme; meadow/unknown → the canonical palette.</summary>
        public static Dictionary<char, string> TreePalFor(string theme)
        {
            // A null theme also falls through to the default case. Matching is case-sensitive, so
            // "Snow" gets TreePal.
            switch (theme)
            {
                case "snow": return TreeSnowPal;
                case "desert": return TreeDesertPal;
                case "autumn": return TreeAutumnPal;
                case "blossom": return TreeBlossomPal;
                default: return TreePal;
            }
        }

        /// <summary>
        /// Only snow and desert have their own rock palettes. Autumn, blossom, meadow, null and any
        /// other name get RockPal.
        /// </summary>
        public static Dictionary<char, string> RockPalFor(string theme)
        {
            switch (theme)
            {
                case "snow": return RockSnowPal;
                case "desert": return RockDesertPal;
                default: return RockPal;
            }
        }

        /// <summary>
        /// The outer key is the string[] instance compared by reference, so two arrays with
        /// identical rows are cached separately. The inner key is the joined palette values.
        /// Textures here don't count toward MaxCached, and Get's eviction doesn't destroy them.
        /// </summary>
        static readonly Dictionary<string[], Dictionary<string, Texture2D>> RefinedCache =
            new Dictionary<string[], Dictionary<string, Texture2D>>();
        static readonly Dictionary<string[], Dictionary<string, Texture2D>> OutlinedCache =
            new Dictionary<string[], Dictionary<string, Texture2D>>();
        /// <summary>
        /// The tuple compares the rows array by reference and the five colour strings by value. The
        /// textures it holds belong to Get's Cache.
        /// </summary>
        static readonly Dictionary<(string[], string, string, string, string, string), Texture2D> HeroCache =
            new Dictionary<(string[], string, string, string, string, string), Texture2D>();

        /// <summary>Clean chunky outline (no interior edges).</summary>
        public static Texture2D Outlined(string[] rows, Dictionary<char, string> pal)
        {
            // Creates the per-template map the first time this rows instance is seen.
            if (!OutlinedCache.TryGetValue(rows, out var map))
                OutlinedCache[rows] = map = new Dictionary<string, Texture2D>();
            // For example, TreePal gives "#3f9a4a,#2c7438,#7a5230". The char keys are not part of
            // the key, so two palettes listing the same hex values in the same order share one
            // texture.
            string key = string.Join(",", pal.Values);
            // The != uses Unity's object equality, so a texture destroyed elsewhere counts as
            // missing and is rebuilt.
            if (map.TryGetValue(key, out var have) && have != null) return have;
            // Width is the longest row, so ragged templates work here; a shorter row just leaves
            // its right-hand cells empty.
            int w = 0;
            foreach (var r in rows)
                w = Mathf.Max(w, r.Length);
            int h = rows.Length;
            // One extra pixel on each side leaves room for the outline around cells on the
            // template edge. For example, the 8x5 Rock becomes a 10x7 grid, with cell (x,y) at
            // (x+1,y+1).
            var grid = new PixelGrid(w + 2, h + 2);
            // Cells holding '.' or a char missing from the palette are never set.
            for (int y = 0; y < h; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    if (rows[y][x] != '.' && pal.TryGetValue(rows[y][x], out var col))
                        grid.Set(x + 1, y + 1, Hex(col));
            // The outline colour is fixed whatever the palette.
            grid.OutlineColored(Hex("#2a1d2e"));
            // The assignment expression stores the texture and returns it in one step.
            return map[key] = grid.ToTexture();
        }

        /// <summary>
        /// Hi-res hand-pixel-art look: every source pixel becomes a 3x3 block whose
        /// corners are rounded with a "corner punch" pass, the upper edge of each colour
        /// run is lightened and the lower edge shaded, then a dark outline is inked.
        /// </summary>
        public static Texture2D Refined(string[] rows, Dictionary<char, string> pal)
        {
            // Exact four-channel comparison of byte fields, so colours parsed from the same hex
            // string always compare equal.
            static bool Eq(Color32 a, Color32 b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
            // Uses the same two-level cache lookup as Outlined, against its own dictionary.
            if (!RefinedCache.TryGetValue(rows, out var map))
                RefinedCache[rows] = map = new Dictionary<string, Texture2D>();
            string key = string.Join(",", pal.Values);
            if (map.TryGetValue(key, out var have) && have != null) return have;

            // 1) Source grid.
            int sw = 0;
            foreach (var r in rows)
                sw = Mathf.Max(sw, r.Length);
            int sh = rows.Length;
            // Row-major, with y=0 as the first text row. Cells left at default are transparent
            // black, which is also what At returns outside the grid, so off-edge neighbours behave
            // like empty cells.
            var src = new Color32[sw * sh]; // empty = (0,0,0,0)
            Color32 At(int cx, int cy) => cx < 0 || cy < 0 || cx >= sw || cy >= sh
                ? default : src[cy * sw + cx];
            // '.' and unmapped chars stay transparent, as do the trailing cells of shorter rows.
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    if (rows[y][x] != '.' && pal.TryGetValue(rows[y][x], out var col))
                        src[y * sw + x] = Hex(col);

            // 2) Corner punch: each source pixel becomes a 3x3 block of its colour; where
            //    the two sides at a corner share a colour, the corner cells take it over,
            //    so every 1 px step becomes a soft chamfer.
            const int SCALE = 3;
            // For example, the 10x14 Hero gives a 30x42 work area and a 32x44 output grid.
            int hw = sw * SCALE, hh = sh * SCALE;
            var out_ = new PixelGrid(hw + 2, hh + 2); // 1px transparent frame for the outline
            // Holds the scaled pixels without the frame, indexed as y*hw+x.
            var work = new Color32[hw * hh];
            // Every source cell is expanded, transparent ones included. An empty centre whose L
            // and U share a colour takes that colour in its corner cells, which fills in concave
            // corners.
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                {
                    Color32 UL = At(x - 1, y - 1), U = At(x, y - 1), UR = At(x + 1, y - 1);
                    Color32 L = At(x - 1, y), center = At(x, y), R = At(x + 1, y);
                    Color32 DL = At(x - 1, y + 1), D = At(x, y + 1), DR = At(x + 1, y + 1);
                    // Index by*3+bx: 0-2 is the top row, 3-5 the middle, 6-8 the bottom. Index 4,
                    // the centre, always keeps the centre colour.
                    Color32[] blk = new Color32[9];
                    for (int i = 0; i < 9; i++)
                        blk[i] = center;
                    // Only cells where neither opposite pair matches get reshaped. Cells inside a
                    // straight run (U equals D or L equals R) keep a solid block, and so does a
                    // lone pixel whose four sides are all empty.
                    if (!Eq(U, D) && !Eq(L, R))
                    {
                        // Example: the top-left corner of a solid region, where UL, U, UR, L and
                        // DL are empty and R, D and DR match the centre. TL takes L, TC takes U
                        // and CL takes L, so three transparent cells form a diagonal notch. The
                        // other five cells keep the centre colour.
                        blk[0] = Eq(L, U) ? L : center; // TL
                        // An edge-middle cell copies its side only when the corner beside it
                        // matched and the diagonal at the far end differs from the centre;
                        // otherwise it keeps the centre colour.
                        blk[1] = (Eq(L, U) && !Eq(center, UR)) || (Eq(U, R) && !Eq(center, UL)) ? U : center; // TC
                        blk[2] = Eq(U, R) ? R : center; // TR
                        blk[3] = (Eq(L, U) && !Eq(center, DL)) || (Eq(L, D) && !Eq(center, UL)) ? L : center; // CL
                        blk[5] = (Eq(U, R) && !Eq(center, DR)) || (Eq(D, R) && !Eq(center, UR)) ? R : center; // CR
                        blk[6] = Eq(L, D) ? L : center; // BL
                        blk[7] = (Eq(L, D) && !Eq(center, DR)) || (Eq(D, R) && !Eq(center, DL)) ? D : center; // BC
                        blk[8] = Eq(D, R) ? R : center; // BR
                    }
                    // Copies the block into work at (x*3+bx, y*3+by).
                    for (int by = 0; by < SCALE; by++)
                        for (int bx = 0; bx < SCALE; bx++)
                            work[(y * SCALE + by) * hw + x * SCALE + bx] = blk[by * SCALE + bx];
                }

            // 3) Upload with lit upper / shaded lower edges, then ink a 1 px dark outline.
            for (int y = 0; y < hh; y++)
                for (int x = 0; x < hw; x++)
                {
                    Color32 c = work[y * hw + x];
                    // Transparent pixels are skipped, so out_ stays unset there.
                    if (c.a == 0) continue;
                    // Run edges are tested vertically in the scaled grid against a different
                    // colour or transparency. The first and last rows always count as open.
                    bool upperOpen = y == 0 || !Eq(work[(y - 1) * hw + x], c);
                    bool lowerOpen = y == hh - 1 || !Eq(work[(y + 1) * hw + x], c);
                    // The highlight wins when both edges are open, so a run one pixel tall is only
                    // lightened. Example: c=(100,150,200) lerps 22% toward white to about
                    // (134,173,212). Shading instead scales each channel by 0.78 and truncates,
                    // giving (78,117,156).
                    Color32 px = upperOpen ? Color32.Lerp(c, new Color32(255, 255, 255, 255), 0.22f)
                        : lowerOpen ? new Color32((byte)(c.r * 0.78f), (byte)(c.g * 0.78f), (byte)(c.b * 0.78f), c.a)
                        : c;
                    // The +1 offset places the image inside out_'s transparent frame.
                    out_.Set(x + 1, y + 1, px);
                }
            // The outline colour comes from HeroArt, not the fixed hex that Outlined uses.
            out_.Outline(HeroArt.Outline);
            var tex = out_.ToTexture();
            // Stored with no count toward Get's eviction limit.
            map[key] = tex;
            return tex;
        }

        /// <summary>Hero texture for a given combo (cached per combo).</summary>
        public static Texture2D HeroTex(string[] rows, string hair, string skin, string shirt,
            string pants, string shoes)
        {
            var k = (rows, hair, skin, shirt, pants, shoes);
            // Unity's null check makes a hero texture destroyed by Get's eviction count as
            // missing.
            if (HeroCache.TryGetValue(k, out var have) && have != null) return have;
            // Past 512 entries the map is emptied without destroying anything. The textures stay
            // in Get's Cache, so a rebuilt combo is served from there unless Get has evicted it.
            if (HeroCache.Count > 512) HeroCache.Clear();
            // Combos whose palette values join to the same string share one Get texture.
            have = Get(rows, HeroPal(hair, skin, shirt, pants, shoes));
            HeroCache[k] = have;
            return have;
        }

        /// <summary>shirt-only convenience with default skin, pants and shoes.</summary>
        public static Texture2D HeroTex(string[] rows, string body, string hair)
        {
            // Hair is passed first because the five-colour overload takes hair first. Body fills
            // the shirt slot, and the skin, pants and shoes hexes are fixed.
            return HeroTex(rows, hair, "#f1c7a1", body, "#39404c", "#5a3a22");
        }

        public static Dictionary<char, string> HeroPal(string body, string hair)
        {
            // Same defaults as the three-argument HeroTex, but returns only the palette.
            return HeroPal(hair, "#f1c7a1", body, "#39404c", "#5a3a22");
        }

        public static Dictionary<char, string> HeroPal(string hair, string skin, string shirt,
            string pants, string shoes)
        {
            // The eye colour 'e' is fixed. Get's cache key is these values joined in the
            // dictionary's enumeration order.
            return new Dictionary<char, string>
            {
                { 'h', hair }, { 's', skin }, { 'e', "#1b1b1b" },
                { 'b', shirt }, { 'l', pants }, { 'f', shoes },
            };
        }

        /// <summary>
        /// Trim and door share one default hex, and the window char 'w' is fixed. The chars R, W,
        /// T, w and D cover every style in HouseStyles.
        /// </summary>
        public static Dictionary<char, string> HousePal(string roof, string wall = "#eadcbc",
            string trim = "#7a4b2a", string door = "#7a4b2a")
        {
            return new Dictionary<char, string>
            {
                { 'R', roof }, { 'W', wall }, { 'T', trim }, { 'w', "#8fd3ff" }, { 'D', door },
            };
        }

        public static Dictionary<char, string> TentPalFor(string canvas)
        {
            // Each call builds a new dictionary, but Get keys on the joined values, so calls with
            // equal canvas colours share a texture.
            return new Dictionary<char, string> { { 'T', canvas }, { 't', "#f3efe2" }, { 'k', "#5a3a22" }, { 'p', "#7a5230" } };
        }

        public static Texture2D Get(string[] rows, Dictionary<char, string> pal)
        {
            // Same two-level lookup as the other caches: rows instance, then joined palette
            // values.
            if (!Cache.TryGetValue(rows, out var map))
                Cache[rows] = map = new Dictionary<string, Texture2D>();
            string key = string.Join(",", pal.Values);
            if (map.TryGetValue(key, out var existing) && existing != null) return existing;
            // Once MaxCached textures exist, the next miss destroys every texture in Cache, clears
            // it and resets the count. Any reference still held to those textures, HeroCache
            // entries included, then compares equal to null in Unity.
            if (s_cached >= MaxCached)
            {
                foreach (var sizes in Cache.Values)
                    foreach (var t in sizes.Values)
                        if (t != null) Object.Destroy(t);
                Cache.Clear();
                s_cached = 0;
                // Clear dropped the map fetched above, so a fresh one is registered for this
                // template.
                Cache[rows] = map = new Dictionary<string, Texture2D>();
            }
            // Width comes from the first row only. Every row must be at least that long or the
            // indexing below throws, and extra chars in longer rows are ignored. An empty rows
            // array throws here.
            int w = rows[0].Length, h = rows.Length;
            // Exactly one texel per template cell, 8-bit RGBA, with no mipmaps.
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            // Point filtering keeps each cell a hard-edged square when scaled up.
            tex.filterMode = FilterMode.Point;
            // Clamp stops edge texels from sampling the opposite side of the texture.
            tex.wrapMode = TextureWrapMode.Clamp;
            var colors = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    char c = rows[y][x];
                    // Texture row 0 is the bottom, so flip rows on upload.
                    colors[(h - 1 - y) * w + x] = c == '.' || !pal.TryGetValue(c, out var hex)
                        ? new Color32(0, 0, 0, 0) : Hex(hex);
                }
            tex.SetPixels32(colors);
            // Apply pushes the pixel array set above to the GPU copy.
            tex.Apply();
            map[key] = tex;
            // Only textures made here count, which is what the eviction check compares against
            // MaxCached.
            s_cached++;
            return tex;
        }

        /// <summary>
        /// Number of textures currently held in Cache. It is reset to zero on eviction.
        /// </summary>
        static int s_cached;
        const int MaxCached = 1024;

        static readonly Dictionary<string[], Dictionary<string, Texture2D>> Cache =
            new Dictionary<string[], Dictionary<string, Texture2D>>();

        /// <summary>
        /// ColorUtility parses HTML-style strings such as "#rrggbb", and the resulting Color
        /// converts implicitly to Color32.
        /// </summary>
        public static Color32 Hex(string hex)
        {
            // Any string that fails to parse yields opaque magenta, so a bad palette entry shows
            // up on screen instead of throwing.
            if (!ColorUtility.TryParseHtmlString(hex, out var c))
                return new Color32(255, 0, 255, 255); // loud magenta = bad palette
            return c;
        }
    }
}
