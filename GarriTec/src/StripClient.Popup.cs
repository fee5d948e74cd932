/*
 * Draws the popup card that opens above a clicked object, the hero and pet content shown inside
 * it, building decorations and fading work traces, the raccoon raid animation with its click
 * targets, and the handling of raid server messages. DrawPopup sizes and places the card, then
 * temporarily swaps the shared label styles and panel fields so the ordinary panel drawers render
 * as popup content, and restores them before returning. The hero and pet popups find their hero by
 * id in _view.heroes and close the popup when it is missing. TrackTraces, TraceLeft and
 * DrawProgress share _traces: working heroes add time to an entry, and the entry decays into fewer
 * stumps or rubble piles. HandleRaidMsg updates the lobby, invite, perk, queue and raid state
 * fields that the raid view reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;

using GarriTec.Net;
namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Lays buttons out left to right and opens a new horizontal group whenever the next
        /// button's measured width would pass width. For example, with width 300 and three 120-wide
        /// buttons, the third would reach 360, so it starts a second row. The clicked action runs
        /// only after every group is closed, so a callback that closes the popup or switches panels
        /// leaves the layout groups balanced.
        /// </summary>
        void Flow(List<(string label, GUIStyle style, Action act)> buttons, float width)
        {
            // Starting above width forces the first button to open a row, so the first button is
            // always inside a horizontal group.
            float used = width + 1f;
            bool open = false;
            Action action = null;
            foreach ((string label, GUIStyle style, Action act) in buttons)
            {
                // Меры без GUILayout: вызов дешевле, раскладка та же.
                float w = style.CalcSize(new GUIContent(label)).x + style.margin.horizontal;
                if (used + w > width)
                {
                    // The flexible space keeps the finished row left-aligned before the next row
                    // starts.
                    if (open) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); }
                    GUILayout.BeginHorizontal();
                    open = true;
                    used = 0;
                }
                used += w;
                if (GUILayout.Button(label, style, GUILayout.ExpandWidth(false))) action = act;
            }
            if (open) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); }
            // At most one action is kept, and it runs after all the layout calls.
            action?.Invoke();
        }

        // ---------- popup card (anchored above clicked object) ----------

        void DrawPopup(float W, float top)
        {
            // Draws the card above the y position top, horizontally centred on _popAnchor, and
            // hosts the drawer chosen by _popPanel inside a scroll view.
            Event e = Event.current;

            // Escape closes the card and consumes the key, so nothing else in the frame sees it,
            // and nothing is drawn this frame.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                ClosePopup();
                e.Use();
                return;
            }

            // Other players' hero cards and all pet cards use the narrower and shorter size. Your
            // own hero card and every other panel use the wide one.
            bool compact = (_popPanel == Panel.Hero && _popId != _me) || _popPanel == Panel.Pet;

            float pw = Mathf.Min(W - U(20f), U(compact ? 420f : 580f));
            // Uses the content height measured on the previous Repaint plus padding. Before the
            // first measurement it falls back to a default height.
            float h = _popContentH > 0 ? _popContentH + U(22f) : U(compact ? 200 : 320);
            // The height is at least U(80) but never taller than the space above top minus a
            // margin. If even U(60) does not fit, the card is skipped.
            float ph = Mathf.Min(top - U(12f), Mathf.Max(U(80f), h));
            if (ph < U(60f)) return;
            // Keeps the card U(10) from both screen edges. For example, if W=800, pw=580 and the
            // anchor is at x=700 (with U as identity), the centred x of 410 is clamped down to
            // 210.
            float x = Mathf.Clamp(_popAnchor.center.x - pw / 2, U(10f), W - pw - U(10f));
            _popRect = new Rect(Mathf.Round(x), top - ph - U(4f), pw, ph);

            float radius = U(8f);
            // A translucent shadow plate, slightly larger than the card and reaching further below
            // it.
            Plate(new Rect(_popRect.x - U(3f), _popRect.y - U(1f), _popRect.width + U(6f),  _popRect.height + U(6f)), new Color(0f, 0f, 0f, 0.18f), radius + U(3f));
            Plate(_popRect, Pal.Panel, radius);
            Frame(_popRect, Pal.Line, radius);

            // A small tab on the bottom edge points at the anchor. It is kept U(16) inside the
            // card's corners so it never overhangs the rounded corners.
            float ax = Mathf.Clamp(_popAnchor.center.x, _popRect.x + U(16f), _popRect.xMax - U(16f));
            Plate(new Rect(ax - U(5f), _popRect.yMax - U(1f), U(10f), U(5f)), Pal.Panel, 0);

            // The shared panel drawers read these fields. They are swapped so the drawers render
            // as popup content, and every one is restored below in the same frame, the panel unless a
            // drawer switched it.
            GUIStyle ol = _label, os = _small;
            _label = _menuLabel; _small = _menuSmall;
            Panel savedPanel = _panel; int savedPanelId = _panelId;
            _panel = _popPanel; _panelId = _popId;
            _inPopup = true;
            bool en = GUI.enabled;
            // Controls inside the card are enabled only while online. After drawing, GUI.enabled
            // is restored, and _guiBase is set back to true rather than to a saved value.
            _guiBase = _online;
            GUI.enabled = _guiBase;

            float closeSize = U(24);
            // The close button sits outside the layout area, and the area's width is reduced by
            // its size so content never runs under it.
            if (GUI.Button(new Rect(_popRect.xMax - closeSize - U(6f), _popRect.y + U(6f), closeSize, closeSize), "×", _iconBtn)) ClosePopup();

            GUILayout.BeginArea(new Rect(_popRect.x + U(12f), _popRect.y + U(8f), pw - U(24f) - closeSize - U(4f), ph - U(16f)));
            _popScroll = GUILayout.BeginScrollView(_popScroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none);
            // The drawers read _bodyW as their content width, so it is narrowed for the card and
            // restored right after the drawer returns.
            float bw = _bodyW; _bodyW = pw - U(40f) - closeSize;
            GUILayout.BeginVertical();
            switch (_popPanel)
            {
                case Panel.Building: DrawBuildingPanel(); break;
                case Panel.Market: DrawMarketPanel(); break;
                case Panel.Shop: DrawShopPanel(); break;
                case Panel.Pick: DrawPickPanel(); break;
                case Panel.Hero: DrawHeroPopup(_popId); break;
                case Panel.Pet: DrawPetPopup(_popId); break;
            }
            GUILayout.EndVertical();
            // Layout rects are only valid on Repaint, so the height is recorded then and feeds the
            // card height on the next frame.
            if (e.type == EventType.Repaint) _popContentH = GUILayoutUtility.GetLastRect().height;
            _bodyW = bw;
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            GUI.enabled = en;
            _guiBase = true;
            _inPopup = false;
            // A panel that a drawer switched to stays; if it is the plots panel, the popup is closed
            // instead of staying over it.
            bool moved = _panel != _popPanel;
            // The popup is closed only if it is still open at this point.
            if (moved && _popOpen && _panel == Panel.Plots) _popOpen = false;
            if (!moved) { _panel = savedPanel; _panelId = savedPanelId; }
            _label = ol; _small = os;

            // The tooltip is drawn after the styles are restored, just above the mouse, and only
            // during Repaint.
            if (!string.IsNullOrEmpty(GUI.tooltip) && e.type == EventType.Repaint)
                Pill(GUI.tooltip, e.mousePosition.x, e.mousePosition.y - U(26f), new Color32(20, 24, 30, 240), _small, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Draws the title in the _title style and returns true.
        /// </summary>
        bool PopupHeader(string title)
        {
            GUILayout.Label(title, _title);
            return true;
        }

        /// <summary>
        /// Looks up the owner's hero, keeping the last match, and closes the popup when that hero
        /// has no pet or the pet has an empty kind. Your own pet shows the full pet card once
        /// _myPet is known. Another player's pet shows its mood and a pat button.
        /// </summary>
        void DrawPetPopup(int owner)
        {
            HeroView h = null;
            foreach (HeroView p in _view?.heroes ?? Array.Empty<HeroView>()) if (p.id == owner) h = p;
            if (h?.pet == null || string.IsNullOrEmpty(h.pet.pkind)) { ClosePopup(); return; }
            if (owner == _me && _myPet != null)
            {
                PopupHeader(L("{0} · твой питомец", _myPet.pname));
                DrawPetCard();
                return;
            }
            PopupHeader(string.IsNullOrEmpty(h.pet.pname) ? L("Питомец соседа {0}", h.name) : L("{0} · питомец соседа {1}", h.pet.pname, h.name));
            GUILayout.Label(MoodWord(h.pet.pmood), _muted);
            if (GUILayout.Button(L("Погладить"), _btn, GUILayout.ExpandWidth(false)))
            {
                // A heart is spawned at the anchor at once, while the pat command goes to the
                // server.
                _hearts.Add((_popAnchor.center, Time.time));
                Send(Cmd.PetPat(owner));
            }
            GUILayout.Label(L("Погладить чужого питомца — +1 к дружбе с хозяином раз в день"), _muted);
        }

        void Portrait(HeroView h)
        {
            // Whole-pixel scale only: a fractional scale swims the soft edge with the camera.
            Texture2D portrait = HeroArt.Get(h.look, 0, Blink(h.id), 0, 0, 0);
            // The cell size is 3×_ui rounded to a whole pixel, with a minimum of 2. For example,
            // _ui=1.25 gives 3.75, which rounds to 4.
            float cell = Mathf.Max(2, Mathf.Round(3f * _ui));
            // Extra height is reserved above the portrait so that a tall hat is not clipped.
            float extra = HatRisePx(h.look?.hat, cell);
            GUILayout.BeginHorizontal();
            // Reserves a 22×17-cell box plus the hat rise, without stretching to the row width.
            Rect box = GUILayoutUtility.GetRect(22f * cell, 17f * cell + extra, GUILayout.ExpandWidth(false));
            if (Event.current.type == EventType.Repaint)
            {
                // The face is drawn below the reserved hat space, and the backing plate extends 2
                // px past it on every side.
                Rect r = new Rect(box.x, box.y + extra, 22f * cell, 17f * cell);
                GUI.DrawTexture(new Rect(r.x - 2f, r.y - 2f, r.width + 4f, r.height + 4f), 
                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Input, 0, 6f * _ui);
                GUI.DrawTextureWithTexCoords(r, portrait, new Rect(0, 0.5277778f, 1, 0.4722222f));
                // The hat is given a 36-cell-tall rect that starts at the portrait's top, the same
                // offset the hat rise accounts for.
                DrawHat(h.look?.hat, new Rect(r.x, r.y, 22f * cell, 36f * cell), cell, false, 0);
            }
            GUILayout.Space(U(8f));
            GUILayout.BeginVertical();
            if (!string.IsNullOrEmpty(h.title))
                GUILayout.Label(L("титул: {0}", h.title), _small);
            // Any anim value not listed here, including null, falls through to the last label.
            GUILayout.Label(h.anim == "work" ? L("работает") : h.anim == "rest" ? L("отдыхает") : h.anim == "sleep" ? L("спит") :
                h.anim == "focus" ? L("в фокусе") : L("гуляет"), _muted);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        void DrawHeroPopup(int id)
        {
            HeroView h = null;
            foreach (HeroView p in _view?.heroes ?? Array.Empty<HeroView>()) if (p.id == id) h = p;
            if (h == null) { ClosePopup(); return; }

            if (id == _me)
            {
                if (!PopupHeader(L("{0} (ты)", h.name))) return;
                Portrait(h);
                var actions = new List<(string, GUIStyle, Action)>
                {
                    (L("Фокус"), _btn, () => { ClosePopup(); Send(Cmd.FocusStart()); }),
                    (L("Рейд"), _btnDanger, () => { ClosePopup(); OpenPanel(Panel.Raid); }),
                };
                // At home, or before any view has arrived, the build shortcut is offered.
                // Otherwise the button sends the hero home.
                if (_view == null || _view.home) actions.Add((L("Стройка"), _btn, () => { ClosePopup(); SetMenu(true); OpenTab(0); _panel = Panel.Build; }));
                else actions.Add((L("Домой"), _btn, () => { ClosePopup(); Send(Cmd.Home()); }));
                actions.Add((L("Рыбачить"), _btn, () => { ClosePopup(); Send(Cmd.FishCast()); }));
                actions.Add((L("Альбом"), _btn, () => { ClosePopup(); OpenAlbum(); }));
                actions.Add((L("Меню"), _btn, () => { ClosePopup(); SetMenu(true); }));
                // Buttons wrap to the card width minus the same side padding as the body.
                Flow(actions, _popRect.width - U(40f));
                List<OutfitData> outfits = _myLook?.look?.wardrobe;
                if (outfits != null && outfits.Count > 0)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(L("Переодеться:"), _small, GUILayout.ExpandWidth(false));
                    for (int i = 0; i < outfits.Count; i++)
                    {
                        OutfitData o = outfits[i];
                        LookData l = _myLook.look;
                        // An outfit counts as worn only if every look field matches. The hat
                        // compares null and empty as equal, so a missing hat on both sides still
                        // matches.
                        bool worn = o.shirt == l.shirt && o.pants == l.pants && o.shoes == l.shoes
                            && o.top == l.top && o.pattern == l.pattern && o.bottom == l.bottom
                            && (o.hat ?? "") == (l.hat ?? "") && o.acc == l.acc;
                        if (GUILayout.Button(L("наряд {0}", i + 1), worn ? _chipOn : _chip, GUILayout.ExpandWidth(false))) WearOutfit(i);
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                GUILayout.BeginHorizontal();
                // The emote bubble shows locally for 3 s right away, before the server echoes it.
                EmojiRow(U(30f), (code) => { _localBubbles[_me] = (code, Time.time + 3f); Send(Cmd.Emote(code)); });
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                // The feed row appears only when at least one hero food is in stock. Foods with a
                // count of zero are skipped inside the row.
                if (Array.Exists(HeroFoods, f => Have(f) > 0))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(L("Накормить героя:"), _small, GUILayout.ExpandWidth(false));
                    foreach (string f in HeroFoods)
                    {
                        if (Have(f) <= 0) continue;
                        if (GUILayout.Button(string.Format("{0} ({1})", ItemName(f), Have(f)), _btn, GUILayout.ExpandWidth(false)))
                        {
                            _hearts.Add((_popAnchor.center, Time.time));
                            Send(Cmd.Feed(f));
                        }
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                DrawPetCard();
                if (_myPet == null) GUILayout.Label(L("Героя можно взять мышкой и перенести, клик — подбодрить"), _muted);
                DrawTodo();
                return;
            }

            if (!PopupHeader(h.name)) return;
            Portrait(h);
            bool bot = IsBot(id);
            bool friend = false, online = false;
            // A hero counts as online only if the friend entry says online, not in a raid, and not
            // a bot. Non-friends stay offline here.
            foreach (FriendView f in _friends)
            {
                if (f.id == id)
                {
                    friend = true;
                    online = f.online && !f.in_raid && !f.bot;
                }
            }
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(L("Помахать"), _btn, GUILayout.ExpandWidth(false))) { _localBubbles[_me] = (L("Привет!"), Time.time + 2f); Send(Cmd.Emote("Привет!")); }
            if (h.pet != null && !string.IsNullOrEmpty(h.pet.pkind) && GUILayout.Button(L("Погладить питомца"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.PetPat(id));
            if (!bot && !friend && GUILayout.Button(L("Позвать в соседи"), _btn, GUILayout.ExpandWidth(false))) { Send(Cmd.FriendAsk(id)); ClosePopup(); }
            // A raid invite is offered only to such an online friend, and only while HostingLobby
            // is true.
            if (online && HostingLobby && GUILayout.Button(L("Позвать в рейд"), _btnPrimary, GUILayout.ExpandWidth(false)))
            {
                Send(Cmd.RaidCall(id));
                ClosePopup();
            }
            if (!bot)
            {
                bool hushed = IsMuted(id);
                // The button sends the opposite of the current mute state, so a single button
                // toggles it.
                if (GUILayout.Button(hushed ? L("Вернуть звук") : L("Заглушить"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.Mute(id, !hushed));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GestureButtons(h);
            // Shows the ball rally record only when the friend entry has a positive value.
            foreach (FriendView f in _friends)
            {
                if (f.id == id && f.rally > 0)
                    GUILayout.Label(L("Рекорд пасов мячом: {0}", f.rally), _muted);
            }
            GUILayout.Label(h.guest ? L("В гостях на этом участке") : L("Хозяин этого участка"), _muted);
            if (bot) DrawRequest(id);
        }

        /// <summary>
        /// Returns false for the six listed kinds and true for any other kind, including unknown
        /// ones.
        /// </summary>
        static bool Decorated(string kind)
        {
            return kind != "tent" && kind != "hut" && kind != "house" && kind != "manor"
                   && kind != "grove" && kind != "quarry";
        }

        // Следы игроков в мире: чем ближе к 90 — тем выразительнее пень / осколки.
        void TrackTraces()
        {
            // Runs only on Repaint so that time is added once per frame. Each working hero with a
            // nonzero task adds deltaTime to that task's entry, capped at TraceMax, and stamps the
            // current time. A missing entry starts from the default tuple, which is zero.
            if (Event.current.type != EventType.Repaint || _view?.heroes == null) return;
            float now = Time.time;
            float dt = Time.deltaTime;
            foreach (HeroView h in _view.heroes)
            {
                if (h.anim != "work" || h.task == 0) continue;
                _traces.TryGetValue(h.task, out var t);
                _traces[h.task] = (Mathf.Min(TraceMax, t.done + dt), now);
            }
        }

        /// <summary>
        /// Keeps the full amount for 60 s after the last work, then falls linearly by TraceMax
        /// every TraceRegrow seconds, so a full trace reaches zero TraceRegrow seconds after that
        /// hold. Ids with no entry return 0.
        /// </summary>
        float TraceLeft(int id)
        {
            if (!_traces.TryGetValue(id, out var t)) return 0;
            float gone = Time.time - t.lastAt;
            return gone < 60f ? t.done : Mathf.Max(0f, t.done - (gone - 60f) * TraceMax / TraceRegrow);
        }

        /// <summary>
        /// Skips building sites and any building without a screen rect in _buildingRects.
        /// Decorations depend on kind and level, and trace props depend on TraceLeft for the
        /// building id.
        /// </summary>
        void DrawProgress(float gy, int px)
        {
            if (_view?.buildings == null) return;
            TrackTraces();
            int h = HeroPx(px);
            foreach (BuildingView b in _view.buildings)
            {
                if (b.site) continue;
                Rect r = default;
                bool found = false;
                foreach ((Rect br, int bid) in _buildingRects) if (bid == b.id) { r = br; found = true; }
                if (!found) continue;

                // Украшения появляются по мере роста: табличка — с 2-го уровня, флаг и фонарь — с 3-го.
                if (Decorated(b.kind) && b.level >= 2)
                {
                    PropSprite(SignArt, SignPal, r.x + r.width * 0.20f, r.y + r.height * 0.45f, h);
                    PropSprite(FlowerBoxArt, FlowerBoxPal, r.x + r.width * 0.72f, gy, h);
                }
                if (Decorated(b.kind) && b.level >= 3)
                {
                    // Флаг чуть покачивается — просто знак, что жизнь идёт.
                    float bob = Mathf.Sin(Time.time * 3f + b.id) > 0 ? 0 : h;
                    PropSprite(FlagArt, FlagPal, r.x + r.width * 0.82f, r.y + bob * 0.3f, h);
                    Rect at = PropSprite(HangLampArt, HangLampPal, r.x + r.width * 0.06f, r.y + r.height * 0.55f, h);
                    // The hanging lamp gets a warm glow only at night, centred on the rect
                    // returned for its sprite.
                    if (IsNight()) Glow(at.center.x, at.center.y, 6 * h, new Color(1f, 0.85f, 0.4f, 0.25f));
                }

                // Свежая работа оставляет след: пень с кубок в рощице, кучу в каменоломне. Со временем
                // зарастает сам — доставать ничего не надо, глаз только отмечает, что тут недавно шумели.
                float left = TraceLeft(b.id);
                if (left <= 0) continue;
                if (b.kind == "grove")
                {
                    // At most three stumps, one per 30 s of trace left, rounded up.
                    int stumps = Mathf.Min(3, Mathf.CeilToInt(left / 30f));
                    // For example, 45 s of trace left gives ceil(1.5)=2 stumps, spaced 0.32 of the
                    // width apart.
                    for (int s = 0; s < stumps; s++)
                        PropSprite(StumpArt, StumpPal, r.x + r.width * (0.18f + 0.32f * s), gy, Mathf.Max(1, h * 2 / 3));
                }
                else if (b.kind == "quarry" || b.kind == "mine")
                {
                    // One pile per 45 s left, rounded up, with at most two. For example, 50 s
                    // gives 2 piles.
                    int piles = Mathf.Min(2, Mathf.CeilToInt(left / 45f));
                    for (int s = 0; s < piles; s++)
                        PropSprite(RubbleArt, RubblePal, r.x + r.width * (0.25f + 0.5f * s), gy, h);
                }
            }
        }

        // Катание — только при перерисовке.
        void DrawRaccoons(float W, float k, float gy, float px, bool repaint)
        {
            // When no raccoons are present, all per-raccoon caches are cleared together. Each
            // raccoon is moved toward a time-based prediction along its current path leg, drawn,
            // and given a click target while it is not scared.
            RaccoonView[] coons = _view?.raccoons;
            if (coons == null || coons.Length == 0)
            {
                if (_raccoonShown.Count > 0) { _raccoonShown.Clear(); _raccoonFace.Clear(); _raccoonHitAt.Clear(); _raccoonLeg.Clear(); }
                return;
            }
            bool any = false;
            foreach (RaccoonView r in coons)
            {
                // Сменилась цель пути (пришёл другой снимок): старый отрезок больше не идёт от нашего места.
                if (!_raccoonLeg.TryGetValue(r.rid, out var leg) || leg.a != r.rx || leg.b != r.rto || leg.speed != r.rspeed)
                    leg = _raccoonLeg[r.rid] = (r.rx, r.rto, r.rspeed, UnityEngine.Time.time - 0.1f);
                // Куда завёл бы его бег про запас сейчас — свежие снимки почти не отстают от этого.
                float predict = Mathf.MoveTowards(leg.a, leg.b, leg.speed * (Time.time - leg.start));
                // Without a cached position, or when the cached one drifts more than 25 units from
                // the prediction, it snaps to the prediction.
                if (!_raccoonShown.TryGetValue(r.rid, out var shown) || Mathf.Abs(shown - predict) > 25f) shown = predict;
                float was = shown;
                if (repaint)
                {
                    // Догоняем с запасом по времени тика и по отставанию, сколько бы кадры ни шли.
                    float gap = Mathf.Abs(predict - shown);
                    // The catch-up speed is the largest of 1.3× the leg speed, 3× the gap, and 1.
                    // For example, speed 2 and gap 4 give 12 units per second.
                    shown = Mathf.MoveTowards(shown, predict, Mathf.Max(leg.speed * 1.3f, gap * 3f, 1f) * Time.deltaTime);
                    // Мордой на бег: по тому же отрезку путь, а не по рывку из-за пересинхронизации.
                    if (Mathf.Abs(leg.b - leg.a) > 0.05f) _raccoonFace[r.rid] = Mathf.Sign(leg.b - leg.a);
                    _raccoonShown[r.rid] = shown;
                }
                // The facing is taken from the cached direction, so a raccoon on a zero-length leg
                // keeps facing the way it last ran.
                bool left = _raccoonFace.TryGetValue(r.rid, out float face) && face < 0;
                bool moving = Mathf.Abs(shown - was) > 0.0001f || Mathf.Abs(leg.b - predict) > 0.05f;
                // Alternates between two frames, faster when scared (16 Hz against 9 Hz), with the
                // id offsetting the phase.
                int frame = moving && Mathf.FloorToInt(Time.time * (r.rscared ? 16f : 9f) + r.rid) % 2 == 1 ? 1 : 0;
                float hop = moving ? Mathf.Abs(Mathf.Sin(Time.time * 14f + r.rid)) * px * 0.6f : 0;
                // Tints the raccoon red for 0.12 s after it is clicked. The colour is reset to the
                // faded white right after the sprite is drawn.
                if (_raccoonHitAt.TryGetValue(r.rid, out float hitAt) && Time.time - hitAt < 0.12f)
                    GUI.color = new Color(1f, 0.6f, 0.6f, _fade);
                Shadow(shown * k, gy, 9f * px, hop / (5 * px));
                int hw = HeroPx(px);
                Rect br = DrawSprite(PixelArt.Outlined(CreatureSprites.Raccoon[frame], CreatureSprites.RaccoonPal), shown * k, gy - hop, hw, left);
                GUI.color = new Color(1f, 1f, 1f, _fade);
                // A carried sack is drawn one sprite unit behind the raccoon, on the side opposite
                // its facing.
                if (r.rcarry) DrawSprite(PixelArt.Outlined(CreatureSprites.Sack[0], CreatureSprites.SackPal), br.center.x + (left ? hw : -hw), br.y + hw * 9, hw, left);
                if (!r.rscared)
                {
                    any = true;
                    // Health pips are centred over the sprite, one per remaining hit point.
                    for (int i = 0; i < r.rhp; i++)
                        Plate(new Rect(br.center.x + (i - r.rhp / 2f) * 2.2f * px, br.y - 3.5f * px, 1.4f * px, 1.4f * px), new Color32(224, 67, 58, 255));
                    // Click targets are added only on Repaint, slightly larger than the sprite.
                    // The id is copied to a local so each callback shoos its own raccoon.
                    if (repaint)
                    {
                        int id = r.rid;
                        Rect hit = new Rect(br.x - 2 * px, br.y - 5 * px, br.width + 4 * px, br.height + 6 * px);
                        _buttons.Add((hit, () => { _raccoonHitAt[id] = UnityEngine.Time.time; Sfx.Play("shoo", 0.5f); Send(Cmd.Shoo(id)); }));
                    }
                }
            }
            // The banner shows only while at least one raccoon is not scared.
            if (any) Pill(L("Набег енотов! Щёлкай по ним, чтобы прогнать"), W / 2f, gy - 30f * px, new Color32(150, 60, 30, 235), _small, TextAnchor.MiddleCenter);
        }

        void PickPerk(int i)
        {
            // Out-of-range picks are ignored. A valid pick clears the offers so the choice is not
            // shown again.
            if (i < 0 || i >= _perkOffers.Length) return;
            Send(Cmd.RaidPerk(i));
            Sfx.Play("pickup");
            _perkOffers = Array.Empty<PerkView>();
        }

        int Waiting(string kind, string diff)
        {
            // Returns the count from the first queue that matches both kind and difficulty, or 0
            // when none match.
            foreach (QueueView q in _queues) if (q.qkind == kind && q.qdiff == diff) return q.qn;
            return 0;
        }

        /// <summary>
        /// The timestamp lets a raid state that arrives within 30 s expand the raid view even when
        /// the window is unfocused.
        /// </summary>
        void WantRaid() { _raidWantedAt = UnityEngine.Time.time; }

        bool InRaid => _raidState != null;

        /// <summary>
        /// Uses 620 units scaled by _ui, but never more than three quarters of the screen height.
        /// </summary>
        int RaidHeight => Mathf.RoundToInt(Mathf.Min(620f * _ui, ScreenHeightPx() * 0.75f));

        // Общий разбор сообщений рейда; в рейде другого канала связи и не бывает.
        bool HandleRaidMsg(ServerMsg m)
        {
            // Returns true for every raid message type it consumes and false for anything else, so
            // the caller can handle the rest.
            switch (m.t)
            {
                case "raid_invite":
                    _invite = m;
                    // An invite is kept for 900 s unless a matching raid_invite_gone arrives
                    // sooner or a lobby or raid starts.
                    _inviteUntil = UnityEngine.Time.time + 900f;
                    Notify(L("{0} зовёт в рейд — кнопка на полоске", m.host_name));
                    return true;
                case "raid_invite_gone":
                    if (_invite != null && _invite.raid == m.raid) _invite = null;
                    return true;
                case "raid_lobby":
                    // Подросла очередь своих — подсказать мигом, как и при уведомлении в чужом окне.
                    if (m.open && m.matched && _lobby != null && (m.names?.Length ?? 0) > (_lobby.names?.Length ?? 0))
                    {
                        Sfx.Play("pickup");
                        StripWindow.Flash();
                    }
                    // The lobby is kept only while the message says it is open.
                    _lobby = m.open ? m : null;
                    if (m.open) { _invite = null; } // сами в зале: своему приглашению уже не нужно
                    return true;
                case "raid_perks":
                    _perkOffers = m.offers ?? Array.Empty<PerkView>();
                    _perksTaken = m.taken ?? Array.Empty<string>();
                    // The perk sound plays only when offers exist and the raid view is expanded.
                    if (_perkOffers.Length > 0 && _raidExpanded) Sfx.Play("floor");
                    return true;
                case "raid_queues":
                    _queues = m.q ?? Array.Empty<QueueView>();
                    return true;
                case "raid_state":
                    bool wasLobby = _lobby != null;
                    _lobby = null;
                    _invite = null; // сами в рейде: своему приглашению уже не нужно
                    // Only the first state opens the raid view. It expands if the window is
                    // focused or the player asked within the last 30 s; otherwise the window
                    // just flashes.
                    if (_raidState == null)
                    {
                        bool mine = UnityEngine.Time.time - _raidWantedAt < 30f;
                        if (UnityEngine.Application.isFocused || mine)
                        {
                            SetRaidExpanded(true, true);
                        }
                        else if (wasLobby)
                        {
                            SetRaidExpanded(true, false);
                            StripWindow.Flash();
                        }
                        else StripWindow.Flash();
                    }
                    // A floor change drops the cave and the cached creature positions before the
                    // new state replaces the old one.
                    if (_raidState != null && _raidState.floor != m.floor)
                    {
                        ForgetCave();
                        _raidShown.Clear();
                        _slimeShown.Clear();
                    }
                    _raidState = m;
                    // Effects are handled after the new state is stored.
                    HandleRaidFx(m);
                    return true;
                case "raid_end":
                    _raidEndText = m.text;
                    _raidWin = m.win;
                    // The result text stays for 60 s. The log keeps at most 40 entries, and the
                    // oldest is removed first.
                    _raidEndUntil = UnityEngine.Time.time + 60f;
                    _log.Add(((m.win ? L("Рейд: победа. ") : L("Рейд: поражение. ")) + m.text, false, UnityEngine.Time.time));
                    if (_log.Count > 40) _log.RemoveAt(0);
                    // Without an active raid state the raid is finished right away. Otherwise a
                    // collapsed view is expanded if the window has focus.
                    if (_raidState == null) FinishRaid();
                    else if (!_raidExpanded && UnityEngine.Application.isFocused) SetRaidExpanded(true, true);
                    return true;
            }
            return false;
        }
    }
}
