/*
 * Stores sprite grids and the colour tables that go with them. Each sprite is a string[][]: the
 * outer array lists frames, each frame lists its rows from top to bottom, and each character in a
 * row is one pixel key. A matching Dictionary<char, string> maps those keys to "#rrggbb" hex
 * strings. No table has an entry for '.', and every other character used in a sprite has an entry
 * in that sprite's table. Ghost and Mole each have a second table with the same keys, so one grid
 * can be coloured two ways. The fields are static readonly, so the references are fixed, but the
 * arrays and dictionaries behind them can still be changed at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    /// <summary>
    /// The class holds only static data and has no methods, so it checks nothing. A grid row of the
    /// wrong length, or a character with no table entry, is not caught here. Being internal, it is
    /// visible only within its own assembly.
    /// </summary>
    internal static class CreatureSprites
    {
        /// <summary>
        /// Two frames, each 12 rows by 22 columns. The frames are identical except for the bottom
        /// two rows, where the k and d leg cells sit in different columns. Only those rows change
        /// between frame 0 and frame 1.
        /// </summary>
        public static readonly string[][] Fox = new[]
        {
            new[]
            {
                "................o..o..",
                "...............oO.oO..",
                "...............ooooo..",
                "..............oOoooeo.",
                "WW............oOoooooK",
                "WWo...........ooWWWW..",
                "WWoo...ooooooooWWW....",
                ".Wooo.oOOOOOOoooWW....",
                "..ooooooooooooooWW....",
                "...ddoddddddddoodd....",
                "......kd.kd...kd.kd...",
                "......k...k....k...k..",
            },
            new[]
            {
                "................o..o..",
                "...............oO.oO..",
                "...............ooooo..",
                "..............oOoooeo.",
                "WW............oOoooooK",
                "WWo...........ooWWWW..",
                "WWoo...ooooooooWWW....",
                ".Wooo.oOOOOOOoooWW....",
                "..ooooooooooooooWW....",
                "...ddoddddddddoodd....",
                ".....kd...kd.kd...kd..",
                ".....k.....k.k.....k..",
            }
        };
        /// <summary>
        /// Seven keys, one for each non-dot character in Fox. e and K map to the same string, so
        /// cells marked with either key get the same colour even though the grid keeps them apart.
        /// </summary>
        public static readonly Dictionary<char, string> FoxPal = new Dictionary<char, string>
        {
            { 'o', "#e0782a" }, { 'O', "#f4a45a" }, { 'd', "#b0561c" }, { 'W', "#f3efe2" }, { 'e', "#1f1a24" }, { 'K', "#1f1a24" }, { 'k', "#3a2a2a" }
        };

        /// <summary>
        /// A single frame, 10 rows by 10 columns. Because only frame 0 exists, any frame index
        /// other than 0 is out of range for this array.
        /// </summary>
        public static readonly string[][] Squirrel = new[]
        {
            new[]
            {
                ".tt.......",
                "tTTt...h.h",
                "tTtt..hhhh",
                "tTt..hhhek",
                "tTt..hhhhh",
                ".tt.bbbbB.",
                ".tttbbbBB.",
                "..ttbbbBB.",
                "...tbbbbb.",
                "....bb.bb.",
            }
        };
        /// <summary>
        /// Covers the seven characters t, T, h, b, B, e and k used in Squirrel. The keys are chars,
        /// so lookups are case sensitive: t and T are separate entries with different strings.
        /// </summary>
        public static readonly Dictionary<char, string> SquirrelPal = new Dictionary<char, string>
        {
            { 't', "#d8782e" }, { 'T', "#f0a060" }, { 'h', "#b8602a" }, { 'b', "#b05a2a" }, { 'B', "#f0d0a0" }, { 'e', "#1f1a24" }, { 'k', "#3a2020" }
        };

        /// <summary>
        /// Two frames, each 10 rows by 9 columns. In frame 1 the top two rows are blank and the r,
        /// e and y head cells sit lower in the grid. The bottom two rows of y cells are the same in
        /// both frames.
        /// </summary>
        public static readonly string[][] Chicken = new[]
        {
            new[]
            {
                "......r..",
                ".....rr..",
                ".....wwe.",
                ".....wwwy",
                "ww..wwwr.",
                "wwwwwwww.",
                ".wWWWwww.",
                "..wwwww..",
                "...y.y...",
                "...y.y...",
            },
            new[]
            {
                ".........",
                ".........",
                "ww.......",
                "wwww.....",
                "wwwwwww..",
                ".wWWWwwwr",
                "..wwwwwwe",
                "...ww..wy",
                "...y.y...",
                "...y.y...",
            }
        };
        /// <summary>
        /// Five keys. This is the only table here without a k key, and Chicken has no k cells, so
        /// every non-dot character in both frames still has an entry.
        /// </summary>
        public static readonly Dictionary<char, string> ChickenPal = new Dictionary<char, string>
        {
            { 'r', "#d9534f" }, { 'w', "#f7f3e8" }, { 'W', "#d8d0c0" }, { 'y', "#e8a020" }, { 'e', "#1f1a24" }
        };

        /// <summary>
        /// Two frames, each 14 rows by 25 columns, which makes it the widest of the two-frame
        /// sprites. The frames match except for the bottom two rows, where the kd leg pairs move to
        /// different columns.
        /// </summary>
        public static readonly string[][] Raccoon = new[]
        {
            new[]
            {
                "..................g..g...",
                ".................gG.gG...",
                ".................gggggg..",
                "................gWWWWWg..",
                "................kkWkkkWW.",
                "................gkkkkWWWK",
                "kk..............ggggWWW..",
                "dkk.....ggggggggggggg....",
                ".ddkk.gGGGGGGGGGGgggg....",
                "..kddgGGGGGGGGGGGgggg....",
                "....ggggggggggggggggg....",
                ".....dddgggddddddgddd....",
                ".....kd.kd......kd.kd....",
                ".....k..k.......k..k.....",
            },
            new[]
            {
                "..................g..g...",
                ".................gG.gG...",
                ".................gggggg..",
                "................gWWWWWg..",
                "................kkWkkkWW.",
                "................gkkkkWWWK",
                "kk..............ggggWWW..",
                "dkk.....ggggggggggggg....",
                ".ddkk.gGGGGGGGGGGgggg....",
                "..kddgGGGGGGGGGGGgggg....",
                "....ggggggggggggggggg....",
                ".....dddgggddddddgddd....",
                "....kd...kd....kd...kd...",
                "....k.....k....k.....k...",
            }
        };
        /// <summary>
        /// Six keys: g, G, d, W, k and K. k and K hold different strings, so changing the case of a
        /// cell in the grid changes its colour.
        /// </summary>
        public static readonly Dictionary<char, string> RaccoonPal = new Dictionary<char, string>
        {
            { 'g', "#8a8f98" }, { 'G', "#b4b9c2" }, { 'd', "#5e636c" }, { 'W', "#ececec" }, { 'k', "#23252a" }, { 'K', "#1a1a1a" }
        };

        /// <summary>
        /// One frame, 6 rows by 7 columns. It is the smallest grid in the class in both height and
        /// width.
        /// </summary>
        public static readonly string[][] Sack = new[]
        {
            new[]
            {
                "..kk...",
                ".hhhh..",
                "hHhhhh.",
                "hHhhhhh",
                "hhhhhhd",
                ".hdddd.",
            }
        };
        /// <summary>
        /// Four keys, matching the four non-dot characters k, h, H and d that appear in Sack.
        /// </summary>
        public static readonly Dictionary<char, string> SackPal = new Dictionary<char, string>
        {
            { 'k', "#5a3a1a" }, { 'h', "#c09a5e" }, { 'H', "#e0c08a" }, { 'd', "#8a6a3a" }
        };

        /// <summary>
        /// One frame, 15 rows by 12 columns. It can be coloured by either GhostPal or GhostStunPal
        /// because both tables hold the same six keys. Any new character added to this grid needs
        /// an entry in both tables, or one of the two colourings will have no value for it.
        /// </summary>
        public static readonly string[][] Ghost = new[]
        {
            new[]
            {
                "....wwww....",
                "..wWWWWWWw..",
                ".wWWWWWWWWw.",
                ".wWWWWWWWWw.",
                "wWWkkWWkkWWw",
                "wWWkkWWkkWWw",
                "wWpWWWWWWpWw",
                "wWWWWooWWWWw",
                "wWWWWooWWWWw",
                "wWWWWWWWWWWw",
                "bwWWWWWWWWwb",
                "bbwWWWWWWwbb",
                "bbwWWbbWWwbb",
                "bb.bbb.bbb.b",
                "b...b...b...",
            }
        };
        /// <summary>
        /// The first of Ghost's two tables. Its keys w, W, b, k, o and p match GhostStunPal one for
        /// one, and only the strings differ.
        /// </summary>
        public static readonly Dictionary<char, string> GhostPal = new Dictionary<char, string>
        {
            { 'w', "#c8d0e8" }, { 'W', "#f4f6ff" }, { 'b', "#a8b0d0" }, { 'k', "#1a1a2a" }, { 'o', "#3a3a5a" }, { 'p', "#f0c0d0" }
        };
        /// <summary>
        /// Uses the same keys as GhostPal with different strings. Here k and o share one value and
        /// W and p share another, so with this table the k and o cells merge into one colour and
        /// the W and p cells into another.
        /// </summary>
        public static readonly Dictionary<char, string> GhostStunPal = new Dictionary<char, string>
        {
            { 'w', "#7a9ae0" }, { 'W', "#b8ccff" }, { 'b', "#5a7ac0" }, { 'k', "#ffffff" }, { 'o', "#ffffff" }, { 'p', "#b8ccff" }
        };

        /// <summary>
        /// Two frames, each 10 rows by 11 columns. The first seven rows are identical in both. Rows
        /// 7 and 9 (zero based) differ, where the w cells at the edges change position; row 8 is
        /// the same in both.
        /// </summary>
        public static readonly string[][] Mole = new[]
        {
            new[]
            {
                "...bbbbb...",
                "..bHHBBBb..",
                ".bHBBBBBBb.",
                ".bBkBBBkBb.",
                "bBBBBpBBBBb",
                "bBBBpppBBBb",
                "bbBBBBBBBbb",
                "wbbBBBBBbbw",
                "wwbbbbbbbww",
                "w.w.....w.w",
            },
            new[]
            {
                "...bbbbb...",
                "..bHHBBBb..",
                ".bHBBBBBBb.",
                ".bBkBBBkBb.",
                "bBBBBpBBBBb",
                "bBBBpppBBBb",
                "bbBBBBBBBbb",
                ".bbBBBBBbb.",
                "wwbbbbbbbww",
                ".w.w...w.w.",
            }
        };
        /// <summary>
        /// Six keys, b, B, H, k, p and w. This is the same set as MoleScaredPal, so either table
        /// covers every non-dot cell in both Mole frames.
        /// </summary>
        public static readonly Dictionary<char, string> MolePal = new Dictionary<char, string>
        {
            { 'b', "#4a3426" }, { 'B', "#6e5040" }, { 'H', "#8e6e5a" }, { 'k', "#101010" }, { 'p', "#f08aa0" }, { 'w', "#e8d8c0" }
        };
        /// <summary>
        /// The alternate table for Mole, with the same keys as MolePal. k and p share one string
        /// here, so when this table is used the two k cells and the p cells show as a single
        /// colour.
        /// </summary>
        public static readonly Dictionary<char, string> MoleScaredPal = new Dictionary<char, string>
        {
            { 'b', "#2c3e8a" }, { 'B', "#4a64c8" }, { 'H', "#7a90e0" }, { 'k', "#ffffff" }, { 'p', "#ffffff" }, { 'w', "#c8d8ff" }
        };

        /// <summary>
        /// Two frames, each 10 rows by 12 columns. Frame 1 leaves its top two rows blank and fits
        /// the body into the lower eight rows. The top edge therefore sits two rows lower, while
        /// the body still ends on the last row.
        /// </summary>
        public static readonly string[][] Slime = new[]
        {
            new[]
            {
                "....gggg....",
                "..ggGGGGgg..",
                ".gGLLGGGGGg.",
                ".gGLGGGGGGg.",
                "gGGwkGGwkGGg",
                "gGGwkGGwkGGg",
                "gGGGGGGGGGGg",
                "gGGGGGGGGGGg",
                ".gdddddddddg",
                "..gggggggg..",
            },
            new[]
            {
                "............",
                "............",
                "....gggg....",
                ".ggGGGGGGgg.",
                "gGLLGGGGGGGg",
                "gGLwkGGwkGGg",
                "gGGwkGGwkGGg",
                "gGGGGGGGGGGg",
                "gddddddddddd",
                ".gggggggggg.",
            }
        };
        /// <summary>
        /// Covers g, G, L, d, w and k. Case matters, so g and G are separate entries with different
        /// strings. L appears only in the upper left of each Slime frame.
        /// </summary>
        public static readonly Dictionary<char, string> SlimePal = new Dictionary<char, string>
        {
            { 'g', "#2f7a34" }, { 'G', "#5ccf5c" }, { 'L', "#b8f0a8" }, { 'd', "#43a847" }, { 'w', "#ffffff" }, { 'k', "#1a1a1a" }
        };

        /// <summary>
        /// Two frames, each 10 rows by 11 columns. They match except for the bottom two rows, where
        /// the k cells move. The top two rows of y cells are the same in both frames.
        /// </summary>
        public static readonly string[][] Bug = new[]
        {
            new[]
            {
                "..y.....y..",
                "...y...y...",
                "...rrrrr...",
                "..rRRrrrrr.",
                ".rRrrkrrrkr",
                "rrrrrkrrrrr",
                "rrkrrkrrkrr",
                ".rrrrkrrrr.",
                ".k.k...k.k.",
                "k..k...k..k",
            },
            new[]
            {
                "..y.....y..",
                "...y...y...",
                "...rrrrr...",
                "..rRRrrrrr.",
                ".rRrrkrrrkr",
                "rrrrrkrrrrr",
                "rrkrrkrrkrr",
                ".rrrrkrrrr.",
                "..k.k.k.k..",
                "..k..k.k..k",
            }
        };
        /// <summary>
        /// Four keys, which ties it with SackPal for the fewest in the class. Every non-dot
        /// character in Bug is r, R, k or y.
        /// </summary>
        public static readonly Dictionary<char, string> BugPal = new Dictionary<char, string>
        {
            { 'r', "#c8322a" }, { 'R', "#ff9a6a" }, { 'k', "#1a1a1a" }, { 'y', "#fff2a8" }
        };

        /// <summary>
        /// Two frames, each 15 rows by 16 columns. Frame 0 has two blank top rows. Frame 1 has four
        /// blank top rows and two blank bottom rows, and its h, p, e and k cells sit lower and
        /// further right. Its bottom k cells also reach toward both edges.
        /// </summary>
        public static readonly string[][] Hare = new[]
        {
            new[]
            {
                "................",
                "................",
                "...........hp...",
                "..........hHp...",
                "..........hHp...",
                ".........hhHp...",
                ".........hHhh...",
                "........hHhhhh..",
                "........hhhhehk.",
                "..hhh...hhhhhh..",
                ".hHHhhhhhhhhW...",
                "WhHhhhhhhhhW....",
                "Whhhhhhhhhhh....",
                ".dhhhhhhhhd.....",
                "..ddk...kk......",
            },
            new[]
            {
                "................",
                "................",
                "................",
                "................",
                "............hpp.",
                "..........hhHp..",
                ".........hhhhhh.",
                "........hhhhhehk",
                ".hhhhhhhhhhhhh..",
                "WhHHHHHhhhhhW...",
                "Whhhhhhhhhhh....",
                ".dhhhhhhhhdkk...",
                "kk.dd........kk.",
                "................",
                "................",
            }
        };
        /// <summary>
        /// Seven keys. W, e and k hold the same strings as the same keys in FoxPal, but d has a
        /// different string, so the two tables cannot be swapped for each other.
        /// </summary>
        public static readonly Dictionary<char, string> HarePal = new Dictionary<char, string>
        {
            { 'h', "#9a8670" }, { 'H', "#c8b496" }, { 'd', "#6a5a48" }, { 'W', "#f3efe2" }, { 'p', "#d89a9a" }, { 'e', "#1f1a24" }, { 'k', "#3a2a2a" }
        };

        /// <summary>
        /// Three frames, each 28 rows by 28 columns, the largest grid here. Frames 0 and 1 share
        /// their first 20 rows and differ in the leg rows below, where frame 1 spreads the bd pairs
        /// outward. Frame 2 blanks its top 12 rows and places the a, A and e cells in the lower
        /// right columns instead; it is also the only frame with v cells.
        /// </summary>
        public static readonly string[][] Deer = new[]
        {
            new[]
            {
                "..............a....a........",
                "..............aa..aa.a......",
                ".............a.aAAa.a.......",
                "...............aAAaa........",
                "..............bb.bb.bb......",
                "...............bBbbbb.......",
                "...............bBbbebb......",
                "...............bbbbbbbbk....",
                "................bbbbbbb.....",
                "...............bBbbW........",
                "..............bBbbW.........",
                ".............bBbbbW.........",
                "..WW..bbbbbbbBbbbbW.........",
                ".WWbbbBBBBBBBBBbbbb.........",
                ".WWbbbbbbbbbbbbbbbb.........",
                "..Wbbbbbbbbbbbbbbbd.........",
                "...dbbbbbbbbbbbbbbd.........",
                "....dddbbbbbbbbddd..........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "....kk.kk.....kk.kk.........",
            },
            new[]
            {
                "..............a....a........",
                "..............aa..aa.a......",
                ".............a.aAAa.a.......",
                "...............aAAaa........",
                "..............bb.bb.bb......",
                "...............bBbbbb.......",
                "...............bBbbebb......",
                "...............bbbbbbbbk....",
                "................bbbbbbb.....",
                "...............bBbbW........",
                "..............bBbbW.........",
                ".............bBbbbW.........",
                "..WW..bbbbbbbBbbbbW.........",
                ".WWbbbBBBBBBBBBbbbb.........",
                ".WWbbbbbbbbbbbbbbbb.........",
                "..Wbbbbbbbbbbbbbbbd.........",
                "...dbbbbbbbbbbbbbbd.........",
                "....dddbbbbbbbbddd..........",
                "....bd.bd.....bd.bd.........",
                "....bd.bd.....bd.bd.........",
                "...bd...bd...bd...bd........",
                "...bd...bd...bd...bd........",
                "...bd...bd...bd...bd........",
                "..bd.....bd.bd.....bd.......",
                "..bd.....bd.bd.....bd.......",
                "..bd.....bd.bd.....bd.......",
                ".bd.......bdbd......bd......",
                ".kk.......kkkk......kk......",
            },
            new[]
            {
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "............................",
                "..WW..bbbbbbbBbbbb..........",
                ".WWbbbBBBBBBBBBbbbbb........",
                ".WWbbbbbbbbbbbbbbbbbb.......",
                "..Wbbbbbbbbbbbbbbbdbbb......",
                "...dbbbbbbbbbbbbbbd.Wbb.....",
                "....dddbbbbbbbbddd...Wbb....",
                "....bd.bd.....bd.bd...Wbb.a.",
                "....bd.bd.....bd.bd....bbaA.",
                "....bd.bd.....bd.bd...bbbAa.",
                "....bd.bd.....bd.bd..bbBbba.",
                "....bd.bd.....bd.bd..bBbbeb.",
                "....bd.bd.....bd.bd..bbbbbb.",
                "....bd.bd.....bd.bd...bbbbb.",
                "....bd.bd.....bd.bd....bbbb.",
                "....bd.bd.....bd.bd.....bbk.",
                "....kk.kk.....kk.kk...vv.vv.",
            }
        };
        /// <summary>
        /// Nine keys, the most of any table here. Only frame 2 of Deer uses v, so removing that key
        /// would leave those cells without an entry.
        /// </summary>
        public static readonly Dictionary<char, string> DeerPal = new Dictionary<char, string>
        {
            { 'b', "#a8683a" }, { 'B', "#c88a54" }, { 'd', "#7a4826" }, { 'W', "#efe4cc" },
            { 'a', "#e0d0b0" }, { 'A', "#a89878" }, { 'e', "#1f1a24" }, { 'k', "#2a1e1a" }, { 'v', "#6a9a3a" }
        };

        /// <summary>
        /// Three frames, each 7 rows by 14 columns. Frames 0 and 1 differ only in the last row,
        /// where both kk pairs shift one column to the right. Frame 2 has a blank top row and uses
        /// only s and S, with no f, e or k cells.
        /// </summary>
        public static readonly string[][] Hedgehog = new[]
        {
            new[]
            {
                "....sSsS......",
                "..sSsSsSsS....",
                ".sSsSsSsSsff..",
                "sSsSsSsSsfffe.",
                "sSsSsSsSffffk.",
                ".ffffffffff...",
                "..kk...kk.....",
            },
            new[]
            {
                "....sSsS......",
                "..sSsSsSsS....",
                ".sSsSsSsSsff..",
                "sSsSsSsSsfffe.",
                "sSsSsSsSffffk.",
                ".ffffffffff...",
                "...kk...kk....",
            },
            new[]
            {
                "..............",
                "....sSsS......",
                "..sSsSsSsS....",
                ".sSsSsSsSsS...",
                ".SsSsSsSsSs...",
                "..sSsSsSsS....",
                "....sSsS......",
            }
        };
        /// <summary>
        /// Five keys. Frames 0 and 1 use all five, while frame 2 needs only s and S.
        /// </summary>
        public static readonly Dictionary<char, string> HedgehogPal = new Dictionary<char, string>
        {
            { 's', "#5a4030" }, { 'S', "#a07a52" }, { 'f', "#d8b890" }, { 'e', "#1f1a24" }, { 'k', "#2a1e1a" }
        };

        /// <summary>
        /// Three frames, each 12 rows by 22 columns. Frames 0 and 1 differ only in the last three
        /// rows, where the dd and kk legs move. Frame 2 keeps frame 0's legs on the left but
        /// changes row 2 and rows 7 to 11 (zero based) on the right, adding a second group of e, W
        /// and p cells below the first.
        /// </summary>
        public static readonly string[][] Boar = new[]
        {
            new[]
            {
                "......................",
                "....b.b.b.b...........",
                "...bbbbbbbbbbb.bb.....",
                "..bBBBBBBBBBbbbbbb....",
                ".bbbbbbbbbbbbbbbBbe...",
                "tbbbbbbbbbbbbbbbbbbbb.",
                ".bbbbbbbbbbbbbbbbbbWpp",
                ".dbbbbbbbbbbbbbbbbbbpp",
                "..dddbbbbbbbbbbbbdd...",
                "...dd.dd.....dd.dd....",
                "...dd.dd.....dd.dd....",
                "...kk.kk.....kk.kk....",
            },
            new[]
            {
                "......................",
                "....b.b.b.b...........",
                "...bbbbbbbbbbb.bb.....",
                "..bBBBBBBBBBbbbbbb....",
                ".bbbbbbbbbbbbbbbBbe...",
                "tbbbbbbbbbbbbbbbbbbbb.",
                ".bbbbbbbbbbbbbbbbbbWpp",
                ".dbbbbbbbbbbbbbbbbbbpp",
                "..dddbbbbbbbbbbbbdd...",
                "...dd..dd...dd..dd....",
                "..dd....dd.dd....dd...",
                "..kk....kk.kk....kk...",
            },
            new[]
            {
                "......................",
                "....b.b.b.b...........",
                "...bbbbbbbbbbb.b......",
                "..bBBBBBBBBBbbbbbb....",
                ".bbbbbbbbbbbbbbbBbe...",
                "tbbbbbbbbbbbbbbbbbbbb.",
                ".bbbbbbbbbbbbbbbbbbWpp",
                ".dbbbbbbbbbbbbbbBbebpp",
                "..dddbbbbbbbbbbbbbbbb.",
                "...dd.dd.....dd.bbbWpp",
                "...dd.dd.....dd.bbbbpp",
                "...kk.kk.....kk.bdd...",
            },
        };
        /// <summary>
        /// Eight keys. t and d hold the same string, so the single t cell at the left edge of row 5
        /// gets the same colour as the d cells.
        /// </summary>
        public static readonly Dictionary<char, string> BoarPal = new Dictionary<char, string>
        {
            { 'b', "#5a4434" }, { 'B', "#7a6050" }, { 'd', "#3e2e24" }, { 'e', "#1a1010" }, { 'W', "#f0e8d8" }, { 'p', "#8a6a60" }, { 't', "#3e2e24" }, { 'k', "#1e1612" }
        };
    }
}
