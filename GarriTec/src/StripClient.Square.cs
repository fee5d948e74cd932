/*
 * Draws the town-square scene and its overlays, and handles the square's panels: the people list,
 * a single person, the deal board and the street. DrawSquare fills _squareRects on repaint events,
 * and SquareClick reads them to route clicks on the board or the stall to the board panel. The
 * board panel asks the server for deals at most every three seconds; _dealsAsked is shared with
 * SquareClick and with order placement, which zero it to force a fresh request. HandleStreetMsg
 * stores "street_info" data, and DrawStreetPanel renders it in three columns: info, project and
 * journal.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using GarriTec.Net;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Returns the rect of the last left-side button so the caller can continue the row. When
        /// no square button is shown, it returns a zero-size rect at x − 6·_ui, so an item placed
        /// at b.xMax + 6·_ui starts exactly at x.
        /// </summary>
        Rect DrawSquareStripButtons(float x, float y)
        {
            var squareTint = new Color32(160, 110, 40, 230);
            // The square button shows while inside the square, or when "square" is open and the
            // player is not in the forest; its label and command toggle between leaving and
            // entering.
            Rect b = !InSquare && (!IsOpen("square") || InForest)
                ? new Rect(x - 6f * _ui, y, 0f, 0f)
                : Button(InSquare ? L("Уйти с площади") : L("Площадь"), x, y, squareTint,
                    () => Send(InSquare ? Cmd.SquareLeave() : Cmd.SquareEnter()), TextAnchor.UpperLeft);
            // Resets the people list to its first page before opening it.
            if (InSquare)
                b = Button(L("Кто здесь · {0}", _square.Length), b.xMax + 6f * _ui, y, squareTint,
                    () => { _peoplePage = 0; OpenPanel(Panel.People); }, TextAnchor.UpperLeft);
            float right = Screen.width;
            float row = y;
            int asks = 0;
            // Iterates a snapshot because the accept and decline callbacks remove entries from
            // _friendAsks.
            foreach (var (from, name) in _friendAsks.ToArray())
            {
                // Post-increment lets asks 0, 1 and 2 through and breaks on the fourth, so at most
                // three invitations are stacked.
                if (asks++ >= 3) break;
                // Each invitation is right-aligned to the screen edge, starting 20 units below y;
                // row then moves down by the button height plus 4 units.
                var accept = Button(L("{0} зовёт в соседи · принять", name), right - 6f * _ui, row + 20f * _ui, new Color32(46, 125, 79, 235),
                    () => { Send(Cmd.FriendAccept(from)); _friendAsks.RemoveAll(a => a.Item1 == from); }, TextAnchor.UpperRight);
                // The dismiss button is right-anchored just left of the accept button, on the same
                // row.
                Button("×", accept.x - 4f * _ui, row + 20f * _ui, new Color32(20, 24, 30, 220),
                    () => { Send(Cmd.FriendDecline(from)); _friendAsks.RemoveAll(a => a.Item1 == from); }, TextAnchor.UpperRight);
                row += accept.height + 4f * _ui;
            }
            return b;
        }

        void DrawSquare(float W, float top, float gy, float k, int px, bool repaint)
        {
            // Hit rects are rebuilt only on repaint, so clicks in other events test the rects from
            // the last repaint.
            if (repaint) _squareRects.Clear();
            DrawGroundBand(W, gy, SquareGround, true);
            var boardRect = DrawSprite(PixelArt.Refined(PixelArt.Board, PixelArt.BoardPal), W * 0.1f, gy, px * 0.5f, false);
            var fountRect = DrawSprite(PixelArt.Refined(PixelArt.Fountain, PixelArt.FountainPal), W * 0.5f, gy, px * 0.5f, false);
            // The sine keeps splash between 0 and 2·px, so the water jet grows from 3·px to 5·px
            // tall and its top rises by the same amount.
            float splash = (Mathf.Sin(Time.time * 4f) + 1f) * px;
            Fill(new Rect(fountRect.center.x - px * 0.5f, fountRect.y - 3 * px - splash, px, 3 * px + splash), "#8fd3ff");
            var stallRect = DrawSprite(PixelArt.Refined(PixelArt.Stall, PixelArt.BourseStallPal), W * 0.9f, gy, px * 0.5f, false);
            if (repaint)
            {
                // The third tuple value is not read by SquareClick.
                _squareRects.Add((boardRect, "board", 0));
                _squareRects.Add((stallRect, "bourse", 0));
            }
            Pill(L("Доска заявок"), boardRect.center.x, boardRect.y - 18f * _ui, new Color32(20, 24, 30, 170), _small, TextAnchor.UpperCenter);

            var heroes = new List<HeroView>();
            int n = _square.Length;
            for (int i = 0; i < n; i++)
            {
                var m = _square[i];
                // Spreads members evenly over 0..1; with n = 4, u is 0, 1/3, 2/3 and 1, giving x =
                // 20, 40, 60 and 80. A single member sits at 0.5.
                float u = n == 1 ? 0.5f : (float)i / (n - 1);
                float x = Mathf.Lerp(20f, 80f, u);
                // Pushes positions within 5 of 50 outward by 5: 48 becomes 43, 53 becomes 58, and
                // exactly 50 becomes 55.
                if (Mathf.Abs(x - 50f) < 5f) x += x < 50f ? -5f : 5f;
                // The phase is offset by id so members don't sway in step. The facing uses the
                // cosine of the same phase, which is the sign of the sway's motion, so each hero
                // faces the way it drifts.
                float bob = Mathf.Sin(Time.time * 0.4f + m.id) * 1.5f;
                heroes.Add(new HeroView { id = m.id, name = m.name + (m.friend ? " ♦" : ""), look = m.look,
                    x = x + bob, dir = Mathf.Cos(Time.time * 0.4f + m.id) > 0 ? 1 : -1, anim = "idle", bubble = "", focus = m.focus });
            }
            // false sorts before true, so the local player ends up last and is drawn over the
            // others. List.Sort is not stable, so the order among the others may vary.
            heroes.Sort((a, b) => (a.id == _me).CompareTo(b.id == _me));
            var labels = LayoutLabels(heroes, k);
            // Records each displayed x by id before drawing.
            foreach (var hero in heroes) { _shownX[hero.id] = hero.x; DrawHero(hero, k, gy, px, repaint, labels[hero.id]); }
        }

        /// <summary>
        /// Returns true when the click lands on any recorded rect, consuming it even if that kind
        /// opens nothing.
        /// </summary>
        bool SquareClick(Vector2 p)
        {
            if (!InSquare) return false;
            foreach (var (rect, kind, _) in _squareRects)
            {
                if (!rect.Contains(p)) continue;
                // Zeroing _dealsAsked makes DrawBoardPanel send a fresh deals request on its first
                // frame.
                if (kind == "board" || kind == "bourse") { _dealsAsked = 0f; OpenPanel(Panel.Board); }
                return true;
            }
            return false;
        }

        void DrawPeoplePanel()
        {
            var list = new List<SquareMember>();
            // The player is left out of their own people list.
            foreach (var m in Hall) if (m.id != _me) list.Add(m);
            // Neighbours (friend) come first, then names in ordinal order.
            list.Sort((a, b) => a.friend != b.friend ? (a.friend ? -1 : 1) : string.Compare(a.name, b.name, StringComparison.Ordinal));
            // Ceiling division with a floor of one page, so an empty list still shows page 1 of 1.
            int pages = Mathf.Max(1, (list.Count + PeoplePerPage - 1) / PeoplePerPage);
            // Clamping here corrects a page that is now out of range after the list shrank, or
            // after the arrows below stepped past either end.
            _peoplePage = Mathf.Clamp(_peoplePage, 0, pages - 1);
            GUILayout.BeginHorizontal();
            GUILayout.Label(L(InForest ? "В лесу: {0} · ♦ — соседи" : "На площади: {0} · ♦ — соседи", list.Count), _label,
                GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            if (pages > 1)
            {
                if (GUILayout.Button("‹", _btn, GUILayout.ExpandWidth(false))) _peoplePage--;
                GUILayout.Label($"{_peoplePage + 1}/{pages}", _small,
                    GUILayout.ExpandWidth(false));
                if (GUILayout.Button("›", _btn, GUILayout.ExpandWidth(false))) _peoplePage++;
            }
            // The horizontal group is closed before the early return to keep GUILayout's begin/end
            // calls balanced.
            if (GUILayout.Button(L("Закрыть"), _btn, GUILayout.ExpandWidth(false))) { SetMenu(false); GUILayout.EndHorizontal(); return; }
            GUILayout.EndHorizontal();
            int first = _peoplePage * PeoplePerPage;
            // Lays out the current page in rows of four, stopping at the page end or the list end.
            for (int i = first; i < first + PeoplePerPage && i < list.Count; i += 4)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < i + 4 && j < list.Count && j < first + PeoplePerPage; j++)
                {
                    var m = list[j];
                    if (GUILayout.Button((m.friend ? "♦ " : "") + m.name + (m.focus ? L(" · фокус") : ""), _btn, GUILayout.Width(180 * _ui)))
                    { _personId = m.id; _panel = Panel.Person; }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
        }

        void DrawPersonPanel()
        {
            // m becomes null once the person leaves Hall, which shows the "already left" message
            // below.
            var m = Array.Find(Hall, x => x.id == _personId);
            if (!PanelHeader(m != null ? m.name : L(InForest ? "Гость леса" : "Житель площади"))) return;
            if (m == null) { GUILayout.Label(L(InForest ? "Уже ушёл из леса" : "Уже ушёл с площади"), _small); return; }
            GUILayout.BeginHorizontal();
            if (m.friend) GUILayout.Label(L("Уже твой сосед по улице"), _small, GUILayout.ExpandWidth(false));
            else if (GUILayout.Button(L("Позвать в соседи"), _btn, GUILayout.ExpandWidth(false)))
            { Send(Cmd.FriendAsk(m.id)); SetMenu(false); }
            if (m.focus) GUILayout.Label(L(" · сейчас в фокусе"), _small, GUILayout.ExpandWidth(false));
            bool muted = IsMuted(m.id);
            // The button sends the opposite of the current mute state; its label follows IsMuted
            // on later frames.
            if (GUILayout.Button(L(muted ? "Вернуть звук" : "Заглушить"), _btn, GUILayout.ExpandWidth(false)))
                Send(Cmd.Mute(m.id, !muted));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Label(L("Соседи видят участки друг друга, ходят в гости и торгуют из рук в руки"), _small);
        }

        void DrawBoursePanel() => DrawBoardPanel();           // доска — главное тело Площади

        void DrawBoardPanel()
        {
            if (!PanelHeader(L("Доска · монеты: {0} · налог 5% сгорает", Have("coin")))) return;
            // Uses real time so the 3-second refresh throttle holds while the board is open,
            // regardless of time scale.
            if (Time.realtimeSinceStartup - _dealsAsked > 3f)
            { _dealsAsked = Time.realtimeSinceStartup; Send(Cmd.DealsOpen()); }
            GUILayout.BeginHorizontal();
            for (int s = 0; s < DealSides.Length; s++)
                if (GUILayout.Button((_dealSide == s ? "● " : "") + L(DealSides[s]), _btn, GUILayout.ExpandWidth(false)))
                    _dealSide = s;
            GUILayout.Space(8 * _ui);
            // The filter cycles through −1 (all items) and every ExchangeItems index, wrapping at
            // both ends.
            if (GUILayout.Button("‹", _sq)) _dealFilter = _dealFilter <= -1 ? ExchangeItems.Length - 1 : _dealFilter - 1;
            GUILayout.Label(_dealFilter < 0 ? L("все вещи") : ItemName(ExchangeItems[_dealFilter]), _chipOn, GUILayout.Width(90 * _ui));
            if (GUILayout.Button("›", _sq)) _dealFilter = _dealFilter >= ExchangeItems.Length - 1 ? -1 : _dealFilter + 1;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            var all = _board?.orders ?? Array.Empty<DealView>();
            int shown = 0;
            foreach (var o in all)
            {
                // _dealSide 0 shows every order, 1 only buy orders and 2 only sell orders.
                if (_dealSide == 1 && o.side != "buy") continue;
                if (_dealSide == 2 && o.side != "sell") continue;
                if (_dealFilter >= 0 && o.item != ExchangeItems[_dealFilter]) continue;
                shown++;
                GUILayout.BeginHorizontal();
                string verb = o.side == "buy" ? L("куплю") : L("продам");
                GUILayout.Label(L("{0} · {1} {2} ×{3} по {4}", o.mine ? L("Моя") : o.owner, verb, ItemName(o.item), o.n, o.price), _small, GUILayout.Width(380 * _ui));
                if (o.mine)
                {
                    if (GUILayout.Button(L("Снять"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.CancelOrder(o.id));
                }
                else if (o.side == "buy")
                {
                    // Filling someone's buy order is capped by both the order size and what the
                    // player holds.
                    long can = Math.Min(o.n, Have(o.item));
                    // GUI.enabled is narrowed for this button only and restored to _guiBase right
                    // after.
                    GUI.enabled = _guiBase && can > 0;
                    if (GUILayout.Button(can > 0 ? L("Продать ×{0} · +{1}", can, can * o.price) : L("Нечего продать"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.OrderTake(o.id, can));
                    GUI.enabled = _guiBase;
                }
                else
                {
                    // Affordable count is coins divided by price, using integer division: 25 coins
                    // at price 7 with n = 5 gives 3, costing 21. A zero price yields 0 instead of
                    // dividing.
                    long can = o.price > 0 ? Math.Min(o.n, Have("coin") / o.price) : 0;
                    GUI.enabled = _guiBase && can > 0;
                    if (GUILayout.Button(can > 0 ? L("Купить ×{0} · −{1}", can, can * o.price) : L("Не хватает монет"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.OrderTake(o.id, can));
                    GUI.enabled = _guiBase;
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            if (shown == 0) GUILayout.Label(_board == null ? "…" : L("Заявок нет — выставь свою"), _small);
            GUILayout.Space(6 * _ui);
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Моя заявка:"), _small, GUILayout.ExpandWidth(false));
            if (GUILayout.Button(_dealBuy ? L("● куплю") : L("куплю"), _btn, GUILayout.ExpandWidth(false))) _dealBuy = true;
            if (GUILayout.Button(!_dealBuy ? L("● продам") : L("продам"), _btn, GUILayout.ExpandWidth(false))) _dealBuy = false;
            int before = _dealIdx;
            _dealIdx = Picker(_dealIdx, ExchangeItems);
            // The modulo keeps the lookup inside ExchangeItems even if the picker returns a larger
            // index.
            string dname = ExchangeItems[_dealIdx % ExchangeItems.Length];
            var p = Price(dname);
            // The price resets to the item's base whenever the picked item changes or no price is
            // set yet (negative), falling back to 1 without a price entry.
            if (before != _dealIdx || _dealPrice < 0) _dealPrice = p != null ? p.@base : 1;
            _dealN = Stepper(_dealN, 1, 999);
            GUILayout.Label(L("по"), _small, GUILayout.ExpandWidth(false));
            _dealPrice = Stepper(_dealPrice, p != null ? p.min : 1, p != null ? p.max : 999);
            // A buy order needs n × price coins (4 × 15 = 60); a sell order needs n of the item in
            // hand.
            GUI.enabled = _guiBase && (_dealBuy ? Have("coin") >= _dealN * _dealPrice : Have(dname) >= _dealN);
            if (GUILayout.Button(_dealBuy ? L("Выставить за {0}", _dealN * _dealPrice) : L("Выставить"), _btn, GUILayout.ExpandWidth(false)))
            {
                Send(Cmd.PlaceOrder(_dealBuy ? "buy" : "sell", dname, _dealN, _dealPrice));
                // Forces the next frame to refetch the board so the new order, or any instant
                // match, shows up.
                _dealsAsked = 0f;
            }
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Label(L("Если на доске уже есть встречная заявка по подходящей цене, сделка пройдёт сразу. Сделки с людьми — плюс к дружбе; картины — автору 5% с перепродажи"), _small);
        }

        bool HandleStreetMsg(ServerMsg m)
        {
            // Returns false for other message types so the caller can try further handlers.
            if (m.t != "street_info") return false;
            _hasStreet = m.has_street;
            // Null fields are replaced with empty values, so the drawing code can read them
            // without null checks.
            _street = m.street ?? new StreetView();
            _streetInvites = m.street_invites ?? Array.Empty<StreetInviteView>();
            // Losing the street also ends rename and emblem editing.
            if (!_hasStreet) _renaming = _emblemEdit = false;
            return true;
        }
        void DrawStreetPanel()
        {
            if (!_hasStreet) { DrawNoStreet(); return; }
            var s = _street;
            float gap = U(8);
            float infoW = Mathf.Floor(_bodyW * 0.34f);
            float projectW = Mathf.Floor(_bodyW * 0.36f);
            // The journal takes what remains after two gaps and an extra 6·U(4). If U returned its
            // argument, a body width of 1000 would give 340 + 360 + 260 plus 16 + 24.
            float journalW = _bodyW - infoW - projectW - 2 * gap - 6 * U(4);
            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));
            GUILayout.BeginVertical(_card, GUILayout.Width(infoW), GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            var er = GUILayoutUtility.GetRect(U(44), U(44), GUILayout.Width(U(44)), GUILayout.Height(U(44)));
            Plate(er, Pal.Input, U(4));
            // The emblem is drawn only when it has a positive width; otherwise a centered
            // placeholder label fills the plate.
            if (s.emblem != null && s.emblem.w > 0) DrawCanvas(s.emblem, er.x + U(2), er.y + U(2), U(5), false);
            else GUI.Label(er, L("герб"), S("hint-center", () => new GUIStyle(_hint) { alignment = TextAnchor.MiddleCenter }));
            GUILayout.Space(U(8));
            GUILayout.BeginVertical();
            if (_renaming)
            {
                GUILayout.BeginHorizontal();
                _streetName = GUILayout.TextField(_streetName, 24, _field, GUILayout.Width(U(140)));
                if (GUILayout.Button(L("ОК"), _btnPrimary, GUILayout.ExpandWidth(false)))
                { Send(Cmd.StreetRename(_streetName)); _renaming = false; }
                GUILayout.EndHorizontal();
            }
            else GUILayout.Label(L("<b>ул. {0}</b>", s.name), _title);
            // Builds filled stars for the level and hollow ones for the rest: level 2 of 5 gives
            // ★★☆☆☆. The Max keeps the hollow count from going negative.
            string stars = new string('★', s.level) + new string('☆', Mathf.Max(0, s.max_level - s.level));
            GUILayout.Label(L("<color=#{0}>{1}</color>  добыча жителей <color=#{2}>+{3}%</color>",
                Rgb(Pal.GoldNum), stars, Rgb(Pal.Green), s.bonus), _text2);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.Label(L("Жители: {0}", string.Join(", ", s.residents ?? Array.Empty<string>())),
                S("muted-wrap", () => new GUIStyle(_muted) { wordWrap = true }));
            GUILayout.BeginHorizontal();
            int shown = 0;
            // Because of short-circuiting, shown counts only neighbours not yet resident, and at
            // most three invite chips are drawn.
            foreach (var n in AllNeighbours())
                if (Array.IndexOf(s.residents ?? Array.Empty<string>(), n.name) < 0 && shown++ < 3
                    && GUILayout.Button(L("Позвать {0}", n.name), _chip, GUILayout.ExpandWidth(false)))
                    Send(Cmd.StreetInvite(n.id));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            if (s.is_founder)
            {
                // Both opening and cancelling reload _streetName from the current name, discarding
                // unsent edits.
                if (GUILayout.Button(L(_renaming ? "Отмена" : "Название"), _btn, GUILayout.ExpandWidth(false)))
                { _renaming = !_renaming; _streetName = s.name; }
                if (GUILayout.Button(L(_emblemEdit ? "К проекту" : "Герб"), _btn, GUILayout.ExpandWidth(false)))
                {
                    _emblemEdit = !_emblemEdit;
                    // The emblem is loaded only when switching into edit mode.
                    if (_emblemEdit) LoadStreetEmblem();
                }
            }
            GUILayout.FlexibleSpace();
            if (Confirm("street-leave", L("Уехать"), _btnDanger, GUILayout.ExpandWidth(false)))
                Send(Cmd.StreetLeave());
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.Space(gap);
            if (_emblemEdit)
            {
                // The editor takes the combined width of the project and journal columns plus the
                // gap between them.
                DrawStreetEmblemEditor(projectW + journalW + gap);
            }
            else
            {
                DrawStreetProject(s, projectW);
                GUILayout.Space(gap);
                DrawStreetJournal(s, journalW);
            }
            GUILayout.EndHorizontal();
        }

        void DrawStreetProject(StreetView s, float w)
        {
            GUILayout.BeginVertical(_card, GUILayout.Width(w), GUILayout.ExpandHeight(true));
            // An empty project name means nothing is left to build, so the card closes early with
            // a notice.
            if (string.IsNullOrEmpty(s.project))
            {
                Heading(L("Проекты улицы"));
                GUILayout.Label(L("Все проекты построены. Скоро будут новые"), _text2);
                GUILayout.EndVertical();
                return;
            }
            string cap = s.festival ? L("Праздник улицы") : L("Проект {0} из {1}", s.level + 1, s.max_level);
            // For festivals, the heading set on the line above is replaced by one that includes
            // the count of past festivals.
            if (s.festival) cap = s.festivals > 0 ? L("Праздник улицы · было {0}", s.festivals) : L("Праздник улицы");
            Heading(cap);
            GUILayout.Label(s.festival ? L("<b>{0}</b> <color=#{1}>· {2} · +10% к добыче всем на сутки</color>", s.project, Rgb(Pal.Muted), s.project_info)
                : L("<b>{0}</b> <color=#{1}>· {2} · +3% к добыче всем</color>", s.project, Rgb(Pal.Muted), s.project_info), _text);
            // festival_left is in seconds: 8100 shows as 2 h 15 min.
            if (s.festival_left > 0) GUILayout.Label(L("Праздник идёт: ещё {0} ч {1} мин", s.festival_left / 3600, s.festival_left / 60 % 60), _text2);
            foreach (var need in s.need ?? Array.Empty<NeedView>())
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(ItemName(need.item), _text2, GUILayout.Width(U(70)));
                GUILayout.BeginVertical();
                GUILayout.Space(U(9));
                // A zero requirement shows as full. The bar width is what is left after the label,
                // the counter, the button and margins.
                Progress(need.need > 0 ? (float)need.have / need.need : 1f, w - U(70) - U(66) - U(110) - U(34));
                GUILayout.EndVertical();
                GUILayout.Label($"{need.have}/{need.need}", _monoCenter, GUILayout.Width(U(66)));
                // Donates the smaller of what is held and what is still missing: need 50, have 30,
                // holding 100 sends 20. Zero or less disables the button.
                long send = Math.Min(Have(need.item), need.need - need.have);
                GUI.enabled = _guiBase && send > 0;
                if (GUILayout.Button(send > 0 ? L("Вложить {0}", send) : L("Вложить"), send > 0 ? _btnPrimary : _btn,
                    GUILayout.MinWidth(U(84)), GUILayout.ExpandWidth(false)))
                    Send(Cmd.StreetDonate(need.item, send));
                GUI.enabled = _guiBase;
                GUILayout.EndHorizontal();
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
        }

        void DrawStreetJournal(StreetView s, float w)
        {
            GUILayout.BeginVertical(_card, GUILayout.Width(w), GUILayout.ExpandHeight(true));
            if (s.museum_open)
            {
                GUILayout.BeginHorizontal();
                // Segmented works on an index; 1 maps to the museum tab.
                _museumTab = Segmented(_museumTab ? 1 : 0, new[] { L("Журнал"), L("Музей") }) == 1;
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            else _museumTab = false;
            if (_museumTab)
            {
                DrawMuseum(s);
                GUILayout.EndVertical();
                return;
            }
            Heading(L("Журнал улицы"));
            // Only a vertical scrollbar is shown; the horizontal bar and background styles are
            // none.
            _journalScroll = GUILayout.BeginScrollView(_journalScroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none);
            var line = S("journal-line", () => new GUIStyle(_muted) { wordWrap = true, margin = new RectOffset(0, U(4), U(1), U(1)) });
            foreach (var j in s.journal ?? Array.Empty<string>())
                GUILayout.Label(j, line);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }
    }
}
