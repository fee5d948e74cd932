/*
 * Draws the trading screens of an immediate-mode Unity GUI and takes in tutorial messages from the
 * server. DrawMarketPanel shows side-by-side cards for selling to the buyer and buying from the
 * guild, then the player's own stall through DrawMyShop, then a button per online neighbour; that
 * button stores _tradeTo and switches _panel to Exchange. DrawExchangePanel then either steps
 * through a pending _trade or builds a new offer for that neighbour. Server actions go out as Cmd
 * values through Send, while counts, prices and the viewed plot are only read through Have, Price
 * and _view. Selections and amounts live in fields because the GUI is redrawn every frame, and
 * HandleTutorialMsg fills the fields that the goal strip, the week card and the feature checks
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    // Торговля: общий пикер вещей, моя лавка на своём участке.
    public partial class StripClient
    {
        /// <summary>
        /// Draws a horizontally scrolling row of item chips, each labelled with its name and how
        /// many the player has. Returns the index of the clicked chip, or else the incoming index
        /// wrapped into range. scroll is passed by ref so the row keeps its offset between frames.
        /// </summary>
        int ChipRow(int idx, string[] options, ref Vector2 scroll)
        {
            // Wraps negative and oversized indices into range: with 4 options, -1 becomes (-1 % 4
            // + 4) % 4 = 3 and 5 becomes 1.
            idx = (idx % options.Length + options.Length) % options.Length;
            scroll = GUILayout.BeginScrollView(scroll, false, false, GUI.skin.horizontalScrollbar,
                                               GUIStyle.none, GUIStyle.none, GUILayout.Height(U(44)));
            GUILayout.BeginHorizontal();
            for (int i = 0; i < options.Length; i++)
                if (GUILayout.Button(ItemName(options[i]) + " <color=#" + Rgb(Pal.Muted) + ">" + Have(options[i]) + "</color>",
                    i == idx ? _chipOn : _chip, GUILayout.ExpandWidth(false))) { idx = i; }
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            return idx;
        }

        // «−/N/+», «+10» и «макс». min = 0 — разрешить не обменивать ничего.
        long Stepper(long value, long min, long max)
        {
            if (GUILayout.Button("−", _sq)) value--;
            GUILayout.Label(value.ToString(), _monoCenter, GUILayout.Width(34 * _ui), GUILayout.Height(_sq.fixedHeight));
            if (GUILayout.Button("+", _sq)) value++;
            if (GUILayout.Button("+10", _btn, GUILayout.ExpandWidth(false))) value += 10;
            if (GUILayout.Button(L("макс"), _btn, GUILayout.ExpandWidth(false))) value = max;
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Builds a fresh array of TradeItems in their original order, keeping those the predicate
        /// accepts. Stored indices such as _sellIdx point at a position in this list, so the item
        /// at that position changes when holdings change.
        /// </summary>
        string[] ItemsWhere(Func<string, bool> keep)
        {
            var list = new List<string>();
            foreach (var id in TradeItems) if (keep(id)) list.Add(id);
            return list.ToArray();
        }

        // Торговля: скупщик за монеты, гильдия за дорого, обмен из рук в руки.
        void DrawMarketPanel()
        {
            // Returning before any Begin call keeps the layout groups balanced when the panel is
            // collapsed.
            if (!PanelHeader(L("Торговля"))) return;
            // Each card takes half of the body width after a gap of 16 units is removed; the U(8)
            // space between the cards sits inside that gap.
            float col = Mathf.Floor((_bodyW - U(16)) / 2);
            GUILayout.BeginHorizontal();

            // Coins are the payment, so they are left out of what can be sold.
            var sellable = ItemsWhere(id => id != "coin" && Have(id) > 0);
            GUILayout.BeginVertical(_card, GUILayout.Width(col));
            Heading(L("Скупщик · монеты появляются только здесь"));
            if (sellable.Length == 0) GUILayout.Label(L("нечего продать"), _muted);
            else
            {
                _sellIdx = ChipRow(_sellIdx, sellable, ref _sellScroll);
                var item = sellable[_sellIdx % sellable.Length];
                if (item != _sellItem) { _sellItem = item; _sellN = 1; }   // новый предмет — новое число по умолчанию
                GUILayout.BeginHorizontal();
                // The upper bound is at least 1, so the range [1, max] is never empty. The result
                // is cast back because _sellN is an int.
                _sellN = (int)Stepper(_sellN, 1, Math.Max(1L, Have(item)));
                GUILayout.FlexibleSpace();
                // When there is no price entry the label falls back to 1 coin per item. The
                // command itself carries only the item and the count.
                long npc = Price(item)?.npc ?? 1;
                if (GUILayout.Button(L("Продать за {0} ◎", npc * _sellN), _btnPrimary, GUILayout.ExpandWidth(false), GUILayout.Height(U(30)))) Send(Cmd.SellNpc(item, _sellN));
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();

            GUILayout.Space(U(8));

            // Only items with a positive guild price are listed, which is why Price(item) is
            // dereferenced with ! below.
            var buyable = ItemsWhere(id => (Price(id)?.guild ?? 0) > 0);
            GUILayout.BeginVertical(_card, GUILayout.Width(col));
            Heading(L("Гильдия · дорого, но всегда есть"));
            if (buyable.Length > 0)
            {
                _guildIdx = ChipRow(_guildIdx, buyable, ref _guildScroll);
                var item = buyable[_guildIdx % buyable.Length];
                GUILayout.BeginHorizontal();
                // A guild purchase is limited to 1 to 99 items per click.
                _guildN = Stepper(_guildN, 1, 99);
                GUILayout.FlexibleSpace();
                long cost = Price(item)!.guild * _guildN;
                // The button is disabled when the player has fewer coins than the total.
                // Afterwards GUI.enabled is reset to _guiBase rather than to true, so the controls
                // that follow keep the panel's base state.
                GUI.enabled = _guiBase && Have("coin") >= cost;
                if (GUILayout.Button(L("Купить за {0} ◎", cost), GUI.enabled ? _btnPrimary : _btn, GUILayout.ExpandWidth(false), GUILayout.Height(U(30)))) Send(Cmd.BuyGuild(item, _guildN));
                GUI.enabled = _guiBase;
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();

            DrawMastersCard();
            DrawMyShop();                               // моя лавка: если стою хозяином

            // Обмен с соседом — тот, кому хочешь предложить.
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Обмен с"), _text2, GUILayout.Width(80 * _ui));
            // Counts online neighbours so that a fallback label can be shown when there are none.
            int online = 0;
            foreach (var n in AllNeighbours())
                if (n.online)
                {
                    online++;
                    if (GUILayout.Button(L("с {0}", n.name), _btn, GUILayout.ExpandWidth(false)))
                    {
                        // Only the neighbour's id is stored; DrawExchangePanel looks the neighbour
                        // up again by that id.
                        _tradeTo = n.id;
                        _panel = Panel.Exchange;
                    }
                }
            if (online == 0) GUILayout.Label(L("соседей в сети нет"), _small, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Yields the left neighbours and then the right ones, in the same order each time.
        /// </summary>
        IEnumerable<PlotInfo> AllNeighbours()
        {
            foreach (var n in _left) yield return n;
            foreach (var n in _right) yield return n;
        }

        bool HasStall()
        {
            // A stall only counts while the view is of the player's home and has a building list.
            if (_view == null || !_view.home || _view.buildings == null) return false;
            // A stall building whose site flag is set does not count.
            foreach (var b in _view.buildings) if (b.kind == "stall" && !b.site) return true;
            return false;
        }

        // На своём участке лавка строится в «Стройке».
        void DrawMyShop()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Лавка:"), _small, GUILayout.Width(80 * _ui));
            if (!HasStall())
            {
                GUILayout.Label(_view != null && _view.home
                    ? L("построй лавку в «Стройке» — в ней покупают гости и путники")
                    : L("видна, когда экран у тебя дома"), _small, GUILayout.ExpandWidth(false));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                return;
            }
            // _view is non-null here because HasStall returned true. A null shop list is treated
            // as empty.
            var mine = _view!.shop ?? Array.Empty<LotView>();
            if (mine.Length == 0) GUILayout.Label(L("пусто"), _small, GUILayout.ExpandWidth(false));
            foreach (var sh in mine)
            {
                GUILayout.Label(L("{0} ×{1} по {2}", ItemName(sh.item), sh.n, sh.full_price), _small, GUILayout.ExpandWidth(false));
                if (GUILayout.Button(L("снять"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.ShopTake(sh.id));
                GUILayout.Space(6 * _ui);
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            var offerable = ItemsWhere(id => id != "coin" && Have(id) > 0);
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Выставить:"), _small, GUILayout.Width(80 * _ui));
            if (offerable.Length > 0)
            {
                // The previous index is kept so that a change of picked item can be detected
                // below.
                var was = _putIdx;
                _putIdx = Picker(_putIdx, offerable);
                var item = offerable[_putIdx % offerable.Length];
                var inf = Price(item);
                // A negative _putPrice marks that no price has been chosen yet. On the first draw,
                // or when the item changes, the price restarts at the item's base price, or 1 when
                // there is no price entry.
                if (_putPrice < 0 || was != _putIdx) _putPrice = inf?.@base ?? 1;   // новый предмет — своя цена
                _putN = (int)Stepper(_putN, 1, Math.Max(1L, Have(item)));
                GUILayout.Label(L("цена"), _small, GUILayout.ExpandWidth(false));
                // The price is clamped to the item's own min and max, or to 1 to 999 when there is
                // no price entry.
                _putPrice = Stepper(_putPrice, inf?.min ?? 1, inf?.max ?? 999);
                // The tooltip shows one and a half times the base price, using integer division: a
                // base of 15 gives 22.
                if (GUILayout.Button(new GUIContent(L("Выставить"), L("Путники покупают, если цена не выше {0}", (inf?.@base ?? 0) * 3 / 2)),
                    _btn, GUILayout.ExpandWidth(false))) Send(Cmd.ShopPut(item, _putN, _putPrice));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Shows someone's stall, with its owner and the player's coin count in the header. The
        /// master lots come first, then the regular lots.
        /// </summary>
        void DrawShopPanel()
        {
            string owner = _view?.owner ?? "";
            if (!PanelHeader(L("Лавка: {0} · твои монеты: {1}", owner, Have("coin"))))
                return;

            DrawMasterLots();

            var stock = _view?.shop ?? Array.Empty<LotView>();
            if (stock.Length == 0) GUILayout.Label(L("Прилавок пуст"), _small);
            foreach (var lot in stock)
            {
                GUILayout.BeginHorizontal();
                // The old price is shown only when the lot's current price is below its full
                // price.
                string dis = lot.price < lot.full_price ? L(" (скидка дружбы, было {0})", lot.full_price) : "";
                GUILayout.Label(L("{0} ×{1} · {2} монет{3}", ItemName(lot.item), lot.n, lot.price, dis),
                    _small, GUILayout.ExpandWidth(false));
                // Offers buying 1 or 5 items, and only counts the lot can cover: a lot of 3 shows
                // just the "1" button.
                foreach (var take in new long[] { 1, 5 })
                    if (take <= lot.n)
                    {
                        // Each buy button is disabled when the player cannot afford that total,
                        // and the enabled state is restored after it.
                        GUI.enabled = _guiBase && Have("coin") >= lot.price * take;
                        if (GUILayout.Button(L("Купить {0} за {1}", take, lot.price * take), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.ShopBuy(_view!.plot, lot.id, take));
                        GUI.enabled = _guiBase;
                    }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            GUILayout.Label(L("Купить можно, когда твой герой стоит на этом участке"), _small);
        }

        string StacksText(ItemStack[] items)
        {
            // A null or empty list reads as the localized "nothing". Otherwise the text is "name
            // ×n" entries joined by commas.
            if (items is null || items.Length == 0) return L("ничего");
            var parts = new List<string>();
            foreach (var s in items) parts.Add(ItemName(s.item) + " ×" + s.n);
            return string.Join(", ", parts);
        }

        void DrawExchangePanel()
        {
            if (!PanelHeader(L("Обмен из рук в руки"))) return;
            // A pending trade replaces the offer form entirely, so a new offer cannot be composed
            // while one is open.
            if (_trade != null)
            {
                string who = _trade.mine ? L("Ты → {0}", _trade.to_name) : L("{0} → тебе", _trade.from_name);
                GUILayout.Label(L("{0}: отдаёт {1}, просит {2}", who, StacksText(_trade.give), StacksText(_trade.want)), _small);
                GUILayout.BeginHorizontal();
                // The receiver accepts first, then the proposer confirms the accepted trade. In
                // every other state a waiting message is shown. Cancel is available in every
                // state.
                if (!_trade.mine && !_trade.accepted)
                {
                    if (GUILayout.Button(L("Согласен"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.TradeAccept(_trade.id));
                }
                else if (_trade.mine && _trade.accepted)
                {
                    if (GUILayout.Button(L("Подтвердить обмен"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.TradeConfirm(_trade.id));
                }
                else GUILayout.Label(_trade.mine ? L("Ждём согласия соседа…") : L("Ждём, пока {0} подтвердит…", _trade.from_name), _small, GUILayout.ExpandWidth(false));
                if (GUILayout.Button(L("Отменить"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.TradeCancel(_trade.id));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.Label(L("Двойное подтверждение: предложил → сосед согласился → ты подтверждаешь ещё раз"), _small);
                return;
            }
            PlotInfo to = null;
            // Finds the neighbour chosen in the market panel by id. If that neighbour is no longer
            // in either list, the player is asked to choose again.
            foreach (var n in AllNeighbours()) if (n.id == _tradeTo) to = n;
            if (to is null) { GUILayout.Label(L("Выбери соседа в «Торговле»"), _small); return; }

            // Unlike the market panel, coins can be given here.
            var own = ItemsWhere(id => Have(id) > 0);
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Отдаю:"), _small, GUILayout.Width(80 * _ui));
            string? give = null;
            if (own.Length > 0)
            {
                _giveIdx = Picker(_giveIdx, own);
                give = own[_giveIdx % own.Length];
                // The lower bound is 0, so an offer may give nothing and only ask.
                _giveN = (int)Stepper(_giveN, 0, Have(give));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Прошу:"), _small, GUILayout.Width(80 * _ui));
            // The wanted item is picked from every trade item, not only from those the player
            // holds.
            _wantIdx = Picker(_wantIdx, TradeItems);
            string want = TradeItems[_wantIdx % TradeItems.Length];
            _wantN = Stepper(_wantN, 0, 999);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            // An offer needs at least one side to be non-zero.
            GUI.enabled = _guiBase && (_giveN > 0 || _wantN > 0);
            if (GUILayout.Button(L("Предложить обмен: {0}", to.name), _btn, GUILayout.ExpandWidth(false)))
                Send(Cmd.TradeOffer(to.id, give, _giveN, want, _wantN));
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        // Трофеи, обучение, неделя новосёла и поручения.

        // Ширина полки трофеев; без трофеев полки нет.
        float TrophyShelfSpan(int fp)
        {
            // The span is 7 units per trophy plus 5 units. With 3 trophies and fp 2 that is 3·7·2
            // + 5·2 = 52. This matches DrawTrophyShelf's shelf width (7n + 2 units) plus its
            // 3-unit gap when fp equals the hero pixel size.
            int n = _view?.house?.trophies?.Length ?? 0;
            if (n != 0) return n * 7 * fp + 5 * fp;
            return 0f;
        }

        // Полка трофеев у дома: только те, для которых есть картинка.
        void DrawTrophyShelf(Rect home, float gy, int px)
        {
            var shelf = _view?.house?.trophies;
            // Nothing is drawn while Away.
            if (shelf is null || shelf.Length == 0 || Away) return;
            int hp = HeroPx(px);
            const int art = 7;
            float cell = art * hp;
            float w = shelf.Length * cell + 2 * hp;
            float top = gy - art * hp;
            // The shelf goes to the left of the home with a gap of 3 pixels. If it would start
            // within 2 pixels of the left edge, it goes to the right of the home instead.
            float x = home.x - w - 3f * hp;
            if (x < 2f * hp) x = home.xMax + 3f * hp;     // слева места нет — справа
            // Drawn as a plank, a darker strip under it, and two legs that run from the plank down
            // to the ground line gy.
            Fill(new Rect(x, top, w, hp), "#8a5a2a");
            Fill(new Rect(x, top + hp, w, Mathf.Max(1, hp / 2)), "#5a3a1a");
            Fill(new Rect(x + hp, top + hp, hp, gy - top - hp), "#6e4630");
            Fill(new Rect(x + w - 2 * hp, top + hp, hp, gy - top - hp), "#6e4630");
            var cursor = StripWindow.CursorInWindow();
            for (int i = 0; i < shelf.Length; i++)
            {
                // Trophies without art are skipped but keep their cell, so the other trophies stay
                // in their positions.
                if (!TrophyArt.TryGetValue(shelf[i], out var art2)) continue;
                float cx = x + hp + cell * i + cell / 2f;
                var r = DrawSprite(PixelArt.Get(art2.Item1, art2.Item2), cx, top, hp, false);
                // Repeat(Time.time·0.4 + offset, 3) < 0.12 lights one pixel for 0.3 s in every 7.5
                // s. The per-trophy phase keeps the trophies from glinting together, and s_calm
                // turns the glint off.
                if (!s_calm && Mathf.Repeat(Time.time * 0.4f + i * 0.37f, 3f) < 0.12f)
                    Fill(new Rect(r.x + hp, r.y + hp, hp, hp), "#ffffffcc");
                // The name tooltip is drawn only during Repaint, and only when the cursor is over
                // the sprite.
                if (Event.current.type == EventType.Repaint && r.Contains(cursor))
                    Pill(ItemName(shelf[i]), cx, r.y - 20f * _ui, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
            }
        }
        /// <summary>
        /// Returns true for the three message types it stores and false for any other, so the
        /// caller can pass those on.
        /// </summary>
        bool HandleTutorialMsg(ServerMsg m)
        {
            switch (m.t)
            {
                case "away_report":
                    // An empty report still counts as handled but leaves the previous report in
                    // place.
                    if (m.lines is null || m.lines.Length == 0) return true;
                    _awayLines = m.lines;
                    _awaySecs = m.away_secs;
                    _awayScroll = Vector2.zero;
                    return true;
                case "week":
                    // The notice fires only when the gift becomes ready, not on every repeat of a
                    // ready state.
                    if (m.week_ready && !_weekReady && m.week_day > 0)
                        Notify(L("Подарок новосёла ждёт · день {0} из 7", m.week_day));
                    _weekDay = m.week_day; _weekReady = m.week_ready;
                    // A null gift list becomes empty, so DrawWeekCard's length check hides the
                    // card.
                    _weekGifts = m.week_gifts ?? new string[0];
                    _taskDay = m.task_day; _taskGoal = m.task_goal; _taskHint = m.task_hint; _taskTab = m.task_tab;
                    _pathStep = m.path_step; _pathTotal = m.path_total;
                    return true;
                case "goal":
                    _goalStep = m.goal_step; _goalTotal = m.goal_total;
                    _goal = m.goal; _goalHint = m.goal_hint; _goalTab = m.goal_tab;
                    SetOpen(m.goal_open);
                    return true;
                default: return false;
            }
        }

        // Открыта ли функция новичку. _open == null — всё открыто.
        bool IsOpen(string? feature) => _open is null || _open.Contains(feature);

        // Вкладка открыта, если за ней не стоит закрытая функция.
        bool TabOpen(int tab) => tab < 0 || tab >= TabFeature.Length || TabFeature[tab] is null || IsOpen(TabFeature[tab]);

        /// <summary>
        /// True while there is a tutorial goal step.
        /// </summary>
        bool Learning => _goalStep > 0;

        void SetOpen(string[]? open)
        {
            // null means every feature is open.
            if (open is null) { _open = null; return; }
            var next = new HashSet<string>(open);
            // Tabs whose feature moves from closed to open are added to _newTabs. On the first
            // set, when _open was null, nothing is flagged because everything counted as open.
            if (_open is not null)
                for (int i = 0; i < TabFeature.Length; i++)
                    if (TabFeature[i] is not null && !_open.Contains(TabFeature[i]) && next.Contains(TabFeature[i]))
                        _newTabs.Add(i);
            _open = next;
        }

        // Следующий шаг обучения — кнопка на полосе над экраном.
        Rect DrawGoalStripButton(float x, float y)
        {
            // Buttons are laid out left to right, and each one moves x past its width plus 6
            // units.
            x = DrawUpdateStripButton(x, y);
            if (_mails.Length > 0)
                x = Button($"✉ {_mails.Length}", x, y, new Color32(120, 80, 160, 240), () => { SetMenu(true); OpenTab(0); }).xMax + 6f * _ui;
            if (_weekReady && _weekDay > 0)                            // неделя новосёла: подарок ждёт
                x = Button(L("Подарок · день {0}", _weekDay), x, y, new Color32(196, 140, 30, 240), () => { SetMenu(true); OpenTab(0); }).xMax + 6f * _ui;
            // Priority is the tutorial goal, then the daily task, then the path step. With none of
            // these, a zero-size rect is returned whose x undoes the last 6-unit gap.
            if (_goalStep <= 0 || string.IsNullOrEmpty(_goal))
            {
                if (string.IsNullOrEmpty(_taskGoal)) return new Rect(x - 6 * _ui, y, 0, 0);
                if (_taskDay <= 0)
                {
                    if (_pathStep <= 0) return new Rect(x - 6 * _ui, y, 0, 0);   // путь спрятан
                    return Button(L("Путь {0}/{1}: {2}", _pathStep, _pathTotal, _taskGoal), x, y, new Color32(28, 110, 120, 235), OpenTask);
                }
                return Button(L("Поручение дня {0}: {1}", _taskDay, _taskGoal), x, y, new Color32(28, 110, 120, 235), OpenTask);
            }
            var rect = Button(L("Цель {0}/{1}: {2}", _goalStep, _goalTotal, _goal),
                x, y, new Color32(28, 110, 120, 235), OpenGoal);
            // The "×" changes to a warning while "tutorial-skip" is armed. TutorialSkip is sent
            // only when Arm returns true.
            return Button(IsArmed("tutorial-skip") ? L("Пропустить обучение?") : "×", rect.xMax + 2 * _ui, y,
                IsArmed("tutorial-skip") ? new Color32(150, 40, 40, 235) : new Color32(20, 24, 30, 200),
                () => { if (Arm("tutorial-skip")) Send(Cmd.TutorialSkip()); });
        }

        // Чип открывает вкладку, где этот шаг нужно посмотреть.
        void OpenGoal()
        {
            SetMenu(true);
            // Maps the goal's tab name to a menu tab and, for some names, a panel. Unknown names
            // open tab 0.
            switch (_goalTab)
            {
                case "build": OpenTab(0); _panel = Panel.Build; break;     // новичку сразу «Стройка»
                case "profs": OpenTab(2); break;
                case "raid": OpenTab(0); _panel = Panel.Raid; break;
                case "season": OpenTab(6); break;
                default: OpenTab(0); break;
            }
            var msg = L("Подсказка: {0}", _goalHint);
            // The hint is not logged again if it is already the last entry. The log keeps at most
            // 40 entries and drops the oldest.
            if (_log.Count > 0 && _log[_log.Count - 1].Item1 == msg) return;
            _log.Add((msg, false, Time.time));
            if (_log.Count > 40) _log.RemoveAt(0);
        }

        // Карточка недели новосёла: подарки по дням, сегодняшний подсвечен.
        bool DrawWeekCard(float width)
        {
            // Returns false without drawing when there is no gift ready, no day, or no gift list.
            if (!_weekReady || _weekDay <= 0 || _weekGifts.Length == 0) return false;
            GUILayout.BeginVertical(_card, GUILayout.Width(width), GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            Heading(L("Неделя новосёла · день {0} из {1}", _weekDay, _weekGifts.Length));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(L("Забрать подарок"), _btnPrimary, GUILayout.ExpandWidth(false))) Send(Cmd.WeekClaim());
            GUILayout.EndHorizontal();
            GUILayout.Label(L("Подарок за каждый день, когда заходишь. Пропустишь день — ничего не сгорит, подарок подождёт. Со второго дня к подарку — поручение: за него ещё 30 монет."), _muted);
            GUILayout.Space(U(6));
            GUILayout.BeginHorizontal();
            // Splits the width after 24 units of padding and 6-unit gaps between days. At scale 1,
            // width 600 and 7 gifts give (600 − 24 − 36) / 7 ≈ 77 per day.
            float cell = (width - U(24) - U(6) * (_weekGifts.Length - 1)) / _weekGifts.Length;
            for (int d = 0; d < _weekGifts.Length; d++)
            {
                int day = d + 1;
                // Earlier days get a check mark, and today's day uses the highlighted chip style.
                bool done = day < _weekDay, today = day == _weekDay;
                GUILayout.BeginVertical(today ? _chipOn : _chip, GUILayout.Width(cell), GUILayout.Height(U(84)));
                GUILayout.Label((done ? "✓ " : "") + L("день {0}", day), today ? _text : _muted);
                GUILayout.Label(_weekGifts[d], S("week-gift", () => new GUIStyle(_text2) { wordWrap = true, fontSize = U(11) }));
                GUILayout.EndVertical();
                if (d < _weekGifts.Length - 1) GUILayout.Space(U(6));
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            return true;
        }
    }
}
