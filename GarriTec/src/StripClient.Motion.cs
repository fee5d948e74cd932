/*
 * Draws and animates the strip's heroes, ground and house interior, and handles hiding or showing
 * the strip. Forest heroes get a pose chosen from their server activity and a per-hero time phase,
 * so idle loops never line up. Two position smoothers keep per-key state across frames: glides in
 * _glides move 2D targets at a speed learned from update spacing, and trails in _trails play
 * server walks locally after TrailsFromView records each message. Hiding runs through SetHidden,
 * fed by tray or hotkey commands, a timed deadline, and a pending-file flag polled once per
 * second. The interior opens with OpenHouse, fills in when an "interior" message arrives, and is
 * laid out each frame by DrawInterior.
 */
using System;
using System.IO;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Picks a body pose for a hero from its activity string and returns the drawn rect. While
        /// _feastUntil is in the future, most activities swap to a feast pose bobbing fp pixels up
        /// every 1/6 s. Activities not listed, and f_grill with no feast, fall to their own loops
        /// or the plain standing pose at the end.
        /// </summary>
        private Rect DrawForestPose(Net.HeroView h, Net.HeroLook lk, float x, float gy, int fp)
        {
            // sign puts props behind the hero: with dir < 0 the stump or basket lands on the +x
            // side.
            float sign = h.dir < 0 ? -1f : 1f;
            bool flip = sign < 0;
            bool blink = Blink(h.id);
            // Adding id * 0.7 s offsets each hero's loops, so heroes with ids 0 and 1 start their
            // cycles 0.7 s apart.
            float sequence = Time.time + h.id * 0.7f;
            bool feasted = Time.time < _feastUntil;
            int stake = HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Hold, HeroArt.Prop.SkewerUp);
            // beat flips between 0 and 1 every 1/6 s, because sequence * 3 wraps once every third
            // of a second.
            int beat = Mathf.Repeat(sequence * 3f, 1f) < 0.5f ? 0 : 1;
            switch (h.act)
            {
                case "f_grill":
                    if (feasted) return DrawHeroBody(lk, x, gy - beat * fp, fp, flip, 0, blink, 0, stake);
                    int tap;
                    // For 2 of every 6 seconds, and only when skewers exist, the hero fans,
                    // switching between fan and open hand every 1/14 s. Otherwise it holds a
                    // skewer and taps it up for 0.4 s of each 0.8 s, or holds a fan if there are
                    // no skewers.
                    switch (Mathf.Repeat(sequence, 6f) > 4f && _skewers.Length > 0)
                    {
                        case true: bool air = Mathf.Repeat(sequence * 7f, 1f) < 0.5f; return
                            DrawHeroBody(lk, x, gy, fp, flip, 0, blink, 0, air
                                ? HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Hold, HeroArt.Prop.Fan)
                                : HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Five, HeroArt.Prop.None));
                        default:
                            tap = _skewers.Length > 0 && Mathf.Repeat(sequence, 0.8f) < 0.4f ? 1 : 0;
                            var stakePose = _skewers.Length > 0 ? HeroArt.Prop.SkewerUp : HeroArt.Prop.Fan;
                            return DrawHeroBody(lk, x, gy - tap * fp, fp, flip, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Hold, stakePose));
                    }
                case "f_fire":
                    PropSprite(StumpArt, StumpPal, x - sign * fp, gy, fp, false);
                    if (feasted) return DrawHeroBody(lk, x, gy - beat * fp, fp, flip, 0, blink, 0,
                        HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.Hold, HeroArt.Prop.SkewerUp));
                    // One hero in three, chosen by id % 3 == 0, plays a lute with floating notes.
                    // The others sit and raise an open hand for the first 3 s of each 7 s cycle.
                    if (h.id % 3 == 0)
                    {
                        var heroRect = DrawHeroBody(lk, x, gy, fp, flip, 0, blink, 0,
                            HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.Hold, HeroArt.Prop.Lute));
                        Notes(x + sign * 6 * fp, gy - 34 * fp, sequence);
                        return heroRect;
                    }
                    HeroArt.Arm hand = Mathf.Repeat(sequence, 7f) < 3f
                        ? HeroArt.Arm.Five
                        : HeroArt.Arm.Relax;
                    return DrawHeroBody(lk, x, gy, fp, flip, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit, hand, HeroArt.Prop.None));
                case "f_mushrooms":
                    PropSprite(ForestBasketArt, ForestBasketPal, x - sign * 8 * fp, gy, fp, flip);
                    if (feasted) return DrawHeroBody(lk, x, gy - beat * fp, fp, flip, 0, blink, 0,
                        HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Hold, HeroArt.Prop.SkewerUp));
                    // A 9 s loop: 0–7 s the mushroom tool swings, with one full swing per 1 / 0.45
                    // ≈ 2.2 s. From 7 to 8 s the hero stands still, and from 8 to 9 s it stands
                    // facing the other way.
                    float mphase = Mathf.Repeat(sequence, 9f);
                    if (mphase > 7f)
                        return DrawHeroBody(lk, x, gy, fp, mphase > 8f ? !flip : flip, 0, blink, 0, 0);
                    int mpose = HeroArt.Work(HeroArt.Tool.Mushroom,
                        HeroArt.SwingPhase(Mathf.Repeat(sequence * 0.45f, 1f)));
                    return DrawHeroBody(lk, x, gy, fp, flip, 0, blink, mpose, 0);
                case "f_leaves":
                    return DrawLeafJump(h, lk, x, gy, fp, flip, blink, sequence, feasted);
                case "f_stand":
                    if (feasted) return DrawHeroBody(lk, x, gy - beat * fp, fp, flip, 0, blink, 0, stake);
                    // The hero faces away for the last 1.5 s of each 8 s cycle.
                    bool lean = Mathf.Repeat(sequence, 8f) > 6.5f;
                    return DrawHeroBody(lk, x, gy, fp, lean ? !flip : flip, 0, blink, 0, 0);
                case "f_go":
                    // Walk frames advance at 8 per second; adding id shifts each hero's stride.
                    int frame = Mathf.FloorToInt(Time.time * 8f + h.id) % 8;
                    return DrawHeroBody(lk, x, gy, fp, flip, frame, blink, 0, 0);
                case "f_walk":
                    if (feasted) return DrawHeroBody(lk, x, gy - beat * fp, fp, flip, 0, blink, 0, stake);
                    // |cos| stays under 0.15 for about 1.7 s out of every 17.5 s (about 10% of the
                    // time), so walkers pause now and then, at staggered times. Those pauses draw
                    // pose -1 instead of a walking frame.
                    if (Mathf.Abs(Mathf.Cos(Time.time * 0.18f + h.id * 1.7f)) < 0.15f)
                        return DrawHeroBody(lk, x, gy, fp, flip, 0, blink, 0, -1);
                    int f = Mathf.FloorToInt(Time.time * 7f + h.id) % 8;
                    return DrawHeroBody(lk, x, gy, fp, flip, f, blink, 0, 0);
            }

            return DrawHeroBody(lk, x, gy, fp, flip, 0, blink, 0, 0);
        }

        /// <summary>
        /// Draws one fading note glyph that rises 12 * _ui over a 1 / 0.6 ≈ 1.67 s loop. It returns
        /// at once outside Repaint, so layout passes draw nothing, and it restores GUI.color
        /// afterwards so later draws are not tinted.
        /// </summary>
        private void Notes(float x, float y, float t)
        {
            if (Event.current.type is not EventType.Repaint)
            {
                return;
            }

            float a = Mathf.Repeat(t * 0.6f, 1f);
            var c = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 1f - a);
            GUI.Label(new Rect(x - 10f * _ui, y - a * 12f * _ui, 20f * _ui, 20f * _ui), "♪", _label);
            GUI.color = c;
        }

        /// <summary>
        /// Animates a hero jumping into a leaf pile and then sitting in it. A jump recorded in
        /// _leafJumps plays for 0.9 s, then triggers a single landing burst. After that, or with no
        /// recorded jump, the hero sits 2 fp lower and now and then stirs the leaves.
        /// </summary>
        private Rect DrawLeafJump(Net.HeroView h, Net.HeroLook lk, float x, float gy, int fp, bool flip, bool blink, float t, bool feast)
        {
            string[] confetti = { "#e07a2a", "#f0b040", "#c8502a", "#a83820" };
            if (_leafJumps.TryGetValue(h.id, out var lj))
            {
                float el = Time.time - lj.From;
                if (el < 0.9f)
                {
                    // The arc peaks at 16 fp at el = 0.45 s. Horizontal drift starts 4 fp behind
                    // the facing direction and closes linearly to x by 0.9 s. Blinking is turned
                    // off while airborne.
                    float arc = Mathf.Sin(Mathf.PI * el / 0.9f) * 16f * fp;
                    float drift = x - (flip ? -1 : 1) * 4 * fp * (1f - el / 0.9f);
                    return DrawHeroBody(lk, drift, gy - arc, fp, flip, 0, false, 0, HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Five, HeroArt.Prop.None));
                }

                // The Landed flag is written back into the dictionary so the sound and the 4 × 6
                // specks fire once per jump. Requiring Repaint keeps the layout pass of the same
                // frame from firing them as well.
                if (!lj.Landed && Event.current.type is EventType.Repaint)
                {
                    _leafJumps[h.id] = (lj.From, true);
                    foreach (string col in confetti)
                    {
                        Specks(new Vector2(x, gy - 3 * fp), 6, col, 70f * _ui, 1.6f, 1.6f * fp, 60f * _ui);
                    }

                    Sfx.Play("order", 0.35f);
                }
            }

            if (feast) return DrawHeroBody(lk, x, gy + 2 * fp, fp, flip, 0, blink, 0,
                HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.Hold, HeroArt.Prop.SkewerUp));

            // Stirring fills the first 0.6 s of each 6 s loop. The speck burst needs c below 1.5
            // frame times, so it spans only the first frame or two. At 60 fps that window is about
            // 0.025 s.
            float c = Mathf.Repeat(t, 6f);
            bool stir = c < 0.6f;
            if (stir && c < Time.deltaTime * 1.5f && Event.current.type is EventType.Repaint)
            {
                foreach (string col in confetti)
                {
                    Specks(new Vector2(x + (flip ? -3 : 3) * fp, gy - 12 * fp), 2, col, 40f * _ui, 1.4f, 1.4f * fp, 50f * _ui);
                }
            }

            return DrawHeroBody(lk, x, gy + 2 * fp, fp, flip, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit, stir ? HeroArt.Arm.Hold : HeroArt.Arm.Relax, HeroArt.Prop.None));
        }

        /// <summary>
        /// Packs kind into the high 32 bits and id into the low 32. The uint cast stops a negative
        /// id from sign-extending over kind. For example, kind 2 with id -1 gives 0x2_FFFFFFFF.
        /// </summary>
        private static long GlideKey(int kind, int id)
        {
            return (long)kind << 32 | (uint)id;
        }

        /// <summary>
        /// Returns a smoothed position that moves toward target. A first call for a key stores the
        /// target and returns it unchanged. When the target changes, a jump larger than snap from
        /// the shown point teleports. Otherwise speed is re-estimated from distance over time
        /// between target updates. g is edited in place and never stored back, so the updates
        /// persist only because Glide is a reference type.
        /// </summary>
        private Vector2 GlideTo(long key, Vector2 target, float fallback, float snap = 1.6f)
        {
            float now = Time.time;
            if (!_glides.TryGetValue(key, out var g)) { _glides[key] = new Glide { shown = target, target = target, changedAt = now, speed = fallback }; return target; }
            if (target != g.target)
            {
                if ((target - g.shown).magnitude > snap)
                {
                    g.shown = target;
                }
                else
                {
                    float dt = now - g.changedAt;
                    float dist = (target - g.target).magnitude;
                    // A speed sample counts only if updates came 0.03 s to 2.2 / fallback s apart.
                    // It is clamped to 0.35–2.5× fallback and blended in at 30%. A longer gap
                    // means the hero had stopped, so speed resets to fallback.
                    if (dt > 0.03f && dt < 2.2f / fallback && dist > 0.01f)
                    {
                        g.speed = Mathf.Lerp(g.speed, Mathf.Clamp(dist / dt, fallback * 0.35f, fallback * 2.5f), 0.3f);
                    }
                    else if (dt >= 2.2f / fallback)
                    {
                        g.speed = fallback;
                    }
                }

                // Facing changes only on real horizontal motion. Vertical-only moves keep the last
                // dir.
                if (Mathf.Abs(target.x - g.target.x) > 0.01f)
                {
                    g.dir = Mathf.Sign(target.x - g.target.x);
                }

                g.target = target;
                g.changedAt = now;
            }

            float remaining = (g.target - g.shown).magnitude;
            // The speed-up grows with distance left. With 3 units to go the pace is 1 + 2 × 2 = 5×
            // speed. Within 1 unit it is 0.92×, so each glide eases out a little slower than the
            // learned rate.
            float pace = g.speed * (remaining > 1f ? 1f + (remaining - 1f) * 2f : 0.92f);
            g.shown = Vector2.MoveTowards(g.shown, g.target, pace * Time.deltaTime);
            return g.shown;
        }

        /// <summary>
        /// Puts a glide at a point with no motion left. A missing entry is created with speed 1.
        /// Setting changedAt makes Walking report true for another 0.2 s.
        /// </summary>
        private void GlideReset(long key, Vector2 at)
        {
            if (!_glides.TryGetValue(key, out var g)) _glides[key] = g = new Glide { speed = 1f };
            g.shown = g.target = at;
            g.changedAt = Time.time;
        }

        private bool Walking(long key)
        {
            // A glide counts as walking while it is more than 0.02 units (0.0004 squared) from its
            // target, or for 0.2 s after its target last changed. The 0.2 s window keeps the walk
            // frame steady across brief catch-ups.
            return _glides.TryGetValue(key, out var g) && ((g.shown - g.target).sqrMagnitude > 0.0004f || Time.time - g.changedAt < 0.2f);
        }

        private float GlideDir(long key, float fallback = 1f)
        {
            return _glides.TryGetValue(key, out var g) ? g.dir : fallback;
        }

        private int HeroFrame(long key, int seed)
        {
            // Walking glides step through 8 frames at 18 per second, with a seed offset. Idle ones
            // show frame 0.
            return !Walking(key) ? 0 : Mathf.FloorToInt(Time.time * 18f + seed * 0.37f) % 8;
        }

        /// <summary>
        /// Takes each server hero's position and walk target from a view message into _trails.
        /// Position is only taken without animation when the plot changed or the hero was missing
        /// from the previous message. Otherwise the walk continues in TrailGoal from the recorded
        /// start.
        /// </summary>
        private void TrailsFromView(Net.ServerMsg m)
        {
            if (m.heroes == null) return;
            if (m.plot != _trailPlot) _trailSeen.Clear();
            _trailPlot = m.plot;
            foreach (var h in m.heroes)
            {
                bool walks = h.anim == "walk";
                if (!_trails.TryGetValue(h.id, out var tr))
                {
                    _trails[h.id] = tr = new Trail { shown = h.x };
                }
                else if (!_trailSeen.Contains(h.id))
                {
                    tr.shown = h.x;
                    tr.walking = false;
                }
                // The start time is pushed back by 0.1 s, so TrailGoal begins already
                // advanced along the path. The restart happens only when the walk begins or its
                // endpoints change, so repeated identical messages do not reset progress.
                if (walks && (!tr.walking || tr.from != h.x || tr.to != h.to)) tr.start = Time.time - 0.1f;
                tr.walking = walks;
                tr.from = h.x;
                // A non-walking hero gets to = from, so TrailGoal returns its x.
                tr.to = walks ? h.to : h.x;
            }
            // _trailSeen ends up as exactly the ids in this message. The next call uses it to snap
            // heroes that were absent here.
            _trailSeen.Clear();
            foreach (var h in m.heroes) _trailSeen.Add(h.id);
        }

        /// <summary>
        /// Moves from toward to at HeroSpeed units per second since start, stopping at to. A trail
        /// that is not walking sits at from.
        /// </summary>
        private static float TrailGoal(Trail tr)
        {
            return tr.walking ? Mathf.MoveTowards(tr.from, tr.to, HeroSpeed * (Time.time - tr.start)) : tr.from;
        }

        /// <summary>
        /// Advances a trail's shown x one frame toward its goal and returns it. hold replaces the
        /// computed goal. An id with no trail returns fallback and keeps no state. For a gap of 2
        /// the rate is max(10.4, 6) = 10.4 units/s; for a gap of 10 it is 30 units/s.
        /// </summary>
        private float HeroTrail(int id, float fallback, float? hold = null)
        {
            if (!_trails.TryGetValue(id, out var tr))
            {
                return fallback;
            }

            float goal = hold ?? TrailGoal(tr);
            float gap = goal - tr.shown;
            // Gaps wider than 20 units are jumped in one frame. Smaller gaps close at 3x the gap
            // per second, with a floor of 10.4, so short gaps still finish promptly.
            float next = Mathf.Abs(gap) > 20f ? goal : Mathf.MoveTowards(tr.shown, goal, Mathf.Max(10.4f, Mathf.Abs(gap) * 3f) * Time.deltaTime);
            float dx = next - tr.shown;
            // Only real, non-jump moves add to walked, set the facing and stamp movedAt. A jump
            // over 20 units therefore neither advances the stride nor counts as moving.
            if (Mathf.Abs(dx) > 0.0001f && Mathf.Abs(dx) < 20f)
            {
                tr.walked += Mathf.Abs(dx);
                tr.dir = Mathf.Sign(dx);
                tr.movedAt = Time.time;
            }

            tr.shown = next;
            return next;
        }

        /// <summary>
        /// Snaps a trail to x and stops its walk. A missing entry is created, so later HeroTrail
        /// calls for the id stop returning fallback.
        /// </summary>
        private void TrailReset(int id, float x)
        {
            if (!_trails.TryGetValue(id, out var tr)) _trails[id] = tr = new Trail();
            tr.walking = false;
            tr.from = tr.to = tr.shown = x;
        }

        private bool TrailMoving(int id)
        {
            // A trail counts as moving for 0.08 s after its last step in HeroTrail, which covers a
            // few frames without movement.
            return _trails.TryGetValue(id, out var tr) && Time.time - tr.movedAt < 0.08f;
        }

        private int TrailFrame(int id)
        {
            // Frames follow distance rather than time: 2 frames per unit, cycling every 4 units.
            // For example, walked = 5.3 gives floor(10.6) = 10, and 10 % 8 = 2.
            return !_trails.TryGetValue(id, out var tr) ? 0 : Mathf.FloorToInt(tr.walked * 8f / 4f) % 8;
        }

        private float TrailDir(int id, float fallback)
        {
            return _trails.TryGetValue(id, out var tr) ? tr.dir : fallback;
        }

        /// <summary>
        /// Scales linearly with T: T = 76 gives 2 and T = 38 gives 1.
        /// </summary>
        private static float RaidHeroPx(float T)
        {
            return T / 38f;
        }

        /// <summary>
        /// Screen height of the ground band. It equals one tile's height because GroundTex builds
        /// its grid with GroundRows rows.
        /// </summary>
        private float GroundDepth => GroundRows * HeroPx(_px);

        /// <summary>
        /// Tiles the cached ground texture from x = 0 across width W. The last tile may run past W.
        /// Nothing is drawn outside Repaint.
        /// </summary>
        private void DrawGroundBand(float W, float gy, string[] ground, bool paved = false)
        {
            if (Event.current.type is not EventType.Repaint)
            {
                return;
            }

            var tex = GroundTex(ground, paved);
            int px = HeroPx(_px);
            float tileW = tex.width * px, tileH = tex.height * px;
            for (float x = 0f; x < W; x += tileW)
            {
                GUI.DrawTexture(new Rect(x, gy, tileW, tileH), tex);
            }
        }

        /// <summary>
        /// Builds, or takes from the cache, a tile of GroundTile × GroundRows pixels from the first
        /// three colors in ground. Each pixel's variation comes from Hash01 of its coordinates, so
        /// equal inputs always give the same texture.
        /// </summary>
        private static Texture2D GroundTex(string[] ground, bool paved)
        {
            string key = string.Join(",", ground) + (paved ? ":paved" : "");

            // The Unity bool check on cached fails for a destroyed texture, so the tile is rebuilt
            // instead of returning a dead object.
            if (GroundCache.TryGetValue(key, out var cached) && cached)
            {
                return cached;
            }

            var top = HeroArt.Hex(ground[0]);
            var mid = HeroArt.Hex(ground[1]);
            var shade = HeroArt.Hex(ground[2]);
            var midShade = HeroArt.Mul(mid, 0.8f);
            var edge = HeroArt.Lerp(top, mid, 0.25f);
            var topShade = HeroArt.Mul(top, 0.8f);
            var bottom = HeroArt.Mul(top, 0.62f);
            var glint = HeroArt.Lerp(top, new Color32(255, 255, 255, 255), 0.35f);
            var glintShade = HeroArt.Mul(top, 0.5f);
            const int W = GroundTile;
            int H = GroundRows;
            var g = new PixelGrid(W, H);
            for (int x = 0; x < W; x++)
            {
                for (int y = 0; y < H; y++)
                {
                    float adj = Hash01(x * 31 + y * 7 + 1);
                    Color32 c;
                    if (paved)
                    {
                        // Paved rows mortar every third row. Vertical joints fall every 6 columns,
                        // shifted by 3 per band of rows so they stagger. Rows 3–5 put joints at x
                        // = 3, 9, …; rows 6–8 at x = 0, 6, …. The last two rows are then
                        // overwritten with shade and bottom colors.
                        bool joint = y != 0 && (y % 3 == 0 || (x + y / 3 * 3) % 6 == 0);
                        c = y == 0 ? shade : joint ? topShade : y < 4 ? mid : HeroArt.Lerp(mid, top, 0.45f);
                        if (y >= H - 2)
                        {
                            c = y == H - 1 ? bottom : topShade;
                        }
                    }
                    else if (y == 0)
                    {
                        c = adj < 0.3f ? shade : mid;
                    }
                    else if (y == 1)
                    {
                        c = adj < 0.25f ? midShade : mid;
                    }
                    else if (y == 2)
                    {
                        c = (x + y) % 2 == 0 ? midShade : edge;
                    }
                    else if (y == 3)
                    {
                        c = adj < 0.6f ? edge : top;
                    }
                    else if (y <= 6)
                    {
                        c = top;
                    }
                    else if (y == 7)
                    {
                        c = (x + y) % 2 == 0 ? top : topShade;
                    }
                    else if (y == 8)
                    {
                        c = topShade;
                    }
                    else
                    {
                        c = bottom;
                    }

                    g.Set(x, y, c);
                }
            }

            if (!paved)
            {
                // About 6% of columns from 1 to W - 3 get a glint in rows 4–7, sometimes two
                // pixels wide, with a shade pixel under it. Stopping at W - 3 keeps x + 1 inside
                // the grid.
                for (int x = 1; x < W - 2; x++)
                {
                    if (Hash01(x * 13 + 5) > 0.06f)
                    {
                        continue;
                    }

                    int gy = 4 + (int)(Hash01(x * 17 + 3) * 4f);
                    g.Set(x, gy, glint);
                    if (Hash01(x * 19) < 0.5f)
                    {
                        g.Set(x + 1, gy, glint);
                    }

                    g.Set(x, gy + 1, glintShade);
                }
            }

            return GroundCache[key] = g.ToTexture();
        }

        /// <summary>
        /// A per-profile flag file: HandOffShow creates it, and UpdateHide deletes it and unhides
        /// the strip.
        /// </summary>
        private string ShowPendingPath => Path.Combine(Application.persistentDataPath, "show-" + _profile + ".pending");
        /// <summary>
        /// Clamping keeps an out-of-range _hideKey from throwing. The same clamp guards StartHost
        /// and SetHideKey.
        /// </summary>
        private string HideKeyName => HideKeys[Mathf.Clamp(_hideKey, 0, HideKeys.Length - 1)].Name;

        /// <summary>
        /// Registers the hide hotkey and tray labels, and does so only when the strip runs in its
        /// native window.
        /// </summary>
        private void StartHost()
        {
            if (!StripWindow.IsNative)
            {
                return;
            }

            var hk = HideKeys[Mathf.Clamp(_hideKey, 0, HideKeys.Length - 1)];
            StripHost.Start(hk.Mods, hk.Vk, "GarriTec");
            UpdateTrayLabels();
        }

        private void SetHideKey(int index)
        {
            _hideKey = Mathf.Clamp(index, 0, HideKeys.Length - 1);
            var k = HideKeys[_hideKey];
            StripHost.SetHotkey(k.Mods, k.Vk);
            SaveSettings();
        }

        /// <summary>
        /// Hides or shows the strip, with an optional deadline for automatic showing. It returns
        /// early only when both the hidden state and the deadline are unchanged, so re-hiding with
        /// a new deadline still takes effect.
        /// </summary>
        private void SetHidden(bool hide, DateTime? until = null)
        {
            if (hide == StripWindow.UserHidden && until == _hiddenUntil)
            {
                return;
            }

            _hiddenUntil = hide ? until : null;
            // Before hiding, the menu is closed and focus is handed back, so the hidden window
            // keeps no open menu or keyboard focus.
            if (hide)
            {
                if (_menuOpen)
                {
                    SetMenu(false);
                }

                StripWindow.GiveBackFocus();
            }

            StripWindow.SetUserHidden(hide);
            // In app-bar mode the reserved screen space is given up while hidden and claimed again
            // at _height when shown.
            if (_appBarMode)
            {
                StripWindow.SetAppBar(!hide, _height);
            }

            _notifyQueue.Clear();
            UpdateTrayLabels();
            // The hint shows once per profile. It names the hotkey only when a key name exists and
            // the hotkey registered.
            if (hide && PlayerPrefs.GetInt(PrefKey("hidehint"), 0) == 0)
            {
                PlayerPrefs.SetInt(PrefKey("hidehint"), 1);
                PlayerPrefs.Save();
                string key = string.IsNullOrEmpty(HideKeyName) || !StripHost.HotkeyOk ? L("Вернуть — значок GarriTec в трее") : L("Вернуть — {0} или значок GarriTec в трее", HideKeyName);
                StripWindow.Notify(L("GarriTec спрятан"), key);
            }
        }

        /// <summary>
        /// The first label follows the current hidden state. The rest are fixed.
        /// </summary>
        private void UpdateTrayLabels()
        {
            StripHost.MenuLabels = new[]
            {
                StripWindow.UserHidden ? L("Показать полоску") : L("Спрятать полоску"),
                L("Спрятать на 30 минут"), L("Спрятать на час"), L("Спрятать до завтра"), L("Выйти из игры"),
            };
        }

        /// <summary>
        /// Runs each frame. It drains all queued tray or hotkey commands, shows the strip once a
        /// timed hide expires, and once per unscaled second refreshes labels and checks the
        /// pending-show file.
        /// </summary>
        private void UpdateHide()
        {
            while (StripHost.Commands.TryDequeue(out string cmd))
            {
                var n = DateTime.Now;
                switch (cmd)
                {
                    case "toggle": SetHidden(!StripWindow.UserHidden); break;
                    case "hide30": SetHidden(true, n.AddMinutes(30)); break;
                    case "hide60": SetHidden(true, n.AddHours(1)); break;
                    // Until 7:00: at 23:00 this gives 7:00 the next day, while at 02:00 it gives
                    // 7:00 the same day, because hours before 6 add no day.
                    case "tomorrow": SetHidden(true, n.Date.AddDays(n.Hour >= 6 ? 1 : 0).AddHours(7)); break;
                    case "quit": Application.Quit(); break;
                }
            }

            if (StripWindow.UserHidden && _hiddenUntil is { } until && DateTime.Now >= until)
            {
                SetHidden(false);
            }

            if (Time.unscaledTime < _showPollAt)
            {
                return;
            }

            _showPollAt = Time.unscaledTime + 1f;
            UpdateTrayLabels();
            try
            {
                // The file is deleted before showing so each hand-off acts once. File errors are
                // only logged, and the next poll tries again.
                if (File.Exists(ShowPendingPath)) { File.Delete(ShowPendingPath); SetHidden(false); }
            }
            catch (Exception x) { Debug.LogWarning("show pickup: " + x.Message); }
        }

        /// <summary>
        /// Writes the pending-show flag and reports whether the write worked, so the caller can
        /// react to a failure.
        /// </summary>
        private bool HandOffShow()
        {
            try
            {
                File.WriteAllText(ShowPendingPath, "show");
                return true;
            }
            catch (Exception x)
            {
                Debug.LogWarning("show handoff: " + x.Message);
                return false;
            }
        }

        /// <summary>
        /// Any decor named in FurnitureKinds maps to the single item "furniture". Other names pass
        /// through unchanged.
        /// </summary>
        private static string DecorItem(string decor) => Array.IndexOf(FurnitureKinds, decor) < 0 ? decor : "furniture";

        /// <summary>
        /// Asks the server for a plot's interior. It does nothing while onboarding holds input. A
        /// cached interior for a different plot is dropped, so the placeholder shows until the
        /// "interior" reply arrives. Focus is taken so keys such as Escape reach the interior.
        /// </summary>
        private void OpenHouse(int plot)
        {
            if (HoldOnboarding())
            {
                return;
            }

            if (_menuOpen)
            {
                SetMenu(false);
            }

            _houseOpen = true;
            _pickOn = false;
            if (_house != null && _house.house_of != plot)
            {
                _house = null;
            }

            Send(Net.Cmd.HouseOpen(plot));
            StripWindow.Focus();
        }

        /// <summary>
        /// Safe to call when already closed. Focus is handed back only if the menu is not keeping
        /// it.
        /// </summary>
        private void CloseHouse()
        {
            if (!_houseOpen)
            {
                return;
            }

            _houseOpen = false;
            _pickOn = false;
            Send(Net.Cmd.HouseClose());
            if (!_menuOpen)
            {
                StripWindow.GiveBackFocus();
            }
        }

        /// <summary>
        /// Keeps only "interior" messages as the current house and returns false for any other
        /// type, so the caller can handle them.
        /// </summary>
        private bool HandleHouseMsg(Net.ServerMsg m)
        {
            if (m.t != "interior")
            {
                return false;
            }

            _house = m;
            return true;
        }

        /// <summary>
        /// Returns the first completed dwelling (tent, hut, house or manor) in list order. It
        /// returns null when there is no view, no buildings or no match.
        /// </summary>
        private Net.BuildingView HomeBuilding()
        {
            if (_view?.buildings == null)
            {
                return null;
            }

            foreach (var b in _view.buildings)
            {
                if (!b.site && (b.kind == "tent" || b.kind == "hut" || b.kind == "house" || b.kind == "manor"))
                {
                    return b;
                }
            }

            return null;
        }

        /// <summary>
        /// Lays out and draws the interior centred in width W. It draws the roof, wall, exit door,
        /// and then each room's wallpaper, baseboard, name, wall decor and floor decor, followed by
        /// the hero inside. Escape first leaves pick mode and only then closes the house, and the
        /// event is consumed.
        /// </summary>
        private void DrawInterior(float W, float top, float gy, int px, bool repaint)
        {
            var e = Event.current;
            if (e.type is EventType.KeyDown && e.keyCode is KeyCode.Escape)
            {
                if (_pickOn)
                {
                    _pickOn = false;
                }
                else
                {
                    CloseHouse();
                }

                e.Use();
                return;
            }

            var h = _house;
            int rooms = Mathf.Max(1, h?.rooms?.Length ?? 1);
            // The view's own roof and wall colors apply only when the viewed plot matches the open
            // house. Otherwise fixed colors are used.
            var roofC = _view?.house != null && _view.plot == h?.house_of ? PixelArt.Hex(_view.house.roof) : PixelArt.Hex("#b5523b");
            var wallC = Color.Lerp(_view?.house != null && _view.plot == h?.house_of ? PixelArt.Hex(_view.house.wall) : PixelArt.Hex("#c9a36a"), Color.black, 0.35f);
            // Each room gets an equal share of W minus U(160), capped at U(360). If U returns its
            // argument, W = 1000 and rooms = 2, then rw = 360, dw = 26 + 720 + 6 = 752 and dx =
            // 124.
            float plate = U(26), rw = Mathf.Min((W - U(160)) / rooms, U(360)), dw = plate + rooms * rw + U(6), houseTop = top + U(44);
            float dx = Mathf.Round(W / 2 - dw / 2);
            _houseRect = new Rect(dx, houseTop, dw, gy - houseTop);
            float lift = U(7);
            Plate(new Rect(dx - U(8), houseTop - lift, dw + U(16), lift), roofC);
            Plate(new Rect(dx - U(4), houseTop - lift - U(4), dw + U(8), U(4)), Color.Lerp(roofC, Color.black, 0.15f));
            Plate(_houseRect, wallC);
            // Door height is U(46), capped at the house height minus U(10) so short houses still
            // fit it.
            var door = new Rect(dx + U(4), gy - Mathf.Min(U(46), _houseRect.height - U(10)), plate - U(6), Mathf.Min(U(46), _houseRect.height - U(10)));
            bool hover = door.Contains(e.mousePosition);
            Plate(door, hover ? PixelArt.Hex("#a8733d") : PixelArt.Hex("#7a4b2a"));
            Plate(new Rect(door.xMax - U(6), door.center.y, U(3), U(3)), PixelArt.Hex("#f2d04b"));
            // The door button is added on Repaint only, so it is registered once per frame.
            if (repaint)
            {
                _buttons.Add((door, CloseHouse));
            }

            if (hover)
            {
                Pill(L("Выйти"), door.center.x, door.y - U(18), new Color32(20, 24, 30, 220), _small);
            }

            // Until the server sends rooms, only the shell, the door and a waiting label appear.
            if (h?.rooms == null)
            {
                Pill(L("Открываю дверь…"), W / 2, houseTop + U(10), new Color32(20, 24, 30, 200), _small);
                return;
            }

            // The tooltip and pet-bed rect are cleared before rooms are drawn, so values from
            // earlier frames do not persist.
            _houseTip = null;
            _petBedRect = Rect.zero;
            float baseH = Mathf.Max(U(5), px * 1.2f);
            for (int i = 0; i < h.rooms.Length; i++)
            {
                var room = h.rooms[i];
                var far = new Rect(dx + plate + i * rw + U(3), houseTop + U(4), rw - U(6), gy - houseTop - U(4));
                Plate(far, PixelArt.Hex(Wallpapers[i % Wallpapers.Length]));

                var bd = new Rect(far.x, gy - baseH, far.width, baseH);
                Plate(bd, PixelArt.Hex("#8a5a3c"));
                for (float s = bd.x + U(14); s < bd.xMax; s += U(28))
                {
                    Plate(new Rect(s, bd.y, 1, bd.height), PixelArt.Hex("#6e4630"));
                }

                GUI.Label(new Rect(far.x + U(4), far.y, far.width, U(14)), room.name,
                    S("room-name", () => new GUIStyle(_hint) { normal = { textColor = new Color(.25f, .2f, .15f, .8f) } }));

                int nWall = room.wall?.Length ?? 0;
                float wallH = Mathf.Min(U(34), far.height * .34f);
                float cellW = Mathf.Min(wallH * 1.2f, far.width / Mathf.Max(1, nWall) - U(8));
                for (int c = 0; c < nWall; c++)
                {
                    // Wall items sit at (c + 1) / (n + 1) of the room width; two items fall at 1/3
                    // and 2/3. floorH can turn negative in very short rooms, because nothing
                    // clamps it.
                    float cx = far.x + far.width * (c + 1) / (nWall + 1);
                    DrawDecorCell(new Rect(cx - cellW / 2, far.y + U(14), cellW, wallH), room.wall[c], i, true, c, h.can_edit);
                }

                int nFloor = room.floor?.Length ?? 0;
                float floorW = far.width / Mathf.Max(1, nFloor);
                float floorH = Mathf.Min(U(48), far.height - baseH - wallH - U(16));
                for (int c = 0; c < nFloor; c++)
                {
                    DrawDecorCell(new Rect(far.x + c * floorW + 1, bd.y - floorH, floorW - 2, floorH), room.floor[c], i, false, c, h.can_edit);
                }
            }

            // The hero walks between the door plate and U(8) short of the right edge, standing on
            // top of the baseboard.
            DrawInsideHero(dx + plate, dx + dw - U(8), gy - baseH, px, repaint, h.house_of);
        }
    }
}
