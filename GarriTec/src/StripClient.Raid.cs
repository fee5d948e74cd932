/*
 * Drives the raid view of the strip client: per-frame gliding, keyboard input, the strip's raid
 * buttons and the board drawing. UpdateRaid eases the shown positions of players and slimes
 * (_raidShown, _slimeShown) toward the latest _raidState, and DrawRaid reads them back, falling
 * back to raw server cells. DrawRaid also sets _raidPanel, which the floor banner and perk cards
 * use for placement. Clickable areas are not handled inline: Button and DrawPerkCards add hit
 * rectangles and callbacks to _buttons on Repaint. Input goes out only as changes: RaidKeys and
 * ReleaseKeys track held keys and send a direction, bomb or item use when the state actually
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        void UpdateRaid()
        {
            // A positive _raidEndUntil means an end timer is armed; FinishRaid resets it to 0, so
            // the raid closes itself once, when that time passes.
            if (_raidEndUntil > 0f && Time.time > _raidEndUntil) FinishRaid();
            UpdateCave(Time.deltaTime);
            if (_raidState?.rp == null) return;
            // Glide speed depends on the mode, e.g. "cave" glides at 7.7 and any mode not listed,
            // such as "bomber", at 6.
            float speed = _raidState.mode == "cave" ? 7.7f
                        : _raidState.mode == "night" || _raidState.mode == "kitchen" ? 6.7f
                        : _raidState.mode == "manor" ? 6.25f
                        : _raidState.mode == "treasure" ? 7.1f
                        : 6f;
            foreach (var rp in _raidState.rp)
                _raidShown[rp.id] = GlideTo(GlideKey(0, rp.id), new Vector2(rp.x, rp.y), speed, 1.6f);
            foreach (var s in _raidState.slimes ?? Array.Empty<RSlime>())
                _slimeShown[s.id] = GlideTo(GlideKey(3, s.id), new Vector2(s.x, s.y), 2f, 1.6f);
        }

        void DrawFloorBanner()
        {
            var st = _raidState;
            if (st == null) return;
            // The taken-perks pill shows whenever any perk was taken, even outside the floor
            // pause.
            if (_perksTaken.Length > 0)
                Pill(L("Перки: {0}", string.Join(" · ", _perksTaken)), _raidPanel.x + 14 * _ui, _raidPanel.y + 44 * _ui, new Color32(70, 60, 130, 220), _small);
            // While there are offers and the floor pause is running, the cards replace the banner
            // entirely.
            if (_perkOffers.Length > 0 && st.pause > 0f) { DrawPerkCards(st); return; }   // their own view below
            if (st.pause <= 0f || st.floors <= 0) return;
            // floor is zero-based: with floors = 5, floor 4 gives 5 >= 5 and the last-floor text,
            // while floor 1 reads "floor 2 of 5".
            string text = st.floor + 1 >= st.floors ? (st.mode == "bomber" ? L("Последний этаж — голем!") : L("Последний этаж!"))
                                                    : L("Этаж {0} из {1}", st.floor + 1, st.floors);
            var big = S("raid-floor", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(30 * _ui), alignment = TextAnchor.MiddleCenter });
            var rect = new Rect(_raidPanel.center.x - 220 * _ui, _raidPanel.center.y - 36 * _ui, 440 * _ui, 72 * _ui);
            // Alpha fades in the last two thirds of a second of the pause: pause 0.4 gives t =
            // 0.6, and any pause of 0.67 or more is fully opaque.
            float t = Mathf.Clamp01(st.pause * 1.5f);
            GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(0.09f, 0.12f, 0.20f, 0.90f * t), 0, 14 * _ui);
            GUI.color = new Color(1, 1, 1, t);
            GUI.Label(rect, text, big);
            GUI.color = Color.white;
        }

        /// <summary>Perk cards, picked by mouse or 1/2/3.</summary>
        void DrawPerkCards(ServerMsg st)
        {
            var c = _raidPanel.center;
            float w = 210 * _ui, h = 130 * _ui, gap = 14 * _ui;
            // Row width is cards plus the gaps between them: three offers give 3*210 + 2*14 = 658,
            // times _ui.
            float total = _perkOffers.Length * w + (_perkOffers.Length - 1) * gap;
            var titleRect = new Rect(c.x - total / 2 - 20 * _ui, c.y - h / 2 - 56 * _ui, total + 40 * _ui, h + 90 * _ui);
            GUI.DrawTexture(titleRect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(0.09f, 0.12f, 0.20f, 0.93f), 0, 14 * _ui);
            bool last = st.floor + 1 >= st.floors;
            var head = S("perk-head", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(20 * _ui), alignment = TextAnchor.MiddleCenter });
            // The countdown rounds up, so 0.2 seconds left still shows "1 s".
            GUI.Label(new Rect(titleRect.x, titleRect.y + 8 * _ui, titleRect.width, 28 * _ui),
                (last ? L("Последний этаж!") : L("Этаж {0} из {1}", st.floor + 1, st.floors)) + " · " + L("выбери перк · {0} с", Mathf.CeilToInt(st.pause)), head);
            var name = S("perk-name", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(16 * _ui), alignment = TextAnchor.UpperCenter, wordWrap = true });
            var about = S("perk-about", () => new GUIStyle(_small) { alignment = TextAnchor.UpperCenter, wordWrap = true });
            for (int i = 0; i < _perkOffers.Length; i++)
            {
                var p = _perkOffers[i];
                // Cards start at the left edge of the centred row and step by width plus gap.
                var r = new Rect(c.x - total / 2 + i * (w + gap), titleRect.y + 44 * _ui, w, h);
                bool hover = r.Contains(Event.current.mousePosition);
                bool prof = !string.IsNullOrEmpty(p.prof);
                GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                    hover ? new Color32(214, 170, 40, 255) : prof ? new Color32(110, 62, 140, 255) : new Color32(58, 70, 110, 255), 0, 10 * _ui);
                if (prof) GUI.Label(new Rect(r.x, r.y - 18 * _ui, r.width, 18 * _ui), L("★ ремесло: {0} · на всю группу", p.prof), about);
                GUI.Label(new Rect(r.x + 8 * _ui, r.y + 10 * _ui, r.width - 16 * _ui, 26 * _ui), p.pname, name);
                GUI.Label(new Rect(r.x + 10 * _ui, r.y + 40 * _ui, r.width - 20 * _ui, r.height - 64 * _ui), p.pabout, about);
                GUI.Label(new Rect(r.x, r.yMax - 24 * _ui, r.width, 20 * _ui), $"[{i + 1}]", about);
                // A copy of i is needed because the lambda would otherwise capture the shared loop
                // variable and see its final value, _perkOffers.Length, when clicked.
                int pick = i;
                // IMGUI runs this method for several events per frame; registering only on Repaint
                // adds each card once per frame.
                if (Event.current.type == EventType.Repaint)
                    _buttons.Add((r, () => PickPerk(pick)));
            }
        }

        void FinishRaid()
        {
            // Clears every piece of raid state, including pending glides, so the next raid starts
            // without leftover positions or offers.
            _raidEndUntil = 0f; _raidEndText = null; _raidState = null; _raidShown.Clear(); _slimeShown.Clear(); _glides.Clear();
            _perkOffers = Array.Empty<PerkView>(); _perksTaken = Array.Empty<string>();
            ForgetCave();
            ReleaseKeys();
            SetRaidExpanded(false);
        }

        void SetRaidExpanded(bool on, bool focus = true)
        {
            _raidExpanded = on;
            _menuOpen = false;
            if (!on) ReleaseKeys();   // collapsed mid-hold = key-up that never came
            ResizeWindow(on ? RaidHeight : StripWindowHeight);
            // Focus is taken only when expanding with focus requested; collapsing, or expanding
            // with focus false, hands focus back.
            if (on && focus) StripWindow.Focus(); else StripWindow.GiveBackFocus();
        }

        // Alt-tab mid-hold swallows the key-up - forget everything.
        void OnApplicationFocus(bool focused) { if (!focused) ReleaseKeys(); }

        void ReleaseKeys()
        {
            _heldDirs.Clear();
            _usesHeld.Clear();
            _spaceHeld = false;
            // The stop message is sent only when a non-zero direction was last sent, so repeated
            // releases don't flood the server.
            if (_sentInput != Vector2Int.zero && InRaid) Send(Cmd.RaidInput(0, 0));
            _sentInput = Vector2Int.zero;
        }

        /// <summary>
        /// Screen coordinates: y grows downward, so up is -1. Any other key maps to zero, which
        /// RaidKeys uses to tell direction keys apart.
        /// </summary>
        static Vector2Int DirOf(KeyCode k) => k switch
        {
            KeyCode.W or KeyCode.UpArrow => new Vector2Int(0, -1),
            KeyCode.S or KeyCode.DownArrow => new Vector2Int(0, 1),
            KeyCode.A or KeyCode.LeftArrow => new Vector2Int(-1, 0),
            KeyCode.D or KeyCode.RightArrow => new Vector2Int(1, 0),
            _ => Vector2Int.zero,
        };

        void RaidKeys(Event e)
        {
            if (e.type == EventType.KeyDown)
            {
                // Escape closes a finished raid for good but only collapses one that is still
                // running.
                if (e.keyCode == KeyCode.Escape) { if (_raidEndText != null) FinishRaid(); else SetRaidExpanded(false); e.Use(); return; }
                // Perk picks take priority over item keys 1-3 while offers exist: Alpha1..Alpha3
                // map to indices 0..2. Alpha4 still uses an item.
                if (_perkOffers.Length > 0 && (e.keyCode == KeyCode.Alpha1 || e.keyCode == KeyCode.Alpha2 || e.keyCode == KeyCode.Alpha3))
                { PickPerk(e.keyCode - KeyCode.Alpha1); e.Use(); return; }
                // Key 1 uses stew if any is held, otherwise pie; key 4 is a scarecrow in "night"
                // mode and a helmet elsewhere.
                string use = e.keyCode == KeyCode.Alpha1 ? (Have("stew") > 0 ? "stew" : "pie")
                           : e.keyCode == KeyCode.Alpha2 ? "ladder"
                           : e.keyCode == KeyCode.Alpha3 ? "booster"
                           : e.keyCode == KeyCode.Alpha4 ? (_raidState?.mode == "night" ? "scarecrow" : "helmet")
                           : null;
                if (use != null)
                {
                    // Add only succeeds for a key not already held, so auto-repeated KeyDown
                    // events send a single use until the key is released.
                    if (_usesHeld.Add(e.keyCode)) Send(Cmd.RaidUse(use));
                    e.Use(); return;
                }

                // _spaceHeld likewise turns a held Space into one bomb per press.
                if (e.keyCode == KeyCode.Space) { if (!_spaceHeld) Send(Cmd.RaidBomb()); _spaceHeld = true; e.Use(); }
                else if (DirOf(e.keyCode) != Vector2Int.zero)
                {
                    // Removing then re-adding moves the key to the end of the list, so the most
                    // recently pressed direction wins.
                    _heldDirs.Remove(e.keyCode);
                    _heldDirs.Add(e.keyCode);
                    e.Use();
                }
            }
            else if (e.type == EventType.KeyUp)
            {
                if (e.keyCode == KeyCode.Space) _spaceHeld = false;
                // Releases clear the key from every set, whichever kind it was.
                _usesHeld.Remove(e.keyCode);
                _heldDirs.Remove(e.keyCode);
            }

            // With W held and then D pressed, the last entry is D → (1,0); releasing D falls back
            // to W → (0,-1); releasing both gives zero.
            var want = _heldDirs.Count > 0 ? DirOf(_heldDirs[^1]) : Vector2Int.zero;
            // Runs after every event type, but only a changed direction is sent.
            if (want != _sentInput) { Send(Cmd.RaidInput(want.x, want.y)); _sentInput = want; }
        }

        Rect Button(string text, float x, float y, Color bg, Action act, TextAnchor anchor = TextAnchor.UpperLeft)
        {
            var r = Pill(text, x, y, bg, _small, anchor);
            // Only registered on Repaint, matching the other IMGUI buttons, so each button has one
            // hit rectangle per frame.
            if (Event.current.type == EventType.Repaint) _buttons.Add((r, act));
            return r;
        }

        /// <summary>
        /// Lays out the raid buttons left to right from x and returns the right edge of the last
        /// one drawn.
        /// </summary>
        float DrawRaidStripButtons(float x, float y)
        {
            var action = new Color32(194, 110, 22, 235);
            var quiet = new Color32(20, 24, 30, 200);
            float gap = 6 * _ui;

            // A running but collapsed raid shows just the expand button; lobby and invite buttons
            // are skipped.
            if (InRaid && !_raidExpanded)
            {
                var r = Button(L("В рейде · развернуть"), x, y, action, () => SetRaidExpanded(true));
                return r.xMax;
            }
            if (_lobby != null)
            {
                var names = _lobby.names ?? Array.Empty<string>();
                x = Pill(_lobby.matched ? L("Ищем группу: {0} · {1} ({2}/4)", _lobby.info, string.Join(", ", names), names.Length) : L("Лобби: {0} · {1} ({2}/4)", _lobby.info, string.Join(", ", names), names.Length), x, y, quiet, _small).xMax + gap;
                // A matched group can always start; the label drops "now" once four names are
                // present, the size shown as "/4".
                if (_lobby.matched) { var b = Button(names.Length >= 4 ? L("Начать (3 камня)") : L("Начать сейчас (3 камня)"), x, y, action, () => { WantRaid(); Send(Cmd.RaidStart()); }); x = b.xMax + gap; }
                else if (_lobby.host_id == _me)
                {
                    var b = Button(L("Позвать"), x, y, new Color32(40, 110, 130, 235), OpenRaidPanel);
                    x = b.xMax + gap;
                    b = Button(L("Старт (3 камня)"), x, y, action, () => { WantRaid(); Send(Cmd.RaidStart()); });
                    x = b.xMax + gap;
                }
                var leave = Button(L("Выйти"), x, y, quiet, () => Send(Cmd.RaidLeave()));
                return leave.xMax;
            }
            // An invite shows only until _inviteUntil; the × button drops it early.
            if (_invite != null && Time.time < _inviteUntil)
            {
                var b = Button(L("{0} зовёт в рейд · Присоединиться", _invite.host_name), x, y, action, () => { WantRaid(); Send(Cmd.RaidJoin(_invite.raid)); });
                x = b.xMax + gap;
                var dismiss = Button("×", x, y, quiet, () => _invite = null);
                return dismiss.xMax;
            }
            // With nothing drawn the result is x minus one gap, so adding the usual gap gives back
            // the starting x.
            return x - gap;
        }

        /// <summary>
        /// Expects _raidState to be set, since st is used without a null check.
        /// </summary>
        void DrawRaid()
        {
            var st = _raidState;
            float sw = Screen.width, sh = Screen.height;
            float barH = 56 * _ui;
            // Tiles are square and sized to fit both axes. For 1280x720, _ui = 1 and a 15x13
            // board: (1280-48)/15 = 82.1 and (720-56-34-20)/13 = 46.9, so tile = 46.
            float tile = Mathf.Floor(Mathf.Min((sw - 48 * _ui) / st.w, (sh - barH - 34 * _ui - 20 * _ui) / st.h));
            float w = tile * st.w, h = tile * st.h;
            float left = Mathf.Round((sw - w) / 2f);
            float top = Mathf.Round(barH + 10 * _ui);
            // The panel extends 14*_ui past the board on each side and spans almost the full
            // screen height.
            _raidPanel = new Rect(left - 14 * _ui, 4 * _ui, w + 28 * _ui, sh - 8 * _ui);
            GUI.DrawTexture(_raidPanel, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color32(15, 23, 15, 245), 0, 10 * _ui);
            DrawRaidHud(st, left, w);
            // Only the board shakes - the HUD stays put.
            var shake = ShakeOffset(tile);
            left += shake.x;
            top += shake.y;

            // These modes have their own renderers and return here; only the remaining modes use
            // the grid code below.
            if (st.mode == "treasure") { DrawTreasure(st, left, top, tile, sw, h); return; }
            if (st.mode == "cave") { DrawCave(st, left, top, tile, sw, h); return; }
            if (st.mode == "night") { DrawNight(st, left, top, tile, sw, h); return; }
            if (st.mode == "manor") { DrawManor(st, left, top, tile, sw, h); return; }
            if (st.mode == "kitchen") { DrawKitchen(st, left, top, tile, sw, h); return; }

            for (int y = 0; y < st.h; y++)
                for (int x = 0; x < st.w; x++)
                {
                    // Tiles are one row-major string: cell (x, y) is at index y*w + x.
                    char c = st.tiles[y * st.w + x];
                    var cell = new Rect(left + x * tile, top + y * tile, tile, tile);
                    Fill(cell, RaidFloor(x, y));
                    if (c == '#')
                    {
                        GUI.DrawTexture(cell, RaidArt.Tile("wall", CellHash(x, y)));
                    }
                    else if (c == '+')
                    {
                        GUI.DrawTexture(cell, RaidArt.Tile("crate", CellHash(x, y)));
                    }
                    else if (c == 'f')
                    {
                        DrawSprite(PixelArt.Refined(FireSprite, FirePal), cell.center.x, cell.yMax - tile * 0.2f, tile / 30f);
                    }
                    else if (c == 'b')
                    {
                        DrawSprite(PixelArt.Refined(BombSprite, BombPal), cell.center.x, cell.yMax - tile * 0.2f, tile / 36f);
                    }
                    else if (c == 'D')
                    {
                        // The door counts as open only when no slimes are left; a null list counts
                        // as none.
                        bool open = (st.slimes?.Length ?? 0) == 0;
                        if (open)
                        {
                            float glow = 0.35f + 0.25f * Mathf.Sin(Time.time * 5);
                            GUI.DrawTexture(new Rect(cell.x - tile * 0.1f, cell.y - tile * 0.1f, tile * 1.2f, tile * 1.2f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1f, 0.85f, 0.3f, glow), 0, tile * 0.3f);
                        }
                        else
                        {
                            // Tinting stays in effect for the door fills below and is reset to
                            // white after them.
                            GUI.color = new Color(0.6f, 0.6f, 0.65f);  // sealed: it stays, dimmed
                        }
                        Fill(new Rect(cell.x + tile * 0.15f, cell.y + tile * 0.08f, tile * 0.70f, tile * 0.90f), "#5a3a1a");
                        Fill(new Rect(cell.x + tile * 0.22f, cell.y + tile * 0.15f, tile * 0.56f, tile * 0.83f), "#9a6a32");
                        Fill(new Rect(cell.x + tile * 0.22f, cell.y + tile * 0.5f, tile * 0.56f, tile * 0.05f), "#6a4520");
                        Fill(new Rect(cell.x + tile * 0.62f, cell.y + tile * 0.55f, tile * 0.09f, tile * 0.09f), "#ffd23f");
                        if (!open)
                        {
                            Fill(new Rect(cell.x + tile * 0.40f, cell.y + tile * 0.42f, tile * 0.20f, tile * 0.18f), "#3a3a44");
                            Fill(new Rect(cell.x + tile * 0.44f, cell.y + tile * 0.33f, tile * 0.12f, tile * 0.1f), "#3a3a44");
                        }
                        GUI.color = Color.white;
                    }
                }

            // Incoming blasts: flashing, because you're about to be somewhere you don't want to be.
            if (st.danger != null)
            {
                // Alternates every eighth of a second between two transparencies of the same red.
                bool flash = Mathf.FloorToInt(Time.time * 8f) % 2 == 0;
                foreach (var c in st.danger)
                    Fill(new Rect(left + c.x * tile, top + c.y * tile, tile, tile), flash ? "#ff3b3066" : "#ff3b3033");
            }

            // The boss: the golem artwork, big, with arms that rise on the wind-up.
            if (st.boss != null && st.boss.max > 0)
            {
                float breathe = 1f + 0.025f * Mathf.Sin(Time.time * 2.2f);
                // The boss spans about three tiles, minus 8 pixels, and breathes by ±2.5%.
                float size = (3 * tile - 8) * breathe;
                var bc = new Vector2(left + (st.boss.x + 0.5f) * tile, top + (st.boss.y + 0.5f) * tile);
                bool flash = Time.time - _bossHitAt < 0.15f;
                // Recoil starts at 0.12 on a hit and falls to 0 over 0.3 s (0.06 after 0.15 s).
                // The art widens and shortens by it while its bottom edge stays fixed.
                float recoil = Mathf.Clamp01(1f - (Time.time - _bossHitAt) / 0.3f) * 0.12f;
                var art = new Rect(bc.x - size * (1 + recoil) / 2f, bc.y - size / 2f + size * recoil, size * (1 + recoil), size * (1 - recoil));
                float arms = Mathf.Sin(Time.time * 2.2f) * tile * 0.08f;
                // During a wind-up warning the arms rise above the head and jitter; otherwise they
                // sway gently at mid-body.
                float ay = st.boss.warn ? art.y - tile * 0.55f + Mathf.Sin(Time.time * 40f) * tile * 0.05f
                                        : art.center.y - tile * 0.2f + arms;
                var arm = new Color32(82, 86, 96, 255);
                GUI.DrawTexture(new Rect(art.x - tile * 0.45f, ay, tile * 0.55f, tile * 1.1f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, arm, 0, 5 * _ui);
                GUI.DrawTexture(new Rect(art.xMax - tile * 0.10f, ay, tile * 0.55f, tile * 1.1f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, arm, 0, 5 * _ui);
                GUI.DrawTexture(art, RaidArt.Golem(), ScaleMode.StretchToFill, true, 0, flash ? new Color(1f, 1f, 0.75f) : st.boss.warn && Mathf.FloorToInt(Time.time * 8f) % 2 == 0 ? new Color(1f, 0.55f, 0.55f) : Color.white, 0, 0);
                var core = new Rect(art.center.x - tile * 0.3f, art.center.y - tile * 0.3f, tile * 0.6f, tile * 0.6f);
                GUI.DrawTexture(core, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color32(255, 106, 61, 255), 0, tile * 0.3f);
                // Picks the nearest living player by squared distance; with none alive, toward
                // stays zero and the eyes stay centred.
                Vector2 toward = Vector2.zero;
                float best = float.MaxValue;
                foreach (var rp in st.rp ?? Array.Empty<RaidPlayerView>())
                {
                    if (!rp.alive) continue;
                    var v = new Vector2(rp.x - (st.boss.x + 0.5f), rp.y - (st.boss.y + 0.5f));
                    if (v.sqrMagnitude < best) { best = v.sqrMagnitude; toward = v.normalized; }
                }
                var eyes = core.center + toward * tile * 0.14f;
                GUI.DrawTexture(new Rect(eyes.x - tile * 0.12f, eyes.y - tile * 0.12f, tile * 0.24f, tile * 0.24f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color32(255, 210, 122, 255), 0, tile * 0.12f);  // eyes
            }

            foreach (var f in st.flames ?? Array.Empty<RCell>())
            {
                var r = new Rect(left + f.x * tile, top + f.y * tile, tile, tile);
                // wob ranges 0.7 to 1.0; the inner core grows as the outer flame shrinks, and each
                // cell's phase differs by its coordinates.
                float wob = 0.85f + 0.15f * Mathf.Sin(Time.time * 30f + f.x * 1.7f + f.y * 2.3f);
                float ov = tile * wob, iv = tile * 0.45f * (2f - wob);
                Fill(new Rect(r.center.x - ov / 2, r.center.y - ov / 2, ov, ov), "#ff5a1a");
                Fill(new Rect(r.center.x - ov * 0.38f, r.center.y - ov * 0.38f, ov * 0.76f, ov * 0.76f), "#ff8a2a");
                Fill(new Rect(r.center.x - iv / 2, r.center.y - iv / 2, iv, iv), "#ffe27a");
            }
            foreach (var bm in st.bombs ?? Array.Empty<RCell>())
            {
                // Pulsing faster as the fuse runs out - "look out".
                float wob = 1f + 0.1f * Mathf.Sin(Time.time * (bm.fuse < 1f ? 20f : 8f));
                var r = DrawSprite(PixelArt.Refined(BombSprite, BombPal), left + (bm.x + .5f) * tile, top + (bm.y + 0.9f) * tile, tile / 30f * wob);
                // Adding bm.x offsets the sparkle blink between bombs in different columns.
                if (Mathf.FloorToInt(Time.time * 16f + bm.x) % 2 == 0)  // sparkle tick
                    Fill(new Rect(r.x + r.width * 0.55f, r.y - tile * 0.08f, tile * 0.12f, tile * 0.12f), "#fff27a");
            }
            foreach (var s in st.slimes ?? Array.Empty<RSlime>())
            {
                // With no glide recorded yet the slime is drawn at its server cell.
                var at = _slimeShown.TryGetValue(s.id, out var g) ? g : new Vector2(s.x, s.y);
                // Two animation frames at 6 per second, offset per id so slimes don't move in
                // lockstep; they only hop on frame 0.
                int frame = Mathf.FloorToInt(Time.time * 6f + s.id * 0.7f) % 2;
                float hop = frame == 0 ? Mathf.Abs(Mathf.Sin(Time.time * (6f * Mathf.PI) + s.id)) * tile * 0.1f : 0f;
                DrawSprite(PixelArt.Outlined(CreatureSprites.Slime[frame], CreatureSprites.SlimePal), left + at.x * tile, top + at.y * tile + tile * 0.4f - hop, RaidHeroPx(tile), GlideDir(GlideKey(3, s.id), 1f) < 0);
            }
            foreach (var rp in st.rp ?? Array.Empty<RaidPlayerView>())
            {
                var rt = _raidShown.TryGetValue(rp.id, out var gp) ? gp : new Vector2(rp.x, rp.y);
                float ox = left + rt.x * tile;
                float oy = top + rt.y * tile + tile * 0.42f - WalkBob(rt, new Vector2(rp.x, rp.y), tile, rp.id);
                // Dead players are drawn at 35% opacity and labelled as ghosts; the colour is
                // reset right after the sprite.
                if (!rp.alive) GUI.color = new Color(1, 1, 1, 0.35f);
                var c = DrawSprite(HeroArt.Get(rp.body, rp.hair, HeroFrame(GlideKey(0, rp.id), rp.id), Blink(rp.id)), ox, oy, RaidHeroPx(tile), rp.dir < 0);
                GUI.color = Color.white;
                // Your own name tag is blue, others are dark.
                var tagBg = rp.id == _me ? new Color32(47, 111, 196, 230) : new Color32(20, 24, 30, 210);
                Pill(rp.alive ? rp.name : L("{0} · призрак", rp.name), ox, c.y - 16 * _ui, tagBg, _small, TextAnchor.UpperCenter);
            }

            DrawParticles(left, top, tile);

            float under = top + h + 8 * _ui;
            // The newest log line replaces the controls hint for 6 seconds after it arrives.
            if (_log.Count > 0 && Time.time - _log[^1].at < 6f)
                Pill(_log[^1].text, sw / 2, under, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
            else
                Pill(st.boss != null && st.boss.max > 0
                        ? L("WASD — ход · Пробел — бомба · упрись в бомбу — пнёшь · цепь из бомб разных игроков бьёт голема вдвое · Esc — свернуть")
                        : L("WASD или стрелки — ход · Пробел — бомба · Esc — свернуть · дверь спрятана под ящиком и откроется без слизней"),
                     sw / 2, under, new Color32(0, 0, 0, 0), _small, TextAnchor.UpperCenter);

            // The result overlay stays drawn until FinishRaid clears _raidEndText, via its button,
            // Escape or the end timer.
            if (_raidEndText != null)
            {
                var pill = new Rect(left + w * 0.15f, top + h * 0.35f, w * 0.7f, h * 0.3f);
                GUI.DrawTexture(pill, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                    _raidWin ? new Color32(46, 125, 79, 240) : new Color32(120, 30, 30, 240), 0, 12 * _ui);
                var big = S("raid-big", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(22 * _ui), wordWrap = true });
                GUI.Label(pill, (_raidWin ? L("ПОБЕДА!") + "\n" : "") + _raidEndText, big);
                Button(L("Закрыть · Esc"), pill.center.x, pill.yMax + 6 * _ui, new Color32(20, 24, 30, 230), FinishRaid, TextAnchor.UpperCenter);
            }
        }
    }
}
