/*
 * Draws a tile-based manor scene and the in-game menu with IMGUI calls. DrawManor paints the scene
 * in a fixed order: floor, wall and door tiles, then candles, chests and keys, then heroes, then
 * the darkness overlay from DrawManorDark, then ghosts, particles, a hint line and an optional
 * end-of-raid box. Ghosts are held back until after the darkness so they stay visible above it.
 * The menu side keeps its state in _panel: TabOf and IsTabRoot classify panels, OpenTab and
 * MenuKeys change the panel, DrawMenu lays out the frame and dispatches to per-panel drawers, and
 * DrawMenuHead draws the tab strip, resources and close button. DrawMenu swaps _label and _small
 * for menu styles while a panel draws and restores them afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using GarriTec.Net;

namespace GarriTec
{
    /// <summary>Game client: draws the world and the menu and sends commands to the server.</summary>
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Tiles are read row-major from s.tiles, and T is the on-screen tile size. W is the screen
        /// width, used to centre the hint line, and gh is the grid height, used to place that line
        /// and the end box below or inside the grid.
        /// </summary>
        void DrawManor(ServerMsg s, float ox, float oy, float T, float W, float gh)
        {
            // UpdateCave(0) runs only when more than half a second of game time has passed since
            // _lastCaveUpdate.
            if (Time.time - _lastCaveUpdate > 0.5f) UpdateCave(0);
            bool ghost = MeGhost(s);
            for (int y = 0; y < s.h; y++)
                for (int x = 0; x < s.w; x++)
                {
                    // The index y * s.w + x needs tiles to hold at least w*h chars. Each rect is
                    // half a pixel larger than T so neighbouring tiles overlap and no seams show.
                    // The cell hash hh varies the look from cell to cell: walls with hh % 3 == 0
                    // get a crack, and the floor seam sits at one third or two thirds of the tile
                    // height.
                    char c = s.tiles[y * s.w + x]; var r = new Rect(ox + x * T, oy + y * T, T + 0.5f, T + 0.5f); int hh = CellHash(x, y);
                    if (c == 'L') // шкаф с золотой накладкой
                    {
                        // The cabinet body is inset 10% horizontally and 8% vertically, and the
                        // band, plate and keyhole are placed relative to that inner rect m.
                        Fill(r, "#3a2a3e"); var m = new Rect(r.x + T * 0.1f, r.y + T * 0.08f, T * 0.8f, T * 0.84f); Fill(m, "#5a3a1a");
                        Fill(new Rect(m.x, m.y + m.height * 0.45f, m.width, T * 0.08f), "#6a6a78");
                        Fill(new Rect(m.center.x - T * 0.1f, m.y + m.height * 0.38f, T * 0.2f, T * 0.24f), "#f2d04b");
                        Fill(new Rect(m.center.x - T * 0.03f, m.y + m.height * 0.46f, T * 0.06f, T * 0.08f), "#3a2a1a");
                    }
                    else if (c == '#') // стена — тёмная каменная кладка
                    {
                        Fill(r, "#3a2a3e"); Fill(new Rect(r.x, r.y, r.width, T * 0.12f), "#4e3a54");
                        if (hh % 3 == 0) Fill(new Rect(r.x + T * 0.45f, r.y + T * 0.2f, T * 0.08f, T * 0.6f), "#46344a"); // трещинка
                        Fill(new Rect(r.x, r.yMax - T * 0.12f, r.width, T * 0.12f), "#24182a");
                    }
                    else // пол: доски со швами
                    {
                        // The two floor shades alternate by the parity of x + y, so (2,3) gets the
                        // second shade and (2,2) the first.
                        Fill(r, (x + y) % 2 == 0 ? "#6a4a32" : "#62442e");
                        // The seam is at least one pixel tall, so it stays visible when T is
                        // small.
                        Fill(new Rect(r.x, r.y + T * (hh % 2 == 0 ? 0.33f : 0.66f), r.width, Mathf.Max(1, T * 0.04f)), "#553a26");
                        if (c == 'e' || c == 'E') // дверь (e) / светящийся выход (E), без надписей
                        {
                            var b = new Rect(r.x + T * 0.12f, r.y + T * 0.1f, T * 0.76f, T * 0.85f);
                            if (c == 'E') // светящийся выход
                            {
                                // Sin spans -1..1, so pulse moves between 0.2 and 1.0, and the
                                // halo alpha (0.4 * pulse) moves between 0.08 and 0.4. The halo
                                // extends 0.15T past the door on every side.
                                float pulse = 0.6f + 0.4f * Mathf.Sin(Time.time * 6);
                                GUI.DrawTexture(new Rect(b.x - T * 0.15f, b.y - T * 0.15f, b.width + T * 0.3f, b.height + T * 0.3f),
                                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(0.7f, 0.85f, 1, 0.4f * pulse), 0, T * 0.3f);
                                Fill(b, "#d8e8ff");
                            }
                            else { Fill(b, "#5a3a1a"); Fill(new Rect(b.x + b.width * 0.7f, b.center.y, T * 0.08f, T * 0.08f), "#f2d04b"); }
                        }
                    }
                }
            // предметы: свечи, сундук, ключ; призраков — в конце
            var ghosts = new List<RThing>();
            // Things may be null. Ghosts are only collected here and drawn after the darkness
            // overlay.
            foreach (var t in s.things ?? Array.Empty<RThing>())
            {
                var cell = new Rect(ox + t.x * T, oy + t.y * T, T, T);
                switch (t.k)
                {
                    case "candle":
                        // For candles the falling flag selects the burning drawing, and the same
                        // flag makes the candle a light source in DrawManorDark.
                        if (!t.falling)
                        {
                            DrawSprite(PixelArt.Refined(CandleSprite, CandlePal), cell.center.x, cell.yMax - T * 0.1f, T / 24f);
                            continue;
                        }
                        DrawBurningCandle(t, cell, T); continue;
                    case "chest":
                        DrawSprite(PixelArt.Refined(ChestSprite, ChestPal), cell.center.x, cell.yMax - T * 0.12f, T / 30f); continue;
                    case "key":
                        // A key is drawn as a chest with the key above it. The key's position
                        // comes from the returned chest rect, and Abs(Sin) makes it bob only
                        // upward. Adding t.id to the phase keeps several keys out of step.
                        var chestR = DrawSprite(PixelArt.Refined(ChestSprite, ChestPal), cell.center.x, cell.yMax - T * 0.12f, T / 30f);
                        float bob = Mathf.Abs(Mathf.Sin(Time.time * 2.5f + t.id)) * T * 0.08f;
                        DrawSprite(PixelArt.Refined(KeySprite, KeyPal), cell.center.x, chestR.y + T * 0.05f - bob, T / 36f); continue;
                    // Any other kind matches no case and is not drawn.
                    case "ghost": case "ghost_blow": case "ghost_lady": ghosts.Add(t); continue;
                }
            }
            // герои: последний кадр каждого известен, между кадрами — плавная ходьба
            foreach (var p in s.rp ?? Array.Empty<RaidPlayerView>())
            {
                var tgt = new Vector2(p.x, p.y);
                // _raidShown holds the smoothed on-screen position. Without an entry the hero
                // appears directly at the server position.
                var shown = _raidShown.TryGetValue(p.id, out var sh) ? sh : tgt;
                // Positions are in tiles and are scaled by T. The +0.45T moves the sprite anchor
                // down, and WalkBob lifts it while the shown position moves toward tgt.
                float px = ox + shown.x * T, py = oy + shown.y * T + T * 0.45f - WalkBob(shown, tgt, T, p.id);
                // Dead heroes are drawn at 35% alpha. GUI.color is reset right after so later
                // draws are not faded.
                if (!p.alive) GUI.color = new Color(1, 1, 1, 0.35f);
                // A negative dir mirrors the sprite to face left.
                var hr = DrawSprite(HeroArt.Get(p.body, p.hair, HeroFrame(GlideKey(0, p.id), p.id), Blink(p.id)), px, py, RaidHeroPx(T), p.dir < 0);
                GUI.color = Color.white;
                var tagBg = p.id == _me ? new Color32(47, 111, 196, 230) : new Color32(20, 24, 30, 210); // свой — синий, чужой — тёмно-красный
                // The name pill sits 16 UI units above the top of the returned sprite rect.
                Pill(p.alive ? p.name : L("{0} · призрак", p.name), px, hr.y - 16 * _ui, tagBg, _small);
            }
            DrawManorDark(s, ox, oy, T, ghost); // темнота со светом героев и свечей — после людей, до духов
            foreach (var t in ghosts)
            {
                // Ghosts are anchored on the cell centre (+0.5), while heroes use their raw
                // coordinates.
                var cur = new Vector2(t.x + 0.5f, t.y + 0.5f);
                var at = _thingShown.TryGetValue(t.id, out var th) ? th : cur;
                float bob = Mathf.Sin(Time.time * 3 + t.id) * T * 0.06f;
                float cx = ox + at.x * T, cy = oy + at.y * T + T * 0.4f + bob;
                bool fl = GlideDir(GlideKey(2, t.id)) < 0;
                // The bounds check runs before the tile lookup, so a ghost outside the grid counts
                // as not in a wall and never indexes past the array.
                bool haunts = t.x >= 0 && t.y >= 0 && t.x < s.w && t.y < s.h && s.tiles[t.y * s.w + t.x] == '#';
                // Alpha priority: stunned (falling) 0.9, otherwise 0.45 inside a wall tile,
                // otherwise 0.78.
                GUI.color = new Color(1, 1, 1, t.falling ? 0.9f : (haunts ? 0.45f : 0.78f)); // в стене — полупрозрачный
                // The stun palette overrides the kind-specific palettes, so a stunned lady or
                // blower ghost looks like a stunned plain ghost.
                var pal0 = t.falling ? CreatureSprites.GhostStunPal : (t.k == "ghost_blow" ? GhostBlowPal : t.k == "ghost_lady" ? GhostLadyPal : CreatureSprites.GhostPal);
                var gr = DrawSprite(PixelArt.Outlined(CreatureSprites.Ghost[0], pal0), cx, cy, RaidHeroPx(T), fl);
                GUI.color = Color.white;
                // A ghost whose thing id equals _me gets the "you are a ghost" label, so the ghost
                // and the local player share an id here.
                if (t.id == _me) Pill(L("ты — призрак"), cx, gr.y - 16 * _ui, new Color32(90, 70, 140, 230), _small);
            }
            DrawParticles(ox, oy, T);
            float y0 = oy + gh + 8 * _ui;
            // The newest log entry replaces the help line for six seconds after it is added. After
            // that, the hint shows ghost controls or hero controls depending on MeGhost.
            if (_log.Count > 0 && Time.time - _log[_log.Count - 1].at < 6)
                Pill(_log[_log.Count - 1].text, W / 2, y0, new Color32(20, 24, 30, 220), _small);
            else if (ghost) Pill(L("Ты — призрак: WASD — ход, лови героев касанием · Пробел — задуть свечу рядом · к горящей свече не подойти · Esc — свернуть"), W / 2, y0, new Color32(0, 0, 0, 0), _small);
            else Pill(L("WASD — ход · свечи догорают: наступи — зажжёшь или подновишь, дверь — когда горит норма разом · белый гонится, голубой задувает, сиреневая ходит сквозь стены · Пробел — вспышка · Esc — свернуть"), W / 2, y0, new Color32(0, 0, 0, 0), _small);
            if (_raidEndText != null)
            {
                // The end box spans the middle 70% of the grid width and the band from 35% to 65%
                // of gh.
                var box = new Rect(ox + s.w * T * 0.15f, oy + gh * 0.35f, s.w * T * 0.7f, gh * 0.3f);
                // _raidWin picks a green or red fill and decides whether the victory heading is
                // prefixed to _raidEndText.
                GUI.DrawTexture(box, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, _raidWin ? new Color32(46, 125, 79, 240) : new Color32(120, 30, 30, 240), 0, 12 * _ui);
                GUI.Label(box, (_raidWin ? L("ПОБЕДА!") + "\n" : "") + _raidEndText,
                    S("raid-big", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(22 * _ui), wordWrap = true }));
                // The close button sits just under the box and calls FinishRaid.
                Button(L("Закрыть · Esc"), box.center.x, box.yMax + 6 * _ui, new Color32(20, 24, 30, 230), FinishRaid);
            }
        }

        void DrawBurningCandle(RThing t, Rect cell, float T)
        {
            // Burn is clamped to 0..1. Below 0.25 the candle flickers faster
            // and harder and its glow pulses.
            float burn = Mathf.Clamp01(t.burn); bool flick = burn < 0.25f;
            // k scales both the glow and the flame. It swings 1±0.12 at 11 rad/s normally and
            // 1±0.30 at 19 rad/s when flickering. The t.id * 1.7 phase keeps neighbouring candles
            // from flickering in step.
            float k = 1 + (flick ? 0.30f : 0.12f) * Mathf.Sin(Time.time * (flick ? 19f : 11f) + t.id * 1.7f);
            // A steady candle glows at alpha 0.18. A flickering one pulses between 0.02 and 0.18.
            float gA = flick ? 0.1f + 0.08f * Mathf.Sin(Time.time * 13f) : 0.18f;
            GUI.DrawTexture(new Rect(cell.center.x - T * 0.70f * k, cell.center.y - T * 0.8f * k, T * 1.4f * k, T * 1.4f * k),
                Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1, 0.8f, 0.4f, gA), 0, T * 0.7f);
            float baseY = cell.yMax - T * 0.1f;
            Fill(new Rect(cell.center.x - T * 0.22f, baseY - T * 0.06f, T * 0.44f, T * 0.06f), "#8a6a3a");
            // The stub shrinks with burn. For example, burn 0.5 gives a height of 0.1T + 0.5 *
            // 0.42T = 0.31T, and burn 0 still leaves a 0.1T stub on the base plate.
            float stubH = Mathf.Lerp(T * 0.1f, T * 0.52f, burn);
            var stub = new Rect(cell.center.x - T * 0.1f, baseY - T * 0.06f - stubH, T * 0.20f, stubH);
            Fill(stub, "#e8dcc0"); Fill(new Rect(stub.x + T * 0.04f, stub.y, T * 0.06f, stub.height), "#fff6e0");
            if (burn < 0.8f) Fill(new Rect(stub.xMax - T * 0.03f, stub.y + T * 0.04f, T * 0.04f, T * 0.08f), "#fff6e0"); // капля воска
            // The flame is shorter when flickering (0.13T against 0.20T) and is stacked on top of
            // the wick, which sits on the stub's top edge.
            float flameH = T * (flick ? 0.13f : 0.20f) * k;
            Fill(new Rect(cell.center.x - T * 0.015f, stub.y - T * 0.04f, T * 0.03f, T * 0.04f), "#3a2a1a"); // фитиль
            Fill(new Rect(cell.center.x - T * 0.06f, stub.y - T * 0.04f - flameH, T * 0.12f, flameH), "#ffd23f"); // пламя + дрожание
            Fill(new Rect(cell.center.x - T * 0.03f, stub.y - T * 0.04f - flameH * 0.6f, T * 0.06f, flameH * 0.5f), "#fff6c0"); // светлая серединка пламени
        }

        void DrawManorDark(ServerMsg s, float ox, float oy, float T, bool ghost)
        {
            // Drawing happens only during Repaint, which avoids extra texture draws on layout and
            // input passes.
            if (Event.current.type != EventType.Repaint) return;
            var lights = new List<(Vector2 at, float r)>();
            foreach (var p in s.rp ?? Array.Empty<RaidPlayerView>()) // живые герои светят
            {
                var tgt = new Vector2(p.x, p.y);
                // Living heroes light a radius of 3.6 tiles around their smoothed position.
                if (p.alive) lights.Add((_raidShown.TryGetValue(p.id, out var sh) ? sh : tgt, 3.6f));
            }
            foreach (var t in s.things ?? Array.Empty<RThing>())
                if (t.k == "candle" && t.falling) lights.Add((new Vector2(t.x + 0.5f, t.y + 0.5f), 2.8f + 0.1f * Mathf.Sin(Time.time * 9 + t.id)));
            // The ghost player sees the manor at most half as dark as heroes do.
            float maxDark = ghost ? 0.45f : 0.9f;
            for (int y = 0; y < s.h; y++)
                for (int x = 0; x < s.w; x++)
                {
                    var cell = new Vector2(x + 0.5f, y + 0.5f); float lit = 0;
                    // Each light gives 1 - distance/radius, and the strongest light wins. Beyond
                    // the radius the value goes negative, so lit stays at 0. The work grows with
                    // cells times lights.
                    foreach (var (at, r) in lights) lit = Mathf.Max(lit, 1 - Vector2.Distance(cell, at) / r);
                    // Example: a cell 1.8 tiles from a hero has lit 0.5, so 0.7 after scaling and
                    // dark 0.9 * 0.3 = 0.27. Any cell within about 1.03 tiles of a hero (lit ≥
                    // 1/1.4) is fully clear.
                    float dark = maxDark * (1 - Mathf.Clamp01(lit * 1.4f));
                    // Near-clear cells are skipped rather than drawn with an invisible quad.
                    if (dark <= 0.01f) continue;
                    GUI.DrawTexture(new Rect(ox + x * T, oy + y * T, T + 0.5f, T + 0.5f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(0.02f, 0.02f, 0.06f, dark), 0, 0);
                }
        }

        /// <summary>
        /// Maps a panel to the tab highlighted in the header. Market sub-panels (shop, exchange,
        /// bourse, board) light the market tab, and any unlisted panel such as Build or Raid falls
        /// back to tab 0.
        /// </summary>
        static int TabOf(Panel p) => p switch
        {
            Panel.Market or Panel.Shop or Panel.Exchange or Panel.Bourse or Panel.Board => 1,
            Panel.Profs => 2,
            Panel.Look => 3,
            Panel.Settings => 4,
            Panel.Street => 5,
            Panel.Season => 6,
            _ => 0,
        };

        /// <summary>Home page and the six tabs — no ← back there.</summary>
        static bool IsTabRoot(Panel p) => p is Panel.Main or Panel.Market or Panel.Profs or Panel.Look or Panel.Settings or Panel.Street or Panel.Season;

        /// <summary>Tab from the bar / 1..7: the look tab resets its draft unless edited; the season tab asks the server.</summary>
        void OpenTab(int i)
        {
            // A tab that TabOpen rejects opens the home page instead.
            if (!TabOpen(i)) i = 0;
            _newTabs.Remove(i); // the dot reads your first click
            switch (i)
            {
                case 0: _panel = Panel.Main; break;
                case 1: _panel = Panel.Market; break;
                case 2: _panel = Panel.Profs; break;
                case 3:
                    // The look draft is rebuilt only when missing or unedited, so reopening the
                    // tab keeps unsaved edits.
                    if (_draft == null || !LookDirty()) ResetDraft();
                    _panel = Panel.Look; break;
                case 4: _panel = Panel.Settings; break;
                case 5: _panel = Panel.Street; break;
                // Every opening of the season tab sends SeasonOpen again.
                case 6: _panel = Panel.Season; Send(Cmd.SeasonOpen()); break;
            }
        }

        /// <summary>
        /// Tab values are cast straight to indices, so the enum order must match the 0..6 numbering
        /// used above.
        /// </summary>
        void OpenTab(Tab t) => OpenTab((int)t);

        /// <summary>Заголовок панели с кнопкой «← Назад» — логика навигации меню.</summary>
        bool PanelHeader(string title)
        {
            // A return of false tells the caller that ← was pressed and it should stop drawing
            // this panel.
            if (_inPopup) return PopupHeader(title); // клиент-локальный popup поверх меню: свой заголовок
            if (IsTabRoot(_panel)) return true;      // страница вкладки: её заголовок не рисуем
            GUILayout.BeginHorizontal();
            GUILayout.Label(title, _title, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            if (!IsTabRoot(_panel) && GUILayout.Button(L("← Назад"), _btn, GUILayout.ExpandWidth(false)))
            { _panel = Panel.Main; GUILayout.EndHorizontal(); return false; } // ← — к главной странице меню
            GUILayout.EndHorizontal();
            return true;
        }

        /// <summary>Клавиши меню: Enter — чат (отправить или встать в поле); Esc — выйти из текстового поля
        /// или закрыть меню; 1..7 — вкладки. Ловит клавиши до кнопок панели.</summary>
        void MenuKeys()
        {
            // Only KeyDown events are handled. Any nonzero keyboardControl counts as typing in
            // some field.
            var ev = Event.current; if (ev.type != EventType.KeyDown) return;
            bool typing = GUIUtility.keyboardControl != 0,
                 chatFocus = GUI.GetNameOfFocusedControl() == "chat";
            if (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter)
            {
                // With chat focused, Enter sends. With no field focused, it asks to focus chat. In
                // another text field it returns without Use, leaving the event to that field.
                if (chatFocus) SendChat(); else if (!typing) _focusChat = true; else return;
                ev.Use();
            }
            else if (ev.keyCode == KeyCode.Escape)
            {
                // Esc first leaves a focused field. Only a second Esc, with nothing focused,
                // closes the menu.
                if (typing) GUIUtility.keyboardControl = 0; else SetMenu(false);
                ev.Use();
            }
            else if (!typing && ev.keyCode >= KeyCode.Alpha1 && ev.keyCode <= KeyCode.Alpha7)
            { OpenTab(ev.keyCode - KeyCode.Alpha1); ev.Use(); }
            else if (!typing && ev.character is >= '1' and <= '7') ev.Use();
        }

        void DrawMenu(float W, float top)
        {
            // Width is capped at 1040 UI units and keeps a margin at the screen edge. For example,
            // W 1920 at _ui 1 gives mw 1040 and a left edge at 440.
            float mw = Mathf.Min(W - 20f * _ui, 1040 * _ui);
            // The menu ends 6 UI units above top, and it is not drawn at all when less than 100 UI
            // units of height remain.
            float mh = top - 10 * _ui; if (mh < 100f * _ui) return;
            _menuRect = new Rect(Mathf.Round((W - mw) / 2), top - 6 * _ui - mh, mw, mh);
            MenuKeys();
            float r = U(10);
            // Three plates grow by 9, 6 and 3 UI units and sit 4 units lower, each at 12% alpha.
            // They are drawn widest first, so the overlap darkens toward the panel edge.
            for (int i = 3; i >= 1; i--) // мягкая тень под панелью
            {
                float e = i * 3 * _ui;
                Plate(new Rect(_menuRect.x - e, _menuRect.y - e + 4 * _ui, _menuRect.width + 2 * e, _menuRect.height + 2 * e), new Color(0, 0, 0, 0.12f), r + e);
            }
            Plate(_menuRect, Pal.Panel, r);
            var head = new Rect(_menuRect.x, _menuRect.y, _menuRect.width, U(40f));
            var foot = new Rect(_menuRect.x, _menuRect.yMax - U(44), _menuRect.width, U(44));
            if (Event.current.type == EventType.Repaint) // шапка и ножка скруглены по углам панели
            {
                GUI.DrawTexture(head, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Head, Vector4.zero, new Vector4(r, r, 0, 0));
                GUI.DrawTexture(foot, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Head, Vector4.zero, new Vector4(0, 0, r, r));
                Plate(new Rect(head.x, head.yMax - 1, head.width, 1), Pal.Line, 0);
                Plate(new Rect(foot.x, foot.y, foot.width, 1), Pal.Line, 0);
            }
            Frame(_menuRect, Pal.Line, r);
            DrawMenuHead(head); // вкладки + ×
            DrawMenuFoot(foot);
            // The body fills the space between header and footer with 16-unit side insets.
            var body = new Rect(_menuRect.x + U(16), head.yMax + U(10), _menuRect.width - U(32), foot.y - head.yMax - U(18)); // воздух между шапкой и ножкой
            float bodyPad = U(12); _bodyW = body.width - bodyPad; // справа — место для полосы прокрутки
            // Label styles are swapped for menu styles during the panel and restored after
            // EndArea, unless the panel cleared _label to have the styles rebuilt.
            var wasL = _label; var wasS = _small;
            _label = _menuLabel; _small = _menuSmall;   // стили меню на время отрисовки панели
            GUILayout.BeginArea(body);
            var wasEnabled = GUI.enabled;
            // The whole panel is disabled when offline unless it is Settings. _guiBase mirrors
            // this for the panel code and is reset to true after the panel.
            GUI.enabled = _guiBase = _online || _panel == Panel.Settings; // офлайн доступны только настройки
            // Switching panels resets the scroll position so the new panel starts at the top.
            if (_scrollPanel != _panel) { _scrollPanel = _panel; _bodyScroll = Vector2.zero; } // новая панель — с начала
            _bodyScroll = GUILayout.BeginScrollView(_bodyScroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none); // только вертикальная полоса
            GUILayout.BeginVertical(GUILayout.Width(_bodyW), GUILayout.MinHeight(body.height - 1)); // MinHeight — страница тянется на всю высоту
            switch (_panel)
            {
                case Panel.Main: DrawHomeTab(_bodyW); break;
                case Panel.Settings: DrawSettingsPanel(); break;
                case Panel.Street: DrawStreetPanel(); break;
                case Panel.Season: DrawSeasonPanel(); break;
                case Panel.Build: DrawBuildPanel(); break;
                case Panel.Building: DrawBuildingPanel(); break;
                case Panel.Market: DrawMarketPanel(); break;
                case Panel.Shop: DrawShopPanel(); break;
                case Panel.Exchange: DrawExchangePanel(); break;
                case Panel.Look: DrawLookPanel(); break;
                case Panel.Profs: DrawProfsPanel(); break;
                case Panel.Bourse: DrawBoursePanel(); break;
                case Panel.Board: DrawBoardPanel(); break;
                case Panel.Person: DrawPersonPanel(); break;
                case Panel.Pick: DrawPickPanel(); break;
                case Panel.Raid: DrawRaidPanel(); break;
                case Panel.People: DrawPeoplePanel(); break;
                case Panel.Log: DrawLogPanel(); break;
                case Panel.Album: DrawAlbumPanel(); break;
            }
            // The saved GUI.enabled is restored so the header, footer and tooltip are not affected
            // by the offline state.
            GUILayout.EndVertical(); GUILayout.EndScrollView(); GUI.enabled = wasEnabled; _guiBase = true;
            GUILayout.EndArea(); if (_label != null) { _label = wasL; _small = wasS; }
            // Tooltips are skipped on the Build and Raid panels and drawn only on Repaint, 26 UI
            // units above the mouse.
            if (!string.IsNullOrEmpty(GUI.tooltip) && _panel != Panel.Build && _panel != Panel.Raid && Event.current.type == EventType.Repaint) // подсказка — сразу, в пилюле над курсором
            { var mp = Event.current.mousePosition; Pill(GUI.tooltip, mp.x, mp.y - 26 * _ui, new Color32(20, 24, 30, 240), _small); }
        }

        /// <summary>Шапка меню: вкладки текстом с номером, активная — плашка с золотой нижней
        /// чертой; справа ресурсы, монеты и × (Esc тоже закрывает).</summary>
        void DrawMenuHead(Rect head)
        {
            float x = head.x + U(4);
            int tab = TabOf(_panel);
            var badge = S("tab-badge", () => new GUIStyle(_hint) { font = s_mono, fontSize = U(10), alignment = TextAnchor.MiddleCenter, padding = new RectOffset(), margin = new RectOffset() });
            var mouse = Event.current.mousePosition;
            // Tabs are laid out left to right. A closed tab is skipped without reserving space, so
            // later tabs shift left.
            for (int i = 0; i < TabNames.Length; i++)
            {
                if (!TabOpen(i)) continue;
                bool on = i == tab;
                var ts = on ? _tabOn : _tab;
                float w = ts.CalcSize(new GUIContent(L(TabNames[i]))).x - ts.padding.horizontal;
                float padX = U(16), gap = U(7), bw = U(16), tail = U(14);
                // Cell width is 16 padding + text width + 7 gap + 16 badge + 14 tail. Text width
                // excludes the style's own padding because the label is drawn with zero padding.
                var cell = new Rect(x, head.y, padX + w + gap + bw + tail, head.height - 1); // ячейка вкладки
                if (on) Plate(cell, Pal.TabOn, 0);
                else if (cell.Contains(mouse)) Plate(cell, new Color(Pal.TabOn.r, Pal.TabOn.g, Pal.TabOn.b, 0.6f), 0);
                if (on) Plate(new Rect(cell.x, cell.yMax - U(2), cell.width, U(2)), Pal.Gold, 0);
                var label = S(on ? "tab-on" : "tab-off", () => new GUIStyle(ts) { padding = new RectOffset(), normal = { background = null, textColor = on ? Pal.Text : Pal.Text2 } });
                GUI.Label(new Rect(cell.x + padX, cell.y, w + 2, cell.height), L(TabNames[i]), label); // padX — отступ слева
                var bb = new Rect(cell.x + padX + w + gap, cell.center.y - bw / 2, bw, bw); // номер вкладки в рамке; клик — по всей ячейке
                Frame(bb, Pal.Line, U(3));
                // The badge shows i + 1, matching the 1..7 keys in MenuKeys.
                GUI.Label(bb, (i + 1).ToString(), badge);
                if (_newTabs.Contains(i) && Event.current.type == EventType.Repaint) // золотая точка «новое»
                    GUI.DrawTexture(new Rect(cell.x + U(6), cell.y + U(8), U(6), U(6)), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Gold, 0, U(3));
                // An invisible button over the whole cell makes a click anywhere on the tab, badge
                // included, open it.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none)) OpenTab(i);
                x = cell.xMax;
            }
            float xs = U(30f); // × — закрыть меню; Esc тоже
            var xr = new Rect(head.xMax - U(10) - xs, head.center.y - xs / 2, xs, xs);
            if (GUI.Button(xr, "×", _iconBtn)) SetMenu(false);
            // Resources and coins are laid out in the gap between the last visible tab and the ×
            // button. Nested flexible spaces right-align them and centre them vertically.
            GUILayout.BeginArea(new Rect(x + U(10), head.y, xr.x - x - U(18), head.height)); // ресурсы и монеты — между вкладками и ×
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace(); GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            // The width available for the resource text leaves 8 units for spacing and 90 for the
            // coin pill.
            float resRoom = xr.x - x - U(18) - U(8) - U(90); // место под ресурсы
            GUILayout.Label(HeadResources(resRoom), _text2, GUILayout.ExpandWidth(false));
            GUILayout.Space(U(8));
            CoinPill(Have("coin")); // монеты — в пилюле
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical(); GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>Строка ресурсов для шапки меню: в порядке ItemOrder, без монет (они — в пилюле), пока помещается, не больше четырёх.</summary>
        string HeadResources(float room)
        {
            // When offline, the header shows _status in the danger colour instead of resources.
            if (!_online) return "<color=#" + Rgb(Pal.DangerText) + ">" + _status + "</color>";
            string s = "";
            var names = new List<string>();
            foreach (var k in ItemOrder)
            {
                if (k == "coin") continue; // монеты — в пилюле
                // Items with zero or negative amounts are hidden, except wood and stone, which
                // show even at 0.
                long v = Have(k); if (v <= 0 && k is not ("wood" or "stone")) continue;
                // An amount is shown in gold when it has reached _cap, provided a cap is set.
                bool full = _cap > 0 && v >= _cap; // склад полон
                names.Add(ItemName(k) + " <color=#" + Rgb(full ? Pal.Gold : Pal.Text) + ">" + v + "</color>");
                string line = string.Join("   ", names);
                // Each candidate line is measured in full. The first entry that would overflow
                // stops the loop, and the last line that fit is kept. For example, if three
                // entries fit and the fourth does not, three are returned.
                if (_text2.CalcSize(new GUIContent(line)).x > room) break; // дальше не влезает
                // At most four entries are shown even when more would fit.
                s = line; if (names.Count >= 4) break;
            }
            return s;
        }
    }
}
