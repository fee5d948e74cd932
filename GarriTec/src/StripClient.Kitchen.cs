/*
 * Draws the kitchen mini-game and manages the strip's size, settings and window behaviour.
 * DrawKitchen paints the tile grid, then the live state from s.kitchen (boards, counters, pots and
 * held items), the players, a hint or log line and an end-of-raid plate. DrawKitchenOrders draws
 * the order tickets, and most drawing goes through DrawKitchenItem and Bar. ApplySize derives _px,
 * _ui and _height from the screen height, and the drawing code and window sizing read them.
 * Settings persist in PlayerPrefs under per-profile keys built by PrefKey.
 */
using System.Collections.Generic;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Draws only during the Repaint event, and draws nothing for an empty name or for a name
        /// KitchenIcon has no rows for. The scale passed is size divided by the texture width, so a
        /// 20-wide texture with size 30 gets 1.5.
        /// </summary>
        static void DrawKitchenItem(string what, float cx, float bottom, float size)
        {
            if (string.IsNullOrEmpty(what) || Event.current.type != EventType.Repaint)
            {
                return;
            }
            var (rows, colorMap) = KitchenIcon(what);
            if (rows == null)
            {
                return;
            }
            Texture2D tex = PixelArt.Refined(rows, colorMap);
            DrawSprite(tex, cx, bottom, size / tex.width);
        }

        /// <summary>
        /// Linear search that returns the first spot at (x, y), or null when the list is null or
        /// nothing matches.
        /// </summary>
        static KSpot SpotAt(KSpot[] list, int x, int y)
        {
            if (list == null)
            {
                return null;
            }
            foreach (var s in list)
            {
                if (s.x == x && s.y == y)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws a dark 55%-alpha track with corner radius half its height, then a fill over the
        /// same left edge. The fill is clamped to 0..1, so frac 0.4 on an 80-wide bar fills 32, and
        /// frac of zero or below leaves only the track.
        /// </summary>
        static void Bar(Rect r, float frac, Color fill)
        {
            GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                new Color(0, 0, 0, 0.55f), 0, r.height / 2f);
            if (frac > 0)
            {
                GUI.DrawTexture(new Rect(r.x, r.y, r.width * Mathf.Clamp01(frac), r.height),
                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, fill, 0, r.height / 2f);
            }
        }

        /// <summary>
        /// ox/oy is the grid origin, T the tile size, W the full width used to centre the text
        /// line, and gh the grid height. Layers are painted in order (floor, fixed tiles, item
        /// state, players, particles, text, end plate), so each one covers the ones before it.
        /// </summary>
        void DrawKitchen(ServerMsg s, float ox, float oy, float T, float W, float gh)
        {
            var view = s.kitchen;
            bool repaint = Event.current.type == EventType.Repaint;
            for (int y = 0; y < s.h; y++)
            {
                for (int x = 0; x < s.w; x++)
                {
                    // Tiles are stored row-major, so tile (x, y) sits at y * w + x.
                    char ch = s.tiles[y * s.w + x];
                    // Cells are half a pixel wider and taller than T, so neighbours overlap
                    // slightly instead of leaving gaps at fractional positions.
                    var cell = new Rect(ox + x * T, oy + y * T, T + 0.5f, T + 0.5f);
                    // Floor checkerboard: cells where x + y is even get the lighter shade, and
                    // every tile type is drawn on top of it.
                    Fill(cell, (x + y) % 2 == 0 ? "#e9dcc0" : "#dccbab");
                    switch (ch)
                    {
                        case '#':
                            Fill(cell, "#6a4a30");
                            Fill(new Rect(cell.x, cell.y + T * 0.45f, T, T * 0.06f), "#553a24");
                            break;
                        case 'g':
                        case 'm':
                        case 'v':
                            Fill(new Rect(cell.x + T * 0.06f, cell.y + T * 0.06f, T * 0.88f, T * 0.88f), "#9a6a3a");
                            for (int line = 0; line < 3; line++)
                            {
                                Fill(new Rect(cell.x + T * 0.06f, cell.y + T * (0.3f + 0.25f * line), T * 0.88f, T * 0.04f), "#7a4a2a");
                            }
                            // The crate's icon is looked up by the tile character itself.
                            DrawKitchenItem(ch.ToString(), cell.center.x, cell.yMax - T * 0.18f, T * 0.6f);
                            break;
                        case 'C':
                            Fill(cell, "#b8a890");
                            Fill(new Rect(cell.x, cell.y, T, T * 0.12f), "#d8cab0");
                            break;
                        case 'B':
                            Fill(cell, "#b8a890");
                            Fill(new Rect(cell.x + T * 0.12f, cell.y + T * 0.18f, T * 0.76f, T * 0.64f), "#e0c090");
                            Fill(new Rect(cell.x + T * 0.12f, cell.y + T * 0.76f, T * 0.76f, T * 0.06f), "#b08a52");
                            break;
                        case 'K':
                            {
                                Fill(cell, "#3a3a42");
                                var body = new Rect(cell.x + T * 0.12f, cell.y + T * 0.14f, T * 0.76f, T * 0.72f);
                                GUI.DrawTexture(body, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                                    PixelArt.Hex("#5a5a66"), 0, T * 0.3f);
                                GUI.DrawTexture(new Rect(body.x + T * 0.1f, body.y + T * 0.08f, body.width - T * 0.2f, body.height * 0.45f),
                                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, PixelArt.Hex("#2a2a30"), 0, T * 0.2f);
                            }
                            break;
                        case 'S':
                            {
                                Fill(cell, "#f2d04b");
                                for (int blade = 0; blade < 4; blade++)
                                {
                                    Fill(new Rect(cell.x + T * 0.25f * blade, cell.y, T * 0.125f, T * 0.3f), "#c8402a");
                                }
                                Fill(new Rect(cell.x, cell.y + T * 0.3f, T, T * 0.06f), "#8a5a2a");
                                // Sine at 3 rad/s gives a cycle of about 2.1 s, with the light
                                // above the midpoint for half of each cycle.
                                float blink = 0.5f + 0.5f * Mathf.Sin(Time.time * 3f);
                                Fill(new Rect(cell.x + T * 0.3f, cell.y + T * 0.55f, T * 0.4f, T * 0.08f),
                                    blink > 0.5f ? "#fff6c8" : "#f3efe2");
                            }
                            break;
                        case 'T':
                            Fill(new Rect(cell.x + T * 0.14f, cell.y + T * 0.12f, T * 0.72f, T * 0.8f), "#4a7a3a");
                            Fill(new Rect(cell.x + T * 0.1f, cell.y + T * 0.08f, T * 0.8f, T * 0.14f), "#35602a");
                            break;
                    }
                }
            }
            // Without kitchen state only the static grid is drawn; players and text still follow.
            if (view != null)
            {
                foreach (var b in view.boards ?? System.Array.Empty<KSpot>())
                {
                    // Boards with no item are skipped entirely, and the progress bar appears only
                    // once prog is above zero.
                    if (!string.IsNullOrEmpty(b.what))
                    {
                        var r = new Rect(ox + b.x * T, oy + b.y * T, T, T);
                        DrawKitchenItem(b.what, r.center.x, r.yMax - T * 0.22f, T * 0.6f);
                        if (b.prog > 0)
                        {
                            Bar(new Rect(r.x + T * 0.1f, r.y + T * 0.04f, T * 0.8f, T * 0.1f), b.prog,
                                new Color32(92, 200, 92, 255));
                        }
                    }
                }
                foreach (var c in view.counters ?? System.Array.Empty<KSpot>())
                {
                    var r = new Rect(ox + c.x * T, oy + c.y * T, T, T);
                    // Empty counters are passed on as well; DrawKitchenItem returns early for
                    // them.
                    DrawKitchenItem(c.what, r.center.x, r.yMax - T * 0.15f, T * 0.6f);
                }
                foreach (var p in view.pots ?? System.Array.Empty<KSpot>())
                {
                    var r = new Rect(ox + p.x * T, oy + p.y * T, T, T);
                    // Each character of the pot's cargo is one ingredient icon, laid left to right
                    // 0.22T apart from 0.28T, so the third sits at 0.72T. This path calls
                    // DrawSprite directly, so it does its own repaint check, and its scale uses a
                    // fixed divisor instead of the texture width.
                    string cargo = p.what ?? "";
                    for (int i = 0; i < cargo.Length; i++)
                    {
                        char it = cargo[i];
                        var (rows, colorMap) = KitchenIcon(it.ToString());
                        if (rows != null && repaint)
                        {
                            DrawSprite(PixelArt.Refined(rows, colorMap),
                                r.x + T * (0.28f + 0.22f * i), r.y + T * 0.5f, T * 0.24f / 18f);
                        }
                    }
                    var gauge = new Rect(r.x + T * 0.1f, r.yMax - T * 0.16f, T * 0.8f, T * 0.1f);
                    // Any state other than these three shows only the cargo.
                    switch (p.state)
                    {
                        case "cook":
                            Bar(gauge, p.prog, new Color32(240, 150, 40, 255));
                            // Adding p.x offsets the rising speck's phase, so pots in different
                            // columns don't move in step.
                            float wobble = Mathf.Repeat(Time.time * 1.5f + p.x, 1f);
                            Fill(new Rect(r.x + T * (0.35f + 0.2f * Mathf.Sin(p.x + Time.time)), r.y + T * (0.4f - 0.3f * wobble), T * 0.08f, T * 0.08f), "#f3efe2");
                            break;
                        case "done":
                            // Below 0.35 the gauge turns red, and the "!" badge shows for 60% of
                            // each one-third-second cycle; otherwise the gauge is green with a
                            // steady check mark.
                            bool burning = p.prog < 0.35f;
                            Bar(gauge, p.prog, burning
                                ? new Color32(224, 67, 58, 255)
                                : new Color32(92, 200, 92, 255));
                            if (!burning || Mathf.Repeat(Time.time * 3f, 1f) < 0.6f)
                            {
                                Pill(burning ? "!" : "✓", r.center.x, r.y - T * 0.35f,
                                    burning ? new Color32(224, 67, 58, 240) : new Color32(46, 125, 79, 240), _small, TextAnchor.UpperCenter);
                            }
                            break;
                        case "burnt":
                            // Three grey puffs a third of a cycle apart rise half a tile and fade
                            // out as they climb.
                            for (int rising = 0; rising < 3; rising++)
                            {
                                float cycle = Mathf.Repeat(Time.time * 0.7f + rising * 0.33f, 1f);
                                GUI.DrawTexture(new Rect(r.x + T * (0.3f + 0.15f * rising), r.y - T * 0.5f * cycle, T * 0.25f, T * 0.25f),
                                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                                    new Color(0.25f, 0.25f, 0.25f, 0.6f * (1 - cycle)), 0, T * 0.12f);
                            }
                            break;
                    }
                }
            }
            foreach (var pl in s.rp ?? System.Array.Empty<RaidPlayerView>())
            {
                // Uses the smoothed position from _raidShown when there is one, otherwise the
                // server position; WalkBob gets both so it can tell whether the player is moving.
                Vector2 drawn = _raidShown.TryGetValue(pl.id, out var gp) ? gp : new Vector2(pl.x, pl.y);
                float px = ox + drawn.x * T;
                float bob = WalkBob(drawn, new Vector2(pl.x, pl.y), T, pl.id);
                float py = oy + drawn.y * T + T * 0.45f - bob;
                // The sprite is mirrored when the player faces left (dir < 0).
                var rect = DrawSprite(HeroArt.Get(pl.body, pl.hair, HeroFrame(GlideKey(0, pl.id), pl.id), Blink(pl.id)), px, py, RaidHeroPx(T), pl.dir < 0);
                string tool = null;
                if (view?.hands != null)
                {
                    // If several hand entries share the player's id, the last one wins.
                    foreach (var h in view.hands)
                    {
                        if (h.id == pl.id)
                        {
                            tool = h.what;
                        }
                    }
                }
                if (tool != null)
                {
                    // The held item is drawn 0.22T toward the side the player faces.
                    DrawKitchenItem(tool, px + (pl.dir < 0 ? -1f : 1f) * T * 0.22f, py - T * 0.25f, T * 0.5f);
                }
                // The local player's name tag is blue and everyone else's is dark.
                var bg = pl.id == _me ? new Color32(47, 111, 196, 230) : new Color32(20, 24, 30, 210);
                Pill(pl.name, px, rect.y - 16 * _ui, bg, _small, TextAnchor.UpperCenter);
            }
            DrawParticles(ox, oy, T);
            // The text line starts 8 UI units below the grid.
            float y0 = oy + gh + 8 * _ui;
            string carry = null;
            if (view?.hands != null)
            {
                foreach (var h in view.hands)
                {
                    if (h.id == _me)
                    {
                        carry = h.what;
                    }
                }
            }
            // The newest log entry replaces the controls hint for 6 seconds after its Item3
            // timestamp.
            if (_log.Count > 0 && Time.time - _log[_log.Count - 1].Item3 < 6f)
            {
                Pill(_log[_log.Count - 1].Item1, W / 2f, y0, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
            }
            else
            {
                // The hint is prefixed with the item this player is carrying, when there is one.
                Pill((carry != null ? L("В руках: {0} · ", KitchenItemName(carry)) : "")
                     + L("WASD — ход · Пробел — взять или положить (к чему повернулся) · доска режет, пока рядом стоит повар · передать — через стойку · Esc — свернуть"),
                    W / 2f, y0, new Color32(0, 0, 0, 0), _small, TextAnchor.UpperCenter);
            }
            if (_raidEndText != null)
            {
                // The plate is centred over the grid, taking 70% of its width and 30% of its
                // height.
                var plate = new Rect(ox + s.w * T * 0.15f, oy + gh * 0.35f, s.w * T * 0.7f, gh * 0.3f);
                GUI.DrawTexture(plate, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                    _raidWin ? new Color32(46, 125, 79, 240) : new Color32(120, 30, 30, 240), 0, 12 * _ui);
                // A win adds a headline line above the end text, and the button below the plate
                // calls FinishRaid.
                GUI.Label(plate, (_raidWin ? L("ПОБЕДА!") + "\n" : "") + _raidEndText,
                    S("raid-big", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(22 * _ui), wordWrap = true }));
                Button(L("Закрыть · Esc"), plate.center.x, plate.yMax + 6 * _ui, new Color32(20, 24, 30, 230), FinishRaid, TextAnchor.UpperCenter);
            }
        }

        /// <summary>
        /// Draws the order status pill and then one ticket card per order, left to right, in the
        /// band at the top.
        /// </summary>
        private void DrawKitchenOrders(ServerMsg s, float ox, float gw, float y)
        {
            var view = s.kitchen;
            if (view == null)
            {
                return;
            }
            // The boss warning turns the pill red and appends the inspector notice.
            bool inspector = s.boss != null && s.boss.warn;
            Pill(L("Заказы {0}/{1} · ушли голодными {2}/{3}", view.served, view.quota, view.missed, view.misses_max) + (inspector ? L(" · ревизор!") : ""), ox, y + 30 * _ui,
                inspector ? new Color32(150, 40, 40, 235) : new Color32(120, 84, 40, 230), _small, TextAnchor.UpperLeft);
            var orders = view.orders ?? System.Array.Empty<KOrder>();
            const float CW = 104;
            const float CH = 46;
            const float GAP = 6;
            float x0 = ox + 270 * _ui;
            var nameStyle = S("ticket-name", () => new GUIStyle(_small)
            {
                alignment = TextAnchor.UpperCenter,
                clipping = TextClipping.Clip,
                normal = { textColor = new Color(0.2f, 0.15f, 0.1f) }
            });
            for (int i = 0; i < orders.Length; i++)
            {
                var o = orders[i];
                // Cards are 104×46 UI units with 6-unit gaps, starting 270 units right of ox.
                var card = new Rect(x0 + i * (CW * _ui + GAP * _ui), 6 * _ui, CW * _ui, CH * _ui);
                // Stops at the first card that would cross 330 units short of the right edge, so
                // orders beyond that point are not drawn.
                if (card.xMax > ox + gw - 330 * _ui)
                {
                    break;
                }
                // left is the remaining fraction; a zero total counts as 0, which also makes the
                // card angry. For example, left 3 of total 10 gives 0.3, which draws an amber bar.
                float left = o.total > 0 ? o.left / o.total : 0f;
                bool angry = left < 0.25f;
                // Angry cards flash pink for half of each 0.4 s cycle.
                GUI.DrawTexture(card, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, angry && Mathf.Repeat(Time.time * 2.5f, 1f) < 0.5f ? new Color32(255, 214, 200, 255) : new Color32(250, 243, 225, 255), 0, 6 * _ui);
                DrawKitchenItem("d" + o.dish, card.x + 18 * _ui, card.y + 34 * _ui, 26f * _ui);
                // The name and recipe use the dish index clamped to the tables, while the icon
                // above uses the raw o.dish.
                int dn = Mathf.Clamp(o.dish, 0, DishNames.Length - 1);
                GUI.Label(new Rect(card.x + 32 * _ui, card.y + 2 * _ui, CW * _ui - 34 * _ui, 16 * _ui),
                    L(DishNames[dn]), nameStyle);
                // Each recipe character is drawn as a 16-unit ingredient chip, spaced 20 units
                // apart.
                for (int chip = 0; chip < DishRecipes[dn].Length; chip++)
                {
                    DrawKitchenItem(DishRecipes[dn][chip].ToString(),
                        card.x + (44f + 20f * chip) * _ui, card.y + 36 * _ui, 16f * _ui);
                }
                // Bar colour: green above 0.5, red below 0.25, amber in between.
                Bar(new Rect(card.x + 6 * _ui, card.yMax - 9 * _ui, CW * _ui - 12 * _ui, 5 * _ui), left,
                    left > 0.5f ? new Color32(92, 200, 92, 255)
                                : (angry ? new Color32(224, 67, 58, 255) : new Color32(240, 180, 40, 255)));
            }
        }

        const float MenuBaseH = 480;

        /// <summary>
        /// The smaller of 480 UI units and 60% of the screen minus the strip. For example, on a
        /// 1080 screen with _ui 2 and _height 120 that is min(960, 648 − 120) = 528.
        /// </summary>
        int MenuHeight =>
            Mathf.Min(Mathf.RoundToInt(MenuBaseH * _ui),
                Mathf.RoundToInt(ScreenHeightPx() * 0.6f) - _height);

        /// <summary>
        /// The window holds the strip plus room for the menu.
        /// </summary>
        int StripWindowHeight => _height + MenuHeight;

        /// <summary>
        /// Keys are per profile, for example "tt.size." followed by the profile name.
        /// </summary>
        string PrefKey(string name) => "tt." + name + "." + _profile;

        string AutostartName => _profile == "default" ? "GarriTec" : "GarriTec-" + _profile;

        /// <summary>
        /// Asked of the OS once and then cached; SetAutostart keeps the cache in step.
        /// </summary>
        bool Autostart => _autostartCached ??= StripWindow.IsAutostart(AutostartName);

        /// <summary>
        /// Only acts in the native build and when the executable path is known; otherwise both the
        /// OS entry and the cache stay unchanged.
        /// </summary>
        void SetAutostart(bool on)
        {
            if (!StripWindow.IsNative)
            {
                return;
            }
            string exe = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "";
            if (string.IsNullOrEmpty(exe))
            {
                return;
            }
            // The path is quoted, and non-default profiles add -profile so autostart launches the
            // same profile.
            string cmd = "\"" + exe + "\"" + (_profile == "default" ? "" : " -profile " + _profile);
            StripWindow.SetAutostart(AutostartName, cmd, on);
            _autostartCached = on;
        }

        /// <summary>Global master mute.</summary>
        void ToggleSound()
        {
            // The mute sets the global listener volume, independent of the separate sfx and music
            // volumes, and is saved at once.
            _soundOff = !_soundOff;
            AudioListener.volume = _soundOff ? 0f : 1f;
            SaveSettings();
        }

        void LoadSettings()
        {
            // The stored size is clamped to 0..2, so an out-of-range value maps to the nearest
            // size.
            _size = (StripSize)Mathf.Clamp(PlayerPrefs.GetInt(PrefKey("size"), (int)StripSize.Medium), 0, 2);
            _fadeNearCursor = PlayerPrefs.GetInt(PrefKey("fade"), 1) == 1;
            _appBarMode = PlayerPrefs.GetInt(PrefKey("appbar"), 0) == 1;
            _notify = PlayerPrefs.GetInt(PrefKey("notify"), 1) == 1;
            s_calm = PlayerPrefs.GetInt(PrefKey("calm"), 0) == 1;
            _sfxVolume = PlayerPrefs.GetFloat(PrefKey("sfx"), 0.6f);
            _hideFullscreen = PlayerPrefs.GetInt(PrefKey("hidefs"), 1) == 1;
            _musicVolume = PlayerPrefs.GetFloat(PrefKey("music"), 0.25f);
            _soundOff = PlayerPrefs.GetInt(PrefKey("soundoff"), 0) == 1;
            _hideKey = PlayerPrefs.GetInt(PrefKey("hidekey"), 0);
            // A language given on the command line takes precedence over the saved one, which in
            // turn falls back to the system default.
            Loc.Set(_langArg ?? PlayerPrefs.GetString(PrefKey("lang"), Loc.SystemDefault()));
            // A server from the command line overrides the saved one; a saved value is used only
            // if ValidServer accepts it.
            if (!_serverFromArgs)
            {
                string saved = PlayerPrefs.GetString(PrefKey("server"), "");
                if (ValidServer(saved))
                {
                    _server = saved;
                }
            }
            // The draft starts as a copy of the active server for the settings field.
            _serverDraft = _server;
        }

        void SaveSettings()
        {
            PlayerPrefs.SetInt(PrefKey("size"), (int)_size);
            PlayerPrefs.SetInt(PrefKey("fade"), _fadeNearCursor ? 1 : 0);
            PlayerPrefs.SetInt(PrefKey("appbar"), _appBarMode ? 1 : 0);
            PlayerPrefs.SetInt(PrefKey("notify"), _notify ? 1 : 0);
            PlayerPrefs.SetInt(PrefKey("calm"), s_calm ? 1 : 0);
            PlayerPrefs.SetFloat(PrefKey("sfx"), _sfxVolume);
            PlayerPrefs.SetInt(PrefKey("hidefs"), _hideFullscreen ? 1 : 0);
            PlayerPrefs.SetFloat(PrefKey("music"), _musicVolume);
            PlayerPrefs.SetInt(PrefKey("soundoff"), _soundOff ? 1 : 0);
            PlayerPrefs.SetInt(PrefKey("hidekey"), _hideKey);
            PlayerPrefs.SetString(PrefKey("lang"), Loc.Lang);
            if (!_serverFromArgs)
            {
                // The default server is written as an empty entry, and a server from arguments
                // leaves the stored entry untouched.
                PlayerPrefs.SetString(PrefKey("server"), _server == DefaultServer ? "" : _server);
            }
            PlayerPrefs.Save();
        }

        /// <summary>Physical screen height: the native value when running natively.</summary>
        static int ScreenHeightPx()
        {
            int native = StripWindow.ScreenHeight();
            // Falls back to Unity's resolution when the native call returns zero or less.
            return native > 0 ? native : Screen.currentResolution.height;
        }

        /// <summary>Re-fit the strip when the display setup changed under us — another monitor, a
        /// taskbar that re-docked, or the cursor crossing to a monitor of a different height.</summary>
        void CheckDisplayChanged()
        {
            int h = ScreenHeightPx();
            var wa = StripWindow.WorkArea();
            int bottom = wa.y + wa.height;
            // The first call only records the values, since the known height starts at zero. The
            // work-area bottom is ignored in app-bar mode, because our own reservation moves it.
            bool changed = _knownScreenH > 0 && (h != _knownScreenH || (!_appBarMode && bottom != _knownWorkBottom));
            _knownScreenH = h;
            _knownWorkBottom = bottom;
            if (!changed)
            {
                return;
            }
            if (_appBarMode)
            {
                // Release, resize, re-reserve: the old reservation is dropped before the new size
                // is measured.
                StripWindow.SetAppBar(false, 0); // return our reservation first, on the old screen
            }
            ApplySize(resizeWindow: true);
            if (_appBarMode && !StripWindow.UserHidden)
            {
                StripWindow.SetAppBar(true, _height);
            }
        }

        void ApplySize(bool resizeWindow)
        {
            // Rows of art that fit the screen height: Compact 360, Medium 270, Large 200. On a
            // 1080 screen, _px is 3, 4 or 5 (5.4 rounded), and _ui is _px / 4.
            float artRows = _size == StripSize.Compact ? 360 : _size == StripSize.Large ? 200 : 270;
            _px = Mathf.Max(2, Mathf.RoundToInt(ScreenHeightPx() / artRows));
            _ui = _px / 4f;
            _height = Mathf.RoundToInt(StripArtRows * _px);
            _label = null; // rebuild the cached GUIStyle at the new size
            if (resizeWindow && _appBarMode && !StripWindow.UserHidden)
            {
                StripWindow.SetAppBar(true, _height); // re-reserve at the new size
            }
            if (resizeWindow)
            {
                // An expanded raid window keeps its size here.
                if (!InRaid || !_raidExpanded) // expanded raid keeps its full-width size
                {
                    ResizeWindow(StripWindowHeight);
                }
            }
        }

        void SetAppBarMode(bool on)
        {
            _appBarMode = on;
            SaveSettings();
            // The app bar is reserved only when the strip isn't hidden by the user, and the window
            // is then re-attached at its row.
            StripWindow.SetAppBar(on && !StripWindow.UserHidden, _height);
            StripWindow.Attach(_windowHeight, _row * _height);
        }

        void SetSize(StripSize size)
        {
            // Choosing the current size does nothing and doesn't save.
            if (size == _size)
            {
                return;
            }
            _size = size;
            SaveSettings();
            ApplySize(resizeWindow: true);
        }

        void SetFadeNearCursor(bool on)
        {
            _fadeNearCursor = on;
            SaveSettings();
        }

        void SetMenu(bool open)
        {
            // This runs even when the menu state is unchanged.
            _popOpen = false; // never two expanding groups at once
            if (_menuOpen == open)
            {
                return;
            }
            _menuOpen = open;
            if (!open)
            {
                _panel = Panel.Main; // reopen on the menu's top page
            }
            if (open)
            {
                CloseHouse(); // one expanding group at a time
                StripWindow.Focus(); // menu clicks land on the first press
            }
            else if (!InRaid || !_raidExpanded)
            {
                StripWindow.GiveBackFocus(); // back to you (an expanded raid keeps it — clicked deliberately)
            }
        }

        void UpdateFade(Vector2 cursor, bool interactive)
        {
            // Over the strip is measured from the cursor, not Unity's input: clicking can hand it a
            // stale mouse position that still has the strip hovered long after the cursor left.
            bool over = cursor.x >= 0 && cursor.x <= Screen.width
                        && cursor.y >= Screen.height - _height && cursor.y <= Screen.height;
            _cursorOverStrip = over;
            bool want = _fadeNearCursor && over && !interactive && !_menuOpen && !(InRaid && _raidExpanded);
            // The alpha moves toward FadedAlpha or 1 by one full range per 0.25 s of unscaled
            // time, about 0.067 per frame at 60 fps.
            _fade = Mathf.MoveTowards(_fade, want ? FadedAlpha : 1f, Time.unscaledDeltaTime / 0.25f);
        }

        static Rect PropSprite(string[] rows, Dictionary<char, string> pal, float cx, float bottom, int fp, bool flip = false)
        {
            // Scale is fp / 3 per art pixel.
            return DrawSprite(PixelArt.Refined(rows, pal), cx, bottom, fp / 3f, flip);
        }

        /// <summary>
        /// Draws three round puffs offset by a third of a cycle and lasting 2 s each. Each grows
        /// from 2fp to 5fp across, rises 14fp, sways sideways and fades out; seed shifts both the
        /// phase and the sway.
        /// </summary>
        static void Puffs(float cx, float top, int fp, float seed, float alpha = 0.55f)
        {
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }
            for (int puff = 0; puff < 3; puff++)
            {
                float phase = Mathf.Repeat(Time.time * 0.5f + seed + puff / 3f, 1f);
                float size = fp * (2f + 3f * phase);
                GUI.DrawTexture(new Rect(cx + Mathf.Sin(phase * 5f + seed) * fp * 2f - size / 2f, top - phase * fp * 14f - size / 2f, size, size),
                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                    new Color(0.85f, 0.85f, 0.88f, alpha * (1 - phase)), 0, size / 2f);
            }
        }
    }
}
