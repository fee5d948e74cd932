/*
 * Builds the player's screens for buildings, inventory, raids and crafting, and keeps the raid
 * visuals alive between server updates. The building panel reads one building and its definition,
 * then sends commands from its buttons. HandleRaidFx turns each server effect into particle bursts
 * and screen shake. UpdateCave ages those particles and eases shown positions toward the server's
 * tiles, and DrawCave then paints the tiles, things, heroes, particles and banners. ForgetCave
 * clears the particle list, the shake and the shown-position maps, while HandleCraftMsg stores the
 * profession data that ProfLevel reads later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
public partial class StripClient : MonoBehaviour
{
    void DrawBuildingPanel()
    {
        // If the building with _panelId is gone, the panel falls back to Panel.Main so it never
        // draws stale data.
        var b = FindBuilding(_panelId);
        if (b == null) { _panel = Panel.Main; return; }
        var def = Def(b.kind);
        var title = (def != null ? def.name : null) ?? b.kind;
        // homeB is true only in a home view, and it gates every button that changes buildings.
        var homeB = _view != null && _view.home;
        // If PanelHeader returns false, the rest of the panel is skipped. The title gets a
        // scaffold suffix for sites and a level suffix only above level 1, so a level-1 building
        // shows the bare name.
        if (!PanelHeader(b.site ? L("{0} — леса", title) : b.level > 1 ? L("{0} · уровень {1}", title, b.level) : title)) return;
        if (def != null) GUILayout.Label(def.info, _small);

        // This group is closed at 68 for sites; for finished buildings it is closed at 37, and the
        // group opened at 53 is the one closed at 68 instead.
        GUILayout.BeginHorizontal();
        if (b.site)
        {
            // Progress is a 0–1 fraction shown as a rounded percent, so 0.437 becomes 44.
            if (b.started) GUILayout.Label(L("Строится: {0}%. Герои рядом ускоряют стройку", Mathf.RoundToInt(b.progress * 100f)), _small, GUILayout.ExpandWidth(false));
            else
            {
                GUILayout.Label(L("Нужно сдать: {0}", b.need), _small, GUILayout.ExpandWidth(false));
                // Only the label depends on homeB; both labels send the same Deliver command.
                if (GUILayout.Button(homeB ? L("Сдать материалы") : L("Сдать свои материалы"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.Deliver(b.id));
            }
            // This is a two-step confirm: IsArmed swaps in the warning label, and the cancel is
            // sent only when Arm returns true for the "site-<id>" key. Arm is only called after a
            // click by a home player.
            if (homeB && GUILayout.Button(IsArmed("site-" + b.id) ? L("Точно? Стройка пропадёт") : L("Разобрать леса"), _btn, GUILayout.ExpandWidth(false)) && Arm("site-" + b.id)) { Send(Cmd.CancelSite(b.id)); SetMenu(false); }
        }
        else
        {
            // A positive cap marks a building with an output buffer, and an empty output id shows
            // the word for empty.
            if (b.cap > 0) GUILayout.Label(L("В буфере: {0} {1} из {2}", string.IsNullOrEmpty(b.@out) ? L("пусто") : b.@out, b.buffer, b.cap), _small, GUILayout.ExpandWidth(false));
            if (b.cap > 0 && GUILayout.Button(L("Работать здесь"), _btn, GUILayout.ExpandWidth(false))) { Send(Cmd.Focus(b.id)); SetMenu(false); }
            // Moving is offered only in the home view, only for buildings that are not home tiers
            // and only when width is positive. StartPlacing gets null plus this building's id.
            if (homeB && !(def != null && def.home) && b.width > 0 && GUILayout.Button(L("Переставить"), _btn, GUILayout.ExpandWidth(false))) StartPlacing(null, b.id);
            GUILayout.EndHorizontal();

            if (homeB && b.kind == "beds")
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(L("Сажать:"), _small, GUILayout.ExpandWidth(false));
                // Beds offer three fixed crops, and each hint becomes the chip's tooltip.
                var crops = new (string id, string name, string hint)[] {
                    ("flax", "Лён", "круглый год"), ("carrot", "Морковь", "весна, лето, осень"),
                    ("pumpkin", "Тыква", "лето и осень, медленно, но дорого"),
                };
                // The active crop uses the _chipOn style, and clicking it sends nothing because of
                // the b.crop != c.id check.
                foreach (var c in crops)
                    if (GUILayout.Button(new GUIContent(L(c.name), L(c.hint)), b.crop == c.id ? _chipOn : _btn, GUILayout.ExpandWidth(false)) && b.crop != c.id) Send(Cmd.SetCrop(b.id, c.id));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }

            GUILayout.BeginHorizontal();
            // A non-empty upgrade string means a next level is offered; the label shows level + 1
            // and the cost text.
            if (homeB && !string.IsNullOrEmpty(b.upgrade) &&
                GUILayout.Button(new GUIContent(L("Уровень {0}: {1}", b.level + 1, b.upgrade), L("Быстрее на 25% и буфер больше")), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.Upgrade(b.id));
            // Demolish uses the same arm-then-confirm pattern under the "demolish-<id>" key, and
            // the warning label lists what salvage returns.
            if (homeB && !string.IsNullOrEmpty(b.salvage) &&
                GUILayout.Button(IsArmed("demolish-" + b.id) ? L("Точно снести? Вернётся: {0}", b.salvage) : L("Снести"), _btn, GUILayout.ExpandWidth(false)) && Arm("demolish-" + b.id))
            { Send(Cmd.Demolish(b.id)); SetMenu(false); }
            // Home-tier buildings look up their next tier in NextHome, and the `is DefView`
            // pattern also skips the button when Def returns null.
            if (homeB && def != null && def.home && NextHome.TryGetValue(b.kind, out var nxt) && Def(nxt) is DefView nd)
            {
                // The button is disabled while the next tier reports a lock reason. GUI.enabled is
                // put back to _guiBase right after, so later controls are not left disabled.
                GUI.enabled = _guiBase && string.IsNullOrEmpty(nd.locked);
                if (GUILayout.Button(L("Улучшить: {0} ({1})", nd.name, CostText(nd.cost)), _btn, GUILayout.ExpandWidth(false))) { Send(Cmd.Build(nd.kind, 0)); SetMenu(false); }
                GUI.enabled = _guiBase;
                if (!string.IsNullOrEmpty(nd.locked)) GUILayout.Label(nd.locked, _small, GUILayout.ExpandWidth(false));
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        // The inspire button and recipe grid appear only for finished workshop or atelier
        // buildings in the home view, while DrawCraftActions runs for every building.
        var craftable = b.kind == "workshop" || b.kind == "atelier";
        if (!b.site && craftable && homeB) { DrawInspireButton(b); DrawRecipeGrid(b); }
        DrawCraftActions(b, homeB);
    }

    /// <summary>
    /// Joins the texts from InventoryParts with " · " and drops their item ids.
    /// </summary>
    string InventoryText(bool all) { var s = new List<string>(); foreach (var (_, text) in InventoryParts(all)) s.Add(text); return string.Join(" · ", s); }
    /// <summary>
    /// Walks ItemOrder and skips items the player lacks, except wood and stone, which always show.
    /// In the short list (all false), items that are neither full nor in KeyItems are only counted.
    /// For example, three such items add one entry "+3 …" with a null id.
    /// </summary>
    List<(string itemId, string text)> InventoryParts(bool all)
    {
        var parts = new List<(string, string)>();
        int folded = 0;
        foreach (var it in ItemOrder)
        {
            var q = Have(it);
            if (q <= 0 && it != "wood" && it != "stone") continue;
            // An item is full only under a positive cap, so a cap of 0 never marks anything full.
            bool full = _cap > 0 && q >= _cap;
            if (!all && !full && Array.IndexOf(KeyItems, it) < 0) { folded++; continue; }
            // Clamped at zero, so holding 10 with 12 in flight shows 0 instead of −2.
            var spendable = Math.Max(0L, q - InFlight(it)); // what a craft can still take
            parts.Add((it, ItemName(it) + " " + spendable + (full ? L(" (полно)") : "")));
        }
        if (folded > 0) parts.Add((null, L("+{0} ещё", folded)));
        // The storage-size entry is added only to the full list.
        if (all && _cap > 0) parts.Add((null, L("склад {0}", _cap)));
        return parts;
    }

    /// <summary>
    /// Each effect plays its sound only while the raid view is expanded. Effects with negative x
    /// stay sound-only. Bursts start at the tile centre, and cave mode recolours dig and gem.
    /// Unknown kinds draw nothing, and shake always takes the larger value, so a weak effect never
    /// cuts a strong one short.
    /// </summary>
    void HandleRaidFx(ServerMsg m)
    {
        if (m.fx == null) return;
        bool watch = _raidExpanded;
        foreach (var f in m.fx)
        {
            if (watch) Sfx.Play(f.k);
            if (f.x < 0) continue;
            var p = new Vector2(f.x + 0.5f, f.y + 0.5f);
            bool cave = m.mode == "cave";
            switch (f.k)
            {
                // Burst arguments are count, colour, speed, life, size and gravity. Screen y grows
                // downward, so positive gravity pulls particles down and negative gravity lifts
                // them.
                case "dig": Burst(p, 7, cave ? "#7d5838" : "#a4553a", 2.2f, 0.45f, 0.1f, 9); break;
                case "gem": Burst(p, 12, cave ? "#9ff3ff" : "#f2d04b", 3.2f, 0.6f, 0.08f, -1); break;
                case "crate": Burst(p, 12, "#b07a3f", 3.5f, 0.6f, 0.12f, 10); Burst(p, 6, "#d49a5a", 2.5f, 0.4f, 0.08f, 8); break;
                case "pickup": Burst(p, 14, "#ffd23f", 2.8f, 0.7f, 0.08f, -2); break;
                case "hit":
                    Burst(p, 20, "#9aa3ad", 5, 0.7f, 0.14f, 9);
                    // Records when the last hit landed in _bossHitAt.
                    _bossHitAt = Time.time;
                    _shake = Mathf.Max(_shake, 0.4f);
                    break;
                case "down": Burst(p, 12, "#e0433a", 3, 0.6f, 0.1f, 5); break;
                case "clink": Burst(p, 4, "#c8f6ff", 1.5f, 0.3f, 0.06f, 4); break;
                case "land":
                    Burst(p + new Vector2(0, 0.4f), 8, "#8a8f99", 2.4f, 0.5f, 0.09f, 6);
                    _shake = Mathf.Max(_shake, 0.12f); break;
                case "push": Burst(p + new Vector2(0, 0.45f), 5, "#6b5a48", 1.6f, 0.35f, 0.08f, 5); break;
                case "boom":
                    Burst(p, 30, "#ff8a2a", 6, 0.7f, 0.14f, 3);
                    Burst(p, 18, "#ffd23f", 4, 0.5f, 0.1f, 0);
                    _shake = Mathf.Max(_shake, 0.5f);
                    break;
                case "crush":
                case "sting":
                    Burst(p, 14, "#e0433a", 3, 0.6f, 0.1f, 5);
                    _shake = Mathf.Max(_shake, 0.25f); break;
                case "exit": Burst(p, 24, "#f2d04b", 3.5f, 0.9f, 0.09f, -2); break;
                case "win": Burst(p, 40, "#f2d04b", 6, 1.2f, 0.11f, 2); break;
                case "berry": Burst(p, 5, "#ff5a6a", 1.8f, 0.3f, 0.07f, 3); break;
                case "pumpkin": Burst(p, 26, "#ffa040", 5, 0.8f, 0.12f, 1); _shake = Mathf.Max(_shake, 0.2f); break;
                case "shoo": Burst(p, 18, "#8aa8ff", 4, 0.6f, 0.1f, 2); break;
                case "scare": Burst(p, 10, "#e0b35a", 2.5f, 0.5f, 0.09f, 6); break;
                case "grow": Burst(p, 10, "#8fd07a", 2, 0.6f, 0.08f, -2); break;
                case "pop": Burst(p, 18, "#5ccf5c", 3.5f, 0.6f, 0.1f, 6); break;
                case "door": Burst(p, 26, "#ffd23f", 3.5f, 1f, 0.09f, -2); break;
                case "chopped": Burst(p, 8, "#f3efe2", 2f, 0.35f, 0.07f, 6); break;
                case "plop": Burst(p, 6, "#8ab8e0", 1.6f, 0.35f, 0.07f, 5); break;
                case "cooked": Burst(p, 14, "#fff2a8", 2.2f, 0.7f, 0.08f, -3); break;
                case "burnt": Burst(p, 18, "#3a3a3a", 1.8f, 1.2f, 0.14f, -2); break;
                case "serve": Burst(p, 20, "#f2d04b", 3, 0.8f, 0.09f, -1); break;
                case "late": Burst(p, 10, "#e0433a", 2.4f, 0.6f, 0.09f, 2); break;
                case "trash": Burst(p, 8, "#6a7a4a", 1.8f, 0.4f, 0.08f, 6); break;
                case "light": Burst(p, 12, "#ffd23f", 2.2f, 0.7f, 0.07f, -3); break;
                case "flash":
                    Burst(p, 36, "#fff6c0", 6, 0.4f, 0.1f, 0);
                    _shake = Mathf.Max(_shake, 0.1f); break;
                case "stun": Burst(p, 14, "#b8ccff", 3, 0.6f, 0.08f, -1); break;
                case "blow": Burst(p, 12, "#8a8a9a", 1.6f, 1.0f, 0.1f, -2); break;
                case "out": Burst(p, 8, "#6a6a78", 1f, 1.2f, 0.09f, -2.5f); break;
                case "unlock":
                    Burst(p, 22, "#f2d04b", 3f, 0.8f, 0.09f, -1.5f);
                    _shake = Mathf.Max(_shake, 0.12f);
                    break;
                case "boo": Burst(p, 20, "#e8ecff", 4, 0.7f, 0.1f, -1); _shake = Mathf.Max(_shake, 0.25f); break;
            }
        }
    }

    /// <summary>
    /// New particles are dropped once the list holds 400, so one large effect can eat the budget of
    /// later ones in the same frame. Each particle gets a random direction with an upward bias (y −
    /// 0.4) and 35–100% of the speed. Its colour is pushed up to 25% toward white, its life is
    /// 60–100% of the lifespan, with max kept at the full value for fading, and its size is 70–130%
    /// of the given size.
    /// </summary>
    void Burst(Vector2 at, int n, string hex, float speed, float life, float size, float gravity)
    {
        var col = (Color)PixelArt.Hex(hex);
        for (int i = 0; i < n && _particles.Count < 400; i++)
        {
            float a = UnityEngine.Random.value * Mathf.PI * 2f;
            float sp = speed * (0.35f + UnityEngine.Random.value * 0.65f);
            _particles.Add(new Particle
            {
                pos = at + UnityEngine.Random.insideUnitCircle * 0.2f,
                vel = new Vector2(Mathf.Cos(a), Mathf.Sin(a) - 0.4f) * sp,
                color = Color.Lerp(col, Color.white, UnityEngine.Random.value * 0.25f),
                life = life * (0.6f + UnityEngine.Random.value * 0.4f), max = life,
                size = size * (0.7f + UnityEngine.Random.value * 0.6f), gravity = gravity
            });
        }
    }

    void UpdateCave(float dt)
    {
        // Walks backward so RemoveAt does not skip the next particle.
        for (int i = _particles.Count - 1; i >= 0; i--)
        {
            var q = _particles[i]; q.life -= dt;
            if (q.life <= 0) { _particles.RemoveAt(i); continue; }
            // Gravity acts before drag and movement. Drag multiplies velocity by 1 − 1.5·dt, so at
            // dt 0.016 each frame removes about 2.4%.
            q.vel.y += q.gravity * dt; q.vel *= 1f - 1.5f * dt; q.pos += q.vel * dt;
            _particles[i] = q;
        }
        // Shake falls by 1.6 per second, so a 0.5 shake is gone in about 0.31 s.
        _shake = Mathf.Max(0, _shake - dt * 1.6f);

        var s = _raidState;
        // Only treasure mode glides mobs, under key group 1, with each mob's index as its key in
        // _mobShown.
        if (s?.mobs != null && s.mode == "treasure")
            for (int i = 0; i < s.mobs.Length; i++)
                _mobShown[i] = GlideTo(GlideKey(1, i), new Vector2(s.mobs[i].x + 0.5f, s.mobs[i].y + 0.5f), 3.5f, 2.1f);

        // Things glide only in cave, night and manor modes, and the timestamp lets DrawCave notice
        // when updates stop.
        if (s?.things == null || (s.mode != "cave" && s.mode != "night" && s.mode != "manor")) return;
        _lastCaveUpdate = Time.time;
        foreach (var t in s.things)
        {
            // The speed given to GlideTo depends on kind. Moles are slowest and slower still while
            // falling, and other things move faster while falling (10 against 8).
            float pps = t.k == "mole" ? (t.falling ? 2.4f : 4.2f) : t.k == "bug" ? 3.6f : IsGhostKind(t.k) ? 3.4f : (t.falling ? 10f : 8f);
            _thingShown[t.id] = GlideTo(GlideKey(2, t.id), new Vector2(t.x + 0.5f, t.y + 0.5f), pps, 3.1f);
        }
    }

    Vector2 ShakeOffset(float T)
    {
        // The offset is random within a radius of shake × T × 0.35, so a shake of 0.4 at T = 32
        // moves up to about 4.5 px.
        if (_shake <= 0f) return Vector2.zero;
        return UnityEngine.Random.insideUnitCircle * _shake * T * 0.35f;
    }

    void DrawParticles(float ox, float oy, float T)
    {
        // Draws only on Repaint, since the other IMGUI passes need no pixels.
        if (Event.current.type != EventType.Repaint) return;
        foreach (var q in _particles)
        {
            var col = q.color;
            // Alpha stays full for the first half of max life and then fades linearly; at a
            // quarter of max left, alpha is 0.5.
            col.a *= Mathf.Clamp01(q.life / (q.max * 0.5f));
            float s = q.size * T;
            GUI.DrawTexture(new Rect(ox + q.pos.x * T - s / 2, oy + q.pos.y * T - s / 2, s, s), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, col, 0, 0);
        }
    }

    static float WalkBob(Vector2 shown, Vector2 target, float T, int seed)
    {
        // Bobbing happens only while the shown position is more than 0.02 tiles from the target
        // (0.0004 squared), with a height of 8% of T.
        return (shown - target).sqrMagnitude > 0.0004f ? Mathf.Abs(Mathf.Sin(Time.time * 18f + seed)) * T * 0.08f : 0f;
    }

    void ForgetCave()
    {
        // Clears every raid-only visual, so positions and particles from one raid cannot carry
        // into the next.
        _thingShown.Clear(); _glides.Clear(); _mobShown.Clear(); _particles.Clear(); _shake = 0;
    }

    /// <summary>
    /// Gives each cell a fixed, non-negative number for choosing a tile variant. unchecked lets the
    /// multiplications wrap, and the mask clears the sign bit.
    /// </summary>
    static int CellHash(int x, int y) { unchecked { return ((x * 73856093) ^ (y * 19349663)) & 0x7fffffff; } }

    void DrawCave(ServerMsg s, float ox, float oy, float T, float W, float gh)
    {
        // If UpdateCave has not run for half a second, it is called with dt 0. That refreshes
        // glide targets without ageing particles or shake.
        if (Time.time - _lastCaveUpdate > 0.5f) UpdateCave(0f);
        for (int y = 0; y < s.h; y++)
            for (int x = 0; x < s.w; x++)
            {
                // Tiles are stored row by row, so the cell at x, y sits at index y·w + x.
                char c = s.tiles[y * s.w + x];
                // The extra half pixel overlaps neighbouring cells to hide seams between textures.
                var cell = new Rect(ox + x * T, oy + y * T, T + 0.5f, T + 0.5f);
                int v = CellHash(x, y);
                if (c == ':')
                {
                    GUI.DrawTexture(cell, RaidArt.Tile("dirt", v));
                    // Dirt whose upper neighbour is neither dirt nor rock gets a lip 12% of a tile
                    // high along its top edge.
                    if (y > 0 && s.tiles[(y - 1) * s.w + x] != ':' && s.tiles[(y - 1) * s.w + x] != '#')
                        Fill(new Rect(cell.x, cell.y, T, T * 0.12f), "#8a6440");
                }
                else if (c == '#')
                    GUI.DrawTexture(cell, RaidArt.Tile("rockwall", v));
                else if (c == 'E' || c == 'e')
                {
                    // 'E' draws an open exit with a glow, and 'e' draws a shut door.
                    Fill(cell, "#3b3f47");
                    var pad = new Rect(cell.x + T * 0.15f, cell.y + T * 0.1f, T * 0.7f, T * 0.9f);
                    if (c == 'E')
                    {
                        // Open: a glow behind it tells everybody where to run.
                        float pulse = 0.6f + 0.4f * Mathf.Sin(Time.time * 6f);
                        // The glow alpha swings between 0.07 and 0.35 as the sine pulse runs from
                        // 0.2 to 1.
                        GUI.DrawTexture(new Rect(pad.x - T * 0.15f, pad.y - T * 0.15f, pad.width + T * 0.3f, pad.height + T * 0.15f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1f, 0.82f, 0.3f, 0.35f * pulse), 0, T * 0.3f);
                        Fill(pad, "#f2d04b");
                        Fill(new Rect(pad.x + T * 0.1f, pad.y + T * 0.1f, pad.width - T * 0.2f, pad.height - T * 0.1f), "#fff3a0");
                    }
                    else
                    {
                        // Shut: a plain door, no glow, with a handle,
                        // so you can see there's a way out and it
                        // isn't ready yet.
                        Fill(pad, "#23252a");
                        Fill(new Rect(pad.x + pad.width * 0.7f, pad.center.y, T * 0.08f, T * 0.08f), "#8a8f99");
                    }
                }
                else Fill(cell, "#1b1511"); // the world outside the cave
            }

        if (s.things != null) foreach (var t in s.things)
            {
                // A thing that has not been glided yet is drawn at its tile centre.
                var at = _thingShown.TryGetValue(t.id, out var seen) ? seen : new Vector2(t.x + 0.5f, t.y + 0.5f);
                // .45 sits the feet on the tile's middle line, the same seam heroes stand on.
                float rx = ox + at.x * T, ry = oy + at.y * T + 0.45f * T;
                switch (t.k)
                {
                    case "rock": DrawSprite(PixelArt.Refined(RockSprite, RockPal), rx, ry, T / 27f, false); break;
                    case "gem":
                        float hover = Mathf.Sin(Time.time * 3f + t.id) * T * 0.04f;
                        // The palette is picked by id modulo the palette count, so gems with the
                        // same remainder share colours.
                        var pal = GemPals[t.id % GemPals.Length];
                        DrawSprite(PixelArt.Refined(GemSprite, pal), rx, ry - 0.1f * T + hover, T / 27f, false);
                        // The sparkle crosses once every ~1.4 seconds,
                        // offset per gem so a room of them doesn't
                        // flash in step.
                        if (Mathf.Repeat(Time.time * 0.7f + t.id * 0.37f, 1f) < 0.08f)
                            Fill(new Rect(rx + T * 0.08f, ry - T * 0.62f, T * 0.1f, T * 0.1f), "#ffffff");
                        break;
                    case "bug":
                        {
                            // Two frames alternate eight times a second, offset by id. The bug
                            // faces left whenever its glide direction is negative.
                            var beat = Mathf.FloorToInt(Time.time * 8f + t.id) % 2;
                            bool bugLeft = GlideDir(GlideKey(2, t.id)) < 0;
                            DrawSprite(PixelArt.Outlined(CreatureSprites.Bug[beat], CreatureSprites.BugPal), rx, ry, RaidHeroPx(T), bugLeft);
                            // A warm halo so a bug stays visible.
                            GUI.DrawTexture(new Rect(rx - T * 0.45f, ry - T * 0.85f, T * 0.9f, T * 0.9f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1f, 0.9f, 0.5f, 0.08f), 0, T * 0.45f);
                            break;
                        }
                }
            }

        // A null hero list counts as empty. Heroes without a glided position are drawn at their
        // target, and the seed of 0 makes every hero bob in step.
        foreach (var h in s.rp ?? Array.Empty<RaidPlayerView>())
        {
            var target = new Vector2(h.x, h.y);
            var shown = _raidShown.TryGetValue(h.id, out var glided) ? glided : target;
            float rx = ox + shown.x * T;
            float ry = oy + shown.y * T + 0.45f * T - WalkBob(shown, target, T, 0);
            // Ghosts are drawn see-through.
            if (!h.alive) GUI.color = new Color(1f, 1f, 1f, 0.35f);
            var hero = DrawSprite(HeroArt.Get(h.body, h.hair, HeroFrame(GlideKey(0, h.id), h.id), Blink(h.id)), rx, ry, RaidHeroPx(T), h.dir < 0);
            // GUI.color is reset right after the sprite, so a ghost's transparency does not spread
            // to the name pill.
            GUI.color = Color.white;
            // The local player's pill is blue, and everyone else's is dark.
            var p = h.id == _me ? new Color32(47, 111, 196, 230) : new Color32(20, 24, 30, 210);
            Pill(h.alive ? h.name : L("{0} · призрак", h.name), rx, hero.y - 16f * _ui, p, _small, TextAnchor.UpperCenter);
        }

        DrawParticles(ox, oy, T);

        float by = oy + gh + 8 * _ui;
        // Shows the newest log entry while it is under six seconds old (Item3 holds its time).
        // Otherwise it shows the control hint on a transparent pill.
        if (_log.Count > 0 && Time.time - _log[_log.Count - 1].Item3 < 6f)
            Pill(_log[_log.Count - 1].Item1, W / 2, by, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
        else Pill(L("WASD — ход и копать · Пробел — взять рядом, не сходя с места · падающий валун давит · жук под валуном — самоцветы · Esc — свернуть"), W / 2, by, new Color32(0, 0, 0, 0), _small, TextAnchor.UpperCenter);

        // The end banner appears once _raidEndText is set. It is green with a victory heading on a
        // win and red otherwise, and its button calls FinishRaid.
        if (_raidEndText != null)
        {
            var r = new Rect(ox + s.w * T * 0.15f, oy + gh * 0.35f, s.w * T * 0.7f, gh * 0.3f);
            GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                _raidWin ? new Color32(46, 125, 79, 240) : new Color32(120, 30, 30, 240), 0, 12 * _ui);
            GUI.Label(r, (_raidWin ? L("ПОБЕДА!\n") : "") + _raidEndText, S("raid-big", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(22 * _ui), wordWrap = true }));
            Button(L("Закрыть · Esc"), r.center.x, r.yMax + 6 * _ui, new Color32(20, 24, 30, 230), FinishRaid, TextAnchor.UpperCenter);
        }

    }

    bool HandleCraftMsg(ServerMsg m)
    {
        // Returns false for any message other than "profs", so the caller can pass it on. Null
        // arrays and strings are stored as empty values.
        if (m.t != "profs") return false;
        _profs = m.profs ?? Array.Empty<ProfView>(); _profMain = m.main ?? ""; _profSecond = m.second ?? "";
        // Saves when change_in arrived, measured on the unscaled realtime clock.
        _profChangeIn = m.change_in; _profsAt = Time.realtimeSinceStartup;
        return true;
    }

    /// <summary>
    /// An unknown profession counts as level 1.
    /// </summary>
    int ProfLevel(string prof) { foreach (var x in _profs) if (x.id == prof) return x.level; return 1; }

    /// <summary>
    /// Formats output ×n ← inputs, for example "X ×2 ← A ×3, B ×1". The multiplier is left out when
    /// n is 1, and null inputs leave the list empty.
    /// </summary>
    string RecipeText(RecipeView r)
    {
        var parts = new List<string>();
        foreach (var i in r.inputs ?? Array.Empty<ItemStack>()) parts.Add(ItemName(i.item) + " ×" + i.n);
        string many = r.n > 1 ? " ×" + r.n : "";
        return ItemName(r.output) + many + " ← " + string.Join(", ", parts);
    }
}
}
