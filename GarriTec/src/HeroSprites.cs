/*
 * Holds the pixel art for one character as fixed data, with no behaviour of its own. The side-view
 * parts face left, and the front-view parts are 16-wide strips; in both, each string is one row
 * and each letter is a colour token. Arm poses and held props are lists of (number, number, token
 * run) tuples, looked up by pose name or by prop index. Hair styles come in two parallel arrays,
 * one side and one front, and HairFlowFrom keeps one value per style. Fixed gives hex colours to
 * 17 tool, prop and accent tokens; letters such as S, H, C, P and N have no entry there.
 */
using System.Collections.Generic;

// Procedural side-view hero bitmaps (procedural-art layer, Kept Pieces).
// The side creature's head, hair, torso and hand carry the eyes and the read;
// the front strips hold the frontal look.
namespace GarriTec
{
    /// <summary>
    /// Being static, the class can be neither instantiated nor inherited, and being internal, only
    /// its own assembly can reach it. Its static readonly fields are set once by the type
    /// initializer, in textual order, before first use, and every caller shares those single
    /// instances. readonly stops a field from being reassigned, but not the arrays, dictionaries or
    /// set it points to from being changed. Any write into them, such as replacing a row string,
    /// alters the art for every later reader.
    /// </summary>
    internal static class HeroSprites
    {
        /// <summary>
        /// OX and OY are compile-time constants, not fields read at run time. Each use site has the
        /// literal value (3 here, 4 for OY) substituted when it is compiled, so they also work in
        /// constant expressions such as switch labels.
        /// </summary>
        public const int OX = 3;
        public const int OY = 4;

        // ----- HEAD: side-left face, 18x14, facing left.
        // One dark eye column, a rosy cheek and a small mouth; no nose.
        public static readonly string[] Face = new string[]
        {
            "..................",
            "..................",
            "..................",
            "......SSSSSSSS....",   //  6 crown/forehead plane
            ".....SSSSSSSSSSS..",   //  5
            "....SSSSSSSSSSSS..",   //  4
            "....SSSSSSSSSSSS..",   //  3
            "....SSSSSSSSSESS..",   //  2 eye row: dark eye 13
            "....SSSsSSSSSESSS.",   //  1 lighter upper lid on the plane
            "....SSSssSSSSSSS..",   //  0 plane into the muzzle
            ".....SSSSSSSRSSS..",   // -1 rosy cheek
            ".....sSSSSSSSSMS..",   // -2 muzzle + the smug mouth
            "......ssSSSSSSS...",   // -3 chin into the throat
            "........sssss....."    // -4 jaw/neck plane
        };

        // Beret hair, index by hair_v. h = deep violet, J = inner fold,
        // T = tail ribbon.
        public static readonly string[][] Hair = new string[][]
        {
            // V2 windswept — default long read; one clean curl at the back
            new string[]
            {
                ".......HHHHH......", // 12
                ".....HHhhhhHHH....", // 11
                "....HHhhhHHHhHH...", // 10
                "...HHHHHHHHHHHHH..", // 9
                "...HHHHHHHHHHHHH..", // 8
                "...JHHHHHHHHH.HH..", // 7 fold into the braid direction
                "...JHHHHH.........", // 6
                "...JJHHH..........", // 5
                "...JJHH...........", // 4
                "....JJH...........", // 3
                "....JJ............", // 2
                ".....J............"  // 1
            },
            // V0 neat — short tie
            new string[]
            {
                "......H.H.H.H.....",
                ".....HHhHhHhHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "...HHHHHHHHHHHHH..",
                "...JHHHHHHHH.HHH..",
                "...JHHHHHH........",
                "...JJHHH..........",
                "....JHH...........",
                "....JJ............"
            },
            // V1 waves — the locks, long and loose
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "...HHHHHHHHHHHHH..",
                "..JHHHHHHHHH.HHH..",
                "..JHHHHHHHH.......",
                "..JJHHHHHH........",
                "..JJHHHHH.........",
                "..JJHHHHH.........",
                "..JJHHHH..........",
                "..JJHHHH..........",
                "..JJHHH...........",
                "..JJHHH...........",
                "..JJHH............",
                "...JJH............"
            },
            // V3 ponytail — the held pony
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "...HHHHHHHHHHHHH..",
                ".TTJHHHHHHHH.HHH..",
                "HHTJHHHHHH........",
                "HHJJHHHH..........",
                "HJ.JJHH...........",
                "HJ..JJ............",
                "HJ................",
                "JJ................",
                ".J................"
            },
            // V4 curl (Hereditary crest) — a full ringlet
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "...HHHHHHHHHHHHH..",
                "...JHHHHHHHH.HHH..",
                "...JHHHHHH........",
                "...JJHHHH.........",
                "...JJHHH..........",
                "...JJJHH..........",
                "....JHJ...........",
                "....HJ............",
                "....JH............",
                "....HJ............",
                "....TT............",
                "....JH............"
            },
            // V5 wide (Honest cold) — a broad, even beret over the crown
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "..HH.HhhhHHHhHH...",
                ".HhHHHHHHHHHHHHH..",
                ".HHJHHHHHHHHHHHH..",
                "..JJHHHHHHHHH.HH..",
                "...JHHHHH.........",
                "...JJHHH..........",
                "...JJHH...........",
                "....JJ............"
            },
            // V6 twin (the Forge-tempered default)
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "..HHHHHHHHHHHHHH..",
                "..JHHHHHHHHHH.HH..",
                "..JHHHHHHH........",
                "..JJHHHHH.........",
                "..JJHHHHH.........",
                "..JJHHHHH.........",
                "..JJHHHHH.........",
                "..JJJJJJ.........."
            },
            // V7 dust (Kept-Piece rare) — a wider nape swing with crest flecks
            new string[]
            {
                "......H.HHH.H.....",
                "....HHHhHhhHHH....",
                "...HhHhhhHHHhHH...",
                "..HHHHHHHHHHHHHH..",
                ".HHhHHHHHHHHHHHH..",
                "..JHHhHHHHHH.HHH..",
                ".HJHHHHH.HH.......",
                "..JHhHHH..........",
                ".HJJHHH...........",
                "..JHHJ............",
                "...JJ............."
            },
            // V8 fringe
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "...HHHHHHHHHHHHH..",
                "...JHHHHHHHH.HHH..",
                "..TJHHHHHH........",
                ".HTJJHHHH.........",
                "HHJ.JJHH..........",
                "HJ...JJ...........",
                "HJ................",
                "J................."
            },
            // V9 long fall — a curl at the tip
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "...HHHHHHHHHHHHH..",
                "..JHHHHHHHHH.HHH..",
                "..JHHHHHHHH.......",
                "..JJHHHHHH........",
                "..JJHHHHHH........",
                "...JHHHHH.........",
                "...JJHHHH.........",
                "....JJHH..........",
                "....HJ............",
                "....JH............",
                "....HJ............",
                "....JH............",
                "....TT............",
                "....JH............"
            },
            // V10 tied
            new string[]
            {
                ".......HHHHH......",
                ".....HHhhhhHHH....",
                "....HHhhhHHHhHH...",
                "...HHHHHHHHHHHHH..",
                "..HHHHHHHHHHHHHHH.",
                "..JHHHHHHHHHHHHHH.",
                "..JHHHHHHHHhHH....",
                "..JJHHHHHH........",
                "..JJHHHHH.........",
                "..JJHHHHH.........",
                "..JJHHHH..........",
                "..JJHHHH..........",
                "..JJHHH...........",
                "...JJH............"
            }
        };
        // per hair_v: the index where the swept flow begins (lean only after)
        public static readonly int[] HairFlowFrom = { 99, 99, 12, 7, 11, 99, 99, 8, 8, 12, 11 };

        // ----- TORSO: the coat body, 16x7, facing left.
        // 'c' garment at the creature's front edge, 'C' the body behind it,
        // 'D' the dark line.
        public static readonly string[] Torso = new string[]
        {
            ".....cCCCCD.....", // -1
            "....cCCCCCCD....", // -2
            "....cCCCCCCD....", // -3
            "....cCCCCCCD....", // -4
            "....cCCCCCCD....", // -5
            "....cCCCCCCD....", // -6
            "....DDDDDDDD...."  // -7
        };

        // ----- ARM: ARM_NEAR, pivoting at the shoulder; per pose.
        // 'w' = haft, 'g'/'G' = tool head and its shadow.
        public static readonly Dictionary<string, (int, int, string)[]> Near =
            new Dictionary<string, (int, int, string)[]>
        {
            // Each Near entry is a list of runs: the string is a run of tokens, and the two
            // numbers place it. Down a hanging arm, the second number rises by one per entry
            // (hang: 15 to 21) while the first stays near 7. The fwd and back poses mirror each
            // other: their first numbers pair up to 14 (fwd2 goes 7, 8, 9, 10, 11, 11 and back2
            // goes 7, 6, 5, 4, 3, 3). Only axe1, pick1 and hammer1 reach negative second numbers,
            // down to -3, and those are exactly the three names in BehindHead. Keys are
            // case-sensitive strings, and reading an absent key through the indexer throws
            // KeyNotFoundException.
            ["hang"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,16,"cCD"), (7,17,"cCD"), (7,18,"cCD"), (7,19,"cCD"),
                (7,20,"sS"), (7,21,"sS")
            },
            ["fwd1"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,16,"cCD"), (8,17,"cCD"), (8,18,"cCD"),
                (9,19,"sS"), (9,20,"sS")
            },
            ["fwd2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (9,17,"cCD"), (10,18,"cCD"),
                (11,19,"sS"), (11,20,"S")
            },
            ["back1"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,16,"cCD"), (6,17,"cCD"), (6,18,"cCD"),
                (5,19,"sS"), (5,20,"sS")
            },
            ["back2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (6,16,"cCD"), (5,17,"cCD"), (4,18,"cCD"),
                (3,19,"sS"), (3,20,"s")
            },
            ["axe1"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,14,"cC"), (7,13,"cC"), (7,12,"cC"), (7,11,"cC"),
                (6,9,"SS"), (6,10,"sS"),
                (6,8,"w"), (6,7,"w"), (6,6,"w"), (6,5,"w"), (6,4,"w"),
                (5,3,"w"), (5,2,"w"), (5,1,"w"), (5,0,"w"), (5,-1,"w"),
                (2,-3,"gggg"), (2,-2,"gGgg"), (3,-1,"gg")
            },
            ["axe3"] = new (int, int, string)[]
            {
                (7,15,"cCCCD"), (8,16,"cCCD"), (12,15,"SS"), (12,16,"sS"),
                (13,14,"w"), (13,13,"w"), (13,12,"w"), (13,11,"w"),
                (14,10,"gg"), (14,11,"gG"), (14,12,"g")
            },
            ["axe2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (9,17,"cCD"), (10,18,"cCD"),
                (11,19,"SS"), (11,20,"sS"),
                (13,21,"w"), (13,22,"w"), (14,23,"w"),
                (13,24,"gggg"), (14,25,"Gg"), (15,26,"g")
            },
            ["pick1"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,14,"cC"), (7,13,"cC"), (7,12,"cC"), (7,11,"cC"),
                (6,9,"SS"), (6,10,"sS"),
                (6,8,"w"), (6,7,"w"), (6,6,"w"), (6,5,"w"), (6,4,"w"),
                (5,3,"w"), (5,2,"w"), (5,1,"w"), (5,0,"w"), (5,-1,"w"),
                (2,-3,"ggGggg"), (1,-2,"g"), (8,-2,"g"), (0,-1,"g"), (9,-1,"g")
            },
            ["pick3"] = new (int, int, string)[]
            {
                (7,15,"cCCCD"), (8,16,"cCCD"), (12,15,"SS"), (12,16,"sS"),
                (13,14,"w"), (13,13,"w"), (13,12,"w"),
                (11,11,"gggGg"), (11,12,"g"), (15,12,"g")
            },
            ["pick2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (9,17,"cCD"), (10,18,"cCD"),
                (11,19,"SS"), (11,20,"sS"),
                (13,21,"w"), (13,22,"w"), (14,23,"w"), (14,24,"w"),
                (12,25,"gGggg"), (12,26,"g"), (16,26,"g")
            },
            ["hammer1"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,14,"cC"), (7,13,"cC"), (7,12,"cC"),
                (7,10,"SS"), (7,11,"sS"),
                (8,9,"w"), (8,8,"w"), (8,7,"w"), (8,6,"w"), (8,5,"w"),
                (8,4,"w"), (8,3,"w"), (8,2,"w"), (8,1,"w"), (8,0,"w"),
                (7,-3,"ggg"), (7,-2,"gGg")
            },
            ["hammer3"] = new (int, int, string)[]
            {
                (7,15,"cCCCD"), (12,15,"SS"), (12,16,"sS"),
                (13,14,"w"), (13,13,"w"), (12,11,"ggg"), (12,12,"gGg")
            },
            ["hammer2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (9,17,"cCCD"),
                (12,18,"SS"), (12,19,"sS"), (13,20,"w"),
                (12,21,"gggg"), (12,22,"gGGg")
            },
            ["trowel1"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (9,17,"cCD"), (10,18,"cCD"),
                (11,19,"SS"), (11,20,"sS"),
                (12,21,"w"), (12,22,"gg"), (13,23,"g")
            },
            ["trowel3"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (9,17,"cCCD"),
                (12,17,"SS"), (12,18,"sS"), (13,19,"w"), (13,20,"gg")
            },
            ["sprout2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,15,"CCD"), (10,14,"cCD"),
                (12,13,"SS"), (12,14,"sS"),
                (13,10,"v"), (13,11,"v"), (13,12,"v"),
                (12,9,"vv"), (14,9,"v"),
                (13,15,"o")
            },
            ["flower2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,15,"CCD"), (10,14,"cCD"),
                (12,13,"SS"), (12,14,"sS"),
                (13,10,"v"), (13,11,"v"), (13,12,"v"),
                (12,8,"fff"), (13,7,"f"), (13,9,"y")
            },
            ["bucket1"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,16,"cCD"), (8,17,"cCD"),
                (9,18,"SS"), (9,19,"sS"), (9,20,"uuuu"), (9,21,"uUUu"),
                (10,22,"uu"), (10,23,"uu")
            },
            ["bucket3"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (7,16,"cCD"), (8,17,"cCD"),
                (9,18,"SS"), (9,19,"sS"), (10,19,"uuu"), (10,20,"uUUu"),
                (11,21,"uuu"), (11,22,"u")
            },
            ["bucket2"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCCD"), (11,17,"SS"), (11,18,"sS"),
                (12,18,"uuu"), (12,19,"uUUu"), (13,20,"uuu"),
                (15,21,"y"), (14,23,"y"), (15,25,"y"), (14,27,"y")
            },
            ["wave"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,14,"cC"), (9,13,"cC"), (9,12,"cC"), (9,11,"cC"),
                (9,9,"SS"), (9,10,"sS"), (11,9,"S"), (8,8,"S.S")
            },
            ["drink"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (10,15,"cC"), (11,14,"cC"),
                (12,12,"SS"), (12,13,"sS"),
                (13,9,"kk"), (13,10,"kk"), (13,11,"kk"), (14,8,"k")
            },
            ["hold"] = new (int, int, string)[]
            {
                (7,15,"cCD"), (8,16,"cCD"), (9,17,"cCCD"),
                (12,17,"SS"), (12,18,"sS")
            }
        };

        // ----- PROPS: held items, indexed by prop.
        public static readonly (int, int, string)[][] Props = new (int, int, string)[][]
        {
            // 0 blade
            new (int, int, string)[0],
            // 1 basket
            new (int, int, string)[]
            {
                (12,14,"kk"),(12,15,"kk"),(12,16,"kk")
            },
            // 2 bundle
            new (int, int, string)[]
            {
                (6,17,"llll"),(5,18,"llllll"),(5,19,"lLLlll"),(6,20,"llll"),(10,17,"l"),
                (11,16,"l"),(12,15,"l"),(13,14,"L")
            },
            // 3 crystal — the Generous-stone gleam
            new (int, int, string)[]
            {
                (12,13,"rrrr"),(12,14,"rWWr"),(12,15,"rWWr"),(12,16,"rrrr")
            },
            // 4 seed
            new (int, int, string)[] { (13,13,"e"),(13,14,"w"),(13,15,"w"),(13,16,"w") },
            // 5 hoe-back
            new (int, int, string)[]
            {
                (12,12,"ggg"),(13,13,"w"),(13,14,"w"),(13,15,"w"),(13,16,"w")
            }
        };

        // ----- FAR ARM: ARM_FAR, behind the body; hangs low and angles with
        // the pose.
        public static readonly Dictionary<string, (int, int, string)[]> Far =
            new Dictionary<string, (int, int, string)[]>
        {
            // Far uses Near's tuple layout with three keys. "none" is a present key holding a
            // zero-length array, so looking it up succeeds and yields no runs instead of failing.
            // "fwd" and "back" share their second numbers (16 to 19), and their first numbers pair
            // up to 13: 10 with 3, 11 with 2, 12 with 1. These dictionaries are filled with index
            // initializers, so a repeated key would silently replace the earlier entry rather than
            // throw as Add does.
            ["none"] = new (int, int, string)[0],
            ["fwd"] = new (int, int, string)[]
            {
                (10,16,"DD"), (11,17,"DD"), (12,18,"s"), (12,19,"s")
            },
            ["back"] = new (int, int, string)[]
            {
                (3,16,"DD"), (2,17,"DD"), (1,18,"s"), (1,19,"s")
            }
        };

        // Poses whose raised arm and tool pass behind the head
        // (axe / hammer / pickaxe).
        public static readonly HashSet<string> BehindHead = new HashSet<string>
        {
            "axe1", "hammer1", "pick1"
        };

        // ----- LOW LEGS: crouch/sit posture strips.
        public static readonly string[] LegsCrouch = new string[]
        {
            "................",
            "................",
            "................",
            ".....pPPPPPQ....",
            ".....pPPPPPPPQ..",
            "....PQQ...pPPQ..",   // shin plane forward, thigh back
            "..NNQQQ...pPPQ..",   // the tucked foot sole, to ground
            "..NNN.....NBBBB."
        };
        /// <summary>
        /// LegsCrouch, LegsSit and SkirtSit are all 8 rows of 16 tokens, the same width as the
        /// front strips. LegsSit leaves five blank rows where LegsCrouch leaves three, so its
        /// seated thigh row, eight P tokens between p and Q, falls two rows lower within the same
        /// frame. Its foot row ends in the same NBBBB run that LegsCrouch ends with, shifted one
        /// column right (columns 11 to 15 instead of 10 to 14).
        /// </summary>
        public static readonly string[] LegsSit = new string[]
        {
            "................",
            "................",
            "................",
            "................",
            "................",
            ".....pPPPPPPPPQ.",   // the seated read
            "............pPQ.",
            "...........NBBBB"
        };
        /// <summary>
        /// SkirtSit matches LegsSit in its five blank rows and its final NBBBB foot row, and
        /// differs only in rows 6 and 7. Its thigh row starts one column earlier (p at column 4
        /// instead of 5) with nine P tokens. The next row becomes a full band of Q tokens ending in
        /// the skin tokens S, S and s, where LegsSit has only a short pPQ run.
        /// </summary>
        public static readonly string[] SkirtSit = new string[]
        {
            "................",
            "................",
            "................",
            "................",
            "................",
            "....pPPPPPPPPPQ.",
            "....QQQQQQQQSSs.",   // the shin face row
            "...........NBBBB"
        };

        // ----- FRONTAL (front strips only: IDLE_FRONT + WALK_FRONT). The
        // creature girl faces the camera.
        public static readonly string[] FaceFront = new string[]
        {
            "................",
            "................",
            "................",
            "................",
            "..SSSSSSSSSSSS..",
            ".SSSSSSSSSSSSSS.",
            ".SSSSSSSSSSSSSS.",
            ".SSSSESSSSESSSS.",
            ".sSSSESSSSESSSs.",
            ".sSSSSSSSSSSSSs.",
            "..sSRSSSSSSRSs..",
            "..sSSSSMMSSSSs..",
            "...ssSSSSSSss...",
            "......ssss......"
        };

        /// <summary>
        /// HairFront keeps the same order of style labels as Hair: position 0 is the V2 block, 1 is
        /// V0, 2 is V1, and from 3 on the position equals the label. So a given index names the
        /// same style in both arrays. Heights differ by style and by view: side V9 has 18 rows and
        /// front V9 has 16. V3 and V9 place their extra hair on one side only. HairFlowFrom, above,
        /// also has 11 entries. Its 99s exceed the height of every side style (the tallest has 18
        /// rows), while each other value lies below its own style's height; for example, index 3 is
        /// 7 against 13 rows.
        /// </summary>
        public static readonly string[][] HairFront = new string[][]
        {
            // V2 windswept
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                ".HHHHHHHHHHHHHH.",
                ".JHH.HH..HH.HHJ.",
                ".J............J.",
                ".J............J."
            },
            // V0 neat
            new string[]
            {
                "....H.H..H.H....",
                "...HHHhhhhHHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                ".HHHHHHHHHHHHHH.",
                ".JHHHHHHHHHHHHJ."
            },
            // V1 waves — locks fall to the shoulders
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                "JHHHHHHHHHHHHHHJ",
                "JJHH.HH..HH.HHJJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                ".J............J."
            },
            // V3 ponytail — the held pony drawn over the shoulder
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH.T.",
                "..HHhhHHHHhhHHTH",
                ".HHHHHHHHHHHHHHH",
                ".HHHHHHHHHHHHHHJ",
                ".JHH.HH..HH.HHJJ",
                ".J............JH",
                ".J.............J"
            },
            // V4 curl — a ringlet at each shoulder
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                "JHHHHHHHHHHHHHHJ",
                "JJHH.HH..HH.HHJJ",
                "JH............HJ",
                "HJ............JH",
                "JH............HJ",
                "HJ............JH",
                "JH............HJ",
                "HJ............JH",
                "JH............HJ",
                "TT............TT",
                "J..............J"
            },
            // V5 wide
            new string[]
            {
                "......hHHH......",
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                ".HHHHHHHHHHHHHH.",
                ".JHH.HH..HH.HHJ.",
                ".J............J."
            },
            // V6 twin
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                "JHHHHHHHHHHHHHHJ",
                "JJHH.HH..HH.HHJJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JJJ..........JJJ"
            },
            // V7 dust
            new string[]
            {
                "....H.HHHH.H....",
                "..HHHhHhhHhHHH..",
                ".HHhHHHHHHHHhHH.",
                "HHHHHHHHHHHHHHHH",
                "HHHHHHHHHHHHHHHH",
                "JHHH.HH..HH.HHHJ",
                "HJ............JH",
                "JH............HJ",
                "HJ............JH",
                ".J............J."
            },
            // V8 fringe
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                ".HHHHHHHHHHHHHH.",
                "TJHH.HH..HH.HHJT",
                "HT............TH",
                "HH............HH",
                "JH............HJ",
                "J..............J"
            },
            // V9 long fall — a curl at the tip
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                ".HHHHHHHHHHHHHHJ",
                ".JHH.HH..HH.HHJJ",
                ".J............HJ",
                ".J............JH",
                "..............HJ",
                "..............JH",
                "..............HJ",
                "..............JH",
                "..............HJ",
                "..............TT",
                "..............JH",
                "...............J"
            },
            // V10 tied
            new string[]
            {
                ".....HHHHHH.....",
                "...HHhhhhhhHH...",
                "..HHhhHHHHhhHH..",
                ".HHHHHHHHHHHHHH.",
                "JHHHHHHHHHHHHHHJ",
                "JHHHHHHHHHHHHHHJ",
                "JHhHhHhHhHhHhHHJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                "JH............HJ",
                ".J............J."
            }
        };

        /// <summary>
        /// TorsoFront is 8 rows of 16, one row taller than the side Torso. The side Torso ends in a
        /// full D row, but here the D band is row 6 and spans only columns 4 to 11 between the
        /// outer cC and CD pairs. The last two rows place skin tokens (sS at columns 2 and 3, Ss at
        /// columns 12 and 13) directly under those outer pairs.
        /// </summary>
        public static readonly string[] TorsoFront = new string[]
        {
            "....cCCCCCCD....",
            "..cCcCCCCCCDCD..",
            "..cCcCCCCCCDCD..",
            "..cCcCCCCCCDCD..",
            "..cCcCCCCCCDCD..",
            "..cCDDDDDDDDCD..",
            "..sS........Ss..",
            "..sS........Ss.."
        };

        /// <summary>
        /// The waist rows are one pPPPPPPQ run over columns 4 to 11. Rows 3 to 6 split that span
        /// into two pPPQ runs, one per leg, each keeping the p-then-Q edge order. The two foot
        /// rows, NBBBNNBBBN, span columns 3 to 12, one column wider than the legs on each side.
        /// </summary>
        public static readonly string[] LegsFront = new string[]
        {
            "....pPPPPPPQ....",
            "....pPPPPPPQ....",
            "....pPPQpPPQ....",
            "....pPPQpPPQ....",
            "....pPPQpPPQ....",
            "....pPPQpPPQ....",
            "...NBBBNNBBBN...",
            "...NBBBNNBBBN..."
        };
        /// <summary>
        /// SkirtFront has the same 8 rows of 16 as LegsFront. The skirt widens by one column on
        /// each side per row (8, then 10, then 12 tokens) and closes in a 12-wide band of Q tokens.
        /// Below it, the legs are drawn as skin-token pairs SS at columns 5-6 and 9-10. The
        /// NBBBNBBB feet return to columns 4 to 11, the same span as the skirt's top row.
        /// </summary>
        public static readonly string[] SkirtFront = new string[]
        {
            "....pPPPPPPQ....",
            "...pPPPPPPPPQ...",
            "..pPPPPPPPPPPQ..",
            "..QQQQQQQQQQQQ..",   // shin plane
            ".....SS..SS.....",
            ".....SS..SS.....",
            "....NBBBNBBB....",
            "....NBBBNBBB...."
        };

        // Fixed colors for the art-only tokens.
        public static readonly Dictionary<char, string> Fixed = new Dictionary<char, string>()
        {
            ['w'] = "#8a5a2a",  // hoe haft (a tool accent, like the axe stripe)
            ['g'] = "#c9d0d3",  // ring metal
            ['G'] = "#8a95a0",  // haft shadow
            ['K'] = "#2a1d2e",  // ink
            ['W'] = "#ffffff",  // sclera
            ['T'] = "#d9534f",  // tail ribbon (a tool accent, like the axe stripe)
            ['v'] = "#3f9a4a",  // sproutling leaf
            ['f'] = "#e86aa0",  // small blossom
            ['o'] = "#e8892f",  // seed
            ['u'] = "#9aa3ad",  // bucket metal
            ['U'] = "#6a7480",  // bucket dark
            ['y'] = "#e0c050",  // stray coins
            ['k'] = "#5a7a9a",  // waterskin
            ['r'] = "#c24a3a",  // crystal body
            ['l'] = "#b07a3a",  // bundle wrap
            ['L'] = "#6e4630",  // bundle dark
            ['e'] = "#e0602a"   // seed packet
        };
    }
}
