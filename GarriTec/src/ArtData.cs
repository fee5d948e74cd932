using System.Collections.Generic;

namespace GarriTec
{
    /// <summary>
    /// House decor sprites, read once into StripClient's fields and drawn through
    /// PixelArt.Refined (see DecorSprite). Rows run top to bottom, one char per pixel, '.' is
    /// transparent; each palette maps the row chars to "#rrggbb". Floor pieces stand on their
    /// bottom row, wall pieces are centred in the cell.
    /// </summary>
    public static class ArtData
    {
        // table, 14x8
        public static readonly string[] TableArt =
        {
            "llllllllllllll",
            "wwwwwwwwwwwwww",
            "dddddddddddddd",
            ".dw........wd.",
            ".dw........wd.",
            ".dw........wd.",
            ".dw........wd.",
            ".dd........dd.",
        };

        // chair, 8x12
        public static readonly string[] ChairArt =
        {
            ".dwwwwd.",
            ".dwddwd.",
            ".dwddwd.",
            ".dwwwwd.",
            ".dw..wd.",
            ".dw..wd.",
            "llllllll",
            "wwwwwwww",
            "dw....wd",
            "dw....wd",
            "dw....wd",
            "dd....dd",
        };

        /// <summary>
        /// Shared by TableArt, ChairArt and RockingChairArt, so a change here recolours all three.
        /// Every non-'.' char in those rows (l, w, d) must keep a key here.
        /// </summary>
        public static readonly Dictionary<char, string> WoodPal = new Dictionary<char, string> { { 'l', "#c48a52" }, { 'w', "#9a6236" }, { 'd', "#6a4024" } };

        // bed, headboard on the left, 16x9
        public static readonly string[] BedArt =
        {
            "ff..............",
            "ff..............",
            "ffpppp..........",
            "ffppppbbbbbbbbbb",
            "ffbbbbbbbbbbbbbb",
            "ffBBBBBBBBBBBBBB",
            "ffffffffffffffff",
            "ff............ff",
            "ff............ff",
        };

        /// <summary>
        /// Keys are case-sensitive: 'b' and 'B' are two blues, the lighter blanket top and the
        /// darker fold below it. Each needs its own entry.
        /// </summary>
        public static readonly Dictionary<char, string> BedPal = new Dictionary<char, string> { { 'f', "#7a4b2a" }, { 'p', "#f3efe2" }, { 'b', "#5a8ad0" }, { 'B', "#3f6aa8" } };

        // bookshelf, 12x14
        public static readonly string[] ShelfArt =
        {
            "ffffffffffff",
            "fkkkkkkkkkkf",
            "frrgbykbbrkf",
            "frrgbykbbrgf",
            "fssssssssssf",
            "fkkkkkkkkkkf",
            "fgyykrrbggkf",
            "fgyyrrrbggyf",
            "fssssssssssf",
            "fkkkkkkkkkkf",
            "fbbrgkkyyrbf",
            "fbbrggkyyrbf",
            "ffffffffffff",
            "ff........ff",
        };

        /// <summary>
        /// Covers every char in ShelfArt. 'k' is the dark shelf back that shows between the
        /// coloured spines. 's' is the shelf boards.
        /// </summary>
        public static readonly Dictionary<char, string> ShelfPal = new Dictionary<char, string> { { 'f', "#7a4b2a" }, { 's', "#a8733d" }, { 'k', "#4a2e1a" }, { 'r', "#c8463a" }, { 'g', "#4f9a55" }, { 'b', "#3a6ab0" }, { 'y', "#e0b040" } };

        // floor lamp, 7x14
        public static readonly string[] LampArt =
        {
            "..yyy..",
            ".yyyyy.",
            ".yyyyy.",
            "yyyyyyy",
            "..www..",
            "...p...",
            "...p...",
            "...p...",
            "...p...",
            "...p...",
            "...p...",
            "...p...",
            "..ppp..",
            ".ppppp.",
        };

        /// <summary>
        /// 'w' is only the single bright row under the shade. 'p' is used both for the pole and for
        /// the base.
        /// </summary>
        public static readonly Dictionary<char, string> LampPal = new Dictionary<char, string> { { 'y', "#f0c060" }, { 'w', "#fff2a8" }, { 'p', "#5a4a3a" } };

        // rug, 16x4; drawn to the cell width
        public static readonly string[] RugArt =
        {
            "rrrrrrrrrrrrrrrr",
            "ryyrryyrryyrryyr",
            "ryyrryyrryyrryyr",
            "rrrrrrrrrrrrrrrr",
        };

        /// <summary>
        /// RugArt is stretched to the cell width, so the stripe pattern widens with the cell and is
        /// not repeated.
        /// </summary>
        public static readonly Dictionary<char, string> RugPal = new Dictionary<char, string> { { 'r', "#b04a3a" }, { 'y', "#e0b050" } };

        // pet bed, 12x6
        public static readonly string[] PetBedArt =
        {
            ".oooooooooo.",
            "oiiiiiiiiiio",
            "oiiiiiiiiiio",
            "ooiiiiiiiioo",
            "oooooooooooo",
            ".oooooooooo.",
        };

        /// <summary>
        /// The two corner '.' on the top and bottom rows round the cushion off. Only 'o' and 'i'
        /// need keys.
        /// </summary>
        public static readonly Dictionary<char, string> PetBedPal = new Dictionary<char, string> { { 'o', "#8a5a9a" }, { 'i', "#e8d8c0" } };

        // rocking chair on rockers, 10x12; uses WoodPal
        public static readonly string[] RockingChairArt =
        {
            "dwwwwd....",
            "dwddwd....",
            "dwddwd....",
            "dwwwwd....",
            "dw..wd....",
            "dw..wd....",
            "dwllllllll",
            "dwwwwwwwww",
            ".dw....wd.",
            ".dw....wd.",
            "dd......dd",
            ".dddddddd.",
        };

        // glass-front cupboard, 10x13
        public static readonly string[] CupboardArt =
        {
            "dddddddddd",
            "dwwwwwwwwd",
            "dwggwwggwd",
            "dwggwwggwd",
            "dwggwwggwd",
            "dwwwwwwwwd",
            "dddddddddd",
            "dwwwwwwwwd",
            "dwwwkkwwwd",
            "dwwwwwwwwd",
            "dwwwwwwwwd",
            "dddddddddd",
            "dd......dd",
        };

        /// <summary>
        /// 'g' is the glass panes in the upper doors and 'k' the single handle. Both sit inside
        /// 'w', which sits inside the 'd' frame.
        /// </summary>
        public static readonly Dictionary<char, string> CupboardPal = new Dictionary<char, string> { { 'd', "#5a3a22" }, { 'w', "#8a5a34" }, { 'g', "#a8d0e0" }, { 'k', "#e0b040" } };

        // arched stained-glass window with a sill, 10x14
        public static readonly string[] StainedGlassArt =
        {
            "...llll...",
            "..lrrbbl..",
            ".lrrrbbbl.",
            ".lrrrbbbl.",
            ".llllllll.",
            ".lggylppl.",
            ".lggylppl.",
            ".lgyyyppl.",
            ".lggylppl.",
            ".llllllll.",
            ".lbbrryyl.",
            ".lbbrryyl.",
            ".llllllll.",
            "ssssssssss",
        };

        /// <summary>
        /// Seven keys for seven chars. 's' is the sill on the bottom row, the one row that spans
        /// the full width; the window's leading 'l' stays within the inner eight columns.
        /// </summary>
        public static readonly Dictionary<char, string> StainedGlassPal = new Dictionary<char, string> { { 'l', "#2a2a34" }, { 'r', "#d04a4a" }, { 'b', "#4a7ad0" }, { 'y', "#f0d050" }, { 'g', "#4aa060" }, { 'p', "#9a5ac0" }, { 's', "#a8733d" } };

        // tapestry on a rod, 12x13
        public static readonly string[] TapestryArt =
        {
            "kkkkkkkkkkkk",
            ".tttttttttt.",
            ".tbbbbbbbbt.",
            ".tbyybbyybt.",
            ".tbyybbyybt.",
            ".tbbbggbbbt.",
            ".tbbggggbbt.",
            ".tbggggggbt.",
            ".tbbbggbbbt.",
            ".tbbbggbbbt.",
            ".tbbbbbbbbt.",
            ".tttttttttt.",
            ".t.t.t.t.t..",
        };

        /// <summary>
        /// 'k' is the rod on the top row and the only row that fills all twelve columns. The fringe
        /// on the last row alternates 't' and '.' so the background shows through.
        /// </summary>
        public static readonly Dictionary<char, string> TapestryPal = new Dictionary<char, string> { { 'k', "#5a3a22" }, { 't', "#c8a040" }, { 'b', "#7a2a3a" }, { 'y', "#f0d080" }, { 'g', "#3f7a4a" } };

        // gilt-framed landscape, 16x12
        public static readonly string[] MasterpieceArt =
        {
            "ffffffffffffffff",
            "fFFFFFFFFFFFFFFf",
            "fFssssssssssyyFf",
            "fFssssssssssyyFf",
            "fFssssmsssssssFf",
            "fFsssmmmssmsssFf",
            "fFssmmmmmmmmssFf",
            "fFsmmmmmmmmmmsFf",
            "fFggggggggggggFf",
            "fFggggggggggggFf",
            "fFFFFFFFFFFFFFFf",
            "ffffffffffffffff",
        };

        /// <summary>
        /// 'f' and 'F' are the outer and inner frame. The picture inside is sky, sun, mountains and
        /// grass (s, y, m, g) in that top-to-bottom order.
        /// </summary>
        public static readonly Dictionary<char, string> MasterpiecePal = new Dictionary<char, string> { { 'f', "#b08a30" }, { 'F', "#e0c060" }, { 's', "#8cc8f0" }, { 'y', "#fff2a8" }, { 'm', "#6a7a9a" }, { 'g', "#5a9a4a" } };

        // lantern with a ghost-light, 8x12
        public static readonly string[] GhostLampArt =
        {
            "..kkkk..",
            "...kk...",
            ".kkkkkk.",
            ".kggggk.",
            ".kgwwgk.",
            ".kgwwgk.",
            ".kgwwgk.",
            ".kggggk.",
            ".kkkkkk.",
            "...kk...",
            "..kkkk..",
            ".kkkkkk.",
        };

        /// <summary>
        /// The glow is 'w' inside 'g' inside the 'k' cage. Keep that nesting so the light reads as
        /// coming from the middle.
        /// </summary>
        public static readonly Dictionary<char, string> GhostLampPal = new Dictionary<char, string> { { 'k', "#3a3a4a" }, { 'g', "#8ae0d0" }, { 'w', "#e8fff8" } };

        // a bought painting: frame, sky, sun and hills, 24x20
        public static readonly string[] PaintingArt =
        {
            "ffffffffffffffffffffffff",
            "fbbbbbbbbbbbbbbbbbbbbbbf",
            "fbbbbbbbbbbbbbbbbyybbbbf",
            "fbbbbbbbbbbbbbbbyyyybbbf",
            "fbbbbbbbbbbbbbbyyyyyybbf",
            "fbbbbbbbbbbbbbbyyyyyybbf",
            "fbbbbbbbbbbbbbbbyyyybbbf",
            "fbbbbbbbbbbbbbbbbyybbbbf",
            "fbbbbbbbbbbbbbbbbbbbbbbf",
            "fbbbbbbbbbbbbbbbbbbbbbbf",
            "fbbbbbbbbbbbbggbbbbbbbbf",
            "fbbbbbbbbbbggggbbbbbbggf",
            "fbbbbbbbbggggggbbbgggggf",
            "fbbbbbbggggggggggggggggf",
            "fggggggggggggggggggggggf",
            "fggggggggggggggggggggggf",
            "fggggggggggggggggggggggf",
            "fggggggggggggggggggggggf",
            "fggggggggggggggggggggggf",
            "ffffffffffffffffffffffff",
        };

        // split geode, 10x8
        public static readonly string[] GeodeArt =
        {
            "..rrrrrr..",
            ".rrccccrr.",
            "rrcCccCcrr",
            "rrccCCccrr",
            "rrcCccCcrr",
            "rrrccccrrr",
            ".rrrrrrrr.",
            "..rrrrrr..",
        };

        /// <summary>
        /// 'C' marks the bright crystal points scattered in the 'c' hollow. 'r' is the rock rind
        /// around them.
        /// </summary>
        public static readonly Dictionary<char, string> GeodePal = new Dictionary<char, string> { { 'r', "#7a6a5a" }, { 'c', "#9a5ad0" }, { 'C', "#d0a8f0" } };

        // golden turnip, 9x12
        public static readonly string[] TurnipArt =
        {
            "..l...l..",
            "...l.l...",
            ".lllllll.",
            "....l....",
            "..yyyyy..",
            ".yyyyyyY.",
            "yyywyyyYY",
            "yyyyyyyYY",
            "yyyyyyyYY",
            ".yyyyyYY.",
            "..yyyYY..",
            "....Y....",
        };

        /// <summary>
        /// 'Y' runs down the right edge as the shaded side and 'w' is one highlight pixel on the
        /// left. Keep both on opposite sides so the light direction stays consistent.
        /// </summary>
        public static readonly Dictionary<char, string> TurnipPal = new Dictionary<char, string> { { 'l', "#4f9a55" }, { 'y', "#f0c840" }, { 'Y', "#c89a20" }, { 'w', "#fff2a8" } };

        // golem shard with a glowing rune, 8x10
        public static readonly string[] ShardArt =
        {
            "...ss...",
            "..sss...",
            "..ssSs..",
            ".ssgSS..",
            ".sggsSs.",
            "ssgsSSs.",
            "sssSSSSs",
            ".ssSSSS.",
            "..sSSS..",
            "...SS...",
        };

        /// <summary>
        /// Same light rule as the turnip: 's' lit, 'S' shaded toward the lower right. 'g' is the
        /// rune and appears only in the lit part.
        /// </summary>
        public static readonly Dictionary<char, string> ShardPal = new Dictionary<char, string> { { 's', "#9a9aa8" }, { 'S', "#6a6a7a" }, { 'g', "#7ae0f0" } };

        // golden idol, 8x12
        public static readonly string[] IdolArt =
        {
            "..yyyy..",
            ".yyyyyY.",
            ".ykyykY.",
            ".yyyyyY.",
            ".yyYYyY.",
            "..yyyY..",
            ".yyyyyY.",
            "yywyyyYY",
            "yyyyyyYY",
            ".yyyyYY.",
            ".yy..YY.",
            "yyyyYYYY",
        };

        /// <summary>
        /// 'k' gives the two eyes on the third row. 'w' is a single highlight, with 'Y' shading the
        /// right side.
        /// </summary>
        public static readonly Dictionary<char, string> IdolPal = new Dictionary<char, string> { { 'y', "#f0c840" }, { 'Y', "#b08a20" }, { 'k', "#3a2a10" }, { 'w', "#fff2a8" } };

        // mushroom lamp, 10x11
        public static readonly string[] MushroomArt =
        {
            "...cccc...",
            ".ccdcccdc.",
            "cccccdcccc",
            "cdcccccdcc",
            "cccccccccc",
            "..gssssg..",
            "...ssss...",
            "...ssss...",
            "...ssss...",
            "..ssssss..",
            ".bbbbbbbb.",
        };

        /// <summary>
        /// 'd' is the cap spots and 'g' the glow under the cap's rim. 'b' is the base plate on the
        /// bottom row that the lamp stands on.
        /// </summary>
        public static readonly Dictionary<char, string> MushroomPal = new Dictionary<char, string> { { 'c', "#d84a3a" }, { 'd', "#f8f0e0" }, { 's', "#f0e0c0" }, { 'g', "#fff2a8" }, { 'b', "#6a4a2a" } };

        // ice statue, 8x12
        public static readonly string[] IceArt =
        {
            "..iii...",
            ".iwiii..",
            ".iiiiI..",
            "..iiI...",
            ".iiiiII.",
            "iiwiiiII",
            "iiiiiiII",
            ".iiiiII.",
            "..iiII..",
            "..iiII..",
            ".iiiiII.",
            "IIIIIIII",
        };

        /// <summary>
        /// Three ice tones: 'i' lit, 'I' shaded and 'w' for the two sparkle pixels. The bottom row
        /// is all 'I' so the statue stands on a darker plinth.
        /// </summary>
        public static readonly Dictionary<char, string> IcePal = new Dictionary<char, string> { { 'i', "#bfe8f8" }, { 'I', "#7ab8d8" }, { 'w', "#ffffff" } };

        // skep beehive on a stand, 10x12
        public static readonly string[] HiveArt =
        {
            "...yyyy...",
            "..yyyyyy..",
            "..YYYYYY..",
            ".yyyyyyyy.",
            ".YYYYYYYY.",
            "yyyykkyyyy",
            "YYYYkkYYYY",
            "yyyyyyyyyy",
            "YYYYYYYYYY",
            ".ssssssss.",
            ".s......s.",
            ".s......s.",
        };

        /// <summary>
        /// 'y' and 'Y' alternate by row to give the skep its coil bands. 'k' is the entrance hole
        /// and 's' the stand with its legs.
        /// </summary>
        public static readonly Dictionary<char, string> HivePal = new Dictionary<char, string> { { 'y', "#e8b840" }, { 'Y', "#b8862a" }, { 'k', "#3a2a10" }, { 's', "#7a4b2a" } };

        // berry basket, 10x9
        public static readonly string[] basket =
        {
            "..hhhhhh..",
            ".h......h.",
            ".hrgrrrrh.",
            "rrrrrrgrrr",
            "bbbbbbbbbb",
            "bBbBbBbBbb",
            ".bbbbbbbb.",
            ".bBbBbBbb.",
            "..bbbbbb..",
        };

        /// <summary>
        /// 'r' and 'g' are the berries and leaves over the rim. 'b' and 'B' weave the basket, and
        /// 'h' is the handle.
        /// </summary>
        public static readonly Dictionary<char, string> BasketPal = new Dictionary<char, string> { { 'h', "#8a5a2a" }, { 'b', "#c8964a" }, { 'B', "#8a6230" }, { 'r', "#c8304a" }, { 'g', "#4f9a55" } };

        // trophy cup, 10x12; SeasonCupPal or FairCupPal
        public static readonly string[] cup =
        {
            ".cccccccc.",
            "ccwccccCcc",
            "c.wccccC.c",
            "c.cccccC.c",
            "cccccccCcc",
            "..ccccCC..",
            "...ccCC...",
            "....cC....",
            "....cC....",
            "...cccC...",
            "..ssssss..",
            "..ssssss..",
        };

        /// <summary>
        /// Interchangeable with FairCupPal for the same cup rows. Both must keep exactly the keys
        /// c, C, w and s, or one of the two cups loses pixels.
        /// </summary>
        public static readonly Dictionary<char, string> SeasonCupPal = new Dictionary<char, string> { { 'c', "#f0c840" }, { 'C', "#b08a20" }, { 'w', "#fff2a8" }, { 's', "#6a4a2a" } };

        /// <summary>
        /// The same four keys as SeasonCupPal in silver tones. Only the colours differ, never the
        /// chars.
        /// </summary>
        public static readonly Dictionary<char, string> FairCupPal = new Dictionary<char, string> { { 'c', "#c8d0dc" }, { 'C', "#8a94a4" }, { 'w', "#ffffff" }, { 's', "#5a3a5a" } };
    }
}
