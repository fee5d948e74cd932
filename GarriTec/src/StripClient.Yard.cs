/*
 * Draws the strip's living yard scenery and runs the client's startup. The scenery covers chimney
 * smoke, rain splashes, winter footprints, passing critters, clickable small objects and the
 * garden-decoration editor. Drawing reads the server snapshot in `_view` and the building
 * rectangles in `_buildingRects`, and paints only on Repaint events. Every click area here is
 * added to `_buttons` during Repaint, each with a callback. `Boot` creates one persistent object;
 * its `Awake` reads arguments, settings and the saved token, sets up camera, window and audio,
 * then `Connect` opens the socket. Window resize and reveal are spread over frames, and
 * `FlushNotify` throttles desktop notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Draws four puffs rising from (cx, top). Each puff has its own phase t in [0,1),
        /// advancing 0.35 per second, shifted by the seed and by a quarter cycle per index. A puff
        /// grows from 2·fp to 6·fp and fades as (1−t). With wind 0 it rises 18·fp over a cycle. For
        /// example, at t = 0.5 with wind 0 the size is 4·fp, the rise is 9·fp and the alpha is
        /// 0.225·_fade.
        /// </summary>
        private void SmokeColumn(float cx, float top, int fp, int seed, float wind)
        {
            // GUI.DrawTexture only paints on Repaint, so layout and input passes are skipped.
            if (Event.current.type != EventType.Repaint) return;
            for (var i = 0; i < 4; i++)
            {
                var t = Mathf.Repeat(Time.time * 0.35f + seed * 0.13f + i / 4f, 1f);
                var size = fp * (2f + 4f * t);
                // Sideways offset is a sine wobble of up to ±1.5·fp plus a drift that grows with
                // both wind and phase. Wind also shortens the rise on the next line.
                var dx = Mathf.Sin(t * 4f + seed) * fp * 1.5f + wind * t * fp * 30f;
                var dy = t * fp * (18f - wind * 12f);
                GUI.DrawTexture(new Rect(cx + dx - size / 2f, top - dy - size / 2f, size, size),
                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f,
                    new Color(0.82f, 0.82f, 0.86f, 0.45f * (1f - t) * _fade), 0f, size / 2f);
            }
        }

        /// <summary>
        /// Rain shows only when the view has an event whose eid is nonzero and whose kind is
        /// "rain".
        /// </summary>
        private bool Raining => _view?.@event != null && _view.@event.eid != 0 && _view.@event.ekind == "rain";

        /// <summary>
        /// Rain effects are random and draw on Repaint only. Footprints are recorded and drawn only
        /// in winter, but stale footprints are expired on every event.
        /// </summary>
        private void DrawWeather(float W, float k, float gy, int px)
        {
            var repaint = Event.current.type == EventType.Repaint;
            if (Raining && repaint)
            {
                // About every other repaint frame, a drip starts at a random point on the top edge
                // of a random building.
                if (_buildingRects.Count > 0 && UnityEngine.Random.value < 0.5f)
                {
                    var rb = _buildingRects[UnityEngine.Random.Range(0, _buildingRects.Count)].Item1;
                    Specks(new Vector2(rb.x + UnityEngine.Random.value * rb.width, rb.y + 2f), 2,
                        "#a8d0f0", 10f * _ui, 0.35f, 0.6f * px, 60f * _ui);
                }
                // Each hero label has an 8% chance per repaint frame to shed one drop.
                foreach (var l in _heroLabels.Values)
                    if (UnityEngine.Random.value < 0.08f)
                        Specks(new Vector2(l.cx, l.y + 2f), 1, "#a8d0f0", 8f * _ui, 0.3f, 0.5f * px, 60f * _ui);
                for (var d = 0; d < 5; d++)
                {
                    // The five splash spots sit at 12%, 31%, 50%, 69% and 88% of the width, each
                    // nudged by a fixed sine offset of at most 20·_ui.
                    var dx = W * (0.12f + 0.19f * d) + Mathf.Sin(d * 7.1f) * 20f * _ui;
                    // Each ring cycles every 1.25 s (0.8 per second), with its own phase offset.
                    // Its width grows from 4·px to 14·px, its height stays at 30% of the width,
                    // and it fades out.
                    var t = Mathf.Repeat(Time.time * 0.8f + d * 0.37f, 1f);
                    var w = (4f + 10f * t) * px;
                    var h = w * 0.3f;
                    // A thin puddle strip under each splash stays fixed while the ring above it
                    // animates.
                    GUI.DrawTexture(new Rect(dx - 7 * px, gy - 1.2f * px, 14 * px, 1.6f * px), Texture2D.whiteTexture,
                        ScaleMode.StretchToFill, true, 0f, new Color(0.4f, 0.55f, 0.75f, 0.35f * _fade), 0f, px);
                    GUI.DrawTexture(new Rect(dx - w / 2f, gy - 0.4f * px - h / 2f, w, h), Texture2D.whiteTexture,
                        ScaleMode.StretchToFill, true, 0f, new Color(0.8f, 0.9f, 1f, 0.6f * (1f - t) * _fade), 0.6f * _ui, h / 2f);
                }
            }
            // следы зимой: помним шаги героев последние 60 сек
            if (_season?.id != "winter" || _view?.heroes == null)
            {
                // Outside winter, or with no heroes, the footprint list is emptied so old marks
                // cannot show up later.
                _steps.Clear();
                return;
            }
            // Steps are recorded only on repaint and only for walking heroes, so each hero adds at
            // most one step per frame.
            if (repaint)
                foreach (var h in _view.heroes)
                {
                    if (h.anim != "walk") continue;
                    // Uses the on-screen x from `_shownX` when there is one, otherwise the view's
                    // x, so prints line up with the drawn hero.
                    var hx = _shownX.TryGetValue(h.id, out var sx) ? sx : h.x;
                    // A new print is added when the hero has none yet or has moved more than 1.6
                    // view units from the last one. For example, last 10.0 and now 11.7 adds a
                    // print and moves the last position to 11.7.
                    if (!_lastStep.TryGetValue(h.id, out var ls) || Mathf.Abs(hx - ls) > 1.6f)
                    {
                        _lastStep[h.id] = hx;
                        // Drops the oldest entry once the list is past 240, which keeps it at 241
                        // entries at most.
                        if (_steps.Count > 240) _steps.RemoveAt(0);
                        _steps.Add((hx, Time.time, h.dir));
                    }
                }
            // Iterates backwards so that RemoveAt(i) does not shift entries that have not been
            // visited yet.
            for (var i = _steps.Count - 1; i >= 0; i--)
            {
                var (hx, born, dir) = _steps[i];
                var age = Time.time - born;
                if (age > 60f) { _steps.RemoveAt(i); continue; }
                if (!repaint) continue;
                // Alpha falls linearly from 0.35 to 0 over 60 s. At an age of 30 s it is
                // 0.175·_fade.
                var a = (1f - age / 60f) * 0.35f * _fade;
                // Alternates left and right feet by list index, shifting prints ±0.6·px sideways
                // and ±0.3·px vertically.
                var twoFoot = i % 2 == 0 ? 1 : -1;
                GUI.DrawTexture(new Rect(hx * k - px + twoFoot * 0.6f * px, gy - 1.1f * px + twoFoot * 0.3f * px,
                    1.6f * px, 0.8f * px), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f,
                    new Color(0.45f, 0.52f, 0.65f, a), 0f, 0.4f * px);
            }
        }

        /// <summary>
        /// Shows at most one critter at a time. When none is out and `_critterNext` has passed, it
        /// picks a fox or birds, adds a squirrel to the pool if a finished grove exists, and picks
        /// a random direction. Each case moves by age since spawn and resets to None on leaving.
        /// </summary>
        private void DrawCritters(float W, float k, float top, float gy, int px)
        {
            // In calm mode the method returns before any spawning or drawing.
            if (s_calm) return;
            var t = Time.time;
            var hp = HeroPx(px);
            if (_critter == Critter.None)
            {
                if (t < _critterNext) return;
                var grove = false;
                // Only groves whose site flag is false count toward allowing a squirrel.
                foreach (var b in _view?.buildings ?? Array.Empty<BuildingView>())
                    if (b.kind == "grove" && !b.site) grove = true;
                var pool = new List<Critter> { Critter.Fox, Critter.Birds };
                if (grove) pool.Add(Critter.Squirrel);
                _critter = pool[UnityEngine.Random.Range(0, pool.Count)];
                _critterAt = t;
                _critterDir = UnityEngine.Random.value < 0.5f ? 1f : -1f;
                // The next spawn is timed from this spawn, 180–420 s later. Spawning happens only
                // when no critter is out, so a critter still on screen delays the next one.
                _critterNext = t + UnityEngine.Random.Range(180f, 420f);
            }
            var age = t - _critterAt;
            var paint = Event.current.type == EventType.Repaint;
            switch (_critter)
            {
                case Critter.Fox:
                    // Speed is in view units per second, and positions are multiplied by k when
                    // drawn.
                    var speed = 22f * hp / px;
                    // бежит, пару секунд сидит и смотрит, потом уходит насовсем
                    var run = Mathf.Min(age, 2.2f) * speed + Mathf.Max(0f, age - 4.2f) * speed;
                    // The fox enters at −6 or 106 depending on direction, and it is gone once it
                    // is past −8 or 108.
                    var fx = _critterDir > 0f ? -6f + run : 106f - run;
                    if (fx < -8f || fx > 108f) { _critter = Critter.None; break; }
                    var sit = age > 2.2f && age < 4.2f;
                    // While sitting it uses frame 0 and bobs by |sin 8t|·hp; running alternates
                    // two frames ten times per second. The sprite is flipped when heading left.
                    var frame = sit ? 0 : Mathf.FloorToInt(t * 10f) % 2;
                    if (paint)
                        DrawSprite(PixelArt.Outlined(CreatureSprites.Fox[frame], CreatureSprites.FoxPal),
                            fx * k, gy - (sit ? Mathf.Abs(Mathf.Sin(t * 8f)) * hp : 0f), hp, _critterDir < 0f);
                    break;
                case Critter.Birds:
                    // Birds cross at W/9 pixels per second, so a crossing takes about 9 s. They
                    // start 40·_ui off-screen and are dropped once 30% of W past either edge.
                    var pass = W / 9f;
                    var bx = _critterDir > 0f ? -40f * _ui + age * pass : W + 40f * _ui - age * pass;
                    if (bx < -W * 0.3f || bx > W * 1.3f) { _critter = Critter.None; break; }
                    if (paint)
                        for (var b = 0; b < 5; b++)
                        {
                            // Forms a V: bird 0 is the leader, birds 1–2 are rank 1 and birds 3–4
                            // are rank 2. Each rank trails 14·_ui behind and sits 5·_ui above or
                            // below, with sides alternating.
                            var rank = (b + 1) / 2;
                            var side = b % 2 == 0 ? 1 : -1;
                            var px2 = bx - _critterDir * rank * 14f * _ui;
                            var py = top + 18f * _ui + side * rank * 5 * _ui + Mathf.Sin(t * 2f + b) * 2f * _ui;
                            // Wing frames flip six times per second, offset per bird so the wings
                            // don't beat in unison.
                            var frm = Mathf.FloorToInt(t * 6f + b) % 2;
                            DrawSprite(PixelArt.Get(BirdFrames[frm], BirdPal), px2, py, Mathf.Max(1f, px * 0.5f), false);
                        }
                    break;
                case Critter.Squirrel:
                    // Looks up the rectangle of a finished grove. If several match, the last one
                    // found wins.
                    Rect pine = default;
                    var hasGrove = false;
                    foreach (var b in _view?.buildings ?? Array.Empty<BuildingView>())
                        if (b.kind == "grove" && !b.site)
                            foreach (var (r, id) in _buildingRects)
                                if (id == b.id) { pine = r; hasGrove = true; }
                    // The squirrel leaves when its grove is gone or after 20 seconds.
                    if (!hasGrove || age > 20f) { _critter = Critter.None; break; }
                    // PingPong moves the squirrel between 15% and 65% of the grove's height, one
                    // full up-and-down every 2/0.35 ≈ 5.7 s. It faces one way for 1.5 s, then the
                    // other.
                    var along = Mathf.PingPong(age * 0.35f, 1f);
                    var sy = gy - pine.height * (0.15f + 0.5f * along);
                    var hop = Mathf.Abs(Mathf.Sin(age * 6f)) * hp;
                    if (paint)
                        DrawSprite(PixelArt.Outlined(CreatureSprites.Squirrel[0], CreatureSprites.SquirrelPal),
                            pine.center.x + pine.width * 0.08f, sy - hop, hp, Mathf.Repeat(age, 3f) < 1.5f);
                    break;
            }
        }


        /// стадии снеговика/замка из песка, свои на каждый день (местное время)
        private string TodayKey(string what) => string.Format("life-{0}-{1:yyyyMMdd}", what, DateTime.Now);
        /// <summary>
        /// Any PlayerPrefs failure reads as stage 0.
        /// </summary>
        private int Stage(string what) { try { return PlayerPrefs.GetInt(TodayKey(what), 0); } catch { return 0; } }
        private void AddStage(string what)
        {
            // Stages are capped at 5 and saved at once. Errors are swallowed, so a failed save
            // just leaves the stage unchanged.
            try { PlayerPrefs.SetInt(TodayKey(what), Mathf.Min(5, Stage(what) + 1)); PlayerPrefs.Save(); } catch { }
        }

        /// мелкие живые вещицы: роща, окошко, колодец, гамак,
        /// волшебный шар, снеговик или замок из песка
        private void DrawFidgets(float k, float gy, int px, bool repaint)
        {
            if (_view == null) return;
            var hp = HeroPx(px);
            var cur = StripWindow.CursorInWindow();
            // роща: клик по кроне — листья, иногда яблоко;
            // окошко: клик — свет зажигается или гаснет, иногда в окне машут
            foreach (var b in _view.buildings ?? Array.Empty<BuildingView>())
            {
                if (b.site) continue;
                // Takes the last rectangle with this building's id; buildings not drawn this frame
                // are skipped.
                Rect r = default;
                var found = false;
                foreach (var (br, id) in _buildingRects)
                    if (id == b.id) { r = br; found = true; }
                if (!found) continue;
                if (b.kind == "grove" && repaint)
                    _buttons.Add((new Rect(r.x, r.y, r.width, r.height * 0.35f), () =>
                    {
                        var at = StripWindow.CursorInWindow();
                        var apple = UnityEngine.Random.value < 0.3f && _season?.id != "winter";
                        Specks(at, apple ? 1 : 3, apple ? "#d9362a" : LeafColor(), 4f * _ui, apple ? 1.2f : 2.5f,
                            (apple ? 2.4f : 1.4f) * px, apple ? 220f * _ui : 12f * _ui);
                        Sfx.Play("pop", 0.4f);
                    }));
                // The clickable window exists only when viewing home, on huts, houses and manors.
                // It is a 2.4·px square centred 28% across and 62% down the building.
                if ((b.kind == "hut" || b.kind == "house" || b.kind == "manor") && _view.home)
                {
                    var s = px * 2.4f;
                    var win = new Rect(r.x + r.width * 0.28f - s / 2f,
                        r.y + r.height * 0.62f - s / 2f, s, s);
                    if (repaint)
                    {
                        _buttons.Add((win, () =>
                        {
                            // Each click flips the light; 40% of clicks also show a greeting
                            // bubble for 2 s.
                            _windowLit = !_windowLit;
                            if (UnityEngine.Random.value < 0.4f) _windowWave = Time.time + 2f;
                            Sfx.Play("put", 0.5f);
                        }));
                        // The yellow fill is painted here only when IsNight() is false.
                        if (_windowLit && !IsNight()) Fill(win, "#ffd86b");
                        if (Time.time < _windowWave)
                            Pill(L("Привет!"), win.center.x, win.y - 20f * _ui, Color.white, _labelDark, TextAnchor.UpperCenter);
                    }
                }
            }
            // колодец: плюх капли, кнопка у участка
            foreach (var y in _view.yard ?? Array.Empty<YardView>())
            {
                // Each item's click area is 20·hp wide and 14·hp tall, centred on its x and
                // standing on the ground line.
                var x = y.yx * k;
                var area = new Rect(x - 10 * hp, gy - 14 * hp, 20 * hp, 14 * hp);
                switch (y.ykind)
                {
                    case "well":
                        if (!repaint) break;
                        _buttons.Add((area, () =>
                        {
                            Specks(new Vector2(area.center.x, area.y), 10, "#8fc8f0", 30f * _ui, 0.6f, 0.9f * px, 160f * _ui);
                            // Puts a short bubble over the player's own hero for 2 s.
                            _localBubbles[_me] = (L("Освежился!"), Time.time + 2f);
                            Sfx.Play("plop");
                        }));
                        if (area.Contains(cur))
                            Pill(L("Умыться у колодца"), area.center.x, area.y - 20f * _ui,
                                new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
                        break;
                    case "hammock":
                        if (!repaint) break;
                        // Copies the item's x for the closure. A click restarts the sway in
                        // HammockSway and, at home, also sends HeroDrop with that x.
                        var yx = y.yx;
                        _buttons.Add((area, () =>
                        {
                            _hammockPush = Time.time;
                            if (_view.home) Send(Cmd.HeroDrop(yx));
                        }));
                        if (area.Contains(cur))
                            Pill(L("Покачаться в гамаке"), area.center.x, area.y - 20f * _ui,
                                new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
                        break;
                    case "orb":
                        // Glow swings between 0 and 1 with a period of π seconds, giving a halo
                        // alpha of 0.18–0.33.
                        var glow = 0.5f + 0.5f * Mathf.Sin(Time.time * 2f);
                        if (repaint)
                        {
                            GUI.DrawTexture(new Rect(x - 5 * hp, gy - 12 * hp, 10 * hp, 10 * hp), Texture2D.whiteTexture,
                                ScaleMode.StretchToFill, true, 0f, new Color(0.7f, 0.55f, 1f, 0.18f + 0.15f * glow),
                                0f, 5 * hp);
                            _buttons.Add((area, () =>
                            { _orbUntil = Time.time + 6f; Sfx.Play("exit", 0.4f); }));
                        }
                        if (Time.time < _orbUntil)
                        {
                            // The prediction depends only on the day and `_me`, so it stays the
                            // same all day for one player. For example, day 10, `_me` 3 and 20
                            // predictions give 73 % 20 = 13.
                            var pr = (DateTime.Now.DayOfYear * 7 + _me) % Predictions.Length;
                            Pill("✦ " + L(Predictions[pr]) + " ✦", x, gy - 30 * hp,
                                new Color32(70, 50, 130, 235), _small, TextAnchor.UpperCenter);
                        }
                        else if (repaint && area.Contains(cur))
                            Pill(L("Волшебный шар: предсказание дня"), area.center.x, area.y - 20f * _ui,
                                new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
                        break;
                }
            }
            // The snowman and the sand castle are offered only in the player's own yard.
            if (!_view.home) return;
            // снеговик — зимой, замок из песка — летом у пруда
            var season = _season?.id;
            float sx; string what = null; string[][] stages = null; Dictionary<char, string> pal = null;
            // The snowman stands at the fixed x 48. The castle stands 9 units right of a pond,
            // clamped to 3–97; with several ponds the last one wins, with none nothing is drawn.
            // In other seasons nothing is drawn.
            if (season == "winter") { sx = 48f; what = "snowman"; stages = SnowmanStages; pal = SnowmanPal; }
            else if (season == "summer")
            {
                sx = -1f;
                foreach (var b in _view.yard ?? Array.Empty<YardView>()) if (b.ykind == "pond") sx = Mathf.Clamp(b.yx + 9f, 3f, 97f);
                if (sx < 0f) return;
                what = "castle"; stages = CastleStages; pal = CastlePal;
            } else return;
            // Stage n draws stages[n−1]. Stage 0 has no sprite, so an 8·hp by 3·hp base rectangle
            // serves as the click target.
            var stage = Stage(what);
            var px2 = sx * k;
            var sub = stage > 0 ? PropSprite(stages[stage - 1], pal, px2, gy, hp, false)
                : new Rect(px2 - 4 * hp, gy - 3 * hp, 8 * hp, 3 * hp);
            if (stage == 0 && repaint)
                Fill(new Rect(px2 - 4 * hp, gy - 1.5f * hp, 8 * hp, 1.5f * hp), season == "winter" ? "#f3f6ff" : "#e8c878");
            if (!repaint) return;
            // зона клика = фигура(ы) И подставка: первый этаж — тонюсенькая
            // полоска, а схватишь уже всю фигуру
            var zone = new Rect(sub.x - 4 * hp, sub.y - 6 * hp, sub.width + 8 * hp, sub.height + 6 * hp);
            _buttons.Add((zone, () =>
            {
                // Re-reads the stored stage at click time, so the cap of 5 holds even after
                // repeated clicks.
                if (Stage(what) >= 5) return;
                AddStage(what);
                Specks(new Vector2(px2, gy - 4 * hp), 8, season == "winter" ? "#f3f6ff" : "#e8c878",
                    20f * _ui, 0.5f, 0.9f * px, 120f * _ui);
                Sfx.Play("put", 0.6f);
            }));
            if (zone.Contains(cur))
                Pill(stage >= 5 ? L("Готово! Завтра можно заново") :
                    what == "snowman" ? L("Лепить снеговика ({0}/5)", stage) : L("Строить замок из песка ({0}/5)", stage),
                    px2, zone.y - 20f * _ui, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
        }

        /// <summary>
        /// Returns 4 right after a push and decays linearly to 1 over 4 s; 2 s after a push it is 1
        /// + 3·0.5 = 2.5.
        /// </summary>
        private float HammockSway() => 1f + 3f * Mathf.Clamp01(1f - (Time.time - _hammockPush) / 4f);

        /// какой рисунок выдать вещице
        private static string[] YardArt(string kind) => YardArts.TryGetValue(kind ?? "", out var a) ? a : YardArts["planter"];

        /// украшения участка
        private void DrawYard(float k, float gy, float px)
        {
            var items = _view?.yard;
            if (items == null) return;
            foreach (var it in items)
            {
                var art = YardArt(it.ykind);
                var hp = HeroPx(px);
                if (YardPlain.Contains(it.ykind))
                    PropSprite(art, YardPal, it.yx * k, gy, hp, false);
                else
                {
                    // The texture key follows the same planter fallback as YardArt. Size is the
                    // art's width and height times 0.9·px/hp, rounded.
                    var tex = BuildingArt.Get(YardArts.ContainsKey(it.ykind ?? "") ? it.ykind : "planter",
                        Mathf.RoundToInt(art[0].Length * 0.9f * px / hp),
                        Mathf.RoundToInt(art.Length * 0.9f * px / hp));
                    var area = DrawYardItem(it, tex, it.yx * k, gy, hp, Mathf.RoundToInt(px));
                    // пруд: клик — я рыбачу; чужой пруд тоже ловится
                    if (it.ykind == "pond" && Event.current.type == EventType.Repaint)
                    {
                        // The fishing area extends one px past the pond on each side and below,
                        // and 4·px above it.
                        var hit = new Rect(area.x - px, area.y - 4f * px, area.width + 2f * px, area.height + 5f * px);
                        _buttons.Add((hit, () => Send(Cmd.FishCast())));
                        if (hit.Contains(StripWindow.CursorInWindow()))
                            Pill(L("Рыбачить"), area.center.x, area.y - 22f * _ui,
                                new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
                    }
                }
            }
        }

        /// что сейчас стоит на месте n (или null)
        private string YardAt(int spot)
        {
            // Only the player's own yard is searched. The first item on the spot is returned, or
            // null when not at home.
            if (_view == null || !_view.home || _view.yard == null) return null;
            foreach (var it in _view.yard) if (it.yspot == spot) return it.ykind;
            return null;
        }

        /// <summary>
        /// Builds a row of spot buttons with the selected one styled `_chipOn`. Below it, an
        /// occupied spot shows a remove button and an empty spot shows one place button per kind.
        /// </summary>
        private void YardSection()
        {
            GUILayout.Space(U(6));
            GUILayout.Label(L("Украшения участка · садовых украшений: {0} (делает плотник 2-го уровня, продаёт столяр Лёша)", Have("garden")), _small);
            // Away from home only a hint is shown and no controls.
            if (_view == null || !_view.home) { GUILayout.Label(L("Вернись домой, чтобы ставить украшения"), _small); return; }
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Место:"), _small, GUILayout.Width(110f * _ui));
            for (var i = 0; i < YardSpots; i++)
            {
                var at = YardAt(i);
                // A kind missing from YardKinds makes IndexOf return −1; such a kind is shown by
                // its raw name.
                var ni = at != null ? Array.IndexOf(YardKinds, at) : -1;
                // Labels are 1-based spot numbers, followed by the item's name when the spot is
                // occupied; clicking selects that spot.
                if (GUILayout.Button((i + 1) + (at != null ? " · " + (ni >= 0 ? L(YardNames[ni]) : at) : ""), _yardSpot == i ? _chipOn : _btn, GUILayout.ExpandWidth(false))) _yardSpot = i;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            // An empty label of the same width keeps the action buttons aligned under the spot
            // buttons.
            GUILayout.Label("", _small, GUILayout.Width(110f * _ui));
            if (YardAt(_yardSpot) != null)
            {
                if (GUILayout.Button(L("Убрать (вернётся в инвентарь)"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.YardTake(_yardSpot));
            }
            else
                for (var i = 0; i < YardKinds.Length; i++)
                {
                    // Place buttons are disabled when the player has no garden items. GUI.enabled
                    // is reset to `_guiBase` after each button so the state does not leak to later
                    // controls.
                    GUI.enabled = _guiBase && Have("garden") > 0;
                    if (GUILayout.Button(L(YardNames[i]), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.YardPlace(YardKinds[i], _yardSpot));
                    GUI.enabled = _guiBase;
                }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// After the first scene loads, creates one persistent object carrying this component
        /// unless one already exists.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Boot()
        {
            if (FindAnyObjectByType<StripClient>() != null) return;
            var go = new GameObject("GarriTec");
            DontDestroyOnLoad(go);
            go.AddComponent<StripClient>();
        }

        private void Awake()
        {
            // If the invite argument or the updater takes over, the component disables itself and
            // startup stops there.
            Stall.Start();
            ReadArgs();
            if (TakeInviteArg()) { enabled = false; return; }
            if (StartUpdater()) { enabled = false; return; }
            RegisterLinkProtocol();
            Migration.CopyOldPrefs();
            LoadSettings();
            _status = L("подключаюсь…");
            ApplySize(false);
            _windowHeight = StripWindowHeight;
            // Loaded after ReadArgs because the token path depends on `_profile` and `_server`.
            _token = LoadToken();
            Application.runInBackground = true;
            // Caps the frame rate at 30 with vsync off and keeps running in the background.
            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 0;
            SetupCamera();
            if (StripWindow.IsNative)
            {
                // Attaches the window now and again 0.2 s later through Invoke.
                AttachWindow();
                Invoke(nameof(AttachWindow), 0.2f);
                StartHost();
            }
            Sfx.Init(gameObject);
            Sfx.Volume = _sfxVolume;
            Music.Init(gameObject, _musicVolume);
            AudioListener.volume = _soundOff ? 0f : 1f;
            Connect();
        }

        private void Connect()
        {
            // Sends Hello with the token, name and language each time the connection's Connected
            // event fires.
            var conn = new WsConnection(_server);
            conn.Connected += () => conn.Send(Cmd.Hello(_token, _name, Loc.Lang));
            _conn = conn;
        }

        private void SwitchServer(string url)
        {
            _server = url;
            _serverDraft = url;
            _serverFromArgs = false;
            SaveSettings();
            // The old connection is disposed, and the token is reloaded because the token path
            // includes the server's host and port.
            _conn.Dispose();
            _token = LoadToken();
            _online = false;
            _view = null;
            _status = L("подключаюсь…");
            Connect();
        }

        /// <summary>
        /// Accepts only absolute URLs with the ws or wss scheme.
        /// </summary>
        private static bool ValidServer(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == "ws" || u.Scheme == "wss");

        private void AttachWindow()
        {
            // Reserves app-bar space only when app-bar mode is on and the user has not hidden the
            // strip.
            if (_appBarMode && !StripWindow.UserHidden) StripWindow.SetAppBar(true, _height);
            StripWindow.Attach(_windowHeight, _row * _height);
        }

        private void ResizeWindow(int height)
        {
            _windowHeight = height;
            if (!StripWindow.IsNative) return;
            // The native resize runs two frames later; `_resizeDeadline` bounds how long the
            // client waits for the new height.
            _resizeTo = height;
            _resizeFrames = 2;
            _resizeDeadline = Time.unscaledTime + 0.6f;
        }

        private void UpdateReveal()
        {
            if (_revealed) return;
            // Reveals the window after three qualifying frames, counting a frame once the screen
            // height matches or once 3 s have passed since start.
            if (Screen.height == _windowHeight || Time.realtimeSinceStartup > 3f)
                if (++_revealFrames >= 3)
                {
                    StripWindow.Reveal();
                    _revealed = true;
                }
        }

        /// <summary>
        /// True while a resize is pending, from scheduling until the height matches or the deadline
        /// passes.
        /// </summary>
        private bool HiddenForResize => _resizeTo > 0;

        private void UpdateResize()
        {
            if (_resizeTo <= 0) return;
            if (_resizeFrames > 0)
            {
                // The Resize call happens on the frame the countdown reaches zero; that frame then
                // returns.
                if (--_resizeFrames == 0) StripWindow.Resize(_resizeTo, _row * _height);
                return;
            }
            // Clears the pending resize (−1) once the screen reaches the height or 0.6 s have
            // passed.
            if (Screen.height == _resizeTo || Time.unscaledTime > _resizeDeadline) _resizeTo = -1;
        }

        private void ReadArgs()
        {
            var args = Environment.GetCommandLineArgs();
            // Stops one short of the end so args[i+1] always exists; a flag given as the last
            // argument is ignored. A failed -row parse sets `_row` to 0.
            for (var i = 0; i < args.Length - 1; i++)
                switch (args[i])
                {
                    case "-server": _server = args[i + 1]; _serverFromArgs = true; break;
                    case "-profile": _profile = args[i + 1]; break;
                    case "-lang": _langArg = args[i + 1]; break;
                    case "-row": int.TryParse(args[i + 1], out _row); break;
                    case "-updatebase": _updateBase = args[i + 1]; break;
                    case "-transparency": StripWindow.UseColorKey = args[i + 1] == "colorkey"; break;
                }
            // In film mode, a negative hour override is replaced with FilmHour.
            if (_film && _hourOverride < 0f) _hourOverride = FilmHour;
        }

        /// <summary>
        /// Clears to transparent black with a culling mask of 0, so the camera draws no scene
        /// objects and only the IMGUI output shows.
        /// </summary>
        private static void SetupCamera()
        {
            var cam = Camera.main;
            if (cam == null) cam = new GameObject("Camera").AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.cullingMask = 0;
            cam.allowHDR = false;
            cam.allowMSAA = false;
        }

        /// <summary>
        /// Keeps one token per profile and server. For example, profile "main" on host h at port
        /// 9000 gives "profile-main@h-9000.token".
        /// </summary>
        private string TokenPath => Path.Combine(Application.persistentDataPath, "profile-" + _profile + ServerSuffix() + ".token");

        private string ServerSuffix()
        {
            // Loopback or unparsable servers get no suffix; a default port adds only the host.
            if (!Uri.TryCreate(_server, UriKind.Absolute, out var u) || u.IsLoopback) return "";
            return "@" + u.Host + (u.IsDefaultPort ? "" : "-" + u.Port);
        }

        private string LoadToken()
        {
            Migration.CopyOldFile(TokenPath);
            // A missing file or an IOException gives an empty token; whitespace is trimmed.
            try { return File.Exists(TokenPath) ? File.ReadAllText(TokenPath).Trim() : ""; }
            catch (IOException) { return ""; }
        }

        private void SaveToken(string token)
        {
            // Only IOException is caught, and it is logged as a warning.
            try { File.WriteAllText(TokenPath, token); }
            catch (IOException e) { Debug.LogWarning("не удалось сохранить токен: " + e.Message); }
        }

        private void OnDestroy()
        {
            // Releases the app-bar space and disposes the connection if one exists.
            StripWindow.SetAppBar(false, 0);
            _conn?.Dispose();
        }

        private void OnApplicationQuit()
        {
            SavePath();
            _lastSeenSaved = -100f;
            NoteLastSeen();
            StripWindow.SetAppBar(false, 0);
            StripWindow.RemoveTrayIcon();
        }

        private void Notify(string text)
        {
            // Nothing is queued when notifications are off, in film mode, when the strip is
            // hidden, focused or under the cursor. Duplicate texts are dropped.
            if (!_notify || _film || StripWindow.UserHidden || Application.isFocused || _cursorOverStrip) return;
            if (!_notifyQueue.Contains(text)) _notifyQueue.Add(text);
            FlushNotify();
        }

        private void FlushNotify()
        {
            // While the user is looking at the strip, queued texts are discarded.
            if (Application.isFocused || _cursorOverStrip) _notifyQueue.Clear();
            // Notifications are sent at most once per 20 seconds; queued texts wait for a
            // later flush.
            if (_notifyQueue.Count == 0 || Time.unscaledTime - _notifyAt < 20f) return;
            _notifyAt = Time.unscaledTime;
            // Several texts are merged: the first one plus a count of the rest.
            var text = _notifyQueue.Count == 1 ? _notifyQueue[0] : _notifyQueue[0] + L(" · и ещё {0}", _notifyQueue.Count - 1);
            _notifyQueue.Clear();
            StripWindow.Notify("GarriTec", text);
        }
    }
}
