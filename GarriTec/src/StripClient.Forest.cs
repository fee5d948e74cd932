using System;
using System.Collections.Generic;
using UnityEngine;
using GarriTec;
using GarriTec.Net;

namespace GarriTec
{
    public partial class StripClient
    {
        void ForestDrop(Vector2 p)
        {
            string spot = null;
            foreach (var (r, s) in _forestRects)
                if (p.x >= r.xMin && p.x <= r.xMax) { spot = s; break; }
            var me = MeInForest();
            // Your own shown position jumps to the drop point at once, so the stroll animation
            // starts from where you clicked rather than from the old spot. The range 1–99 is in
            // plot units, the same units as member x.
            _forestShown[_me] = Mathf.Clamp(p.x / (Screen.width / PlotW), 1f, 99f);
            if (spot == "leaves")
            {
                // The leaf pile is a trampoline.
                Send(Cmd.ForestJump());
                return;
            }
            if (spot != null)
            {
                // A spot click is sent only when it would change something: you are elsewhere, you
                // are on a free stand (x > 0), or the server placed you automatically. A repeat
                // click on the spot you already hold sends nothing.
                if (me?.spot != spot || me.x > 0 || me.auto) Send(Cmd.ForestSpot(spot));
                return;
            }
            // Plot units: with a 1000-pixel screen and PlotW of 100, a click at pixel 250 gives
            // 25. Values stay within 1–99 so that 0 can still mean "no free stand" in DrawForest.
            float x = Mathf.Clamp(p.x / (Screen.width / PlotW), 1f, 99f);
            _forestDropX = x;
            // For 1.5 seconds your own hero is drawn at this x regardless of what the server
            // reports, so the click feels instant while the stand command travels.
            _forestDropUntil = Time.time + 1.5f;
            Send(Cmd.ForestStand(x));
        }

        SquareMember MeInForest() => Array.Find(_forest, x => x.id == _me);

        // each of the near trees gets a form and a palette, picked by its index
        static (int form, Dictionary<char, string> pal) ForestTree(int i)
        {
            int k = (int)(Hash01(i * 19 + 5) * 5);
            switch (k)
            {
                case 0: return (0, MaplePal);
                case 1: return (2, BirchPal);
                case 2: return (3, RowanPal);
                case 3: return (4, OakPal);
                default: return (1, SprucePal);
            }
        }

        void DrawForest(float W, float top, float gy, float k, int px, bool repaint, Color tint)
        {
            // Hit rects are rebuilt only on repaint. Input events between repaints use the
            // previous frame's rects.
            if (repaint) _forestRects.Clear();
            int fp = HeroPx(px);
            Vector2 cursor = StripWindow.CursorInWindow();
            // distant trees are drawn a little up the hillside so they read as
            // the back of the wood. Twelve, each nudged off the grid and every
            // other one flipped — a forest is never regular
            for (int i = 0; i < 12; i++)
            {
                float x = (i + 0.5f) / 12f * W + (Hash01(i * 7 + 3) - 0.5f) * W * 0.05f;
                bool pine = Hash01(i * 11 + 1) < 0.35f;
                DrawSwaying(WorldArt.Tree(pine ? BackSprucePal : BackLeafPal, i % 2,
                    pine ? 1 : (i % 3 == 0 ? 2 : 0)),
                    x, gy - 2 * fp, fp, i % 2 == 0, TreeSway(900 + i, false) * 0.6f);
            }
            DrawDeer(k, gy, fp, repaint);
            // six trees, placed apart from the camp props
            float[] fx = { 3f, 22f, 41f, 61f, 81f, 98f };
            for (int i = 0; i < fx.Length; i++)
            {
                var (form, pal) = ForestTree(i);
                DrawSwaying(WorldArt.Tree(pal, 1 + i % 2, form), fx[i] * k, gy, fp, i % 2 == 1, TreeSway(950 + i, false));
            }
            // ground band
            DrawGroundBand(W, gy, PixelArt.Ground["autumn"], false);
            // first fallen leaves half-buried
            if (repaint)
                for (int i = 0; i * 9 * fp < W; i++)
                {
                    float h = Hash01(i * 23 + 7);
                    if (h > 0.55f) continue;
                    string leafColor = h < 0.15f ? "#f0b040" : h < 0.3f ? "#c8502a" : h < 0.45f ? "#e07a2a" : "#a83820";
                    Fill(new Rect(i * 9 * fp + h * 6 * fp, gy - fp + (h < 0.3f ? fp : 0), 2 * fp, fp), leafColor);
                }
            // leaves still falling
            FallingLeaves(W, top, gy, fp);
            // a pile of leaves, mushrooms, the grill, a campfire, a tent
            var leaf = DrawSprite(PixelArt.Refined(LeafPileArt, LeafPal), LeavesX * k, gy + fp, fp);
            var mush = new Rect(24 * k, gy - 14 * fp, 14 * k, 15 * fp);
            for (int i = 0; i < 6; i++)
            {
                float mx = (25 + i * 2.4f + Hash01(i * 5) * 1.2f) * k;
                DrawSprite(PixelArt.Refined(i % 3 == 0 ? AmanitaArt : BoletusArt, ShroomPal), mx, gy, fp * 2f / 3f, i % 2 == 0);
            }
            var grill = DrawGrill(GrillX * k, gy, fp, repaint);
            var fire = DrawCampfire(FireX * k, gy, fp);
            var walk = DrawSprite(PixelArt.Refined(TentArt, TentPal), 90 * k, gy, fp);
            if (repaint) { _forestRects.Add((leaf, "leaves")); _forestRects.Add((mush, "mushrooms")); _forestRects.Add((grill, "grill")); _forestRects.Add((fire, "fire")); _forestRects.Add((walk, "walk")); }
            // wild creatures strolling through on their own, each its own kind
            DrawWalker(ref _boar, ref _boarNext, BoarGait, k, gy, fp, repaint);
            DrawWalker(ref _hedgehog, ref _hedgehogNext, HedgehogGait, k, gy, fp, repaint);
            DrawHare(k, gy, fp, repaint);
            var ft = CharacterTint(tint); s_tint = ft; GUI.color = new Color(ft.r, ft.g, ft.b, _fade);
            // where everyone is drawn this frame, by where the server said they
            // are now, and where they last walked to — which is how you settle
            // anywhere inside the clearing rather than at a handful of marks
            var heroes = new List<HeroView>();
            var perSpot = new Dictionary<string, int>();
            var fs = new List<SquareMember>(_forest);
            fs.Sort((a, b) => a.id.CompareTo(b.id));
            foreach (var m in fs)
            {
                string sp = string.IsNullOrEmpty(m.spot) ? "walk" : m.spot;
                // a freshly clicked stand or a free walk comes first; otherwise
                // a place at the spot
                float tx, dir;
                // A positive aim means a free stand: your fresh drop while its window lasts, or
                // the server's x for a walker. Zero falls through to a numbered place at the spot,
                // so a walk at x = 0 counts as "near the tent".
                float aimed = m.id == _me && Time.time < _forestDropUntil ? _forestDropX
                    : sp == "walk" ? m.x : 0f;
                if (aimed > 0)
                {
                    // Face the middle of the clearing: a stand at 30 faces right, a stand at 70
                    // faces left.
                    sp = "stand"; tx = aimed; dir = tx < 50f ? 1f : -1f;
                }
                else
                {
                    // Members were sorted by id, so each client hands out the same slot indices at
                    // a spot and everyone sees the same arrangement.
                    perSpot.TryGetValue(sp, out int i); perSpot[sp] = i + 1;
                    (tx, dir) = ForestPlace(sp, i, m.id);
                }
                // repaints walk toward the mark at a stroll; your own fresh
                // click snaps there
                float x = m.id == _me && Time.time < _forestDropUntil
                    ? tx : _forestShown.TryGetValue(m.id, out float sx) ? sx : tx;
                // Only repaint events advance the stroll at 9 plot units per second. Layout and
                // input passes keep x unchanged, so a frame's several IMGUI passes don't move it
                // twice.
                if (repaint) x = Mathf.MoveTowards(x, tx, 9f * Time.deltaTime);
                _forestShown[m.id] = x;
                // Within 0.4 units counts as arrived. The direction is overridden while moving so
                // the hero faces the way it walks.
                bool moving = Mathf.Abs(x - tx) > 0.4f;
                if (moving) { _forestGoing.Add(m.id); dir = tx > x ? 1f : -1f; }
                else if (_forestGoing.Remove(m.id) && sp == "leaves")
                    // just landed in the pile: start the trampoline
                    _leafJumps[m.id] = (Time.time, false);
                heroes.Add(new HeroView
                {
                    id = m.id, name = m.name + (m.friend ? " ♦" : ""), look = m.look,
                    x = x, dir = dir, anim = "rest", act = moving ? "f_go" : "f_" + sp,
                    bubble = "", focus = m.focus,
                });
            }
            // your own body last, so your hero is the one on top when you have
            // walked up to someone
            heroes.Sort((a, b) => (a.id == _me).CompareTo(b.id == _me));
            var ly = LayoutLabels(heroes, k);
            foreach (var hv in heroes)
            {
                _shownX[hv.id] = hv.x;
                DrawHero(hv, k, gy, px, repaint, ly[hv.id]);
            }
            // The front half of the pile is drawn after the heroes, so anyone standing in the
            // leaves appears sunk into them.
            DrawSprite(PixelArt.Refined(LeafPileFront, LeafPal), LeavesX * k, gy + fp, fp);
            s_tint = Color.white;
            GUI.color = new Color(1, 1, 1, _fade);
            DrawSpecks();
            DrawGrillControls(grill, fp);
            // hints
            if (repaint)
                foreach (var (r, s) in _forestRects)
                {
                    // The grill has its own status bar and buttons, so it gets no hover hint. The
                    // break shows at most one hint even where rects overlap.
                    if (!r.Contains(cursor) || s == "grill") continue;
                    string hint = s == "leaves" ? L("Куча листьев — прыгнуть")
                        : s == "mushrooms" ? L("Грибная поляна — поискать грибы")
                        : s == "fire" ? L("Костёр — посидеть с соседями")
                        : L("Палатка — побродить по лесу");
                    Pill(hint, r.center.x, r.y - 18 * _ui, new Color32(20, 24, 30, 210), _small, TextAnchor.UpperCenter);
                    break;
                }
        }

        // Where a neighbour stands at each spot, alternating sides and stepping
        // further out row by row, so that heroes who've settled in somewhere
        // are visibly there rather than all stacked in one place.
        (float x, float dir) ForestPlace(string spot, int i, int id)
        {
            // Slots alternate left and right. Slots 0 and 1 are row 0, slots 2 and 3 are row 1,
            // and so on.
            float side = i % 2 == 0 ? -1f : 1f;   // alternate sides around the spot
            int row = i / 2;                      // each row further out
            switch (spot)
            {
                case "leaves":
                    // either side of the pile, facing it
                    return (LeavesX + side * (1.5f + row * 2.5f), side < 0 ? 1f : -1f);
                case "mushrooms":
                    // along the mushroom patch
                    return (26f + (i % 5) * 2.6f, (i + id) % 2 == 0 ? 1f : -1f);
                case "grill":
                    // At row 0 a hero stands 6 units out; each further row adds 3.5. Each faces
                    // back toward the grill.
                    return (GrillX + side * (6 + row * 3.5f), -side);
                case "fire":
                    return (FireX + side * (5 + row * 3.5f), -side);
                default: // "walk" — strolling about near the tent
                    {
                        // The phase is offset per id, so walkers near the tent sway out of step;
                        // the swing is ±5 units.
                        float p = Time.time * 0.18f + id * 1.7f;
                        float wx = 84 - (i % 3) * 2 + Mathf.Sin(p) * 5;
                        return (wx, Mathf.Cos(p) < 0 ? -1f : 1f);
                    }
            }
        }

        // A leaf or two drifting past mid-screen for as long as you're here.
        void FallingLeaves(float W, float top, float gy, int fp)
        {
            // Spawning only on repaint keeps the 0.25–0.65 second cadence tied to drawn frames.
            if (s_calm || Event.current.type != EventType.Repaint || Time.time < _nextLeafFall) return;
            _nextLeafFall = Time.time + 0.25f + UnityEngine.Random.value * 0.4f;
            string[] colors = { "#e07a2a", "#f0b040", "#c8502a", "#e8b830" };
            // Leaves start in the upper 40% of the band between top and ground.
            var at = new Vector2(UnityEngine.Random.value * W, top + (gy - top) * UnityEngine.Random.value * 0.4f);
            Specks(at, 1, colors[UnityEngine.Random.Range(0, colors.Length)], 4 * _ui, 5.0f, 1.5f * fp, 6 * _ui,
                new Vector2(Wind() * 12 * _ui + 6 * _ui, 10 * _ui));
        }

        // what the watch says the skewer is now, without a packet: cooked
        // minutes only pass while someone is turning it
        (float cook, float burn) SkewerNow(SkewerView s)
        {
            // Time elapsed since the last skewer packet; the server's values are advanced locally
            // from that point.
            float dt = Time.time - _skewersAt;
            float cook = s.cook, burn = s.burn;
            // Burning starts only after cooking is complete. It runs whether or not anyone is
            // turning the skewer; cooking advances only while someone turns it.
            if (cook < 1f)
            {
                // Both values are capped at 1, so a late packet can't push the colours past fully
                // done or fully ash.
                if (s.turning) cook = Mathf.Min(1f, cook + dt / CookSecs);
            }
            else burn = Mathf.Min(1f, burn + dt / BurnSecs);
            return (cook, burn);
        }

        Rect DrawGrill(float cx, float gy, int fp, bool repaint)
        {
            float w = 26 * fp, h = 6 * fp, legs = 9 * fp;
            float x = cx - w / 2, y = gy - legs - h;
            Fill(new Rect(x + 2 * fp, y + h, fp, legs), "#3a3a42");
            Fill(new Rect(x + w - 3 * fp, y + h, fp, legs), "#3a3a42");
            Fill(new Rect(x + 6 * fp, y + h, fp, legs - 2 * fp), "#2a2a30");
            Fill(new Rect(x + w - 7 * fp, y + h, fp, legs - 2 * fp), "#2a2a30");
            Fill(new Rect(x, y, w, h), "#3a3a42");
            Fill(new Rect(x, y + h - fp, w, fp), "#26262c");
            // coals glow while the grill is in use, and pulse so it reads as alive
            bool lit = _skewers.Length > 0 || System.Array.Exists(_forest, m => m.spot == "grill");
            for (int c = 0; c < 12; c++)
            {
                float p = Mathf.Sin(Time.time * (3f + c % 3) + c * 1.7f);
                string coal = !lit ? "#5a4a44" : p > 0.5f ? "#ffb040" : p > -0.2f ? "#e0602a" : "#a83020";
                Fill(new Rect(x + fp + c * 2 * fp, y + fp, 2 * fp, 2 * fp), coal);
            }
            Fill(new Rect(x - fp, y - fp, w + 2 * fp, fp), "#8a8f99");
            if (lit) Glow(cx, y, 18 * fp, new Color(1f, 0.5f, 0.15f, 0.16f));
            // each skewer on the grill, up to four
            for (int j = 0; j < _skewers.Length && j < SkewersMax; j++)
            {
                var sk = _skewers[j];
                var (cook, burn) = SkewerNow(sk);
                float sx = x + 3 * fp + j * 6 * fp;
                var raw = new Color(0.91f, 0.56f, 0.56f);
                var done = new Color(0.60f, 0.33f, 0.15f);
                var ash = new Color(0.16f, 0.12f, 0.12f);
                // Any burn at all switches the colour from the raw→done blend to a done→ash blend.
                var meat = burn > 0 ? Color.Lerp(done, ash, burn) : Color.Lerp(raw, done, cook);
                Fill(new Rect(sx + 1.5f * fp, y - 9 * fp, fp * 0.6f, 9 * fp), "#c9d0d3");
                // Turning pulses highlights at 2 Hz, offset per skewer by j.
                bool browning = sk.turning && cook < 1f && Mathf.Repeat(Time.time * 2f + j, 1f) < 0.5f;
                for (int c = 0; c < 4; c++)
                {
                    float cy = y - (8 - c * 2) * fp;
                    Color m = c == 2 ? Color.Lerp(new Color(0.95f, 0.92f, 0.85f), ash, burn) : meat;
                    if (browning && c % 2 == 0) m = Color.Lerp(m, Color.white, 0.18f);
                    var prev = GUI.color;
                    // tinted by the scene's light like everything else
                    GUI.color = new Color(m.r * s_tint.r, m.g * s_tint.g, m.b * s_tint.b, _fade);
                    GUI.DrawTexture(new Rect(sx, cy, 3.5f * fp, 1.8f * fp), Texture2D.whiteTexture);
                    GUI.color = prev;
                }
                if (cook >= 1f) Puffs(sx + 2 * fp, y - 10 * fp, fp, sk.sid, burn > 0.5f ? 0.8f : 0.4f);
                // sparks off the cooking meat
                if (repaint && cook > 0.1f && UnityEngine.Random.value < Time.deltaTime * 2f)
                    Specks(new Vector2(sx + 2 * fp, y - 2 * fp), 1, "#ffd23f", 10 * _ui, 0.5f, fp * 0.8f, -20 * _ui, default);
            }
            if (lit && _skewers.Length == 0) Puffs(cx, y - fp, fp, 3, 0.25f);
            // The hit rect reaches 12 fp above the grill top so clicks on the skewers count as the
            // grill.
            return new Rect(x - 2 * fp, y - 12 * fp, w + 4 * fp, gy - y + 12 * fp);
        }

        // A status bar over the grill tells how the shashlik is doing; with it,
        // what's on offer — put on a skewer, or take the food off for a
        // neighbour.
        void DrawGrillControls(Rect grill, int fp)
        {
            // what the grill looks like right now, across every skewer on it:
            // someone at the grill cooks them, one left standing burns them
            int done = 0; float cooking = 1f; bool anyTurning = false; bool burnt = false;
            foreach (var sk in _skewers)
            {
                var (cook, burn) = SkewerNow(sk);
                // Cooking holds the smallest remaining fraction; for example, 0.3 left with a
                // CookSecs of 40 shows 12 s.
                if (cook >= 1f) { done++; burnt |= burn > 0.5f; }
                else cooking = Mathf.Min(cooking, 1f - cook);
                anyTurning |= sk.turning;
            }
            float barY = grill.y - 20 * _ui;
            // The order gives priority: an empty grill first, then food that is done (burning
            // outranks ready), then turning, then idle.
            string bar = _skewers.Length == 0 ? L("Мангал: положи шампур — нужно мясо")
                : done > 0 ? (burnt ? L("Горит! Снимай скорее") : L("Шашлык готов!"))
                : anyTurning ? L("Жарится · ещё {0} с", Mathf.CeilToInt(cooking * CookSecs))
                : L("Никто не крутит — встань к мангалу");
            var col = done > 0
                ? (burnt && Mathf.Repeat(Time.time, 0.5f) < 0.25f ? new Color32(190, 40, 30, 235) : new Color32(46, 125, 79, 235))
                : new Color32(20, 24, 30, 200);
            Pill(bar, grill.center.x, barY, col, _small, TextAnchor.UpperCenter);

            var acts = new List<(string text, Action press)>();
            // At most four skewers, matching the four drawn on the grill.
            if (_skewers.Length < SkewersMax)
                acts.Add((L("Шампур · −1 мясо"), () => Send(Cmd.ForestGrill())));
            if (done > 0)
                // serving is a thing a body does, at the grill — so when you're
                // somewhere else, click this and your body walks down there
                // first
                acts.Add((L("Снять и угостить"), () =>
                {
                    // A spot request goes first when needed, then the serve, so the server sees
                    // your body at the grill before serving.
                    if (MeInForest()?.spot != "grill") Send(Cmd.ForestSpot("grill"));
                    Send(Cmd.ForestServe());
                }));

            float total = 0;
            var widths = new float[acts.Count];
            for (int i = 0; i < acts.Count; i++)
                total += widths[i] = _small.CalcSize(new GUIContent(acts[i].text)).x + 12 * _ui + 4 * _ui;
            float lx = grill.center.x - total / 2;
            for (int i = 0; i < acts.Count; i++)
            {
                // the row of buttons, centred over the grill
                Button(acts[i].text, lx, grill.y - 40 * _ui, new Color32(150, 80, 30, 235), acts[i].press, TextAnchor.UpperLeft);
                lx += widths[i];
            }
        }

        Rect DrawCampfire(float cx, float gy, int fp)
        {
            Glow(cx, gy - 5 * fp, 26 * fp, new Color(1f, 0.6f, 0.2f, 0.22f));
            PropSprite(LogArt, LogPal, cx - 9 * fp, gy, fp, false);
            PropSprite(LogArt, LogPal, cx + 9 * fp, gy, fp, true);
            // Two flame frames alternate at 6 Hz.
            var r = DrawSprite(PixelArt.Refined(CampfireArt[(int)(Time.time * 6) % 2], CampfirePal), cx, gy, fp * 2f / 3f);
            Puffs(cx, r.y, fp, 11, 0.35f);
            if (Event.current.type == EventType.Repaint && UnityEngine.Random.value < Time.deltaTime * 4)
                Specks(new Vector2(cx + (UnityEngine.Random.value - 0.5f) * 4 * fp, r.y + 2 * fp), 1, "#ffb040", 8 * _ui, 1.1f, fp * 0.8f, -30 * _ui, default);
            return new Rect(cx - 14 * fp, r.y - 4 * fp, 28 * fp, gy - r.y + 4 * fp);
        }

        // The deer is one more walker: stroll in, pause, go on offstage, and
        // run off when startled.
        void DrawDeer(float k, float gy, int fp, bool repaint) => DrawWalker(ref _deer, ref _deerNext, DeerGait, k, gy, fp, repaint);

        // One walker for every strolling wood beast — deer, boar and hedgehog
        // differ only by their gait: art, pace and how long they stay.
        void DrawWalker(ref Beast b, ref float next, Gait g, float k, float gy, int fp, bool repaint)
        {
            float now = Time.time;
            // A new beast spawns only after its cooldown and only when not calm. It enters from
            // the side it walks away from, just offscreen, and pauses at a random point between 20
            // and 80.
            if (b == null)
            {
                if (s_calm || now < next) return;
                float d = UnityEngine.Random.value < 0.5f ? 1f : -1f;
                b = new Beast { dir = d, x = d > 0 ? -12f : 112f, at = now, stopX = UnityEngine.Random.Range(20f, 80f) };
            }
            var beast = b;
            // Position changes only on repaint, for the same reason as the hero stroll.
            float dt = repaint ? Time.deltaTime : 0f;
            bool running = false;
            int f;
            // A scared beast first plays its curl frame for g.curl seconds, then runs; a scare
            // overrides the walk in, pause and walk out.
            if (beast.scaredAt >= 0)
            {
                if (now - beast.scaredAt < g.curl) f = g.curlFrame;
                else { beast.x += beast.dir * g.run * dt; f = Mathf.FloorToInt(now * g.stepRate * 3) % 2; running = true; }
            }
            else if (beast.hops == 0 && (beast.stopX - beast.x) * beast.dir > 0)
            { beast.x += beast.dir * g.walk * dt; f = Mathf.FloorToInt(now * g.stepRate) % 2; if ((beast.stopX - beast.x) * beast.dir <= 0) { beast.hops = 1; beast.at = now; } }
            else if (beast.hops == 1 && now - beast.at < g.stay)
            {
                // head turning, or whatever the beast does while it's there
                float look = g.lookUp > 0 ? Mathf.Repeat(now - beast.at, g.lookUp) : 0;
                f = g.lookUp > 0 && look > g.lookUp * 0.7f ? 0 : g.stayFrame;
                if (g.dig && f == g.stayFrame && repaint && UnityEngine.Random.value < Time.deltaTime * 5)
                    Specks(new Vector2((beast.x + beast.dir * 2.5f) * k, gy - fp), 2, "#5a3e26", 30 * _ui, 0.6f, 1.2f * fp, 120 * _ui, default);
            }
            else { beast.hops = 2; beast.x += beast.dir * g.walk * dt; f = Mathf.FloorToInt(now * g.stepRate) % 2; }
            // Past the edges it is dropped, and the next visit waits a random g.every0–g.every1
            // seconds.
            if (beast.x < -14 || beast.x > 114) { b = null; next = now + UnityEngine.Random.Range(g.every0, g.every1); return; }
            float bob = running ? Mathf.Abs(Mathf.Sin(now * 14)) * fp : 0;
            if (running && repaint && UnityEngine.Random.value < Time.deltaTime * 10)
                Specks(new Vector2(beast.x * k, gy - fp), 1, "#8a6a4a", 20 * _ui, 0.5f, 1.2f * fp, 60 * _ui, default);
            var art = PixelArt.Outlined(g.frames[f], g.pal);
            beast.rect = DrawSprite(art, beast.x * k, gy - g.lift * fp - bob, fp, beast.dir < 0);
        }

        // A hare hops across in short bounds, now and then sitting a while,
        // and is gone.
        void DrawHare(float k, float gy, int fp, bool repaint)
        {
            float now = Time.time;
            if (_hare == null)
            {
                if (s_calm || now < _hareNext) return;
                float d = UnityEngine.Random.value < 0.5f ? 1f : -1f;
                // The hare spawns just offscreen, closer to the edge than other walkers, and
                // reuses hops as a bound counter.
                _hare = new Beast { dir = d, x = d > 0 ? -4f : 104f, at = now };
            }
            var b = _hare;
            bool running = b.scaredAt >= 0;
            // Every fourth bound (hops % 4 == 3) it sits for 3.5 s instead of 1.1. Running
            // shortens the rest to 0.05 s.
            float hop = running ? 0.32f : 0.45f, rest = running ? 0.05f : (b.hops % 4 == 3 ? 3.5f : 1.1f);
            float t = now - b.at; int frame = 0;
            float lift = 0;
            // Each bound covers 3.5 units, or 7 when running, spread over the hop time, with a
            // sine arc for height.
            if (t < hop) { float q = t / hop; if (repaint) b.x += b.dir * (running ? 7 : 3.5f) / hop * Time.deltaTime; lift = Mathf.Sin(Mathf.PI * q) * (running ? 5 : 4) * fp; frame = 1; }
            else if (t >= hop + rest) { b.at = now; b.hops++; }
            if (b.x < -6 || b.x > 106) { _hare = null; _hareNext = now + UnityEngine.Random.Range(35f, 90f); return; }
            // A small periodic lift while sitting gives a twitch.
            if (frame == 0 && !running && Mathf.Repeat(now * 1.3f, 1f) < 0.15f) lift = fp;
            var art = PixelArt.Outlined(CreatureSprites.Hare[frame], CreatureSprites.HarePal);
            b.rect = DrawSprite(art, b.x * k, gy - lift, fp, b.dir < 0);
        }

        // For input: is there a wild creature under the cursor?
        bool BeastAt(Vector2 p)
        {
            // The order is hare first, so where sprites overlap the hare is found first.
            foreach (var b in new[] { _hare, _hedgehog, _boar, _deer })
                if (b != null && b.rect.Contains(p)) return true;
            return false;
        }

        // Scaring any walker — the hare included — sends it running away from
        // the cursor. Only a creature that is actually under the cursor counts,
        // so a click elsewhere still reaches whatever's under it instead of
        // being swallowed by a far-off walker.
        bool ScareBeast(Vector2 p)
        {
            foreach (var b in new[] { _hare, _hedgehog, _boar, _deer })
            {
                // A beast that is already fleeing is skipped, so a second click passes through to
                // whatever is behind it.
                if (b == null || b.scaredAt >= 0 || !b.rect.Contains(p)) continue;
                b.scaredAt = Time.time;
                // The beast runs away from the cursor's side of its body.
                b.dir = p.x < b.rect.center.x ? 1f : -1f;
                b.at = Time.time;
                Specks(new Vector2(b.rect.center.x, b.rect.yMax), 6, "#d8903a", 40 * _ui, 0.8f, 1.2f * HeroPx(_px), 60 * _ui, default);
                return true;
            }
            return false;
        }
    }
}
