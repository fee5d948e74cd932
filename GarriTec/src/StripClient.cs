/*
 * Keeps the static pixel-art rows, colour palettes, constants and per-instance state that the
 * StripClient MonoBehaviour draws from, plus a few drawing helpers. Sprites are string arrays
 * whose characters index a palette of hex colours. No palette here maps '.', and sibling arrays
 * such as ThemeIds/ThemeNames or TabNames/TabFeature line up by index. SeasonTreePal blends the
 * meadow tree palette by the current _season id and day, caching the middle steps in _treePals.
 * DrawAtmosphere acts only on Repaint events and, from the local hour, Darkness, Raining and
 * _season, calls Fireflies, Dew, Butterflies or WindowSnow. Fireflies and Dew recompute everything
 * from Time.time and Hash01 each frame and store nothing between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarriTec
{
    /// <summary>
    /// The strip itself. An OnGUI IMGUI window. Draws the shared world, the local
    /// players, the village, and the panel menu.
    /// </summary>
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Butterfly wing colors — two species, kept to two-tone pixel wings.
        /// </summary>
        private static readonly Dictionary<char, string>[] ButterflyPals =
        {
            // Meadow brown — the common one.
            new Dictionary<char, string>
            {
                { 'N', "#3a2c22" }, { 'W', "#d8834a" }, { 'w', "#ed9c5e" },
                { 'E', "#b8673a" }, { 'e', "#d0804c" }, { 'b', "#141013" },
                { 'M', "#b3743f" }, { 'T', "#f0b47a" },
            },
            // Purple emperor — rarer, darker, purple iridescence on top.
            new Dictionary<char, string>
            {
                { 'N', "#141013" }, { 'W', "#5a3ca0" }, { 'w', "#7a58c0" },
                { 'E', "#3a2424" }, { 'e', "#5c3830" }, { 'b', "#0c0a0c" },
                { 'M', "#8864c8" }, { 'T', "#8064d0" },
            },
        };

        /// <summary>
        /// Which panel the strip shows; it starts at Panel.None. The companion _panelId names the
        /// board or building that panel belongs to, so the pair together identifies what is open.
        /// </summary>
        private StripClient.Panel _panel = StripClient.Panel.None;
        private int _panelId;                     // board/building id of the current panel
        private string _placeKind;               // server's place.kind (authoritative)

        private long _cap;

        // --- items -------------------------------------------------------------------

        /// <summary>Server order of the inventory items.</summary>
        private static readonly string[] ItemOrder = new[] {
            "flag-set","flag-torn","flag-painted","flag-sunario","flag-island",
            "resin","fireball","gold-dust","leaf-charm","sticker","letter",
            "jam","mush-soup","honey","maple-skewer",
            "glade-carrot","glade-bread","glade-apple","glade-berry","glade-chestnut","glade-mushroom","glade-jam","glade-cider","glade-ivy","glade-clover","glade-acorn","glade-cake","glade-feast","glade-sap",
            "pebble","bone","glass","scrap","gold","berry","gem","cave-pass","torch","compass","pickaxe","drill",
            "fish","seaweed","wood","lamp",
            "manor-pass","manor-canvas","manor-lost-painting","manor-loose-leaf","manor-carved-key","manor-garden-key","manor-crest-painting","manor-piano-key","manor-lantern","manor-crest","manor-broken-frame",
            // Crafting: flower items, soil, and the Bench products.
            "flower-rose","flower-tulip","flower-daisy","flower-violet","flower-sunflower","flower-dandelion",
            "soil-clay","soil-moss","soil-ash",
            "lamp-paper","teapot","bouquet","flower-basket","memory-flower","dress","dress-flowered"
        };

        // --- Key Items ---------------------------------------------------------------

        private static readonly Dictionary<string, string> NextHome = new Dictionary<string, string>
        {
            {"tent", "hut"}, {"hut", "house"}, {"house", "manor"},
        };
        /// <summary>
        /// The eleven key items. They repeat, in the same order, the first eleven entries of
        /// ItemOrder (flag-set through letter), so ItemOrder places every key item ahead of all
        /// other items. An entry added here and not at the same spot in ItemOrder breaks that
        /// match.
        /// </summary>
        private static readonly string[] KeyItems = new[] {
            "flag-set", "flag-torn", "flag-painted", "flag-sunario", "flag-island",
            "resin", "fireball", "gold-dust", "leaf-charm", "sticker", "letter"
        };
        // Small screen shake when combat sparks.
        private float _shake;

        private float _lastCaveUpdate;

        // Cave: rock formation emerging from the ground.
        private static readonly string[] RockSprite = new[] { // 24x20
          "...........aa...........", "..........atta...........", ".........attta..........",
          "........attrta..........", ".......attrrrta.........", ".......attrrwwarta........",
          "......attrrrwwarrtaa......", "......attrrrrwwarrtta......", ".....attrrrrrwwarrtta.....",
          ".....attrrrrrrwwarrta.....", ".....attrrrrrrwwarrta.....", "....attrrrrrrrwwarrta....",
          "....attrrrrrrrrrwwrta....", "...attrrrrrrrrrrwwrta...", "...attrrrrrrrrrrrwrta...",
          "..attrrrrrrrrrrrrrta..", ".attrrrrrrrrrrrrrrta.", ".attrrrrrrrrrrrrrrta.",
          "attrrrrrrrrrrrrrrrta", "cccccccccccccccccccccccc",
        };
        /// <summary>
        /// Colours for RockSprite, keyed by t, r, a, w and c. Every letter the rock rows use has an
        /// entry; '.' has none, as in every palette here.
        /// </summary>
        private static readonly Dictionary<char, string> RockPal = new Dictionary<char, string>
        { {'t',"#6b7a8f"},{'r',"#52627a"},{'a',"#3b4a63"},{'w',"#8b97ae"},{'c',"#2a3449"} };
        /// <summary>
        /// One gem shape recoloured by the four GemPals below. Each of those palettes defines the
        /// same five letters these rows use (o, a, r, t, w), so any one can be swapped in without
        /// leaving a cell uncoloured.
        /// </summary>
        private static readonly string[] GemSprite = new[] { // 13x16
          ".......o.....", "......oaro....", ".....otttro...", ".....otwtro...",
          "....otttttro..", "....otwttttro.", "...otttttttro.", "...otwttttttro",
          "..otttttttttro", "..otwtttttttro", "...otttttttro.", "....otttttro..",
          ".....otttro...", "......otro....", ".......or.....", "........o.....",
        };
        // blue, red, green, gold
        private static readonly Dictionary<char, string>[] GemPals = new[]
        {
            new Dictionary<char, string>{{'t',"#4da8f0"},{'r',"#1f7db4"},{'a',"#73c3f5"},{'w',"#cdecf7"},{'o',"#2a5a88"}},
            new Dictionary<char, string>{{'t',"#e85a56"},{'r',"#a9332f"},{'a',"#f68a84"},{'w',"#ffd6d2"},{'o',"#60202c"}},
            new Dictionary<char, string>{{'t',"#38b977"},{'r',"#1e714d"},{'a',"#63cf9b"},{'w',"#b8ecce"},{'o',"#14442e"}},
            new Dictionary<char, string>{{'t',"#e8aa32"},{'r',"#996f1d"},{'a',"#f8c85b"},{'w',"#fff2b4"},{'o',"#5a3f0c"}},
        };

        // Professions panel: the chosen profession recipe and the profession names its rows show.
        private string _recipeProf = "";
        private long _profChangeIn;
        private float _profsAt;
        /// <summary>
        /// Display names for twelve profession ids. An id that is not in this table has no display
        /// name here, so a new profession needs an entry to get a readable label.
        /// </summary>
        private static readonly Dictionary<string, string> ProfNames = new Dictionary<string, string>
        {
            {"bagel","Bagel Baker"},{"cap","Maple-cap Harvester"},{"coffin","Coffin Smith"},
            {"gum","Wolftooth Gummer"},{"hull","Ship-hull Plating"},{"ink","Vine-leaf Inker"},
            {"toffee","Fang-chip Toffeemaker"},{"cider","Cider Pressing"},
            {"glade-chef","Glade Chef"},{"glassblower","Glassblower"},{"tidemarket","Tide-market"},{"greenhearth","Greenhearth Forester"},
        };

        /// <summary>
        /// Hero's Food: the hero dishes in unlock order.
        /// </summary>
        private static readonly string[] HeroFoods = new[] { "hero-jam", "hero-loaf", "hero-cherry" };

        /// <summary>
        /// Emoji table from EmojiData: the chat code, its pixel rows, and the body colour
        /// (palette key 'y'), yellow where none is given.
        /// </summary>
        private static readonly (string code, string[] px, string body)[] Emojis =
            EmojiData.Names
                .Select(kv => (kv.Key, kv.Value, EmojiData.Body.TryGetValue(kv.Key, out var body) ? body : "#f2c94c"))
                .ToArray();

        // First characters of every emoji code — a cheap first gate before
        // full string compares.
        private static readonly char[] EmojiStarts =
            EmojiData.Names.Keys
                .Select(s => s[0]).Distinct().ToArray();

        private bool _emojiOpen;

        private bool _focusActive;          // a focus session is running
        private bool _focusBreak;
        private float _focusEndsAt;
        private int _focusToday;

        private int _forestId;              // the forest lot the menu was opened at
        // Glade outdoor cooking.
        private float _skewersAt;           // server snapshot moment (bar drains client-side)
        private float _feastUntil;          // client: let the feast table finish its drop
        private float _nextLeafFall;        // staggers the drop-rite's leaf scatter
        private const float LeavesX = 13f, GladeX = 31f, GrillX = 51f, FireX = 71f, TentX = 90f;
        private        const float CookSecs = 40f, BurnSecs = 30f;   // doneness; burn = Scorched once in
        private const int SkewersMax = 4;
        /// <summary>
        /// Ground speckle rows for the glade, ten of them, the same count as GroundRows. The
        /// letters h, r, c and l mark speckled cells and dots are empty cells.
        /// </summary>
        private static readonly string[] ForestGround = new[] // 10 rows
        {
            ".......h..r...h........h......c....",
            "...h....cc....l.....c...........r..",
            ".c....r..l.hh...l..r......h.........",
            "..r...l..h...r.........c...h..cc....",
            ".l...c.......h........l....r...l....",
            "..h..l...c.......c........l.....h...",
            "..l....h.r..h....l....h..r....c.h...",
            ".c...l....h..l.........h..l....l....",
            "....c.h..l...c..r...l.....hc........",
            "..h......c.......h.....c......r.....",
        };
        // The drop target in the glade.
        private float _forestDropX, _forestDropUntil;
        private const float ForestWalkSpeed = 9f;   // art px/s — grounded steps in the glade

        /// <summary>
        /// Maple tree palette. Like Birch, Rowan, Oak and Spruce below, it maps 'c' and 'z', and
        /// also 'b' and 'e', the four keys all five tree palettes share. Its other letters (a, d,
        /// g, w) are its own, so art drawn for another tree is not fully coloured by this palette.
        /// </summary>
        private static readonly Dictionary<char, string> MaplePal = new Dictionary<char, string>
        {
            { 'a', "#3e2b1c" }, { 'd', "#13582b" }, { 'b', "#2c9a4c" },
            { 'e', "#f29f6e" }, { 'g', "#cf2f27" }, { 'w', "#e4b93c" },
            { 'c', "#3b2418" }, { 'z', "#59402a" },
        };

        /// <summary>
        /// Birch palette. It shares b, e, s, k, t, c and z with Rowan below and differs only in its
        /// eighth letter: 'l' here, 'o' there. The same letter gives a different colour in each
        /// tree.
        /// </summary>
        private static readonly Dictionary<char, string> BirchPal = new Dictionary<char, string>
        {
            { 'b', "#d6d7cc" }, { 'e', "#f3f6f2" }, { 's', "#b0c1c2" },
            { 'k', "#24322f" }, { 't', "#82c9b0" }, { 'l', "#529b71" },
            { 'c', "#3a2b1f" }, { 'z', "#5d4631" },
        };

        private static readonly Dictionary<char, string> RowanPal = new Dictionary<char, string>
        {
            { 'b', "#469371" }, { 'e', "#80b293" }, { 's', "#208061" },
            { 'k', "#7a2728" }, { 't', "#f19699" }, { 'o', "#ae5158" },
            { 'c', "#3a2421" }, { 'z', "#5a3b31" },
        };

        /// <summary>
        /// Oak has the widest tree palette, eleven keys. Its 'y' and 'o' also appear in Spruce, and
        /// its 'd' also appears in Maple and Spruce, each with a different colour.
        /// </summary>
        private static readonly Dictionary<char, string> OakPal = new Dictionary<char, string>
        {
            { 'b', "#054f2f" }, { 'e', "#136f49" }, { 's', "#1893cc" }, { 'o', "#76aa79" },
            { 'd', "#30425e" }, { 'r', "#34220f" }, { 'a', "#9a7a37" }, { 'i', "#21240d" }, { 'y', "#2be695" },
            { 'c', "#2e2116" }, { 'z', "#534028" },
        };

        /// <summary>
        /// Spruce palette, written in lower-case b, e, s and o. BackSprucePal further down
        /// recolours only the upper-case B, E, S and O plus 'y'. Snow therefore lands only on art
        /// cells written with those capitals, and lower-case spruce cells keep these colours.
        /// </summary>
        private static readonly Dictionary<char, string> SprucePal = new Dictionary<char, string>
        {
            { 'b', "#064b30" }, { 'e', "#037337" }, { 's', "#089442" }, { 'o', "#08b24c" },
            { 'd', "#28240a" }, { 'y', "#55eda4" }, { 'c', "#2a1d13" }, { 'z', "#493424" },
        };

        // Autumn recoloring for leaf-bearing tiles: remaps the foliage greens to
        // maple tones.
        private static readonly Dictionary<char, string> BackLeafPal = new Dictionary<char, string>
        {
            {'d',"#7a2020"},{'b',"#bf3b2e"},{'s',"#d2681d"},{'o',"#e6aa3e"},{'c',"#2a1c14"},{'z',"#4a3322"}
        };

        // Snow-dusted SPRUCE back drops only; branches, cones, trunk untouched.
        private static readonly Dictionary<char, string> BackSprucePal = new Dictionary<char, string>
        {
            {'B',"#e9eef3"},{'E',"#f9fbfc"},{'S',"#cfdbe2"},{'O',"#f9fbfc"},{'y',"#e9f3ee"}
        };

        // Leaf pile crossing the path: far halves and near halves.
        private static readonly string[] LeafPileArt = new[] { // 17x10 — far halves
          ".....................", "..............o......", "............ocbo.....",
          "...........occo.....", "............ocbo.....", ".....bo....occo.....",
          ".....bco..occo.....", ".....bbco.occo.....", "......cco..............",
          ".....................",
        };
        private static readonly string[] LeafPileFront = new[] { // 19x9 — near halves + stem
          "......bbb...........", ".....bcdcb.....ooo...", "....bdddcb...occobo..",
          "...bdddddcb..oiiyoo..", "..bdddddddcb..oyosso.", ".bdddddddddcb.ooososc.",
          ".bbdddddddcb..occcc..", "..bbdddbbcco...cc....", "....bbbbbbcc.........",
        };
        /// <summary>
        /// Shared by LeafPileArt and LeafPileFront. It defines every letter the two use (b, c, d,
        /// o, s, i, y) plus 'a' and 'z'.
        /// </summary>
        private static readonly Dictionary<char, string> LeafPal = new Dictionary<char, string>
        {
            { 'a', "#3e2b1c" }, { 'c', "#6b4a26" }, { 'd', "#8b5a2e" }, { 'b', "#b8752c" },
            { 's', "#d9902e" }, { 'o', "#efb460" }, { 'i', "#2e322f" }, { 'y', "#55635c" },
            { 'z', "#59402a" },
        };

        // Forest foragables: Amanita and Boletus.
        private static readonly string[] AmanitaArt = new[] { // 13x13
          "..zbbbbbbbbbb.", ".bbweewbbweewb", "bbweeewbbbbeewbb", "bbbweeewbeeewbb",
          "zbbbwwwwbbbzzzi", "ziiiizziizziiiziz", "ziiiizziizziiiziz", "zziziizziizzzziiz",
          "../zzbzzzzzzbzz.", "./zzzzzzzzzzzz", "....zzzzzz.....", "..............",
          "..............",
        };
        private static readonly string[] BoletusArt = new[] { // 11x10
          ".bwwwwwwwb.", "bbwwwwwwwbb", ".zbbbbbbbbbz", ".zzzznzzzzz.",
          ".znzzzzzzzz.", ".zznzzzzznzz", "..zzzzzzzz..", "...zzzzz...", ".....k.....", ".....k.....",
        };
        /// <summary>
        /// One palette for both AmanitaArt and BoletusArt. 'z' and 'a' hold the same value, so
        /// either letter draws the same colour.
        /// </summary>
        private static readonly Dictionary<char, string> ShroomPal = new Dictionary<char, string>
        {
            {'z',"#2e2016"},{'b',"#8d4a24"},{'w',"#ece9d8"},
            {'a',"#2e2016"},{'e',"#a8323c"},
            {'o',"#584878"},{'d',"#cd6890"},{'k',"#6a7478"},
        };
        private static readonly string[] ForestBasketArt = new[] { // 16x13
          "....i......i....", "...iizi....zii.", "..zizink..kziz.", "......nkk.......",
          ".:orpppbcrn:...", ":bbppppbbccnol.", ":bgbrrrbbggrno:", "nnbrrggrrrbnn.",
          "nggrrbbd.drbggn", "ngwwbx.y.yxbwwun", ".nnwwxq.xxwwnn.", "..ssnnw...wnnss..",
          "...ssww...wwss..",
        };
        private static readonly Dictionary<char, string> ForestBasketPal = new Dictionary<char, string>
        {
            { 's', "#1f3e5f" }, { 'w', "#8bb85e" }, { 'g', "#5f8e48" }, { 'r', "#4e7340" },
            { 'n', "#66a8bd" }, { 'l', "#3573bf" }, { 'c', "#9b3f3c" }, { 'b', "#d0605a" },
            { 'p', "#e8c93f" }, { 'o', "#a7861e" }, { 'i', "#4ca3c5" }, { 'k', "#88d0e0" },
            { 'm', "#2a231a" }, { 'u', "#7cb462" }, { 'q', "#f0d24a" }, { 'x', "#c43030" },
            { 'y', "#a86030" }, { 'd', "#d9646a" }, { 'z', "#aee2ee" },
        };

        // The tent, the lines, the logs behind it, the little fire inside.
        private static readonly string[] TentArt = new[] { // 46x17
          "....................sss.......................",
          ".................ssspbsss....lgggggggg.........",
          "................spbpbpbss....sggggogggg.........",
          "..............spbpbpbpbps....lgggggggggl........",
          "llllllllllllllllllllllllllllplpbpbpbpbplllllllll",
          "nnnrrrrrrrrrrrrnnnnnnnrrrrrrrrrrrrrrrrrrrrrrrrrrr",
          "nnBrrrrrrrrnnnBnnnBnnnrrrrrrrrrrrrrrrrrrrrrrrrrrr",
          "nBppBrrrnnBppBnBppBnnrrrrrrrrrrrrrrrrrrrrrrrrrrrr",
          "rrBoBorrrrBoBBBoBBrrrrrrrrsssssssssssssssssssrrrr",
          "rrrlrrrrrrrrrrrrrrrrrrrrrrrslllllllllllllllrssrr",
          ".l..l..l..l..l..l..l..l..l..l..l..l..l..l..l..l.",
          "..hhhhhhhhhhhhhhhhhhhhhhhhhhslllllllllllllllrllsr",
          ".................ooyoo........l.........l.slsssr",
          "................oyyyyoo..........l........sr.lll.",
          ".................ooyoo...........l........sll.l..",
          "......................................rrr.l.lll..",
          "......................................rrllllllrrrr",
        };
        // 'p' the genesis yellow, 'B' the basket red, 'b' its outline,
        // 'g' the genesis pink.
        private static readonly Dictionary<char, string> TentPal = new Dictionary<char, string>
        {
            {'n',"#23150d"},{'r',"#633419"},
            {'B',"#b7272c"},{'p',"#f8c400"},{'b',"#1b1b1b"},
            {'o',"#5f4030"},{'y',"#33241a"},{'h',"#3d2a1c"},{'l',"#8a6038"},{'s',"#f0d2a0"},
            {'g',"#ec008c"},
        };
        /// <summary>
        /// Four ambient animals, one Beast each. The Gait tables below give the deer, boar and
        /// hedgehog their speeds, timing and poses.
        /// </summary>
        private StripClient.Beast _deer;
        private StripClient.Beast _hare;
        private StripClient.Beast _hedgehog;
        private StripClient.Beast _boar;
        /// <summary>
        /// Deer movement settings, comparable with the two below. The deer walks 4 and runs 24, six
        /// times faster; the boar walks 3 and runs 18, also six times; the hedgehog walks 1.5 and
        /// runs 8. Only the boar sets dig. The hedgehog's curl of 2.5 is ten times the deer's 0.25,
        /// and it uses curlFrame 2 where the others use frame 0.
        /// </summary>
        private static readonly StripClient.Gait DeerGait = new StripClient.Gait { frames = CreatureSprites.Deer, pal = CreatureSprites.DeerPal, walk = 4f, run = 24f, stay = 9f, stepRate = 3f,
            every0 = 60f, every1 = 150f, lift = 0f, stayFrame = 2, lookUp = 3f, curl = 0.25f, curlFrame = 0, dig = false };
        private static readonly StripClient.Gait BoarGait = new StripClient.Gait { frames = CreatureSprites.Boar, pal = CreatureSprites.BoarPal, walk = 3f, run = 18f, stay = 7f, stepRate = 4f,
            every0 = 45f, every1 = 120f, lift = 0f, stayFrame = 2, lookUp = 4f, curl = 0.2f, curlFrame = 0, dig = true };
        private static readonly StripClient.Gait HedgehogGait = new StripClient.Gait { frames = CreatureSprites.Hedgehog, pal = CreatureSprites.HedgehogPal, walk = 1.5f, run = 8f, stay = 6f, stepRate = 5f,
            every0 = 40f, every1 = 100f, lift = 0f, stayFrame = 0, lookUp = 0f, curl = 2.5f, curlFrame = 2, dig = false };
        /// <summary>
        /// Ten, equal to the row count of ForestGround.
        /// </summary>
        private const int GroundRows = 10;
        private const int GroundTile = 97;
        private static readonly string[] SquareGround = new[] { "#8a7e6c", "#b0a48e", "#5e5446" }; // paving: body, stones, joint line
        /// <summary>
        /// Static, so a texture stored under a string key is shared by every StripClient instance
        /// and stays in the dictionary for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> GroundCache = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Hide-hotkey choices. Each entry is a display name, StripHost modifier flags combined
        /// with bitwise OR, and a key code. Entry 0 is the off choice, with an empty name and zero
        /// modifiers and key. The two Ctrl+ entries use the same key code and differ only in their
        /// modifier flags.
        /// </summary>
        private static readonly (string Name, uint Mods, uint Vk)[] HideKeys =
        {
            ("", 0, 0), // off
            ("Ctrl+Alt+H", StripHost.MOD_CONTROL | StripHost.MOD_ALT, 0x48), ("Ctrl+Shift+H", StripHost.MOD_CONTROL | StripHost.MOD_SHIFT, 0x48),
            ("Alt+`", StripHost.MOD_ALT, 0xC0), ("Pause", 0, 0x13), ("Scroll Lock", 0, 0x91),
        };
        private int _hideKey;
        private DateTime? _hiddenUntil;
        private float _showPollAt;
        private bool _houseOpen;
        private GarriTec.Net.ServerMsg _house;
        private Rect _houseRect;
        private bool _pickOn;
        private int _pickRoom;
        private int _pickCell;
        private bool _pickWall;
        private Rect _pickRect;
        private string _houseTip;
        private Rect _petBedRect;
        /// <summary>
        /// The seven furniture kinds. Each one has a display name in DecorNames.
        /// </summary>
        private static readonly string[] FurnitureKinds = new[] { "table", "chair", "bed", "shelf", "lamp", "rug", "petbed" };
        /// <summary>
        /// Russian display names by decor id. Every id in FurnitureKinds, SpecialDecor and
        /// WallDecor has an entry, plus painting, so a lookup for any id from those lists finds a
        /// name.
        /// </summary>
        private static readonly Dictionary<string, string> DecorNames = new Dictionary<string, string>
        {
            {"table", "Стол"}, {"chair", "Стул"}, {"bed", "Кровать"}, {"shelf", "Полка"}, {"lamp", "Лампа"}, {"rug", "Ковёр"}, {"petbed", "Лежанка"},
            {"painting", "Картина"}, {"stainedglass", "Витраж"}, {"tapestry", "Гобелен"}, {"masterpiece", "Шедевр"},
            {"golemshard", "Осколок голема"}, {"goldidol", "Золотой идол"}, {"geode", "Жеода"}, {"goldturnip", "Золотая репка"},
            {"goldladle", "Золотой половник"}, {"ghostlamp", "Призрачная лампа"}, {"mushroomlamp", "Грибной светильник"},
            {"icestatue", "Ледяная статуя"}, {"beehive", "Улей"}, {"berrybasket", "Корзина ягод"}, {"seasoncup", "Кубок сезона"},
            {"faircup", "Кубок ярмарки"}, {"rockingchair", "Кресло-качалка"}, {"cupboard", "Буфет"},
        };
        private static readonly string[] Wallpapers = new[] { "#e8d8b8", "#d8e4c8", "#e4d0d8", "#d0dce8" }; // per room
        /// <summary>
        /// Fourteen special decor ids, all also named in DecorNames. rockingchair and cupboard also
        /// have art aliases below (RockingChairArt, CupboardArt).
        /// </summary>
        private static readonly string[] SpecialDecor = new[]
        {
            "golemshard", "goldidol", "geode", "goldturnip", "goldladle", "ghostlamp", "mushroomlamp", "icestatue", "beehive",
            "berrybasket", "seasoncup", "faircup", "rockingchair", "cupboard",
        };
        /// <summary>
        /// Wall-hung decor, three ids. Each has its own art and palette pair below (StainedGlass,
        /// Tapestry, Masterpiece).
        /// </summary>
        private static readonly string[] WallDecor = new[] { "stainedglass", "tapestry", "masterpiece" };
        private float _insideX, _insideTo, _insideWait;
        /// <summary>
        /// Per-painting colour overrides keyed by painting number 1 to 4. Numbers 2, 3 and 4 hold
        /// identical values; number 1 differs by using key 'f' where the others use 'v'.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<char, string>> PaintingPals = new Dictionary<int, Dictionary<char, string>>
        {
            // Frame, canvas and star colors per painting.
            {1, new Dictionary<char, string>{{'b', "#23327a"}, {'f', "#69a6b8"}, {'s', "#fdf7e9"}}},
            {2, new Dictionary<char, string>{{'b', "#23327a"}, {'v', "#00286a"}, {'s', "#fdf7e9"}}},
            {3, new Dictionary<char, string>{{'b', "#23327a"}, {'v', "#00286a"}, {'s', "#fdf7e9"}}},
            {4, new Dictionary<char, string>{{'b', "#23327a"}, {'v', "#00286a"}, {'s', "#fdf7e9"}}},
        };
        // Arts live in ArtData.cs.
        // TentArt/TentPal stay above so the tile stitch can split them per tile.
        private static readonly string[] TableArt = ArtData.TableArt;

        private static readonly string[] ChairArt = ArtData.ChairArt;

        private static readonly Dictionary<char, string> WoodPal = ArtData.WoodPal;

        private static readonly string[] BedArt = ArtData.BedArt;

        private static readonly Dictionary<char, string> BedPal = ArtData.BedPal;

        private static readonly string[] ShelfArt = ArtData.ShelfArt;

        private static readonly Dictionary<char, string> ShelfPal = ArtData.ShelfPal;
        private static readonly string[] LampArt = ArtData.LampArt;

        private static readonly Dictionary<char, string> LampPal = ArtData.LampPal;

        private static readonly string[] RugArt = ArtData.RugArt;

        private static readonly Dictionary<char, string> RugPal = ArtData.RugPal;

        private static readonly string[] PetBedArt = ArtData.PetBedArt;

        private static readonly Dictionary<char, string> PetBedPal = ArtData.PetBedPal;

        private static readonly string[] RockingChairArt = ArtData.RockingChairArt;

        private static readonly string[] CupboardArt = ArtData.CupboardArt;

        private static readonly Dictionary<char, string> CupboardPal = ArtData.CupboardPal;

        private static readonly string[] StainedGlassArt = ArtData.StainedGlassArt;

        private static readonly Dictionary<char, string> StainedGlassPal = ArtData.StainedGlassPal;
        private static readonly string[] TapestryArt = ArtData.TapestryArt;

        private static readonly Dictionary<char, string> TapestryPal = ArtData.TapestryPal;
        private static readonly string[] MasterpieceArt = ArtData.MasterpieceArt;

        private static readonly Dictionary<char, string> MasterpiecePal = ArtData.MasterpiecePal;
        private static readonly string[] GhostLampArt = ArtData.GhostLampArt;

        private static readonly Dictionary<char, string> GhostLampPal = ArtData.GhostLampPal;

        // The painting alone is 24x20.
        private static readonly string[] PaintingArt = ArtData.PaintingArt;

        private static readonly string[] GeodeArt = ArtData.GeodeArt;

        private static readonly Dictionary<char, string> GeodePal = ArtData.GeodePal;

        private static readonly string[] TurnipArt = ArtData.TurnipArt;

        private static readonly Dictionary<char, string> TurnipPal = ArtData.TurnipPal;

        private static readonly string[] ShardArt = ArtData.ShardArt;

        private static readonly Dictionary<char, string> ShardPal = ArtData.ShardPal;

        private static readonly string[] IdolArt = ArtData.IdolArt;

        private static readonly string[] MushroomArt = ArtData.MushroomArt;

        private static readonly Dictionary<char, string> MushroomPal = ArtData.MushroomPal;

        private static readonly string[] IceArt = ArtData.IceArt;

        private static readonly Dictionary<char, string> IcePal = ArtData.IcePal;

        private static readonly string[] HiveArt = ArtData.HiveArt;
        private static readonly Dictionary<char, string> HivePal = ArtData.HivePal;

        private static readonly string[] BasketArt = ArtData.basket;

        private static readonly Dictionary<char, string> BasketPal = ArtData.BasketPal;

        /// <summary>
        /// One cup shape serves two trophies: SeasonCupPal and FairCupPal below recolour these same
        /// rows.
        /// </summary>
        private static readonly string[] CupArt = ArtData.cup;

        private static readonly Dictionary<char, string> SeasonCupPal = ArtData.SeasonCupPal;

        private static readonly Dictionary<char, string> FairCupPal = ArtData.FairCupPal;

        private static readonly Dictionary<char, string> IdolPal = ArtData.IdolPal;

        private const string InviteBase = "https://strip.example/f/";
        private string _inviteCode;
        private const string LinkScheme = "garritec";
        /// <summary>
        /// Only one copy of the client runs (named Mutex). Kept in a static
        /// so the process holds it until it exits.
        /// </summary>
        private static System.Threading.Mutex s_instance;

        private float _invitePollAt, _inviteCopiedUntil;

        /// <summary>
        /// A single set bit, bit 41, worth 2,199,023,255,552. The 1L literal makes the shift
        /// 64-bit. C# masks an int shift count to five bits, so 1 &lt;&lt; 41 on an int would give
        /// 1 &lt;&lt; 9, which is 512.
        /// </summary>
        private const long SquashBall = 1L << 41;

        private bool _menuShown; // mouse is on a strip menu bar
        private bool _popShown;  // mouse is on a panel card — hover info
        // When the menu and the hover card opened.
        private float _menuAt, _popAt;
        /// <summary>
        /// Which card the hover belongs to, as a panel plus an id. This tells a card for one board
        /// or building apart from another card under the same panel.
        /// </summary>
        private (StripClient.Panel panel, int id) _popKey;

        // The forest's three dishes.
        private static readonly string[] DishNames = new[] { "carrot-soup", "bard-stew", "glade-mushroom-pie" };

        // The three recipes.
        private static readonly string[] DishRecipes = new[] { "carrot-soup-recipe", "bard-stew-recipe", "mushroom-pie-recipe" };

        // The cut vegetables and the cooking pot.
        private static readonly string[] CarrotIcon = new[] { // 22x18
          "...............ee....", ".......abc.........bdb...", "......bbefe.........befb..",
          ".......ade.......hhha...", "........abcc.....coooc..", "..........bbcccd....cccca",
          "..............dbcccbgscgb", ".................cggg.gacg",
          "...............k..k.kjmkh", "...............k..kclllk.","................k.kll.kimjjko",
          ".................kk.ko.ol","..........................","..........................",
          "..........................","..........................","..........................",
          "..........................",
        };
        private static readonly string[] CarrotCut = new[] { // 28x16
          ".cddddddeghhhhhghhhhhg.",
          "bccdddehhhhhhgihhghhhj.",
          "bccdddehhggcjgcjiihhhf.",
          "abccefgghhhih.hhhhijjgd",
          "abbbbbbbghihhjhiji.ij.f",
          "abbmmmmmmhj.....j.i.jjg",
          "abbmmmmmmhij.j.j.jj.jg.",
          "abbmmqqqqhj.....j.j.jgd",
          "abbmmqqqqhj.....j.jjhfc",
          "abbmmmmmmhj.....j.gjfcc",
          "kmmmmmmmmgi.j.j.jjgfccb",
          "bbkkmmmmmgig.....jijgcb",
          "bbmmmmqqqgig.j.j.jgfcca",
          ".bbmmmmqqqifj.j.gjfccd.",
          "..bbmmmmqqgifjjfjgecd..",
          ".....bbkkkkgigfffce...",
        };
        private static readonly Dictionary<char, string> CarrotPal = new Dictionary<char, string> {
            {'a',"#332522"},{'b',"#26a663"},{'c',"#7ef0c6"},{'d',"#0e804b"},{'e',"#0a7451"},{'f',"#126d48"},{'g',"#08905a"},{'i',"#a3570e"},{'j',"#d09f3e"},
            {'k',"#38240d"},{'l',"#ffeabb"},{'m',"#ffbf58"},{'n',"#ffa73d"},{'o',"#ffbf58"},{'p',"#e0392c"},{'q',"#fa5345"},{'s',"#a3310b"},
            {'h',"#24a05d"},
        };
        private static readonly string[] MeatIcon = new[] { // 22x18
          ".................pp.....", ".....aaa...........h....", "....bbbb.........cdc...",
          "...bbbb........coojd.", ".....bba.......coocc..", "..............bbcccb.",
          "..............bgggg.g", ".............gggg.gee", "............nnnf...f.i",
          "............fb.b.ik", "........meeemeeemi..", ".....lnnnmnnnmnnmi...",
          "....lbbbbblbbbbbbbi.","....llllllll.......i","............iilll.li", ".........ilbllg.ll.",
          ".........ii.i.nli.ro.","..........................",
        };
        private static readonly string[] MeatCut = new[] { // 28x16
          ".......abcd..dabc.....",
          "......abeeeadeeedabc..",
          ".....abeeeeeaebeeebbc.",
          "....andccccaeee.eeed..",
          "....abbccccaeeefeeee..",
          "...lmnbbcccaeeeeeeef..",
          "..lolmnccbaefeeeefeef.",
          "..lolmnccbbaeeeefeefa.",
          "..llollcbbbaeeefeeeed.",
          "..lmlllccbaaaeefeeeca.",
          "..llllllbaaaaaeeeebaab",
          "...ndccccccbbbbbcaaaa.",
          "...nolcccccccccaaaa...",
          "....nncccccccbaaa.....",
          ".......nncccbaa.......",
          "........nncbaa........",
        };
        private static readonly Dictionary<char, string> MeatPal = new Dictionary<char, string> {
            {'a',"#9b3524"},{'b',"#f99b62"},{'c',"#d77452"},{'d',"#aa2527"},{'e',"#bc2927"},{'f',"#df230b"},{'g',"#24a464"},{'i',"#852c12"},
            {'k',"#381d0d"},{'l',"#ffe9ba"},{'m',"#ffbc50"},{'n',"#ffa73d"},{'h',"#24a064"},{'j',"#4bb870"},{'o',"#ffbb50"},{'p',"#ffda4b"}
        };
        private static readonly string[] MushIcon = new[] { // 22x18
          "......aaaaaaa........", ".....abcbbbbbcah......",".....abcbbbbbcaejh....",
          "....abcbbbbbbcidffh..","....abbbbbbbccjkggho.","...abbbbbbbbcceklmmgo",
          "...abbbbbbbcccjnopqr","..abdccccccccaaiis.s.",".abdeaadgddgaakkss.ss.",".bedddddfhdadlkt..u.u.","bdefdddeffeeaaamnu..u.","defghgggijkdddanw..u.",
          "fghhhhhjkllmmmmaon.u.","hhhhhhhjklllmniiitt..","..........nnn.n......","...........nentn.....",
          "...........opnpn.....","..........................",
        };
        private static readonly string[] MushCut = new[] { // 28x16
          "aaa...........a........aaa...",
          "abad.....a....ae......ecaa...",
          "abdda..abaeb.abad.....dcad...",
          "abbbaaabdeeda.ddd....dgcc....",
          ".abbbbbbccccbddd.....dgb.....",
          "..aaeeccbbbbbbbbb....dg......",
          "..aaaeddccbbbcccf...dg..h....",
          "..adfgggggcccccff...bc..h....",
          "..bbheefgggggggff...bgh......",
          "..bbeeehgggbbbbff...bgggh....",
          "..bccdddeggbcccff..bfggb.....",
          "..bccgdffggbgggfg..ffggb.....",
          "..bccggggggggggg...fgggb.....",
          "..bccggggggccccb...cffgg.....",
          "..bcbbbggggg..........b......",
          "...aaabbbbbc..................",
        };
        private static readonly Dictionary<char, string> MushPal = new Dictionary<char, string> {
            {'a',"#7e1f63"},{'b',"#f5e1de"},{'c',"#efcece"},{'d',"#c61c7f"},{'e',"#fb2894"},{'f',"#fada9d"},{'g',"#c7abf9"},{'h',"#ed8bab"},{'i',"#f96783"},
            {'j',"#b76cd6"},{'k',"#cc518e"},{'l',"#f69f2e"},{'m',"#fad94a"},{'n',"#f9b8c5"},{'o',"#ffbf1a"},{'p',"#ff5451"},{'q',"#ff2f4a"},{'r',"#ff036a"},
            {'s',"#f23f96"},{'t',"#fc9c00"},{'u',"#f7a00e"}
        };
        private static readonly string[] BowlIcon = new[] { // 22x16 — the cooking pot
          "..........................", "..................878a..", ".................88889a.",
          ".................19a.a...", "..................b9a...", ".............c....bba...",
          "............defe..bba...", "............df1fe.ba....", "...........e1211fe...",
          ".............gged....", "...........ei.hhj.ei.", ".............ii.................",
          "..........................","..........................","..........................",
        };
        /// <summary>
        /// Pot colour sets in the same order as DishNames and DishRecipes, so one index names the
        /// dish, its recipe and its palette. BowlIcon's rows are drawn with whichever set the index
        /// selects.
        /// </summary>
        private static readonly Dictionary<char, string>[] SoupPals = new[] {
            // 0 carrot
            new Dictionary<char, string> { {'6',"#24a064"},{'7',"#7ef0c6"},{'8',"#08905a"},{'9',"#0e804b"},{'a',"#332522"},{'b',"#ff5451"},{'c',"#bd4363"},{'d',"#ff4753"},
                {'e',"#f96783"},{'f',"#fa5345"},{'g',"#e0392c"},{'h',"#ffbf1a"},{'i',"#ff8f16"},{'j',"#fac524"}},
            // 1 bard-stew
            new Dictionary<char, string> { {'6',"#f9b8c5"},{'7',"#efcece"},{'8',"#f23f96"},{'9',"#c61c7f"},{'a',"#7e1f63"},{'b',"#a3310b"},{'c',"#852c12"},{'d',"#e0392c"},
                {'e',"#fa5345"},{'f',"#df230b"},{'g',"#ff5451"},{'h',"#fccf5d"},{'i',"#ff8f16"},{'j',"#fac524"}},
            // 2 mushroom-pie
            new Dictionary<char, string> { {'6',"#f9b8c5"},{'7',"#e8dede"},{'8',"#f23f96"},{'9',"#c61c7f"},{'a',"#7e1f63"},{'b',"#eeeef6"},{'c',"#c8cddb"},{'d',"#fae8e8"},
                {'e',"#fb2894"},{'f',"#ffffff"},{'g',"#fef5f5"},{'h',"#c7abf9"},{'i',"#b18cd3"},{'j',"#b76cd6"}},
        };
        private static readonly Dictionary<char, string> SlopPal = new Dictionary<char, string> {
            {'j',"#c55c18"},{'k',"#ec7624"},{'l',"#c0eea8"}
        };
        // The wooden ladle over the cauldron rim (h/H wood roles).
        private static readonly string[] LadleArt = new[] { // 7x12
          ".ba.HH.", ".ba.HHh", ".ba..hh", "..ba.h.", ".ba.h..", ".ab.h..",
          "..ba.h.", "...ahh.", "...Hah.", "......h", "......h", "....HHh",
        };
        /// <summary>
        /// Covers all four letters of LadleArt: a, b, h and H.
        /// </summary>
        private static readonly Dictionary<char, string> LadlePal = new Dictionary<char, string>
        { {'a',"#3a3040"},{'b',"#664e38"},{'h',"#e4cba3"},{'H',"#b49d80"} };

        // Strip height in art rows (times _px gives the strip height in pixels).
        private const float StripArtRows = 37f;
        private        const float FadedAlpha = 0.25f;   // what the sender sees after an intimate gift

        /// <summary>
        /// Built once when the class is first initialised, so these strings are translated into
        /// whatever language Loc holds at that moment. A later language switch does not
        /// re-translate them. ThemeNames below is built the same way, unlike TabNames and
        /// SeasonTabs, which are passed through L when drawn.
        /// </summary>
        private static readonly string[] SizeNames = { L("Small"), L("Medium"), L("Large"), L("Giant") };



        // --- state -------------------------------------------------------------------

        private UnityEngine.GUIStyle _btn, _field;

        // Nighttime.
        private static float s_alpha = 1f;
        /// <summary>
        /// s_tint, like s_alpha above, is static and so shared by every instance. Fireflies and Dew
        /// multiply the alpha of their dots by s_alpha, so lowering s_alpha dims them along with
        /// everything else that reads it.
        /// </summary>
        private static Color s_tint = Color.white;
        /// <summary>
        /// When set, DrawAtmosphere returns at once, so no fireflies, dew, butterflies or window
        /// snow are drawn.
        /// </summary>
        private static bool s_calm;

        // --- AppBar — set by StripHost after asset-load --------------------------
        private bool _appBarMode;
        private bool? _autostartCached;

        // `-lang ru` / `-lang en`, parsed in Awake. Null = the saved language.
        private string _langArg;
        private bool _soundOff;

        private int _knownScreenH; // notice a taskbar height change without polling a shell
        private int _knownWorkBottom;
        private bool _cursorOverStrip; // fail open if Shell cannot answer the cursor query

        // Campfire stump.
        private static readonly string[] StumpArt = new[] { // 7x12
          ".lgggl.", "lkkkkkl", "glkkkkg", "lkhllkl", "kkl..kk", "hl....h",
          "kl....k", "ll....l", "ll....l", ".ll..ll", "..llll.", "..hhhh.",
        };
        private static readonly Dictionary<char, string> StumpPal =
            new Dictionary<char, string> { { 'l', "#633419" }, { 'k', "#33241a" }, { 'g', "#8a6038" }, { 'h', "#450b3c" } };
        // --- Easel ------------------------------------------------------
        private static readonly string[] EaselArt = new[] { // 9x15
          "hhhhhhhhh", "hmmrmmmmh", "hmmrmzzmh", "hmmrmmzmh", "hmmrmmmmh", "hmmrmmmmh",
          "hhhhhhhhh", "..yyyyy..", "...yhy...", "....hs...", "...hh.h..", "...h...h.",
          "...h...h.", "..yyyyyy.", "..yhs.hy.",
        };
        private static readonly Dictionary<char, string> EaselPal = new Dictionary<char, string>
        { { 'h', "#533e1e" }, { 'm', "#ff5783" }, { 'r', "#efebe3" }, { 'z', "#ff2650" }, { 'y', "#b18f42" }, { 's', "#443011" } };
        // Firepit at the Bourne, three frames: the main flame, a coal
        // sputter, and a waning flame.
        private static readonly string[][] CampfireArt = new[] {
            new[] { // 13x21
                ".......h.....", "......hh......", ".....hkkh.....", ".....hkkh.....", "....hkkkkh....",
                "....hkkkkh....", "...hkkkkkkh...", "...hkkkkkkh...", "..hkskkkkkkh..", "..hkskkkkkkh..",
                ".hkkkkkkkkkkkh.", ".hboboboboboh.", ".hbobobobobobh.", ".hboboboboboh.", "..hbobobobobh..",
                "..hobobobobh..", "..hhobobobh....", ".hhhboboobhhh.", "..hhhhbhhh....", "....hhhh...."
            },
            new[] { // 13x21; bright core only
                ".......h.....", "......hh......", ".....hkkh.....", ".....hkkh.....", "....hkkkkh....",
                "....hkkskh....", "...hkkkkkkh...", "...hkkkkkkh...", "..hkskkkkkkh..", "..hkskkkkkkh..",
                ".hkkkkkkkkkkkh.", ".hbskskskskbh.", ".hbsksskksksbh.", ".hbsksskskskbh.", "..hbsksssksbh..",
                "..hobobobobh..", "..hhobobobh....", ".hhhboboobhhh.", "..hhhhbhhh....", "....hhhh...."
            },
            new[] { // 13x21; flame wanes, coals spark white
                ".......h.....", "......hh......", ".....hkkh.....", ".....hkkh.....", "....hkkkkh....",
                "....hkkkkh....", "...hkkkkkkh...", "...hkkkkkkh...", "..hkskkkkkkh..", "..hkskkkkkkh..",
                ".hkkkkkkkkkkkh.", ".hszszsszszszh.", ".hsszszszszszh.", ".hszszsszszszh.", "..hszszssszszh..",
                "..hszszszszh..", "..hhszszszh....", ".hhhbszsbhhh.", "..hhhhbhhh....", "....hhhh...."
            },
        };
        /// <summary>
        /// One palette serves all three CampfireArt frames. The frames swap letters in place,
        /// mostly in the lower rows: b and o in the first, s and k in the second, s and z in the
        /// third.
        /// </summary>
        private static readonly Dictionary<char, string> CampfirePal = new Dictionary<char, string>
        { { 'h', "#633419" }, { 'k', "#33241a" }, { 's', "#ec008c" }, { 'b', "#171212" }, { 'o', "#ff6428" } };

        // Lantern: an iron hook, a paper top, a flame with a white flicker.
        private static readonly string[] LanternArt = new[] { // 9x17
          "....g....", "....g....", "....g....", "....g....", "...ggg...", "...gog...", "...gpog..",
          "...gaog..", "..gagog..", "..gbwbg..", "..gbmbg..", "..gbmbg..", "..hbmbh..", "..hbmbh..", ".hbbmbbh.", ".hhbbbhh.", "...hhh...",
        };
        private static readonly Dictionary<char, string> LanternPal = new Dictionary<char, string>
        { { 'g', "#5b5e5c" }, { 'o', "#353638" }, { 'p', "#f4efe7" }, { 'a', "#c3beb7" }, { 'b', "#e3eee9" }, { 'w', "#ffffff" }, { 'm', "#ec008c" }, { 'h', "#212d32" } };

        // Iron Grill at the Bourne: a coal bed on legs.
        private static readonly string[] GrillArt = new[] { // 16x16
          "......k.........", "......k...k.....", ".....kwk.....", "....kkkkkkk....", "..wssssgsssswk..",
          "..xxxxxxxxxxxk..", ".wxxsggskxxxxxwk.", ".wxxgsskkkkkkkkwk", ".wxxgsskkkkkkkkwk", ".wxxsggskxxxxxwk.",
          "..xxxxxxxxxxxk..", "..ss.........ss..", "..ss.........ss..", "..ss.........ss..", "..ss.........ss..",
        };
        private static readonly Dictionary<char, string> GrillPal = new Dictionary<char, string>
        { { 'k', "#2c2729" }, { 'w', "#8c8b93" }, { 'x', "#eb9d03" }, { 'g', "#727077" }, { 's', "#40090e" }, { 'd', "#e9a000" } };

        private static readonly string[] LogArt = new[] { // 11x6
          "khhhhgggggk", "hhgggghhhhh", "hgghhhgggkk", "kkhgggkkkkk", "..kkkkkhhhh", "..kkgghhhh",
        };
        private static readonly Dictionary<char, string> LogPal = new Dictionary<char, string>
        { { 'k', "#36302a" }, { 'h', "#7a6a5c" }, { 'g', "#5b4f43" } }; // desaturated to match the day

        // Time of day follows the viewer's LOCAL clock on a night/day curve.
        // Night is deep navy through twilight to a clear hour; sky-light only —
        // the palette itself is untouched.
        private static readonly Color NightTint = new Color(0.55f, 0.65f, 1.05f);
        /// <summary>
        /// Hour keys for the sky tint from midnight to midnight, in ascending order. Hours 0, 3.8,
        /// 22 and 24 all hold NightTint, so night lasts from 22:00 to 03:48 and the curve meets
        /// itself at midnight without a jump. From 7 to 16.5 the tint is plain white daylight.
        /// </summary>
        private static readonly (float t, Color c)[] DayKeys = {
            (0f, NightTint), (3.8f, NightTint), (5.0f, new Color(0.93f, 0.78f, 1.03f)),
            (7.0f, Color.white), (16.5f, Color.white), (18.3f, new Color(1.07f, 0.80f, 0.80f)),
            (20.0f, new Color(0.93f, 0.80f, 1.07f)), (22.0f, NightTint), (24f, NightTint),
        };
        private static Texture2D s_shadowTex, s_glowTex;

        // --- Wardrobe — everything the Main hero wears ---------------------
        private static readonly string[] LookTabNames = new[] { "Герой", "Одежда", "Эмблема", "Дом", "Эмблема дома", "Флаг", "Участок", "Картина" };
        /// <summary>
        /// Server theme ids. ThemeNames holds their labels at the same index, eight entries each,
        /// so the two arrays have to change together.
        /// </summary>
        private static readonly string[] ThemeIds = new[] { "meadow", "sky", "water", "cave", "fire", "mountain", "ice", "forest" };      // server fields
        private static readonly string[] ThemeNames = new[] { "🌷 " + L("Meadow"), "☁️ " + L("Sky"), "💧 " + L("Water"), "🦇 " + L("Cave"), "🌋 " + L("Fire"), "🗻 " + L("Mountain"), "❄️ " + L("Ice"), "🌲 " + L("Forest") };
        /// <summary>
        /// Wardrobe label lists, each projected once from a CharacterArt table. Index i here names
        /// entry i of that table.
        /// </summary>
        private static readonly string[] BodyNames = CharacterArt.BodyColors.Select(c => c.name).ToArray();
        private static readonly string[] HairNames = CharacterArt.HairColors.Select(c => c.name).ToArray();
        private static readonly string[] TopNames = CharacterArt.TopColors.Select(c => c.name).ToArray();
/// <summary>Checked patterns — only these may be worn (server wardrobe.ts).</summary>
private static readonly string[] PatternNames = CharacterArt.PatternColors.Select(c => c.name).ToArray();
        private static readonly string[] BottomNames = CharacterArt.BottomColors.Select(c => c.name).ToArray();
        private static readonly string[] EyeNames = CharacterArt.EyeColors.Select(c => c.name).ToArray();
        private static readonly string[] LashNames = CharacterArt.LashColors.Select(c => c.name).ToArray();
        private static readonly string[] AccNames = CharacterArt.Accessories.Select(a => a.name).ToArray();      // index = server id (0 none..6)
        // Wardrobe slots.
        private const int WardrobeSize = 4;
/// <summary>Worn ON the face (server ids 100+i), beside slot 0 — isEyewear gates these.</summary>
private static readonly string[] GlassesNames = CharacterArt.EyewearNames.ToArray();
        private GarriTec.Net.ServerMsg _myLook;         // local display mirror
        private GarriTec.Net.LookData _draft;             // the saved look being edited; null = closed
        private int[] _emblemPx;                          // the drawn composite, for the thumbnail
        private int[] _flagPx;                            // the flag art in colour, for its thumbnail
        private int[] _houseEmblemPx;                     // the home composite, sampled by the walls
        private LookTab _lookTab = LookTab.Draw;

        private bool _dirtyCached;      // wardrobe/emblem/flag caches COMPOSED since the last save

        /// <summary>
        /// Static texture cache keyed by three ints and a bool. Because it is static, entries
        /// persist across instances.
        /// </summary>
        private static readonly Dictionary<(int, int, int, bool), Texture2D> s_canvasCache = new Dictionary<(int, int, int, bool), Texture2D>();
        private Rect _hudRect;
        /// <summary>
        /// Which sources yield each loot item. Every list here holds one source: the six flower
        /// items all come from flowers, while furniture, garden and dye share the atelier.
        /// </summary>
        private static readonly Dictionary<string, string[]> LootFrom = new Dictionary<string, string[]>
        {
            {"wood", new[] { "grove" }}, {"stone", new[] { "quarry" }}, {"plank", new[] { "workshop" }}, {"block", new[] { "workshop" }},
            {"flax", new[] { "beds" }}, {"carrot", new[] { "beds" }}, {"pumpkin", new[] { "beds" }}, {"meat", new[] { "pen" }}, {"gem", new[] { "mine" }},
            {"furniture", new[] { "atelier" }}, {"garden", new[] { "atelier" }}, {"dye", new[] { "atelier" }},
            {"flower-rose", new[] { "flowers" }}, {"flower-tulip", new[] { "flowers" }}, {"flower-daisy", new[] { "flowers" }},
            {"flower-violet", new[] { "flowers" }}, {"flower-sunflower", new[] { "flowers" }}, {"flower-dandelion", new[] { "flowers" }},
        };
        private static readonly Dictionary<string, (string[], Dictionary<char, string>)> LootIcons = new Dictionary<string, (string[], Dictionary<char, string>)>(); // filled by LootIcon
        private static readonly string[] SparkRows = new[] { "..w..", ".wWw.", "wWWWw", ".wWw.", "..w.." }; // 5x5
        private float _celebrateUntil;
        private static readonly string[] CandleSprite = new[] { "..f.", ".ff.", "wwww", "wwww", "wwww", "wwww", "bbbb" }; // 4x7
        private static readonly Dictionary<char, string> CandlePal = new Dictionary<char, string> { { 'f', "#ffb040" }, { 'w', "#f3efe2" }, { 'b', "#8a6a3a" } };
        private static readonly string[] ChestSprite = new[] { "bbbbbbbbbb", "bwwwwwwwwb", "bbbbybbbbb", "bwwwywwwwb", "bwwwwwwwwb", "bbbbbbbbbb" }; // 10x6
        private static readonly Dictionary<char, string> ChestPal = new Dictionary<char, string> { { 'b', "#5a3a1a" }, { 'w', "#a8733d" }, { 'y', "#f2d04b" } };
        /// <summary>
        /// The blower and lady ghosts use the same six keys. 'k' and 'o' hold identical values in
        /// both, so only the w, W, b and p colours differ.
        /// </summary>
        private static readonly Dictionary<char, string> GhostBlowPal = new Dictionary<char, string> { { 'w', "#8ad0e0" }, { 'W', "#d4f4fc" }, { 'b', "#6ab0c8" }, { 'k', "#1a1a2a" }, { 'o', "#3a3a5a" }, { 'p', "#b8e8f0" } };
        private static readonly Dictionary<char, string> GhostLadyPal = new Dictionary<char, string> { { 'w', "#c8a8e8" }, { 'W', "#eedcff" }, { 'b', "#a888d0" }, { 'k', "#1a1a2a" }, { 'o', "#3a3a5a" }, { 'p', "#f0c0d0" } };
        private static readonly string[] KeySprite = new[] { "yy....", "yyyyyy", "yy..y." }; // 6x3
        private static readonly Dictionary<char, string> KeyPal = new Dictionary<char, string> { { 'y', "#f2d04b" } };
        private static readonly string[] TabNames = new[] { "Дом", "Торговля", "Профессии", "Внешность", "Настройки", "Улица", "Сезон" }; // Russian keys; the menu head passes them through L
        private Vector2 _placesScroll;
        private float _copiedUntil;
        private Vector2 _bodyScroll;
        private StripClient.Panel _scrollPanel;
        private GUIStyle _placeStyle;
        private const int MaxMoments = 60;
        private StripClient.MomentIndex _moments;
        private bool _capturing;
        private int _albumTab;
        private Vector2 _momentScroll;
        private static readonly string[] NoteArt = new[] { "..kk", "..k.", "..k.", "kkk.", "kkk." }; // 4x5
        private static readonly Dictionary<char, string> NotePal = new Dictionary<char, string> { { 'k', "#2a1d2e" } };
        private const string LastSeenKey = "last_seen_unix";
        /// <summary>
        /// 14,400 seconds, which is four hours. GreetSecs below is seven seconds.
        /// </summary>
        private const double GreetAfterSecs = 14400d;
        private const float GreetSecs = 7f;
        private bool _greetPending;
        private bool _greetForce;
        private float _greetX;
        /// <summary>
        /// Path wear is saved under a key ending in v1. The thresholds below rise from PathFrom 20
        /// to PathFull 240 to PathMax 320, and PathRegrowPerDay is 0.1.
        /// </summary>
        private const string PathKey = "path_wear_v1";
        private const float PathFrom = 20f;
        private const float PathFull = 240f;
        private const float PathMax = 320f;
        private const float PathRegrowPerDay = 0.1f;
        private float[] _path;
        private float _pathSavedAt;
        private float _biteUntil;
        private int _streak;
        private bool _todoEditing;
        private static readonly string[][] BugFramesStrip = new[] { new[] { "ww.ww", "wwbww", ".wbw.", "..b.." }, new[] { ".w.w.", ".wbw.", "..b..", "..b.." } }; // 2 frames, 5x4
        private static readonly Dictionary<string, string> BugColors = new Dictionary<string, string> { {"ladybug", "#d8322a"}, {"beetle", "#2a6a3a"}, {"bee", "#e8c030"}, {"dragonfly", "#3aa0c8"}, {"firefly", "#c8d040"}, {"goldfly", "#f0c040"} };
        private static readonly Dictionary<string, string[]> FindArts = new Dictionary<string, string[]>
        {
            {"clover", new[] { ".gg.", "gggg", ".gg.", "..b." }}, {"mushroom", new[] { ".rrr.", "rwrrr", "..w..", "..w.." }},
            {"feather", new[] { "...w", "..ww", ".ww.", "b..." }}, {"acorn", new[] { ".bb.", "yyyy", "yyyy", ".yy." }},
        };
        private static readonly Dictionary<char, string> FindPal = new Dictionary<char, string> { { 'g', "#4f9a45" }, { 'r', "#d8324a" }, { 'w', "#f3efe2" }, { 'b', "#6e4630" }, { 'y', "#c8963a" } };
        private static readonly string[] CropSprite = new[] { "..l.l..", ".l.l.l.", "..lll..", "..ccc..", ".ccccc.", ".ccccc.", "..ccc..", "..ccc..", "...c..." }; // 7x9
        /// <summary>
        /// Three colourings of CropSprite: each sets its 'l' and 'c' cells.
        /// </summary>
        private static readonly Dictionary<char, string>[] CropPals = new[]
        {
            new Dictionary<char, string> { { 'l', "#4f9a45" }, { 'c', "#e8802a" } },
            new Dictionary<char, string> { { 'l', "#3f8a3a" }, { 'c', "#9a3a6a" } },
            new Dictionary<char, string> { { 'l', "#5aa84a" }, { 'c', "#e8d8a0" } },
        };
        private static readonly string[] PumpkinSprite = new[] { "....s....", "...s.....", ".ooOoOoo.", "oooOoOooo", "oooOoOooo", "oooOoOooo", ".ooOoOoo." }; // 9x7
        private static readonly Dictionary<char, string> PumpkinPal = new Dictionary<char, string> { { 'o', "#e8802a" }, { 'O', "#c05a1a" }, { 's', "#4a7a2a" } };
        private GarriTec.Net.PetView _myPet;
        private string _petNameDraft;
        private static readonly string[][] DogFrames = new[] { new[] { "bbbb", "bbbb" }, new[] { "bbbb", "bbbb" } }; // 2 frames
        private static readonly string[] DogSleep = new[] { "bbbb", "bbbb" };
        private static readonly string[][] CatFrames = new[] { new[] { "bbbb", "bbbb" }, new[] { "bbbb", "bbbb" } }; // 2 frames
        private static readonly string[] CatSleep = new[] { "bbbb", "bbbb" };
        private static readonly string[][] HogFrames = new[] { new[] { "ssss", "ssss" }, new[] { "ssss", "ssss" } }; // 2 frames
        private static readonly string[] HogSleep = new[] { "ssss", "ssss" };
        private static readonly string[] DogSit = new[] { "bbbb", "bbbb" };
        private static readonly string[] DogLie = new[] { "bbbb", "bbbb" };
        private static readonly string[] CatSit = new[] { "bbbb", "bbbb" };
        private static readonly string[] CatLie = new[] { "bbbb", "bbbb" };
        private static readonly Dictionary<char, string>[] DogPals = new[]
        {
            new Dictionary<char, string> { { 'b', "#a0703a" }, { 'd', "#6e4a24" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 'b', "#3a3230" }, { 'd', "#221c1a" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 'b', "#e8dcc0" }, { 'd', "#b8a888" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 'b', "#e8b54a" }, { 'd', "#b8862a" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 'b', "#f4f6ff" }, { 'd', "#c8d0e8" }, { 'e', "#111111" }, { 'n', "#222222" } },
        }; // coats 0..2, then PaidCoats (gold, snow)
        private static readonly Dictionary<char, string>[] CatPals = new[]
        {
            new Dictionary<char, string> { { 'b', "#e0903a" }, { 'd', "#b0602a" }, { 'e', "#3aa040" }, { 'n', "#e07080" } },
            new Dictionary<char, string> { { 'b', "#9a9aa4" }, { 'd', "#6a6a74" }, { 'e', "#3aa040" }, { 'n', "#e07080" } },
            new Dictionary<char, string> { { 'b', "#2e2a30" }, { 'd', "#1a181c" }, { 'e', "#e0c040" }, { 'n', "#e07080" } },
            new Dictionary<char, string> { { 'b', "#e8b54a" }, { 'd', "#b8862a" }, { 'e', "#3aa040" }, { 'n', "#e07080" } },
            new Dictionary<char, string> { { 'b', "#f4f6ff" }, { 'd', "#c8d0e8" }, { 'e', "#3a8ad8" }, { 'n', "#e07080" } },
        }; // coats 0..2, then PaidCoats (gold, snow)
        private static readonly Dictionary<char, string>[] HogPals = new[]
        {
            new Dictionary<char, string> { { 's', "#6a5040" }, { 'f', "#e8d0b0" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 's', "#4a3a30" }, { 'f', "#d8b890" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 's', "#9a8070" }, { 'f', "#f0e0c8" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 's', "#c8962a" }, { 'f', "#f8e0a0" }, { 'e', "#111111" }, { 'n', "#222222" } },
            new Dictionary<char, string> { { 's', "#d8dce8" }, { 'f', "#ffffff" }, { 'e', "#111111" }, { 'n', "#222222" } },
        }; // coats 0..2, then PaidCoats (gold, snow)
        /// <summary>
        /// Coat ids for palette indices 3 and 4. DogPals, CatPals and HogPals each hold five
        /// entries, so these two follow the three coats 0 to 2.
        /// </summary>
        private static readonly string[] PaidCoats = new[] { "coat:gold", "coat:snow" }; // coats 3 and 4
        private static readonly string[] PetAccessories = new[] { "pet:collar", "pet:bow", "pet:scarf" };
        private int _strayId;
        private float _strayX;
        private float _strayTo;
        private float _strayWait;
        private bool _dragArm;
        private bool _dragging;
        private float _dropX;
        private float _dropUntil;
        private Vector2 _dragStart;
        private static readonly Color PlateEdge = PixelArt.Hex("#1f1a24"); // outline and dark ink
        private static readonly Color PlateDark = PixelArt.Hex("#14181ee0"); // name plates
        private static readonly Color PlateMine = PixelArt.Hex("#2e7d4feb"); // own hero
        private static readonly Color PlateLight = PixelArt.Hex("#fdf7e9"); // light ink and bubbles
        private static readonly Color PlateHover = PixelArt.Hex("#f0d68cf0"); // hover tip
        private static readonly Color PlateWood = PixelArt.Hex("#7a4b2aeb"); // doors and sites
        private static readonly Color PlateBot = PixelArt.Hex("#3c506ee6"); // street bots
        /// <summary>
        /// DanceArms and DanceLegs below both have eight entries, so beat i takes arm pose i and
        /// leg frame i together. Legs rest at frame 0 on every odd beat and step to frame 2 or 6 on
        /// the even beats.
        /// </summary>
        private static readonly HeroArt.Arm[] DanceArms = new[] // 8 beats
        {
            HeroArt.Arm.Wave, HeroArt.Arm.None, HeroArt.Arm.Five, HeroArt.Arm.None, HeroArt.Arm.Wave, HeroArt.Arm.Five, HeroArt.Arm.Wave,
            HeroArt.Arm.None,
        };
        private static readonly int[] DanceLegs = new[] { 2, 0, 6, 0, 2, 0, 6, 0 }; // walk frames per beat
        private bool _popOpen;
        private StripClient.Panel _popPanel;
        private int _popId;
        private Rect _popAnchor;
        private Rect _popRect;
        private Vector2 _popScroll;
        private bool _inPopup;
        private float _popContentH;
        private const float TraceMax = 90f;
        private const float TraceRegrow = 600f;
        private static readonly string[] SignArt = new[] { "wwwwwwww", "wwwwwwww", "wwwwwwww", "...pp...", "...pp..." }; // 8x5
        private static readonly Dictionary<char, string> SignPal = new Dictionary<char, string> { { 'w', "#a8733d" }, { 'p', "#6e4630" } };
        private static readonly string[] FlowerBoxArt = new[] { ".r.y.r.", "ggggggg", "bbbbbbb", "bbbbbbb" }; // 7x4
        private static readonly Dictionary<char, string> FlowerBoxPal = new Dictionary<char, string> { { 'r', "#d8324a" }, { 'y', "#f2d04b" }, { 'g', "#4f9a45" }, { 'b', "#8a5a3c" } };
        private static readonly string[] FlagArt = new[] { "pfff", "pfff", "p...", "p...", "p..." }; // 4x5
        private static readonly Dictionary<char, string> FlagPal = new Dictionary<char, string> { { 'p', "#5a3a1a" }, { 'f', "#d8322a" } };
        private static readonly string[] HangLampArt = new[] { ".k.", "kkk", "yyy", "yyy", "kkk" }; // 3x5
        private static readonly Dictionary<char, string> HangLampPal = new Dictionary<char, string> { { 'k', "#3a342e" }, { 'y', "#ffd86b" } };
        private static readonly string[] RubbleArt = new[] { "..ss...", ".sssss.", "sssssss" }; // 7x3
        private static readonly Dictionary<char, string> RubblePal = new Dictionary<char, string> { { 's', "#8a8478" } };
        private GarriTec.Net.ServerMsg _invite;
        private float _inviteUntil;
        private GarriTec.Net.ServerMsg _lobby;
        private GarriTec.Net.ServerMsg _raidState;
        private bool _raidExpanded;
        private bool _raidMatch;
        private string _raidEndText;
        private bool _raidWin;
        private float _raidEndUntil;
        private Rect _raidPanel;
        private bool _spaceHeld;
        private Vector2Int _sentInput;
        private static readonly string[] BombSprite = new[] { "........s.", ".......f..", "......f...", "...kkkk...", "..kkkkkk..", ".kgkkkkkk.", ".kgkkkkkk.", ".kkkkkkkk.", "..kkkkkk..", "...kkkk..." }; // 10x10
        private static readonly string[] FireSprite = new[] { "...r....", "..rr..r.", ".rror.rr", ".roorrr.", "rrooorrr", "rooyyorr", "royyyyor", "royyyyor", ".roooor.", "..rrrr.." }; // 8x10
        private static readonly Dictionary<char, string> BombPal = new Dictionary<char, string> { { 'k', "#2a2a34" }, { 'g', "#5a5a6a" }, { 'f', "#c8a060" }, { 's', "#ffd040" } };
        private static readonly Dictionary<char, string> FirePal = new Dictionary<char, string> { { 'r', "#e04020" }, { 'o', "#ff9a30" }, { 'y', "#ffe070" } };
        private bool _raidCompanion;
        private GarriTec.Net.SeasonView _season;
        private int _seasonTab;
        private Vector2 _passScroll;
        private Vector2 _shopScroll;
        private static readonly string[] SeasonTabs = new[] { "Пропуск", "Магазин", "Ярмарка" }; // pass, shop, fair; passed through L
        /// <summary>
        /// Hat art by item id: the rows, a palette and a bottom offset. The bottom offset is 0 for
        /// all three hats.
        /// </summary>
        private static readonly Dictionary<string, (string[] rows, Dictionary<char, string> pal, int bottom)> Hats =
            new Dictionary<string, (string[] rows, Dictionary<char, string> pal, int bottom)>
        {
            {"hat:straw", (new[] { "...yyyyyy...", "...yyyyyy...", "..rrrrrrrr..", "yyyyyyyyyyyy" }, new Dictionary<char, string> { { 'y', "#e8c870" }, { 'r', "#c04040" } }, 0)},
            {"hat:helmet", (new[] { "...gggg...", ".gggggggg.", "gggggggggg", "GGGGGGGGGG" }, new Dictionary<char, string> { { 'g', "#8a8a94" }, { 'G', "#b0b0bc" } }, 0)},
            {"hat:wizard", (new[] { "....bb....", "...bbb....", "...bbbb...", "..bbybbb..", "..bbbbbb..", ".bbbbbbbb.", "bbbbbbbbbb" }, new Dictionary<char, string> { { 'b', "#3a3a9a" }, { 'y', "#f2d04b" } }, 0)},
        };
        private const float HatScale = 1f;
        private static readonly Dictionary<string[], string[]> FrontHats = new Dictionary<string[], string[]>(); // cache, keyed by the rows array
        private static readonly Dictionary<string, string[]> FrontHatArt = new Dictionary<string, string[]>(); // hand-drawn fronts; none yet, FrontHat mirrors
        private static readonly string[] BoltArt = new[] { ".yy", ".y.", "yyy", ".y.", "y.." }; // 3x5
        private static readonly Dictionary<char, string> BoltPal = new Dictionary<char, string> { { 'y', "#ffe040" } };
        private static readonly string[] FishArt = new[] { ".ffff.f", "ffkffff", "ffffff.", ".ffff.f" }; // 7x4
        private static readonly Dictionary<char, string> FishPal = new Dictionary<char, string> { { 'f', "#8ab0c8" }, { 'k', "#1f1a24" } };
        private static readonly Dictionary<char, string> MothPal = new Dictionary<char, string> { { 'w', "#f0ead8" }, { 'b', "#8a7a6a" } };
        private static readonly string[] ChatLines = new[]
        {
            "Как дела?", "Хорошо сидим", "Слышал новости с площади?", "Погода сегодня чудесная", "Что строишь?", "Пойдём вечером в рейд?",
            "Смотри, бабочка!", "Чаю бы сейчас",
        };
        /// <summary>
        /// On a 3x3 board numbered row by row, this order is the centre (4), then the corners 0, 8,
        /// 2, 6, then the edges 3, 5, 1, 7. Each of the nine cells appears exactly once.
        /// </summary>
        private static readonly int[] TicTacMoves = new[] { 4, 0, 8, 2, 6, 3, 5, 1, 7 }; // cells 0..8, row by row
        private int _squareId;
        private int _personId;
        private GarriTec.Net.ServerMsg _board;
        private int _dealIdx;
        private int _dealSide;
        private float _dealsAsked;
        private static readonly string[] ExchangeItems = new[]
        {
            "wood", "stone", "plank", "block", "flax", "carrot", "pumpkin", "meat", "fish", "berry", "gem", "dye", "furniture", "garden",
            "painting",
        };
        private int _peoplePage;
        private const int PeoplePerPage = 16;
        private static readonly string[] DealSides = new[] { "все заявки", "куплю", "продам" }; // filter: all, buy orders, sell orders
        private bool _hasStreet;
        private bool _renaming;
        private bool _emblemEdit;
        private Vector2 _journalScroll;
        private static readonly string[] MuseumItems = new[]
        {
            "golemshard", "goldidol", "geode", "goldturnip", "goldladle", "ghostlamp", "mushroomlamp", "icestatue", "seasoncup", "faircup",
            "stainedglass", "tapestry", "masterpiece", "painting", "teapot", "bouquet", "dress",
        };
        private bool _museumTab;
        private Vector2 _museumScroll;
        private static Font s_font;
        private static Font s_mono;
        private GUIStyle _btnPrimary;
        private GUIStyle _btnDanger;
        private GUIStyle _btnGreen;
        private GUIStyle _chip;
        private GUIStyle _chipOn;
        private GUIStyle _tab;
        private GUIStyle _tabOn;
        private GUIStyle _segOn;
        private GUIStyle _seg;
        private GUIStyle _sq;
        private GUIStyle _monoCenter;
        private GUIStyle _monoGreen;
        private GUIStyle _menuLabel;
        private GUIStyle _menuSmall;
        private GUIStyle _text;
        private GUIStyle _text2;
        private GUIStyle _muted;
        private GUIStyle _mono;
        private GUIStyle _monoGold;
        private GUIStyle _heading;
        private GUIStyle _title;
        private GUIStyle _card;
        private GUIStyle _hint;
        private GUIStyle _chatLine;
        private GUIStyle _iconBtn;
        private string _armed;
        private float _armedUntil;
        private static readonly string[][] BallFrames = new[] { new[] { ".rrr.", "rrwrr", "rwwwr", "rrwrr", ".rrr." }, new[] { ".rrr.", "rwrwr", "rrrrr", "rwrwr", ".rrr." } }; // 2 frames, 5x5
        private static readonly Dictionary<char, string> BallPal = new Dictionary<char, string> { { 'r', "#d9534f" }, { 'w', "#f3efe2" } };
        private const float BallG = 70f;
        private const float BallCeil = 9f;
        private const float BallWall = 0.5f;
        /// <summary>
        /// One step is 1/120 s, about 8.3 ms.
        /// </summary>
        private const float BallStep = 1f / 120f;
        private const float BallMaxV = 90f;
        private float _bh;
        private float _bvx;
        private float _bvy;
        private float _ballAcc;
        private bool _ballRemoteHeld;
        private float _heldX;
        private float _heldH;
        private float _ballSentAt;
        private int _rally;
        private Vector2 _ballPos;
        private Vector2 _ballVel;
        private bool _ballArm;
        private bool _ballDrag;
        private bool _ballCarried;
        private float _ballSpin;
        private float _ballGy;
        private Rect _ballRect;
        private StripClient.Fetch _fetch;
        private float _fetchUntil;
        private int _catBats;
        private static readonly string[] SeedBagArt = new[] { "..tt..", ".bbbb.", "bbbbbb", "bbbbbb", "bbbbbb", "bbbbbb", ".bbbb." }; // 6x7
        private static readonly Dictionary<char, string> SeedBagPal = new Dictionary<char, string> { { 'b', "#c8a870" }, { 't', "#7a5a3a" } };
        /// <summary>
        /// The four sparrow poses (stand, peck, two flight frames) all draw with SparrowPal's b, w
        /// and k.
        /// </summary>
        private static readonly string[] SparrowStand = new[] { "..bbk", ".bbb.", "bbww.", ".ww..", ".k.k." }; // 5x5
        private static readonly string[] SparrowPeck = new[] { ".....", "..bb.", ".bbbb", "bbwwk", ".k.k." };
        private static readonly string[] SparrowFly1 = new[] { "b...b", ".bbb.", "..wbk", "....." };
        private static readonly string[] SparrowFly2 = new[] { ".....", "bbbbb", "..wbk", "....." };
        private static readonly Dictionary<char, string> SparrowPal = new Dictionary<char, string> { { 'b', "#8a6a4a" }, { 'w', "#e8dcc0" }, { 'k', "#3a2a1a" } };
        private float _seedCd;
        private StripClient.Hunt _hunt;
        private float _huntUntil;
        private float _pounceFrom;
        private float _pounceTo;
        private float _huntBirdX;
        private Rect _seedRect;
        private GarriTec.Net.ServerMsg _trade;
        private int _sellIdx;
        private int _guildIdx;
        private int _putIdx;
        private int _giveIdx;
        private int _wantIdx;
        private int _wantN;
        private string _sellItem;
        /// <summary>
        /// Twenty-one tradeable goods, led by coin. The list holds all fifteen ExchangeItems in the
        /// same order, then adds fertilizer, potion, stew, pie and pettreat.
        /// </summary>
        private static readonly string[] TradeItems = new[]
        {
            "coin", "wood", "stone", "plank", "block", "flax", "carrot", "pumpkin", "meat", "fish", "berry", "gem", "dye", "furniture",
            "garden", "painting", "fertilizer", "potion", "stew", "pie", "pettreat",
        };
        private Vector2 _sellScroll;
        private Vector2 _guildScroll;
        private static readonly Dictionary<char, string> Gold;
        /// <summary>
        /// All six trophies share identical rows; only the single 'y' colour differs.
        /// </summary>
        private static readonly Dictionary<string, (string[], Dictionary<char, string>)> TrophyArt = new Dictionary<string, (string[], Dictionary<char, string>)>
        {
            // 5x6 placeholders, one colour per raid trophy
            {"golemshard", (new[] { ".yyy.", "yyyyy", "yyyyy", ".yyy.", "..y..", ".yyy." }, new Dictionary<char, string> { { 'y', "#8a97ae" } })},
            {"goldidol", (new[] { ".yyy.", "yyyyy", "yyyyy", ".yyy.", "..y..", ".yyy." }, new Dictionary<char, string> { { 'y', "#e8b54a" } })},
            {"geode", (new[] { ".yyy.", "yyyyy", "yyyyy", ".yyy.", "..y..", ".yyy." }, new Dictionary<char, string> { { 'y', "#9a70e0" } })},
            {"goldturnip", (new[] { ".yyy.", "yyyyy", "yyyyy", ".yyy.", "..y..", ".yyy." }, new Dictionary<char, string> { { 'y', "#f2d04b" } })},
            {"goldladle", (new[] { ".yyy.", "yyyyy", "yyyyy", ".yyy.", "..y..", ".yyy." }, new Dictionary<char, string> { { 'y', "#d8a040" } })},
            {"ghostlamp", (new[] { ".yyy.", "yyyyy", "yyyyy", ".yyy.", "..y..", ".yyy." }, new Dictionary<char, string> { { 'y', "#c8d0e8" } })},
        };
        private bool _askName;
        private string[] _awayLines;
        private long _awaySecs;
        private Vector2 _awayScroll;
        private int _goalStep;
        private int _goalTotal;
        private int _weekDay;
        private bool _weekReady;
        private int _taskDay;
        private int _pathStep;
        private int _pathTotal;
        private string _taskGoal;
        private string _taskHint;
        private string _taskTab;
        private string _goal;
        private string _goalHint;
        private string _goalTab;
        private HashSet<string> _open = new HashSet<string>();
        /// <summary>
        /// Parallel to TabNames, seven entries each, so tab i waits for feature TabFeature[i]. Tabs
        /// 0 (Дом) and 4 (Настройки) are null.
        /// </summary>
        private static readonly string[] TabFeature = new[] { null, "trade", "profs", "look", null, "street", "season" }; // feature each tab waits for (goal_open); null = always open
        private int _bodyChoice;
        private Vector2 _guideScroll;
        /// <summary>
        /// 10,800 seconds, which is three hours.
        /// </summary>
        private const float UpdateEverySecs = 10800f;
        private string _version;
        private string _updateReady;
        private bool _updateBusy;
        private float _windUntil;
        private StripClient.Critter _critter;
        private float _critterAt;
        private static readonly string[][] BirdFrames = new[] { new[] { "k...k", ".k.k.", "..k.." }, new[] { ".....", "kkkkk", "..k.." } }; // 2 frames, 5x3
        private static readonly Dictionary<char, string> BirdPal = new Dictionary<char, string> { { 'k', "#2a2a34" } };
        private bool _windowLit;
        private float _windowWave;
        private float _orbUntil;
        private static readonly string[] Predictions = new[]
        {
            "Сегодня повезёт в рейде", "Сосед принесёт подарок", "Найдёшь редкую находку", "Рыба клюнет с первого раза",
            "Лучший день для стройки", "Торговля пойдёт бойко",
        };
        /// <summary>
        /// Snowman stages with row counts 2, 4, 6, 7 and 7. The last stage keeps stage four's
        /// outline and adds the k and o marks.
        /// </summary>
        private static readonly string[][] SnowmanStages = new[]
        {
            // stages 1..5, 7 wide
            new[] { ".sssss.", "sssssss" },
            new[] { ".sssss.", "sssssss", "sssssss", ".sssss." },
            new[] { "..sss..", ".sssss.", ".sssss.", "sssssss", "sssssss", ".sssss." },
            new[] { "..sss..", "..sss..", ".sssss.", ".sssss.", "sssssss", "sssssss", ".sssss." },
            new[] { "..sss..", "..kso..", ".sssss.", ".sksss.", "sssssss", "sssssss", ".sssss." },
        };
        private static readonly Dictionary<char, string> SnowmanPal = new Dictionary<char, string> { { 's', "#f3f6ff" }, { 'k', "#2a2a34" }, { 'o', "#e8802a" } };
        /// <summary>
        /// Castle stages grow through 2, 3, 4, 6 and 8 rows. Only the last stage uses 'r'.
        /// </summary>
        private static readonly string[][] CastleStages = new[]
        {
            // stages 1..5, 7 wide
            new[] { ".aaaaa.", "aaaaaaa" },
            new[] { "a.a.a.a", "aaaaaaa", "aaaaaaa" },
            new[] { "a.a.a.a", "aaaaaaa", "adaaada", "aaaaaaa" },
            new[] { "..a.a..", "..aaa..", "a.aaa.a", "aaaaaaa", "adaaada", "aaaaaaa" },
            new[] { "...r...", "...a...", "..a.a..", "..aaa..", "a.aaa.a", "aaaaaaa", "adadada", "aaaaaaa" },
        };
        private static readonly Dictionary<char, string> CastlePal = new Dictionary<char, string> { { 'a', "#e8c878" }, { 'd', "#c8a050" }, { 'r', "#d8322a" } };
        private static readonly string[] YardKinds = new[] { "planter", "fence", "bench", "lantern", "well", "scarecrow", "pond", "hammock", "orb" };
        /// <summary>
        /// Parallel to YardKinds, nine entries each, so name i belongs to kind i.
        /// </summary>
        private static readonly string[] YardNames = new[] // by YardKinds
        {
            "Клумба", "Заборчик", "Скамейка", "Фонарь", "Колодец", "Пугало", "Пруд", "Гамак", "Волшебный шар",
        };
        /// <summary>
        /// Eight spots, one fewer than the nine YardKinds.
        /// </summary>
        private const int YardSpots = 8;
        private int _yardSpot;
        /// <summary>
        /// Shared by every YardArts kind. Its eight letters cover all the letters those rows use.
        /// </summary>
        private static readonly Dictionary<char, string> YardPal = new Dictionary<char, string>
        {
            { 'w', "#a8733d" }, { 'd', "#6e4630" }, { 'g', "#4f9a45" }, { 'f', "#e05a7a" }, { 's', "#9a9282" }, { 'b', "#5aa0d8" },
            { 'c', "#c8a870" }, { 'p', "#9a70e0" },
        };
        private static readonly Dictionary<string, string[]> YardArts = new Dictionary<string, string[]>
        {
            // BuildingArt draws most kinds and takes only their size from here; hammock and orb (YardPlain) are drawn from these rows.
            {"planter", new[] { "f.f.f.f.f.", "gggggggggg", "gggggggggg", "dddddddddd", "dddddddddd", "dddddddddd" }},
            {"fence", new[] { "w..w..w..w..", "wwwwwwwwwwww", "w..w..w..w..", "wwwwwwwwwwww", "w..w..w..w.." }},
            {"bench", new[] { "wwwwwwwwww", "wwwwwwwwww", "dddddddddd", ".d......d.", ".d......d." }},
            {"lantern", new[] { ".dd.", "dffd", "dffd", "dffd", ".dd.", ".dd.", ".dd.", ".dd.", ".dd.", ".dd.", ".dd.", "dddd" }},
            {"well", new[] { "dddddddddd", ".d......d.", ".d......d.", ".d......d.", "ssssssssss", "sbbbbbbbbs", "ssssssssss", "ssssssssss", "ssssssssss", "ssssssssss" }},
            {"scarecrow", new[] { "...cc...", "..cccc..", "...cc...", "wwwwwwww", "..cccc..", "..cccc..", "..cccc..", "...dd...", "...dd...", "...dd...", "...dd..." }},
            {"pond", new[] { "..bbbbbbbbbbbb..", ".bbbbbbbbbbbbbb.", "bbbbbbbbbbbbbbbb", ".gggggggggggggg." }},
            {"hammock", new[] { "d..................d", "d..................d", "dcc..............ccd", "d.cccc........cccc.d", "d....cccccccccc....d", "d..................d", "d..................d", "d..................d" }},
            {"orb", new[] { "..pp..", ".pppp.", "pppppp", "pppppp", ".pppp.", "..pp..", "..dd..", ".dddd.", "dddddd" }},
        };
        private static readonly HashSet<string> YardPlain = new HashSet<string> { "hammock", "orb" };
        private const float PlotW = 100f;
        private const float HeroSpeed = 8f;
        private const int BaseHeight = 140;
        private const float SilenceLimit = 15f;
        private const string DefaultServer = "wss://strip.example";
        private bool _serverFromArgs;
        private string _serverDraft;
        private int _row;
        private bool _autoQueue;
        private bool _autoRaid;
        private bool _autoFocus;
        private bool _autoSquare;
        private bool _autoTreasure;
        private bool _autoCave;
        private bool _autoNight;
        private bool _autoKitchen;
        private bool _autoManor;
        private bool _autoForest;
        private bool _autoMoment;
        private string _autoVisit;
        private string _autoFriend;
        private int _autoMenu;
        private bool _autoHouse;
        private bool _autoDecorate;
        private bool _autoPop;
        private string _autoGesture;
        private bool _gestureAway;
        private bool _forceInvTip;
        private string _autoHat;
        private float _nextPositionCheck;
        private int _resizeFrames;
        private float _resizeDeadline;
        private GarriTec.Net.WsConnection _conn;
        private bool _online;
        private GarriTec.Net.ServerMsg _view;
        private const int GiftMaxItems = 20;
        private string _error;
        private float _errorUntil;

        /// <summary>
        /// HUD: store top-left, Home top-right, day top-center;
        /// _menuOpen/_menuButton hold the sidebar's state.
        /// </summary>
        private Rect _menuRect;
        private Rect _menuButton;   // the selected sidebar token, for hover hit-testing
        private Rect _homeButton;
        private bool _menuOpen;
        private bool _focusChat; // a soft glow on the speech bubbles while the typing bar is up

        private GUIStyle _label, _labelDark, _small, _smallDark;

        /// <summary>Set once the window has been revealed (three frames at the target height, or after 3 s).</summary>
        private bool _revealed;
        /// <summary>
        /// Counts the frames toward the three-frames-at-target-height rule in the _revealed note
        /// above.
        /// </summary>
        private int _revealFrames;

        /// <summary>
        /// Recording mode: no menu chrome, building labels, prompts or notifications; the hour defaults to FilmHour.
        /// </summary>
        private bool _film;

        /// <summary>
        /// 17.6 h is 17:36. That falls between DayKeys' white key at 16.5 and its evening key at
        /// 18.3, so film shots land in the late-afternoon blend.
        /// </summary>
        private const float FilmHour = 17.6f;

        private float _invShowUntil;
        /// <summary>
        /// Static Color cache keyed by string and shared by every instance.
        /// </summary>
        private static readonly Dictionary<string, Color> ColorCache = new Dictionary<string, Color>();

        private const int MaxLabelLevel = 3; // at most this many drawn titles

        private static string L(string ru)
        {
            // The argument is the Russian source text, as in the field tables above, and is handed
            // unchanged to Loc.L.
            return Loc.L(ru);
        }

        private static string L(string ru, params object[] args)
        {
            // Formatting overload: the Russian text and args go to Loc.L together.
            return Loc.L(ru, args);
        }

        /// <summary>
        /// Meadow trees follow the season: each season blends from the last one's
        /// palette into its own over its first days, in five cached steps.
        /// </summary>
        private Dictionary<char, string> SeasonTreePal(string theme)
        {
            // Only meadow trees change with the season. Other themes, and meadow before any season
            // data arrives, take the fixed palette from PixelArt.TreePalFor.
            if (theme != "meadow" || _season == null)
                return PixelArt.TreePalFor(theme);

            // Day is floored at 1, so a zero or negative day counts as the first day.
            int day = Mathf.Max(1, _season.day);
            Dictionary<char, string> from, to;
            float t;
            // Each case picks the palette the season starts from, the one it ends at, and t, its
            // progress through the blend. Autumn runs from green to autumn over 10 days, winter
            // from autumn to snow over 7, and spring does two blends in a row.
            switch (_season.id)
            {
                case "autumn":
                    from = PixelArt.TreePal;
                    to = PixelArt.TreeAutumnPal;
                    // Example: autumn day 3 gives t = 0.3, which becomes step 1 of 4 below, a
                    // quarter of the way to autumn colours.
                    t = day / 10f;
                    break;
                case "winter":
                    from = PixelArt.TreeAutumnPal;
                    to = PixelArt.TreeSnowPal;
                    t = day / 7f;
                    break;
                case "spring":
                    // Spring's first thirty days go from snow to blossom over 7 days. From day 31,
                    // blossom turns back to the summer TreePal over 10 more days, so day 35 gives
                    // t = 0.5.
                    if (day <= 30)
                    {
                        from = PixelArt.TreeSnowPal;
                        to = PixelArt.TreeBlossomPal;
                        t = day / 7f;
                    }
                    else
                    {
                        from = PixelArt.TreeBlossomPal;
                        to = PixelArt.TreePal;
                        t = (day - 30) / 10f;
                    }
                    break;
                // Summer and any other id use the plain TreePal with no blending and no cache.
                default:
                    return PixelArt.TreePal;
            }

            // Quantises progress to five steps, 0 to 4, so each blend needs at most three built
            // palettes. Example: autumn day 8 gives 3.2, step 3; day 9 gives 3.6, step 4, already
            // the full autumn palette.
            int step = Mathf.RoundToInt(Mathf.Clamp01(t) * 4f);
            // The ends need no blending: step 0 returns the start palette and step 4 the end
            // palette, and neither goes into the cache.
            if (step == 0) return from;
            if (step == 4) return to;

            // The key is the season id plus the step, with '+' marking day > 30. Autumn and winter
            // past day 30 already reach step 4 and return above, so only spring's second blend
            // uses the '+' key. That keeps its steps apart from spring's snow-to-blossom steps.
            var key = (_season.id + (day > 30 ? "+" : ""), step);
            // A hit returns the same dictionary built on an earlier call, so every caller with
            // that key shares one object.
            if (_treePals.TryGetValue(key, out var pal)) return pal;

            // Builds a fresh palette only on a cache miss.
            pal = new Dictionary<char, string>();
            // Walks only the start palette's keys, so a key present only in the end palette does
            // not appear in the blend.
            foreach (var kv in from)
            {
                Color a = PixelArt.Hex(kv.Value);
                // A key the end palette lacks blends to its own colour and so stays unchanged.
                Color b = PixelArt.Hex(to.TryGetValue(kv.Key, out var hex) ? hex : kv.Value);
                // Mixes step/4 of the way, 0.25 per step, and writes the colour back as #RRGGBB,
                // dropping alpha. Example: step 2 between #000000 and #ffffff gives about #808080.
                pal[kv.Key] = "#" + ColorUtility.ToHtmlStringRGB(Color.Lerp(a, b, step / 4f));
            }
            // Stored so later frames with the same season and step reuse the dictionary instead of
            // blending again.
            _treePals[key] = pal;
            return pal;
        }

        /// <summary>Seasonal and time-of-day ambience over the strip, repaint only.</summary>
        private void DrawAtmosphere(float W, float gy, int px)
        {
            // Skips everything outside Repaint, so layout and input events draw nothing. It also
            // skips when s_calm is set or Away holds.
            if (s_calm || Event.current.type != EventType.Repaint || Away) return;

            // With no season data the strip behaves as summer, which allows fireflies, dew and
            // butterflies but not window snow.
            string season = _season?.id ?? "summer";
            float hour = LocalHour();
            float dark = Darkness();
            // Fireflies, butterflies and window snow get the hero pixel size from HeroPx. Dew
            // receives the plain px and converts it itself.
            int fp = HeroPx(px);

            // Outside winter, fireflies need darkness above 0.6 and no rain. Strength rescales
            // darkness 0.6..1 to 0..1, so darkness 0.8 gives 0.5.
            if (season != "winter" && dark > 0.6f && !Raining)
                Fireflies(W, gy, fp, (dark - 0.6f) / 0.4f);
            // Dew shows between 5.3 and 8.8 h and peaks at 6.6, where strength is 1. At 5.3 it is
            // 1 - 1.3/2.2, about 0.41, and it falls toward 0 as the hour nears 8.8.
            if (season != "winter" && hour > 5.3f && hour < 8.8f)
                Dew(W, gy, px, 1f - Mathf.Abs(hour - 6.6f) / 2.2f);
            if (season == "spring" || season == "summer")
            {
                // Butterflies fly only in spring and summer, from 9 to 18.5 h, and not in rain.
                if (hour > 9f && hour < 18.5f && !Raining)
                    Butterflies(W, gy, fp);
            }
            // Winter replaces all of the above with window snow once darkness passes 0.3.
            if (season == "winter" && dark > 0.3f)
                WindowSnow(fp);
        }

        private void Fireflies(float W, float gy, int fp, float strength)
        {
            float t = Time.time;
            // Nine fireflies, each fixed by its index. Hash01 at different offsets (i, i+40, i+90)
            // sets its pulse speed, x and height. Nothing is stored between frames; each position
            // is recomputed from the index and Time.time.
            for (int i = 0; i < 9; i++)
            {
                // Pulse: the positive half of a sine, cubed to make short flashes, times strength.
                // Speed is 1.1 plus up to 0.9 rad/s from Hash01, and i * 2.1 staggers the phases.
                // Example at strength 1: a sine of 0.5 gives 0.125, and 0.9 gives 0.73.
                float glow = Mathf.Pow(Mathf.Max(0f, Mathf.Sin(t * (1.1f + Hash01(i) * 0.9f) + i * 2.1f)), 3f) * strength;
                // Faint pulses are skipped. At strength 1 the sine must reach about 0.37, since
                // 0.37 cubed is just over 0.05.
                if (glow < 0.05f) continue;

                // x is a fixed share of the strip width plus a slow sway of up to 40 units scaled
                // by _ui.
                float x = Hash01(i + 40) * W + Mathf.Sin(t * 0.23f + i) * 40f * _ui;
                // GUI y grows downward, so subtracting from gy lifts the firefly. It sits 6 to 16
                // hero pixels up, with a bob of 3 either way, so 3 to 19 in all.
                float y = gy - (6f + 10f * Hash01(i + 90) + Mathf.Sin(t * 0.7f + i * 1.3f) * 3f) * fp;
                // A soft halo four dots wide at 35% of the pulse, drawn before the dot so the dot
                // sits on top.
                Glow(x, y, 4 * fp, new Color(0.85f, 1f, 0.45f, 0.35f * glow));
                // The firefly itself: one hero pixel at a rounded position, tinted through
                // DrawTexture's colour with alpha of pulse times s_alpha.
                GUI.DrawTexture(new Rect(Mathf.Round(x), Mathf.Round(y), fp, fp), Texture2D.whiteTexture,
                    ScaleMode.StretchToFill, true, 0f, new Color(0.9f, 1f, 0.55f, glow * s_alpha), 0f, 0f);
            }
        }

        private void Dew(float W, float gy, int px, float strength)
        {
            // Draws nothing when strength is zero or below.
            if (strength <= 0f) return;

            // Uses the hero pixel size, so the drops match the fireflies' dot size.
            int dp = HeroPx(px);
            float t = Time.time;
            // Forty candidate drops. A drop shows only while its sine is near its crest.
            for (int i = 0; i < 40; i++)
            {
                // Each drop's sine runs at 1.3 to 2.8 rad/s with phase i * 3.7, so the drops crest
                // out of step with one another.
                float wave = Mathf.Sin(t * (1.3f + Hash01(i + 7) * 1.5f) + i * 3.7f);
                // The sine passes 0.92 only within about ±0.40 rad of each peak, roughly 13% of a
                // cycle. Most drops are therefore dark at any moment and each one flashes briefly.
                if (wave < 0.92f) continue;

                // Maps a wave of 0.92..1 onto 0..1 and scales it by strength. Example: a wave of
                // 0.96 gives 0.5 at strength 1, or about 0.2 at strength 0.41.
                float sparkle = (wave - 0.92f) / 0.08f * strength;
                // Rounds x to a multiple of dp so drops sit on the pixel grid. Hash01(i + 200)
                // keeps each drop's spot fixed.
                float x = Mathf.Round(Hash01(i + 200) * W / dp) * dp;
                // One or two dew pixels above gy, for Hash01 values below 1, with Floor picking
                // the row.
                float y = gy - (1f + Mathf.Floor(Hash01(i + 400) * 2f)) * dp;
                // Pure white, faded by sparkle and by the global s_alpha.
                var color = new Color(1f, 1f, 1f, sparkle * s_alpha);
                // Alpha blending is on, and zero border width and radius make DrawTexture fill the
                // rect plainly.
                GUI.DrawTexture(new Rect(x, y, dp, dp), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, 0f);
                // Bright drops above 0.6 grow a plus shape, with pixels left, right and above.
                // Example: a wave of 0.98 at strength 1 gives 0.75, so the arms draw at 0.375
                // times s_alpha.
                if (sparkle > 0.6f)
                {
                    // Halves alpha once on the local Color struct, which the next three draws then
                    // reuse for all the arms.
                    color.a *= 0.5f;
                    GUI.DrawTexture(new Rect(x - dp, y, dp, dp), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, 0f);
                    GUI.DrawTexture(new Rect(x + dp, y, dp, dp), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, 0f);
                    GUI.DrawTexture(new Rect(x, y - dp, dp, dp), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, 0f);
                }
            }
        }
    }
}
