/*
 * Draws the ambient life of the home strip with Unity's immediate-mode GUI, and keeps a
 * trampled-path map that persists between runs. TrackPath adds hero movement to per-unit
 * densities. These are saved to PlayerPrefs with a timestamp and fade on load. PathDensity reads
 * them back so DrawPath can lighten the ground and DrawGrass can thin the tufts. Wind, Time.time
 * and hashes drive the sway and small animations of trees, yard items, buildings, flags and bugs.
 * The local hero's greeting sequence, the fishing rod and bite window, and several server messages
 * are handled here too.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Yields the greeting's stored x position only while Greeting is set, and null otherwise.
        /// </summary>
        private float? GreetHold() => Greeting ? _greetX : (float?)null;

        /// <summary>
        /// Gives the seconds since the greeting started, but only for the local hero during a
        /// greeting. In every other case it returns -1, which callers such as GreetPetHop treat as
        /// outside any stage window.
        /// </summary>
        private float GreetT(HeroView h)
            => h.id == _me && Greeting ? Time.time - _greetStart : -1f;

        private string GreetWord()
        {
            // Uses the local clock hour. Hours 4–11 give morning, 12–16 day, 17–22 evening, and 23
            // or 0–3 the sleepless line.
            int hr = System.DateTime.Now.Hour;
            if (hr < 4) return L("Не спится?");
            if (hr >= 4 && hr < 12) return L("Доброе утро!");
            if (hr >= 17) return hr >= 23 ? L("Не спится?") : L("Добрый вечер!");
            return L("Добрый день!");
        }

        /// разворот→зевок→машет→приветствие с репликой и сердечками.
        private UnityEngine.Rect DrawGreeting(HeroView h, HeroLook lk, float x, float gy, int fp, float t)
        {
            // A negative dir faces the hero left, and this flag is passed as the flip argument to
            // DrawHeroBody in every stage.
            bool left = h.dir < 0f;
            // Stage boundaries in seconds of greeting time: sitting before 1.6, yawning until 2.7,
            // hopping until 3.7, then greeting. For example, t = 3.0 gives stage 2.
            int stage = t < 1.6f ? 0 : t < 2.7f ? 1 : t < 3.7f ? 2 : 3;
            // _greetStage remembers the last stage drawn, so the bubble, Moment and hearts fire
            // once when a stage is entered, not on every GUI pass.
            if (stage != _greetStage)
            {
                _greetStage = stage;
                if (stage == 1) _localBubbles[_me] = (L("Ааах…"), Time.time + 1.1f);
                if (stage == 3)
                {
                    var word = GreetWord();
                    Moment("morning", word, x, 0.3f, 0f);
                    // The bubble expires at Time.time + GreetSecs − t, which is when the greeting
                    // itself runs out.
                    _localBubbles[_me] = (word, Time.time + GreetSecs - t);
                    // Three hearts are placed at x − 8fp, x and x + 8fp. Each is 3fp lower than
                    // the one before, starting 36fp above the ground.
                    for (int i = 0; i < 3; i++)
                        _hearts.Add((new Vector2(x + (i - 1) * 8 * fp, gy - 36 * fp + i * 3 * fp), Time.time));
                }
            }
            switch (stage)
            {
                case 0: // разворот: сидит с закрытыми глазами, покачивается
                    // Drops the body by one fp during the first 0.6 s of every 1.2 s, a slow
                    // rocking while the eyes stay shut.
                    return DrawHeroBody(lk, x, gy + (UnityEngine.Mathf.Repeat(t, 1.2f) < 0.6f ? 0 : fp), fp, left, 0, true, 0,
                        HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.None, HeroArt.Prop.None));
                case 1: // зевок: сидит, моргает
                    // Eyes close for 0.12 s of every 0.5 s.
                    return DrawHeroBody(lk, x, gy, fp, left, 0,
                        UnityEngine.Mathf.Repeat(t, 0.5f) < 0.12f, 0,
                        HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.None, HeroArt.Prop.None));
                case 2: // машет: подпрыгивает, рука вверх
                    // The argument (t − 2.7)π runs from 0 to π over the stage's one second, so the
                    // hero makes one arch peaking fp high at t = 3.2.
                    float hop = Mathf.Sin((t - 2.7f) * Mathf.PI) * fp;
                    return DrawHeroBody(lk, x, gy - hop, fp, left, 0, false, 0,
                        HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Wave, HeroArt.Prop.None));
                default: // приветствие: рука, сердечки
                    // The arm is raised for 0.3 s of every 0.5 s. Otherwise 0 is passed as the
                    // pose.
                    bool wave = UnityEngine.Mathf.Repeat(t, 0.5f) < 0.3f;
                    return DrawHeroBody(lk, x, gy, fp, left, 0, Blink(h.id), 0,
                        wave ? HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Wave, HeroArt.Prop.None) : 0);
            }
        }

        /// Питомец подпрыгивает во время приветствия.
        private float GreetPetHop(HeroView h, int px)
        {
            // Outside the greeting GreetT returns -1, so the first test yields no hop.
            float t = GreetT(h);
            // Between 2.7 and 5.5 s the pet bounces with |sin|, a period of π/7 ≈ 0.45 s, reaching
            // 1.6·px at most.
            return (t < 2.7f || t > 5.5f) ? 0f
                : Mathf.Abs(Mathf.Sin((t - 2.7f) * 7f)) * px * 1.6f;
        }

        // шрамы на земле. Сериализатор: unix|100 плотностей, запятые.
        private void LoadPath()
        {
            // A fresh 100-cell zeroed array is assigned first. Any early return or exception
            // therefore leaves an empty path rather than null, and TrackPath will not call this
            // again.
            _path = new float[100];
            try
            {
                string s = PlayerPrefs.GetString(PathKey, "");
                // The stored form is "timestamp|d0,d1,…". A missing bar (IndexOf gives -1),
                // including an empty string, or a bar at position 0 keeps all cells at zero.
                int bar = s.IndexOf('|');
                if (bar <= 0) return;
                long.TryParse(s.Substring(0, bar), out long then);
                // Шрам затягивается: 0.9^(дней).
                float aged = Mathf.Pow(1f - PathRegrowPerDay, Mathf.Max(0f, (UnixNow() - then) / 86400f));
                // Values past the 100th are ignored. Entries that fail to parse leave their cell
                // at zero. Every parsed value is scaled by the same decay factor; for example,
                // after 2 days each density is multiplied by (1 − PathRegrowPerDay)².
                string[] vals = s.Substring(bar + 1).Split(',');
                for (int i = 0; i < _path.Length && i < vals.Length; i++)
                    if (float.TryParse(vals[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                        _path[i] = v * aged;
            }
            catch { /* первый запуск / битое */ }
        }

        private void SavePath()
        {
            if (_path == null) return;
            var sb = new StringBuilder();
            // Writes the current Unix time before the bar so LoadPath can work out how many days
            // have passed.
            sb.Append(UnixNow()).Append('|');
            for (int i = 0; i < _path.Length; i++)
            {
                if (i > 0) sb.Append(',');
                // Rounds to one decimal, so 3.47 is stored as 3.5. It is formatted with the
                // invariant culture to match the invariant parse in LoadPath.
                sb.Append((Mathf.Round(_path[i] * 10f) / 10f).ToString(CultureInfo.InvariantCulture));
            }
            try { PlayerPrefs.SetString(PathKey, sb.ToString()); PlayerPrefs.Save(); }
            catch { /* нечего делать */ }
        }

        private void TrackPath(float dt)
        {
            // Lazily loads the path on the first tick. After that _path is never null, even if
            // loading failed.
            if (_path == null) LoadPath();
            // Only records while the home view is shown and the client is not Away.
            if (_view?.heroes == null || !_view.home || Away) return;
            foreach (HeroView h in _view.heroes)
            {
                if (!TrailMoving(h.id)) continue;
                // While the local hero is being dragged, that movement does not wear the ground.
                if (_dragging && h.id == _me) continue;
                // Each hero wears the cell under the floor of its shown position in units, clamped
                // to 0–99. The cell gains dt seconds, capped at PathMax.
                int slot = Mathf.Clamp(
                    Mathf.FloorToInt(ShownUnits(h)), 0, _path.Length - 1);
                _path[slot] = Mathf.Min(PathMax, _path[slot] + dt);
            }
            // Saves at most about once per minute of Time.time to limit PlayerPrefs writes.
            if (Time.time - _pathSavedAt > 60f)
            {
                _pathSavedAt = Time.time;
                SavePath();
            }
        }

        // Плотность шрама в долях юнита (интерполяция между ячейками).
        private float PathDensity(float units)
        {
            // Returns no trampling before the path is loaded, without a view, or away from home.
            if (_path == null || _view == null || !_view.home) return 0f;
            // Subtracting 0.5 treats cell i as centred at i + 0.5. The clamp keeps i + 1 within
            // the array. For example, units = 3.75 gives f = 3.25, so i = 3 and the value lies a
            // quarter of the way from _path[3] to _path[4].
            float f = Mathf.Clamp(units - 0.5f, 0f, _path.Length - 1.001f);
            int i = (int)f;
            float v = Mathf.Lerp(_path[i], _path[Mathf.Min(i + 1, _path.Length - 1)], f - i);
            // Densities at or below PathFrom map to 0 and those at or above PathFull map to 1,
            // with a smooth ramp in between.
            return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(PathFrom, PathFull, v));
        }

        // вытоптанная тропа на земле, в тех же юнитах, что и мир.
        private void DrawPath(float W, float gy, int px, string[] ground)
        {
            // Paints only on Repaint and only at home. The ground array needs at least two colours
            // here.
            if (Event.current.type != EventType.Repaint || _path == null || _view == null || !_view.home) return;
            int unit = HeroPx(px);
            // k is screen pixels per world unit, so x / k converts a screen column back to the
            // units used by TrackPath.
            float k = W / PlotW;
            Color a = PixelArt.Hex(ground[0]), b = PixelArt.Hex(ground[1]);
            // Тон тропы: смесь двух цветов земли, чуть высветленная.
            string pathColor = "#" + ColorUtility.ToHtmlStringRGB(
                Color.Lerp(Color.Lerp(a, b, 0.3f), Color.white, 0.18f));
            // Walks the strip in columns one hero-pixel wide.
            int n = Mathf.CeilToInt(W / unit);
            for (int i = 0; i < n; i++)
            {
                float x = i * unit, units = x / k;
                float d = PathDensity(units);
                if (d <= 0f) continue;
                // чем плотнее тропа, тем чаще светлые штрихи.
                if (Hash01(i + 5000) < d * 0.95f)
                {
                    // The light stroke is the chance-weighted part: at full density about 95% of
                    // columns get it.
                    Fill(new Rect(x, gy, unit, 1.2f * px), pathColor);
                }
                // выжженное: колея темнее — отдельный тон
                if (d > 0.6f && Hash01(i + 7000) < 0.07f)
                    Fill(new Rect(x, gy + 0.3f * px, unit, unit), ground[0]);
            }
        }

        // качание от ветра — поворотом GUI.matrix вокруг основания.
        private static Rect DrawSwaying(Texture2D tex, float cx, float bottom,
                                        float px, bool flip, float angle)
        {
            // Skips the rotation when calm is on, when the angle is negligible, or outside
            // Repaint. In those cases the sprite is drawn plainly.
            if (s_calm || Mathf.Abs(angle) < 0.01f || Event.current.type != EventType.Repaint)
                return DrawSprite(tex, cx, bottom, px, flip);
            // The matrix is saved and restored around the draw so the rotation does not carry over
            // to anything drawn after.
            var save = GUI.matrix;
            GUIUtility.RotateAroundPivot(angle, new Vector2(cx, bottom));
            Rect r = DrawSprite(tex, cx, bottom, px, flip);
            GUI.matrix = save;
            return r;
        }

        /// дыхание — растяжение по вертикали вокруг основания.
        private static Rect DrawBreathing(Texture2D tex, float cx, float bottom,
                                          float px, bool flip, float stretch)
        {
            if (s_calm || Event.current.type != EventType.Repaint)
                return DrawSprite(tex, cx, bottom, px, flip);
            var save = GUI.matrix;
            // Scales only the height around the bottom point, so the base stays planted while the
            // top rises and falls by the stretch factor.
            GUIUtility.ScaleAroundPivot(new Vector2(1f, 1f + stretch), new Vector2(cx, bottom));
            Rect r = DrawSprite(tex, cx, bottom, px, flip);
            GUI.matrix = save;
            return r;
        }

        /// Кто-то из героев сейчас работает в этом здании.
        private bool Worked(int buildingId)
        {
            // With no view, it iterates an empty array and returns false.
            foreach (HeroView h in _view?.heroes ?? System.Array.Empty<HeroView>())
                if (h.anim == "work" && h.task == buildingId) return true;
            return false;
        }

        // ветер — общий знаменатель (Wind), крона колеблется чуть иначе.
        private float TreeSway(int seed, bool chopped)
        {
            // Calm mode freezes all tree motion.
            if (s_calm) return 0f;
            float t = Time.time;
            // The result is an angle in degrees. Two seed-offset sines give each tree its own idle
            // sway, and the wind term adds Wind() times a factor that wobbles between 3 and 7.
            float v = Mathf.Sin(t * 0.9f + seed * 1.7f) * 1.2f + Mathf.Sin(t * 2.3f + seed) * 0.3f;
            v += Wind() * (5f + Mathf.Sin(t * 3f + seed) * 2f);
            // The fast 38 rad/s tremor is gated by max(0, sin(3.6πt)). It shows only in the
            // positive half of each roughly 0.56 s cycle, which produces bursts like blows.
            if (chopped) // мелкая дрожь от удара
                v += Mathf.Sin(t * 38f + seed) * 1.4f * Mathf.Max(0f, Mathf.Sin(t * 3.6f * Mathf.PI));
            return v;
        }

        // роща вместо одного дерева; когда рубят — листья падают чаще.
        private Rect DrawGrove(BuildingView b, string theme, float cx, float w, float gy, int px)
        {
            var pal = SeasonTreePal(theme);
            int unit = HeroPx(px);
            bool chopping = Worked(b.id);
            // Tree size follows the building's age in days: under 3 gives −2, under 7 gives −1,
            // under 30 gives 0, and 30 or more gives +1.
            int boost = b.age_days < 3 ? -2 : (b.age_days < 7 ? -1 : (b.age_days < 30 ? 0 : 1));
            int v = Variant(b, 17);
            // The right and middle trees share kind kR. The left tree matches them when (v/5) is
            // even; otherwise it is shifted by 1 + (v/10 % 4). For example, v = 7 gives kL = kR +
            // 1, modulo TreeKinds.
            int kR = v % WorldArt.TreeKinds, kL = (v / 5) % 2 == 0 ? kR : (kR + 1 + v / 10 % 4) % WorldArt.TreeKinds;
            // The left, right and middle trees have base sizes 0, 1 and 2 plus the age boost,
            // floored at −2. So a one-day grove gets −2, −1 and 0. The seeds id·3, +1 and +2 make
            // the three trees sway out of step.
            Rect a = DrawSwaying(WorldArt.Tree(pal, Mathf.Max(-2, 0 + boost), kL), cx - w * 0.28f, gy,
                                 unit, false, TreeSway(b.id * 3, chopping));
            Rect c = DrawSwaying(WorldArt.Tree(pal, Mathf.Max(-2, 1 + boost), kR), cx + w * 0.28f, gy,
                                 unit, true, TreeSway(b.id * 3 + 1, chopping));
            Rect m = DrawSwaying(WorldArt.Tree(pal, Mathf.Max(-2, 2 + boost), kR), cx, gy,
                                 unit, false, TreeSway(b.id * 3 + 2, chopping));
            Rect all = Union(Union(a, c), m);
            // Falling leaves are drawn only on Repaint and never in winter.
            if (Event.current.type == EventType.Repaint && _season?.id != "winter")
            {
                // Chance per frame equals rate times frame time. That gives about 1.6 leaves per
                // second while chopping and 0.12 otherwise.
                float perSec = (chopping ? 1.6f : 0.12f) * Time.deltaTime;
                if (UnityEngine.Random.value < perSec)
                {
                    // Leaves start anywhere across the grove's width, but only within the top 45%
                    // of its height.
                    Vector2 o = new Vector2(all.x + UnityEngine.Random.value * all.width,
                        all.y + UnityEngine.Random.value * all.height * 0.45f);
                    Specks(o, 1, LeafColor(), 3f * _ui, 3.5f, 1.3f * px, 10f * _ui,
                        new Vector2(Wind() * 50f * _ui + UnityEngine.Random.Range(-6f, 6f) * _ui, 0f));
                }
            }
            return all;
        }

        // редкая белая искра раз в ~4с, место — от времени и хеша.
        private void RockGlint(Rect r, int px, int seed)
        {
            if (Event.current.type != EventType.Repaint) return;
            // u cycles once every 4 s, and the seed shifts each rock's phase. The glint shows only
            // while u ≤ 0.08, about 0.32 s per cycle.
            float u = Mathf.Repeat(Time.time * 0.25f + seed * 0.37f, 1f);
            if (u > 0.08f) return;
            int cell = HeroPx(px);
            // The horizontal spot is picked by a hash of the seed plus the 4-second cycle count.
            // It stays within the middle half of the rock.
            float x = r.x + r.width * (0.25f + 0.5f * Hash01(seed + Mathf.FloorToInt(Time.time * 0.25f)));
            float y = r.y + r.height * 0.35f;
            // The arm length grows from one cell to three cells at mid-flash and back. The two
            // fills draw a plus-shaped sparkle.
            float l = cell * (1f + 2f * Mathf.Sin(u / 0.08f * Mathf.PI));
            Fill(new Rect(x - l / 2f, y - cell / 2f, l, cell), "#ffffff");
            Fill(new Rect(x - cell / 2f, y - l / 2f, cell, l), "#ffffff");
        }

        // курятник — две курицы, каждая по своей траектории.
        private void DrawPenLife(BuildingView b, Rect r, int px)
        {
            if (Event.current.type != EventType.Repaint) return;
            int unit = HeroPx(px);
            for (int k = 0; k < 2; k++)
            {
                // The two hens share one clock, offset by 2.1. The building id also shifts each
                // pen's phase.
                float u = Time.time * 0.3f + b.id + k * 2.1f;
                float x = r.x + r.width * (0.25f + 0.5f * Mathf.PingPong(u, 1f));
                // PingPong rises while Repeat(u, 2) < 1, so the hen faces right on the way out and
                // flips on the return.
                bool rightNow = Mathf.Repeat(u, 2f) < 1f;
                // Frame 1 shows for 0.25 s of every 1.5 s, with each hen offset by k.
                int frame = Mathf.Repeat(Time.time * 2f + k, 3f) < 0.5f ? 1 : 0;
                DrawSprite(PixelArt.Outlined(CreatureSprites.Chicken[frame], CreatureSprites.ChickenPal),
                    x, r.yMax - 1f, unit, !rightNow);
            }
        }

        // бабочка у цветника.
        private void DrawButterfly(Rect r, int px, int seed)
        {
            if (s_calm || Event.current.type != EventType.Repaint) return;
            float u = Time.time * 0.6f + seed;
            // Sines at different rates trace a looping path over the middle of the rect. It spans
            // ±40% of its width and 15% of its height around a point 20% down.
            float x = r.center.x + Mathf.Sin(u) * r.width * 0.4f;
            float y = r.y + r.height * 0.2f + Mathf.Sin(u * 2.7f) * r.height * 0.15f;
            // Two frames at 12 per second give a 6 Hz flap.
            int frame = Mathf.FloorToInt(Time.time * 12f) % 2;
            var pal = new Dictionary<char, string> { { 'w', "#fff6c8" }, { 'b', "#e070d8" } };
            // Drawn at half the pixel size, but never below 1.
            DrawSprite(PixelArt.Get(BugFramesStrip[frame], pal), x, y, Mathf.Max(1f, px * 0.5f), false);
        }

        // жизнь у зданий — мастерская дымит, когда в ней работают;
        // шахта светится изнутри; курятник, цветник и карьер — свои мелочи.
        private void BuildingLife(BuildingView b, Rect r, int px)
        {
            int unit = HeroPx(px);
            // Kinds not listed get no extra animation.
            switch (b.kind)
            {
                case "workshop":
                case "atelier":
                    // Smoke appears only while some hero's work task is this building. It rises
                    // near the top-right of the rect and is bent by the wind.
                    if (Worked(b.id))
                        SmokeColumn(r.x + r.width * 0.78f, r.y + r.height * 0.08f, unit,
                                    b.id, Wind());
                    break;
                case "mine":
                    // The mine's warm glow radius pulses between 4.5 and 5.5 units, and the id
                    // shifts its phase.
                    Glow(r.center.x, r.yMax - r.height * 0.35f,
                         5 * unit * (0.9f + 0.1f * Mathf.Sin(Time.time * 9f + b.id)),
                         new Color(1f, 0.8f, 0.4f, 0.22f));
                    break;
                case "pen":
                    DrawPenLife(b, r, px);
                    break;
                case "flowers":
                    DrawButterfly(r, px, b.id);
                    break;
                case "quarry":
                    RockGlint(r, px, b.id);
                    break;
            }
        }

        // крошки на ударе — раз на фазу анимации.
        private void WorkHit(HeroView h, float x, float gy, int fp, HeroArt.Tool tool, float pace)
        {
            if (Event.current.type != EventType.Repaint) return;
            // phase advances pace times per second, with the id offsetting each hero.
            int phase = Mathf.FloorToInt(Time.time * pace + h.id * 0.37f);
            // The last phase per hero is stored, so specks spawn once per phase change rather than
            // on every repaint frame within it.
            if (_hitPhase.TryGetValue(h.id, out int last) && last == phase) return;
            _hitPhase[h.id] = phase;
            // Only odd phases count as strikes, so specks appear on every other phase.
            if (phase % 2 != 1) return; // не удар (край замаха, руки опущены)
            // Debris starts 9fp in front of the hero, on the side it faces, and 5fp above the
            // ground.
            Vector2 o = new Vector2(x + (h.dir < 0f ? -1 : 1) * 9 * fp, gy - 5 * fp);
            // Each tool has its own colour, count, speed and size. Tools not listed make no
            // specks.
            switch (tool)
            {
                case HeroArt.Tool.Axe:
                    Specks(o, 4, "#c8904a", 22f * _ui, 0.45f, 1.1f * fp, 120f * _ui);
                    break;
                case HeroArt.Tool.Pick:
                    Specks(o + new Vector2(0f, 3 * fp), 5, "#9aa3ad", 26f * _ui, 0.4f, 1.1f * fp, 140f * _ui);
                    break;
                case HeroArt.Tool.Beds:
                case HeroArt.Tool.Flowers:
                    Specks(o + new Vector2(0f, 4 * fp), 4, "#7a5a3a", 14f * _ui, 0.45f, 1f * fp, 100f * _ui);
                    break;
                case HeroArt.Tool.Bucket:
                    Specks(o + new Vector2(0f, 2 * fp), 3, "#e0c050", 8f * _ui, 0.6f, 0.8f * fp, 90f * _ui);
                    break;
                case HeroArt.Tool.Hammer:
                    Specks(o, 5, "#ffd23f", 30f * _ui, 0.3f, 0.8f * fp, 60f * _ui);
                    break;
            }
        }

        // травка вдоль нижней грани; ветер шевелит верхний стебелёк.
        private void DrawGrass(float W, float gy, int px, string[] ground)
        {
            if (Event.current.type != EventType.Repaint) return;
            int unit = HeroPx(px);
            float wind = Wind();
            // One tuft slot every two hero-pixels across the strip. The ground array needs a third
            // colour.
            int k = Mathf.CeilToInt(W / (2f * unit));
            for (int i = 0; i < k; i++)
            {
                float x = i * 2 * unit;
                int h = (int)(Hash01(i) * 3.2f); // 0..3 стебелька
                // вытоптанное не зеленеет
                if (PathDensity(x / (W / PlotW)) > Hash01(i + 11000) * 0.8f + 0.2f) h = 0;
                if (h <= 0) continue;
                // Stems below the top cell stay fixed. Only the top cell moves.
                if (h > 1) Fill(new Rect(x, gy - (h - 1) * unit, unit, (h - 1) * unit), ground[2]);
                // The sway is rounded to whole units. With no wind it reaches ±1 only while |sin|
                // exceeds about 0.83, and wind pushes the whole lawn one way.
                float sway = s_calm ? 0f
                    : Mathf.Round(Mathf.Sin(Time.time * 1.6f + i * 0.45f) * 0.6f + wind * 1.2f);
                Fill(new Rect(x + sway * unit, gy - h * unit, unit, unit), ground[2]);
            }
        }

        /// флаг на ветру.
        private void DrawWavingFlag(CanvasView flag, float x0, float y0, float p)
        {
            if (flag == null || flag.w <= 0 || string.IsNullOrEmpty(flag.pixels)
                || Event.current.type != EventType.Repaint) return;
            // The flag texture is built from the canvas view. A null texture means nothing is
            // drawn.
            Texture2D tex = CanvasTexture(flag, false);
            if (tex == null) return;
            Color prev = GUI.color;
            // Applies the shared tint and alpha to the flag. The previous GUI.color is put back at
            // the end.
            GUI.color = new Color(s_tint.r, s_tint.g, s_tint.b, s_alpha);
            float wave = 1f + Wind() * 1.5f; // флаг плещет, когда ветер дует.
            for (int x = 0; x < flag.w; x++)
            {
                // Each one-texel column is drawn separately. Its offset is a travelling sine whose
                // amplitude grows with relx, so column 0 at the pole stays put and the free edge
                // flaps most.
                float relx = (float)x / flag.w, waveOffset = s_calm ? 0f
                    : Mathf.Sin(Time.time * 4f - x * 0.7f) * p * 0.8f * relx * wave;
                GUI.DrawTextureWithTexCoords(
                    new Rect(x0 + x * p, y0 + waveOffset, p, flag.h * p),
                    tex, new Rect((float)x / flag.w, 0, 1f / flag.w, 1));
            }
            GUI.color = prev;
        }

        // чучело качается; горшок — дыхание; фонарь — мерцание
        // и маленькое свечение; пруд — серебряные блики.
        private Rect DrawYardItem(YardView y, Texture2D tex, float x, float gy, int fp, int px)
        {
            switch (y.ykind)
            {
                case "scarecrow":
                    // The scarecrow's sway angle mixes a ±2.5° idle sine, shifted by its yard
                    // spot, with 6° per unit of wind.
                    return DrawSwaying(tex, x, gy, fp, false,
                        Mathf.Sin(Time.time * 1.2f + y.yspot) * 2.5f + Wind() * 6f);
                case "planter":
                    // The planter stretches by up to ±4% in height.
                    return DrawBreathing(tex, x, gy, fp, false,
                        Mathf.Sin(Time.time * 1.8f + y.yspot) * 0.04f);
                case "lantern":
                {
                    Rect r = DrawSprite(tex, x, gy, fp, false);
                    // The product of two sines keeps k between 0.6 and 1.0, a flicker that scales
                    // the glow radius.
                    float k = 0.8f + 0.2f * Mathf.Sin(Time.time * 11f + y.yspot) * Mathf.Sin(Time.time * 7f);
                    // мягкий овал света у фонаря
                    Glow(r.center.x, r.y + r.height * 0.2f, 7 * fp * k, new Color(1f, 0.85f, 0.4f, .25f));
                    return r;
                }
                case "pond":
                {
                    Rect r = DrawSprite(tex, x, gy, fp, false);
                    if (Event.current.type == EventType.Repaint)
                        for (int i = 0; i < 3; i++)
                        {
                            // Three glints, each a third of a cycle apart, slide across the middle
                            // 60% of the pond every 2.5 s. They sit at 40%, 60% and 80% of its
                            // height.
                            float u = Mathf.Repeat(Time.time * 0.4f + i * 0.33f, 1f);
                            float sx = r.x + r.width * (0.2f + 0.6f * u);
                            float sy = r.y + r.height * (0.4f + 0.2f * i);
                            // The width follows sin(uπ), so each glint grows from nothing and
                            // shrinks back before it wraps.
                            Fill(new Rect(sx, sy, 3 * fp * Mathf.Sin(u * Mathf.PI), fp), "#e8f6ff");
                        }
                    return r;
                }
                default:
                    return DrawSprite(tex, x, gy, fp, false);
            }
        }

        // сундук изредка подпрыгивает.
        private float ChestHop(int id, int px)
        {
            if (s_calm) return 0f;
            // Repeats every 4 s, offset by id·0.7. The chest hops only during the first 0.4 s,
            // rising up to three hero-pixels.
            float u = Mathf.Repeat(Time.time + id * 0.7f, 4f);
            return u < 0.4f ? Mathf.Sin(u / 0.4f * Mathf.PI) * HeroPx(px) * 3f : 0f;
        }

        // рыбалка — укус; плюс разовые сообщения альбома, дня, просьб, достижений и дел.
        private bool HandleNatureMsg(ServerMsg m)
        {
            // Returns true when this handler consumed the message type, and false for anything
            // else.
            switch (m.t)
            {
                case "fish_bite":
                    // The bite window is the server's window minus 0.2 s, but never below 0.8 s.
                    // For example, 0.5 gives 0.8 and 2.0 gives 1.8.
                    _biteUntil = Time.time + Mathf.Max(0.8f, m.window - 0.2f);
                    Sfx.Play("clink");
                    Notify(L("Клюёт!"));
                    return true;
                case "album":
                    // Null arrays from the message are replaced with empty ones, so later drawing
                    // code can iterate without null checks.
                    _album = m.entries ?? System.Array.Empty<AlbumEntry>();
                    _albumTitle = m.album_title ?? "";
                    return true;
                case "today":
                    _dayTitle = m.day_title ?? ""; _dayText = m.day_text ?? "";
                    return true;
                case "requests":
                    _reqs = m.reqs ?? System.Array.Empty<ReqView>();
                    return true;
                case "achievements":
                    _achs = m.ach ?? System.Array.Empty<AchView>();
                    return true;
                case "todo":
                    _todos = m.todos ?? System.Array.Empty<TodoView>();
                    _streak = m.streak;
                    // Drafts are refreshed from the server list only when no edit is in progress,
                    // so typing is not overwritten. Slots beyond the list are cleared to empty
                    // strings.
                    if (!_todoEditing)
                        for (int i = 0; i < _todoDraft.Length; i++)
                            _todoDraft[i] = i < _todos.Length ? _todos[i].ttext : "";
                    return true;
                default:
                    return false;
            }
        }

        ///Pixel-инвариант: удочка — штрихи 1px, красный поплавок с бликом.
        private void DrawRod(HeroView h, Rect hero, int px, float gy)
        {
            if (h.anim != "fish") return;
            float side = h.dir < 0f ? -1f : 1f;
            // The grip sits 3px to the facing side and 8px below the top of the hero rect. The tip
            // is 9px further out and 6px up.
            Vector2 grip = new Vector2(hero.center.x + side * 3f * px, hero.y + 8 * px);
            Vector2 rodTip = grip + new Vector2(side * 9f * px, -6 * px);
            // Seven small squares, at j = 0…6, approximate the rod line from grip to tip.
            for (int j = 0; j <= 6; j++)
            {
                Vector2 p = Vector2.Lerp(grip, rodTip, j / 6f);
                Plate(new Rect(p.x - px * .4f, p.y - px * .4f, px * .8f, px * .8f),
                      PixelArt.Hex("#7a5230"), 0f);
            }
            // Only the local hero can see a bite, and only until _biteUntil.
            bool biting = h.id == _me && Time.time < _biteUntil;
            // при поклёвке поплавок дёргается, в покое — мелко качается.
            float bob = biting ? Mathf.Sin(Time.time * 30f) * px * 0.8f
                               : Mathf.Sin(Time.time * 2f) * px * 0.3f;
            Vector2 fl = new Vector2(rodTip.x + side * 2f * px, gy - 2 * px + bob);
            // The line is a thin translucent bar from the rod tip straight down to the float's
            // height.
            Plate(new Rect(rodTip.x, rodTip.y, 0.3f * px, fl.y - rodTip.y),
                  new Color(1f, 1f, 1f, 0.5f), 0f);
            Plate(new Rect(fl.x - px, fl.y - px, 2 * px, 2 * px), PixelArt.Hex("#e0433a"), px);
            if (biting)
                Button(L("! Подсечь"), fl.x, fl.y - 22f * _ui,
                    new Color32(214, 60, 40, 245), () => { _biteUntil = 0f; Send(Cmd.FishHook()); });
        }

        // жуки на обоях (Repaint), ловятся дотыком с GUI-прохода.
        private void DrawBugs(float k, float gy, int px, bool repaint)
        {
            foreach (BugView b in _view?.bugs ?? System.Array.Empty<BugView>())
            {
                // Kinds found in FindArts are static finds drawn on the ground. All others fall
                // through to the flying bug code below.
                if (FindArts.TryGetValue(b.bkind, out string[] art))
                {
                    // Спрайтовые находки стоят на земле; блик и подсказка — только при отрисовке.
                    int cell = HeroPx(px);
                    Rect r = DrawSprite(PixelArt.Refined(art, FindPal), b.bx * k, gy, cell, false);
                    // A pale glint blinks for 12% of each cycle of about 1.4 s, and the bug id
                    // shifts its timing.
                    if (repaint && Mathf.Repeat(Time.time * 0.7f + b.bid, 1f) < 0.12f)
                        Fill(new Rect(r.xMax - cell, r.y - cell, cell * 1.5f, cell * 1.5f), "#fff6c8");
                    if (repaint)
                    {
                        int fid = b.bid; // в замыкании — копия id
                        // The tap area extends 3px beyond the sprite on each side and 4px above
                        // it.
                        var rr = new Rect(r.x - 3 * px, r.y - 4 * px, r.width + 6 * px, r.height + 5 * px);
                        // Buttons and the hover hint are added only on repaint passes, so each bug
                        // is registered once per frame.
                        _buttons.Add((rr, () => { Sfx.Play("pickup"); Send(Cmd.BugCatch(fid)); }));
                        if (rr.Contains(StripWindow.CursorInWindow()))
                            Pill(L("Подобрать"), r.center.x, r.y - 20f * _ui, new Color32(20, 24, 30, 220), _small);
                    }
                    continue;
                }
                int frame = Mathf.FloorToInt(Time.time * 10f + b.bid) % 2;
                // Kinds without a listed colour fall back to a brown tint.
                string tint = BugColors.TryGetValue(b.bkind, out string t) ? t : "#806040";
                var pal = new Dictionary<char, string> { { 'w', "#e8f0ff" }, { 'b', tint } };
                // Flying bugs drift ±6px around their x and hover 10px above the ground, bobbing
                // ±2px. The id varies each bug's timing.
                float x = b.bx * k + Mathf.Sin(Time.time * 1.7f + b.bid) * 6f * px;
                float y = gy - 10 * px + Mathf.Sin(Time.time * 3.1f + b.bid) * 2f * px;
                Rect rect = DrawSprite(PixelArt.Get(BugFramesStrip[frame], pal), x, y, px, false);
                if (b.bkind == "firefly" || b.bkind == "goldfly") // мерцающее свечение поверх
                    GUI.DrawTexture(new Rect(rect.center.x - 4 * px, rect.center.y - 4 * px, 8 * px, 8 * px),
                        Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                        new Color(1f, 0.95f, 0.4f, .25f), 0, 4 * px);
                if (repaint)
                {
                    int fid = b.bid;
                    // The catch area is the sprite grown by 3px on every side.
                    var rr = new Rect(rect.x - 3 * px, rect.y - 3 * px, rect.width + 6 * px, rect.height + 6 * px);
                    _buttons.Add((rr, () => { Sfx.Play("pickup"); Send(Cmd.BugCatch(fid)); }));
                    if (rr.Contains(StripWindow.CursorInWindow()))
                        Pill(L("Поймать сачком"), rect.center.x, rect.y - 20f * _ui, new Color32(20, 24, 30, 220), _small);
                }
            }
        }

        // «Сегодня» — плашка справа, текст дня по наведению.
        private void DrawToday(float right, float y)
        {
            // Nothing is drawn until a "today" message has supplied a title.
            if (string.IsNullOrEmpty(_dayTitle)) return;
            var r = Pill(L("Сегодня: {0}", _dayTitle), right, y, new Color32(92, 70, 140, 200), _small,
                TextAnchor.UpperRight);
            // Hovering the right-anchored pill shows the day text in a second pill just below it.
            if (r.Contains(StripWindow.CursorInWindow()))
                Pill(_dayText, r.center.x, y + 22f * _ui, new Color32(20, 24, 30, 235), _small);
        }
    }
}
