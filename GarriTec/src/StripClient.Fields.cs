using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Draws a texture scaled by px, centred on cx with its bottom edge at bottom, optionally
        /// mirrored, and returns the rect it covers.
        /// </summary>
        static Rect DrawSprite(Texture2D tex, float cx, float bottom,
                               float px, bool flip = false)
        {
            // Sprite size is the texture size times the pixel scale, e.g. a 16x24 texture at px 4
            // becomes a 64x96 rect.
            var w = tex.width * px;
            var h = tex.height * px;
            // Rounding the origin keeps scaled pixels on whole screen pixels so edges don't blur;
            // the rect is anchored at its bottom centre, so sprites of different heights stand on
            // the same ground line.
            var r = new Rect(Mathf.Round(cx - w / 2f),
                             Mathf.Round(bottom - h), w, h);
            // IMGUI calls OnGUI once per event; the rect is computed on every pass so layout and
            // hit-testing agree, but pixels are only drawn on Repaint.
            if (Event.current.type != EventType.Repaint) return r;
            // A texture-coordinate rect starting at u=1 with width -1 samples the texture right to
            // left, mirroring the sprite without a second texture.
            if (flip)
                GUI.DrawTextureWithTexCoords(r, tex,
                    new Rect(1f, 0f, -1f, 1f));
            else
                GUI.DrawTexture(r, tex);
            return r;
        }

        /// <summary>
        /// Draws text on a rounded backing sized to the text plus padding, anchored at x by anchor,
        /// clamped on screen, and returns the pill rect for hit-testing.
        /// </summary>
        Rect Pill(string text, float x, float y, Color bg, GUIStyle style,
                  TextAnchor anchor = TextAnchor.UpperCenter)
        {
            var size = style.CalcSize(new GUIContent(text));
            // Richtext emoji cannot be measured with CalcSize (it pins the
            // label to the window width, so the pill reads as a bar). Work
            // out the emoji width, then let the regular style measure the
            // text runs around them.
            var runs = SplitEmoji(text);
            // A non-null result means the text holds emoji runs; the emoji path then replaces both
            // the measured width and the drawing call.
            if (runs != null)
            {
                size.x = RichWidth(text, style);
            }
            // Padding scales with _ui, e.g. at _ui 2 the pill is 24 px wider and 8 px taller than
            // the text.
            float padX = 12f * _ui, padY = 4f * _ui;
            // Centred by default: the pill spans half its width either side of x, with y as its
            // top edge.
            var pill = new Rect(x - (size.x + padX) / 2f, y,
                size.x + padX, size.y + padY);
            // Left and right anchors put x at the pill's left or right edge instead of its centre.
            if (anchor == TextAnchor.UpperLeft) pill.x = x;
            else if (anchor == TextAnchor.UpperRight) pill.x = x - pill.width;
            // And never let it leave the screen: a reply at the far
            // end of the strip, with nobody it, centres its own
            // pill past the edge and shows only half of it.
            pill.x = Mathf.Clamp(pill.x, 2f * _ui,
                Mathf.Max(2f * _ui, Screen.width - pill.width - 2f * _ui));
            // Backings fade with everything else; the text stays
            // sharp until the strip is actually hidden.
            bg.a *= s_alpha;
            // A fully transparent backing is skipped rather than drawn invisible.
            if (bg.a > 0f)
                GUI.DrawTexture(pill, Texture2D.whiteTexture,
                    ScaleMode.StretchToFill, true, 0f, bg, 0f, 6f * _ui);
            // GUI.color tints the label; resetting RGB to white while keeping the current alpha
            // stops a tint left by earlier code from colouring the text, and prev is restored
            // afterwards so later calls are unaffected.
            var prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, prev.a);
            if (runs != null) DrawRich(pill, runs, style);
            else GUI.Label(pill, text, style);
            GUI.color = prev;
            // Callers get the clamped rect, not the requested position.
            return pill;
        }

        // Tree winter palettes: overlays over the built tree, no rebuild. A
        // colour keeps its exact shading ratios toward the dark green a
        // palette is built from, so needles keep their shadow and snow keeps
        // its blue cast instead of everything scaling flat.

        // Two lit cells in a night window: enough that every building has
        // somewhere to send its eyes, few enough that they are not all the
        // same colour.
        readonly Dictionary<(string, int), Dictionary<char, string>> _treePals =
            new Dictionary<(string, int), Dictionary<char, string>>();
        /// <summary>
        /// Filled per building, so its contents only describe the building last drawn.
        /// </summary>
        readonly List<Vector2> _litWindows = new List<Vector2>();   // this building's lit cells

        /// <summary>
        /// -1 means no building is being dragged.
        /// </summary>
        int _moveId = -1;                                 // building being dragged
        /// <summary>
        /// Hit-test rectangles gathered while drawing, paired with the id they stand for, so clicks
        /// can be matched to what is on screen.
        /// </summary>
        readonly List<(Rect rect, int id)> _buildingRects = new List<(Rect, int)>();
        readonly List<(Rect r, int def)> _slotRects = new List<(Rect, int)>();

        DefView[] _defs = Array.Empty<DefView>();
        RecipeView[] _recipes = Array.Empty<RecipeView>();
        readonly Dictionary<string, string> _itemNames = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by item code; long so large stored amounts don't overflow.
        /// </summary>
        readonly Dictionary<string, long> _inv = new Dictionary<string, long>();   // stored; villagers carry more
        // Pending gifts waiting to be carried to the friend's builder.
        readonly Dictionary<string, int> _gift = new Dictionary<string, int>();
        /// <summary>
        /// Negative means no override, so the real time of day is used.
        /// </summary>
        float _hourOverride = -1f;                       // 0..1 while debugging
        // Grown things last spoke nowhere. `id -> where it was`, refreshed from
        // the snapshot while it lasts and kept once it goes, so a vanished
        // chest can still take flight from the ground it stood on;
        readonly Dictionary<int, Vector2> _thingShown = new Dictionary<int, Vector2>();
        // Season confetti, sent by the server at New Year: maybe 100 strips at
        // a time, but never all of them. `pieces: [[x, hue], ...]`, drifting
        // down and gone.
        readonly List<Particle> _particles = new List<Particle>();
        // The demon punches back: the window flinches and a heart goes at his
        // face. Nothing comes out of him, so there is no ball.
        float _bossHitAt = -10f;
        // Holding onto things that vanish from the snapshot rather than
        // walking off. Eating deletes the crop on the server, so the
        // "be first" branch used to snap a berry straight off its bush.
        readonly Dictionary<int, Vector2> _mobShown = new Dictionary<int, Vector2>();
        ProfView[] _profs = Array.Empty<ProfView>();
        string _profMain = "";
        string _profSecond = "";     // optional recruit, set at the office
        MasterShop[] _masters = Array.Empty<MasterShop>();
        /// <summary>
        /// Starts far in the past so the first check treats the masters list as stale.
        /// </summary>
        float _mastersAt = -100f;
        /// <summary>
        /// Keyed by the source style, so each derived tight style is built once per style.
        /// </summary>
        readonly Dictionary<GUIStyle, GUIStyle> _tightStyles =
            new Dictionary<GUIStyle, GUIStyle>();
        int _focusMax = 4;                               // title screen: how many to pick from
        SquareMember[] _forest = Array.Empty<SquareMember>();
        SkewerView[] _skewers = Array.Empty<SkewerView>();
        readonly List<(Rect r, string key)> _forestRects = new List<(Rect, string)>();
        // Leafs: what makes a passing deer stop. Rendered through the
        // forest folding, so a leaf in a cut skewer still counts if it
        // is visible.
        readonly Dictionary<int, (float From, bool Landed)> _leafJumps =
            new Dictionary<int, (float, bool)>();
        /// <summary>
        /// Eased x per id, so movers slide toward a new position instead of jumping.
        /// </summary>
        readonly Dictionary<int, float> _forestShown = new Dictionary<int, float>();  // eased x for movers
        readonly HashSet<int> _forestGoing = new HashSet<int>();          // going to say something
        /// <summary>
        /// Countdowns in seconds before each forest animal first appears; differing values keep
        /// them from all arriving together.
        /// </summary>
        float _deerNext = 8f;
        float _hareNext = 4f;
        float _hedgehogNext = 20f;
        float _boarNext = 45f;

        readonly Dictionary<long, Glide> _glides = new Dictionary<long, Glide>();
        readonly Dictionary<int, Trail> _trails = new Dictionary<int, Trail>();
        readonly HashSet<int> _trailSeen = new HashSet<int>();
        int _trailPlot = -1;                  // which yard the beds are in
        float _insideDir = 1f;
        int _insideOf = -1;
        /// <summary>
        /// Time of the last landing per id, used to time the squash.
        /// </summary>
        readonly Dictionary<long, float> _squashAt = new Dictionary<long, float>(); // landing squash, per id

        // Personal preferences (saved locally, sent with the name)
        StripSize _size = StripSize.Normal;
        bool _fadeNearCursor = true;
        int _px = 4;
        float _fade = 1f;
        bool _autostartChoice = true;
        bool _hideFullscreen = true;
        float _musicVolume = 0.25f;
        /// <summary>
        /// 256 cells, one int per pixel of the drawing grid.
        /// </summary>
        readonly int[] _artPx = NewBlank(256);
        string _artTitle = "";
        string[] _colors = Array.Empty<string>();
        string[] _styles = Array.Empty<string>();
        PaletteView[] _palettes = Array.Empty<PaletteView>();
        int _brush = 3;
        /// <summary>
        /// Negative means there are no unsaved edits.
        /// </summary>
        float _dirtyAt = -1f;
        readonly List<Flyer> _flyers = new List<Flyer>();
        readonly Dictionary<string, long> _inFlight = new Dictionary<string, long>();
        readonly Dictionary<string, float> _hudItemX = new Dictionary<string, float>();
        readonly List<(string, Vector2, float)> _gains =
            new List<(string, Vector2, float)>();
        readonly Dictionary<string, float> _hudPop = new Dictionary<string, float>();
        readonly List<(int, int, float)> _built = new List<(int, int, float)>();
        float _bodyW = 800f;
        bool _guiBase = true;
        /// <summary>
        /// Queued moments: two strings and four floats per entry.
        /// </summary>
        readonly List<(string key, string text, float x, float span, float start, float expire)> _momentQueue =
            new List<(string, string, float, float, float, float)>();
        readonly Dictionary<string, Texture2D> _momentTex =
            new Dictionary<string, Texture2D>();
        readonly Dictionary<(int, int), float> _metAt = new Dictionary<(int, int), float>();
        readonly Dictionary<int, float> _waveUntil = new Dictionary<int, float>();
        readonly List<(int, int, float)> _highFives = new List<(int, int, float)>();
        readonly Dictionary<int, float> _arrived = new Dictionary<int, float>();
        /// <summary>
        /// Past-time defaults such as -100 make "time since" checks read as long ago on the first
        /// frame.
        /// </summary>
        float _greetStart = -100f;
        float _lastSeenSaved = -100f;
        int _greetStage = -1;
        readonly Dictionary<int, int> _hitPhase = new Dictionary<int, int>();
        AlbumEntry[] _album = Array.Empty<AlbumEntry>();
        string _albumTitle = "";
        string _dayTitle = "";
        string _dayText = "";
        ReqView[] _reqs = Array.Empty<ReqView>();
        AchView[] _achs = Array.Empty<AchView>();
        TodoView[] _todos = Array.Empty<TodoView>();
        readonly string[] _todoDraft = { "", "", "" };
        readonly List<(Rect rect, int id)> _petRects = new List<(Rect, int)>();
        readonly Dictionary<int, float> _petShown = new Dictionary<int, float>();
        readonly List<(Vector2, float)> _hearts = new List<(Vector2, float)>();
        readonly Dictionary<int, (PetPose sit, float until, float x)> _petIdle =
            new Dictionary<int, (PetPose, float, float)>();
        readonly Dictionary<int, float> _bellyHeart = new Dictionary<int, float>();
        float _strayDir = 1f;
        readonly Dictionary<(int, int, string), float> _gestureStart =
            new Dictionary<(int, int, string), float>();
        readonly Dictionary<int, (float done, float lastAt)> _traces = new Dictionary<int, (float, float)>();
        readonly Dictionary<int, float> _raccoonShown = new Dictionary<int, float>();
        readonly Dictionary<int, (float a, float b, float speed, float start)> _raccoonLeg =
            new Dictionary<int, (float, float, float, float)>();
        readonly Dictionary<int, float> _raccoonFace = new Dictionary<int, float>();
        readonly Dictionary<int, float> _raccoonHitAt = new Dictionary<int, float>();
        QueueView[] _queues = Array.Empty<QueueView>();
        PerkView[] _perkOffers = Array.Empty<PerkView>();
        string[] _perksTaken = Array.Empty<string>();
        /// <summary>
        /// Far in the past so no raid request looks recent at start-up.
        /// </summary>
        float _raidWantedAt = -999f;
        readonly Dictionary<int, Vector2> _raidShown = new Dictionary<int, Vector2>();
        readonly List<KeyCode> _heldDirs = new List<KeyCode>();
        readonly List<(Rect r, Action act)> _buttons = new List<(Rect, Action)>();
        readonly Dictionary<int, Vector2> _slimeShown = new Dictionary<int, Vector2>();
        readonly HashSet<KeyCode> _usesHeld = new HashSet<KeyCode>();

        // Previous frame's animation per avatar and pet: edges still
        // use it, but leaf animations now key off LeafAnimFor.
        readonly Dictionary<int, string> _prevAnim = new Dictionary<int, string>();
        // A catch is only said once the line has come right out: a fish is
        // hooked while it is still in the bay.
        readonly Dictionary<int, float> _fishShow = new Dictionary<int, float>();
        SquareMember[] _square = Array.Empty<SquareMember>();
        readonly List<(int player, string requestId)> _friendAsks = new List<(int, string)>();
        // Per-list slot rectangles (item code, slot index) for drag and
        // drop; plus the offer being typed and its recipient.
        readonly List<(Rect r, string code, int n)> _squareRects =
            new List<(Rect, string, int)>();
        int _dealN = 1;     // amount spinner
        int _dealFilter = -1;   // chip category filter
        long _dealPrice = -1;
        bool _dealBuy = true;
        StreetView _street = new StreetView();
        StreetInviteView[] _streetInvites = Array.Empty<StreetInviteView>();
        string _streetName = "";
        /// <summary>
        /// 64 cells, one per pixel of the street grid.
        /// </summary>
        readonly int[] _streetPx = new int[64];
        /// <summary>
        /// -1 never equals a real UI scale, so styles are built on first use and rebuilt when _ui
        /// changes.
        /// </summary>
        float _stylesUi = -1f;
        readonly List<Texture2D> _themeTex = new List<Texture2D>();
        readonly Dictionary<string, GUIStyle> _styleCache =
            new Dictionary<string, GUIStyle>();
        readonly Dictionary<string, Texture2D> _texCache =
            new Dictionary<string, Texture2D>();
        /// <summary>
        /// Same scheme as _stylesUi for cached textures.
        /// </summary>
        float _texCacheUi = -1f;
        float _bx = -1f;                         // ball x, pixels
        /// <summary>
        /// int.MinValue marks the ball as in flight rather than resting on any plot.
        /// </summary>
        int _ballPlot = int.MinValue;            // sentinel = in flight
        float _rallyAt = -100f;          // time of the point just landed
        readonly List<(Vector2 at, float age)> _ballTrail =
            new List<(Vector2, float)>();
        readonly List<Bird> _birds = new List<Bird>();
        readonly List<float> _grains = new List<float>();   // birch seeds still airborne
        float _birdsAt = -1f;
        float _dogChaseAt = -1f;
        float _dogChasedAt = -100f;
        int _hunter = -1;                      // avatar stalking the dog, or none
        PriceView[] _prices = Array.Empty<PriceView>();
        int _tradeTo = -1;                     // whose trades are shown
        int _sellN = 1;
        int _guildN = 1;
        int _putN = 1;
        int _giveN = 1;          // amount for item gifts
        long _putPrice = -1;
        float _sfxVolume = 0.6f;     // 0..1, spawn/hit/other SFX
        string _myName = "";
        string _nameDraft = "";
        // One gift per week, remembered here so the panel can say so without
        // asking the server first.
        string[] _weekGifts = new string[0];
        string _server = "wss://strip.example";
        string _name = "";
        readonly HashSet<int> _newTabs = new HashSet<int>();

        int _guidePage = -1;


        string _updateBase = "https://strip.example/download/";
        /// <summary>
        /// Seconds before the first update check, keeping start-up free of it.
        /// </summary>
        float _updateCheckAt = 30f;

        readonly List<Speck> _specks = new List<Speck>();

        // The wind sweeps left to right; sheets behind it part at its
        // front, and small ones thin out instead of tripping it.
        float _windFrom = 240f;
        readonly List<(float x, float dir, float age)> _steps =
            new List<(float, float, float)>();
        readonly Dictionary<int, float> _lastStep = new Dictionary<int, float>();

        // The yard's own mouse - after a while.
        float _critterNext = 90f;
        float _critterDir = 1f;
        float _hammockPush = -10f;
        string _profile = "default";
        /// <summary>
        /// UI scale factor; pixel sizes across the strip multiply by it.
        /// </summary>
        float _ui = 1f;
        int _height = BaseHeight;
        // The height the window is actually at, sent to the panel as a cap. It
        // lags `_height` while a resize animates, so the ceiling the server
        // reports never chases the very resize it is checking.
        int _windowHeight = BaseHeight;
        /// <summary>
        /// -1 means no resize is pending.
        /// </summary>
        int _resizeTo = -1;
        /// <summary>
        /// volatile because the token may be written and read on different threads; reads always
        /// see the latest reference.
        /// </summary>
        volatile string _token = "";
        /// <summary>
        /// -1 until the server assigns this player's id.
        /// </summary>
        int _me = -1;
        string _code = "";
        string _status = "";
        PlotInfo[] _left = Array.Empty<PlotInfo>();
        PlotInfo[] _right = Array.Empty<PlotInfo>();
        FriendView[] _friends = Array.Empty<FriendView>();
        bool _nearOn = true;
        MutedView[] _mutedList = Array.Empty<MutedView>();
        MailView[] _mails = Array.Empty<MailView>();
        string _mailDraft = "";
        readonly List<(string text, bool mine, float at)> _log =
            new List<(string, bool, float)>();
        readonly Dictionary<int, float> _shownX = new Dictionary<int, float>();
        readonly Dictionary<int, (string text, float until)> _localBubbles =
            new Dictionary<int, (string, float)>();
        readonly List<(Rect rect, int id)> _heroRects = new List<(Rect, int)>();
        readonly List<(Rect rect, int id)> _chestRects = new List<(Rect, int)>();
        string _friendCode = "";
        string _chatText = "";
        bool _notify = true;
        // Quiet window for arrival notifications after connecting/reconnecting,
        // and a pending queue to flush once the silence is up.
        float _notifyAt = -100f;
        readonly List<string> _notifyQueue = new List<string>();
        // Hit-testable on the name plates
        readonly List<(Rect rect, int id)> _nameRects = new List<(Rect, int)>();
        // Custom name plate: each hero's screen rect + plate colors, keyed by
        // avatar id, so the Window-code shortcut key that already scans hero
        // plates finds the new names too.
        readonly Dictionary<int, (Rect r, string text, float cx, float y)>
            _heroLabels = new Dictionary<int, (Rect, string, float, float)>();
        List<int> _pickIds = new List<int>();
        /// <summary>
        /// long.MinValue never matches a real signature, so the first inventory seen always counts
        /// as a change.
        /// </summary>
        long _invSig = long.MinValue;   // inventory signature, to catch upgrade changes
    }
}
