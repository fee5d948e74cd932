using System.Text;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    /// The strip panel of the client: the chat line, the journal, the street
    /// of neighbours and the actions at the place being visited, drawn with IMGUI.
    public partial class StripClient : MonoBehaviour
    {
        void DrawMenuFoot(Rect foot)
        {
            Rect r = new Rect(foot.x + U(10), foot.y + U(8), foot.width - U(20), foot.height - U(16));
            GUILayout.BeginArea(r);
            GUILayout.BeginHorizontal();
            // One button on the left shows the newest line and opens the journal.
            float logW = r.width * 0.42f;
            if (_emojiOpen)
            {
                GUILayout.BeginHorizontal(GUILayout.Width(logW));
                // Each emoji is as tall as the row but shrinks so that all of them fit in the log
                // button's width.
                EmojiRow(Mathf.Min(r.height, (logW - U(4)) / Emojis.Length), InsertEmoji);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            else if (GUILayout.Button(new GUIContent(LastLine(), L("Весь журнал")), _chatLine, GUILayout.Width(logW), GUILayout.Height(r.height)))
            {
                // The same button opens the journal and closes it again.
                _panel = _panel == Panel.Log ? Panel.None : Panel.Log;
            }
            GUILayout.Space(U(8));
            GUI.SetNextControlName("chat");
            _chatText = GUILayout.TextField(_chatText, 80, _field, GUILayout.ExpandWidth(true), GUILayout.Height(r.height));
            // The hint overlays the empty field instead of taking its own row.
            if (string.IsNullOrEmpty(_chatText) && Event.current.type == EventType.Repaint)
            {
                Rect hr = GUILayoutUtility.GetLastRect();
                GUI.Label(new Rect(hr.x + U(9), hr.y, hr.width, hr.height),
                    InForest ? L("Написать в лес…") : InSquare ? L("Написать на площадь…") : L("Написать соседям…"), _muted);
            }
            // Focus is moved during Repaint and the flag is cleared, so the request applies once
            // and does not keep pulling focus back.
            if (_focusChat && Event.current.type == EventType.Repaint)
            {
                GUI.FocusControl("chat");
                _focusChat = false;
            }
            GUILayout.Space(U(4));
            EmojiToggle(r.height);
            GUILayout.Space(U(6));
            GUILayout.Label("Enter ↵", _hint, GUILayout.ExpandWidth(false), GUILayout.Height(r.height));
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        void DrawLogPanel()
        {
            if (!PanelHeader(L("Журнал"))) return;
            if (_log.Count == 0) GUILayout.Label(L("Пока тихо"), _muted);
            // The list owns its wrapping, because a shared small label would
            // wrap every place that uses one.
            GUIStyle logStyle = S("log-wrap", () => { GUIStyle st = new GUIStyle(_small); st.wordWrap = true; st.richText = false; return st; });
            // Newest first.
            for (int e = _log.Count - 1; e >= 0; e--)
            {
                (string line, bool sys, float t) = _log[e];
                // System lines are left out of the journal, although the corner button still shows
                // the newest one.
                if (sys) continue;
                // This counts whole minutes. Lines younger than a minute get no "ago" prefix.
                int ago = Mathf.FloorToInt((Time.time - t) / 60f);
                GUILayout.Label((ago > 0 ? L("{0} мин назад · ", ago) : "") + line, logStyle);
            }
        }

        // One line showing what is going on, in the corner button. An error
        // wins while it is young, otherwise the newest log line, with the
        // speaker's name in bold.
        string LastLine()
        {
            // An error replaces the newest line only until _errorUntil passes.
            if (_error != null && Time.time < _errorUntil)
                return "<color=#" + Rgb(Pal.DangerText) + ">" + _error + "</color>";
            if (_log.Count == 0) return "<color=#" + Rgb(Pal.Muted) + ">" + L("Пока тихо") + "</color>";
            (string line, bool sys, var _) = _log[_log.Count - 1];
            if (sys) return "<color=#" + Rgb(Pal.Text2) + ">" + line + "</color>";
            // A name is set in bold only when the separator comes after at least one character and
            // before position 24. Otherwise the line is shown as it is.
            int sep = line.IndexOf(": ", System.StringComparison.Ordinal);
            if (sep > 0 && sep < 24)
                return "<b><color=#" + Rgb(Pal.Green) + ">" + line.Substring(0, sep) + "</color></b> " + line.Substring(sep + 2);
            return line;
        }

        void DrawHomeTab(float width)
        {
            // A card that needs attention replaces the tab.
            if (DrawNameCard(width)) return;
            // Only the first card that draws itself is shown, in this order, and the mail card
            // below never hides the tab.
            if (DrawGuideCard(width)) return;
            if (DrawAwayCard(width)) return;
            if (DrawWeekCard(width)) return;
            DrawMailCard(width);
            // Two equal columns share the width left after the gap between them.
            float col = Mathf.Floor((width - U(16)) / 2f);
            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));
            // Left: where you can go next. Right: who you are standing with.
            GUILayout.BeginVertical(GUILayout.Width(col), GUILayout.ExpandHeight(true));
            Heading(L("Куда пойти"));
            DrawPlaces(col);
            GUILayout.FlexibleSpace();
            DrawCodeRow();
            GUILayout.EndVertical();

            GUILayout.Space(U(16));

            GUILayout.BeginVertical(_card, GUILayout.Width(col), GUILayout.ExpandHeight(true));
            DrawHereCard();
            DrawPetCard();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        bool IsMuted(int id)
        {
            foreach (MutedView m in _mutedList) if (m.mid == id) return true;
            return false;
        }

        // Numeric ids are a street's bots, not players: mute, friend request
        // and report must never reach the server for one.
        static bool IsBot(int id) => id >= 1000000;

        // Whether a plot on the street is a new neighbour the server placed
        // there rather than a friend.
        bool IsNear(int plot)
        {
            foreach (PlotInfo p in _left) if (p.id == plot) return p.near;
            foreach (PlotInfo p in _right) if (p.id == plot) return p.near;
            return false;
        }

        void DrawPlaces(float colW)
        {
            // The style is rebuilt when it is missing or its font size no longer matches U(13), so
            // it follows changes of scale.
            if (_placeStyle == null || _placeStyle.fontSize != U(13))
            {
                _placeStyle = Boxy(GUI.skin.button, Pal.Card, Pal.Line, 8, Pal.Text, Hex("#20242b"), Pal.Btn);
                _placeStyle.margin = new RectOffset(0, 0, 0, 0);
            }
            var all = new System.Collections.Generic.List<(string name, string det, bool here, int plot, FriendView f)>();
            // Without a view the player counts as at home.
            bool onHome = _view == null || _view.home;
            all.Add((L("Дом"), _view != null && !string.IsNullOrEmpty(_view.hero_at) ? L("герой у {0}", _view.hero_at) : L("твой участок"), onHome, -1, null));
            // The left side is reversed before the right side is appended, so the left list's
            // first entry ends up next to the right side's first entry.
            var line = new System.Collections.Generic.List<PlotInfo>(_left);
            line.Reverse();
            line.AddRange(_right);
            foreach (PlotInfo p in line)
            {
                FriendView fv = null;
                // If two friends share a name, the last match is used.
                foreach (FriendView f in _friends) if (f.name == p.name) fv = f;
                string status = !p.online ? L("спит") : p.focus ? L("в фокусе") : L("в сети");
                if (p.near) status = L("новый сосед · {0}", status);
                // A bot's label replaces the online and new-neighbour status.
                if (p.bot) status = L("житель улицы (бот)");
                // When not at home, _view is non-null here, because onHome already covered the
                // null case.
                all.Add((p.name, status, !onHome && _view.owner == p.name, p.id, fv));
            }
            // Two per row. The strip shows at most two rows, with the rest
            // waiting under the scroll bar.
            float gap = U(8);
            float w = Mathf.Floor((colW - gap - U(10)) / 2f);
            // Rows are (count + 1) / 2, so an odd last card still gets its row, and the view is
            // capped at two rows. With five places that is three rows, cut to 2 × (cardH + gap),
            // and the third row is reached by scrolling.
            float cardH = U(50), viewH = Mathf.Min((all.Count + 1) / 2 * (cardH + gap), 2 * (cardH + gap));
            _placesScroll = GUILayout.BeginScrollView(_placesScroll, false, false,
                GUIStyle.none, GUI.skin.verticalScrollbar, GUILayout.Height(viewH));
            for (int i = 0; i < all.Count; i += 2)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < i + 2 && j < all.Count; j++)
                {
                    if (j > i) GUILayout.Space(gap);
                    (string name, string det, bool here, var plot, FriendView fv) = all[j];
                    Rect b = GUILayoutUtility.GetRect(w, cardH, GUILayout.Width(w), GUILayout.Height(cardH));
                    // The card is painted first, so that its arrows show on top of it.
                    bool repaint = Event.current.type == EventType.Repaint;
                    if (repaint) GUI.Box(b, GUIContent.none, _placeStyle);
                    // Order on the street: every neighbour's card has corner
                    // arrows that move it left or right.
                    if (plot >= 0)
                    {
                        float ab = U(20), ah = U(18);
                        Rect rArr = new Rect(b.xMax - ab - U(4), b.yMax - ah - U(6), ab, ah);
                        // The arrows come before the card button that lies under them, so
                        // they get the click first and a click on an arrow does not also visit the
                        // plot.
                        if (GUI.Button(new Rect(rArr.x - ab - U(2), rArr.y, ab, rArr.height), new GUIContent("‹", L("Передвинуть влево по улице")), _btn)) Send(Cmd.StreetMove(plot, -1));
                        if (GUI.Button(rArr, new GUIContent("›", L("Передвинуть вправо по улице")), _btn)) Send(Cmd.StreetMove(plot, 1));
                    }
                    if (!repaint && GUI.Button(b, GUIContent.none, _placeStyle))
                    {
                        // The home entry carries plot -1.
                        if (plot < 0) Send(Cmd.Home());
                        else Send(Cmd.Visit(plot));
                    }
                    if (here) Frame(b, Pal.GoldLine, U(8));
                    float tx = b.x + U(10), tw = b.width - U(20);
                    GUI.Label(new Rect(tx, b.y + U(5), tw, U(20)), "<b>" + name + "</b>", _text);
                    // The place you are at gets a green dot and "here" on the right.
                    if (here) GUI.Label(new Rect(tx, b.y + U(5), tw, U(20)), "<color=#" + Rgb(Pal.Green) + ">●</color> " + L("здесь"),
                        S("place-here", () => { GUIStyle g = new GUIStyle(_muted); g.alignment = TextAnchor.MiddleRight; return g; }));
                    string srow = det;
                    if (fv != null) srow += L(" · дружба {0}", fv.level);
                    GUI.Label(new Rect(tx, b.y + U(22), tw, U(16)), srow, _muted);
                    if (fv != null && Event.current.type == EventType.Repaint)
                    {
                        // Points into the next level as a line under the card.
                        float f = fv.next == 0 ? 1f : (float)fv.points / (fv.points + fv.next);
                        Rect bar = new Rect(tx, b.yMax - U(9), tw, U(3));
                        GUI.DrawTexture(bar, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Line, 0, U(2));
                        GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * f, bar.height), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Green, 0, U(2));
                    }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.Space(gap);
            }
            GUILayout.EndScrollView();
            // A count of one means only the home entry exists.
            if (all.Count == 1)
                GUILayout.Label(_nearOn
                    ? L("Соседей пока нет — скоро кто-нибудь поселится рядом, или добавь друга по коду")
                    : L("Соседей пока нет — добавь друга по коду"), _muted);
        }


        void DrawCodeRow()
        {
            // The primary action for getting new players: one click puts the
            // invitation on the clipboard, so it can be pasted wherever chats
            // happen.
            GUILayout.BeginHorizontal();
            // The button is always drawn so the layout stays the same every frame. A click does
            // nothing while there is no code to share.
            if (GUILayout.Button(new GUIContent(Time.time < _inviteCopiedUntil ? L("Ссылка скопирована ✓") : L("Пригласить друга"), L("Скопировать ссылку-приглашение — отправь её другу в мессенджере")), _btn, GUILayout.ExpandWidth(false)) && _code.Length > 0)
            {
                GUIUtility.systemCopyBuffer = InviteText();
                // The label reads "copied" for three seconds after the click.
                _inviteCopiedUntil = Time.time + 3f;
            }
            GUILayout.Space(U(8));
            GUILayout.Label(L("Твой код"), _text2, GUILayout.ExpandWidth(false));
            bool copied = Time.time < _copiedUntil;
            if (GUILayout.Button(new GUIContent("<b>" + _code + "</b>  " + (copied ? "✓" : L("копировать")), L("Скопировать код, чтобы отправить другу")), _chipOn, GUILayout.ExpandWidth(false)))
            {
                GUIUtility.systemCopyBuffer = _code;
                _copiedUntil = Time.time + 2f;
            }
            GUILayout.Space(U(8));
            GUI.SetNextControlName("friend");
            string fc = GUILayout.TextField(_friendCode, 16, _field, GUILayout.Width(U(90)));
            var fcb = new StringBuilder();
            // Only letters and digits are kept, upper-cased and capped at six. The field accepts
            // 16 characters so a pasted code with spaces or dashes still fits, for example "ab-12
            // cd" becomes "AB12CD".
            foreach (char ch in fc) if (char.IsLetterOrDigit(ch) && fcb.Length < 6) fcb.Append(char.ToUpperInvariant(ch));
            _friendCode = fcb.ToString();
            if (_friendCode.Length == 0 && Event.current.type == EventType.Repaint)
            {
                Rect fr = GUILayoutUtility.GetLastRect();
                GUI.Label(new Rect(fr.x + U(9), fr.y, fr.width, fr.height), L("код друга"), _muted);
            }
            // Adding is possible only with exactly six characters. The base enabled state is
            // restored right after the button.
            GUI.enabled = _guiBase && _friendCode.Trim().Length == 6;
            if (GUILayout.Button(L("Добавить"), _btn, GUILayout.ExpandWidth(false)))
            {
                Send(Cmd.AddFriend(_friendCode));
                _friendCode = "";
            }
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }


        void DrawHereCard()
        {
            bool home = _view == null || _view.home;
            // The place's name sits on its own row above its controls.
            GUILayout.BeginHorizontal();
            GUILayout.Label(home ? L("Дома") : L("В гостях у {0}", _view.owner), _title, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(L("Помахать"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.Emote("Привет!"));
            // The album and the raid show only once they are open.
            if (IsOpen("album") && GUILayout.Button(L("Альбом"), _btn, GUILayout.ExpandWidth(false))) OpenAlbum();
            // The guide is always there, so a player finds the rules without
            // asking.
            if (GUILayout.Button(L("Как играть"), _btn, GUILayout.ExpandWidth(false))) OpenGuide();
            if (home && GUILayout.Button(L("Стройка"), _btn, GUILayout.ExpandWidth(false))) _panel = Panel.Build;
            if (!home && GUILayout.Button(L("Домой"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.Home());
            if (!home && !IsBot(_view.plot))
            {
                // A complaint asks for a second tap before it is sent.
                if (GUILayout.Button(new GUIContent(IsArmed("report") ? L("Точно пожаловаться?") : L("Жалоба"), L("Три жалобы от разных соседей скрывают рисунки")), _btn, GUILayout.ExpandWidth(false)) && Arm("report")) Send(Cmd.Report(_view.plot));
            }
            if (IsOpen("raid") && GUILayout.Button(new GUIContent(L("Рейд"), L("Выбрать рейд и сложность, позвать соседей")), _btnDanger, GUILayout.ExpandWidth(false))) _panel = Panel.Raid;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            // Bots get no mute, unfriend or mail controls, so none of these commands is sent for
            // one.
            if (!home && !IsBot(_view.plot))
            {
                bool muted = IsMuted(_view.plot);
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                if (GUILayout.Button(new GUIContent(muted ? L("Вернуть звук") : L("Заглушить"), muted
                    ? L("Снова видеть его чат и облачка")
                    : L("Не видеть его чат, облачка и приглашения. Он не узнает")), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.Mute(_view.plot, !muted));
                // Removing a friend asks for confirmation and takes you home.
                if (!IsNear(_view.plot) && Confirm("unfriend", L("Удалить из друзей"), _btn, GUILayout.ExpandWidth(false)))
                {
                    // Unfriend is sent before going home, so the visit ends only after the removal
                    // is requested.
                    Send(Cmd.Unfriend(_view.plot));
                    Send(Cmd.Home());
                }
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUI.SetNextControlName("mail");
                _mailDraft = GUILayout.TextField(_mailDraft, 140, _field, GUILayout.ExpandWidth(true));
                if (string.IsNullOrEmpty(_mailDraft) && Event.current.type == EventType.Repaint)
                {
                    Rect hr = GUILayoutUtility.GetLastRect();
                    GUI.Label(new Rect(hr.x + U(9), hr.y, hr.width, hr.height), L("записка в почтовый ящик…"), _muted);
                }
                // An empty or all-space note cannot be sent, and the text is trimmed before
                // sending.
                GUI.enabled = _guiBase && _mailDraft.Trim().Length > 0;
                if (GUILayout.Button(new GUIContent(L("В ящик"), L("Сосед прочтёт, даже если сейчас не в сети")), _btn, GUILayout.ExpandWidth(false)))
                {
                    Send(Cmd.MailSend(_view.plot, _mailDraft.Trim()));
                    _mailDraft = "";
                }
                GUI.enabled = _guiBase;
                GUILayout.EndHorizontal();
            }
            // These controls appear only when visiting a neighbour the server placed.
            if (!home && IsNear(_view.plot))
            {
                GUILayout.Label(L("Сосед поселился рядом сам — сервер подбирает тех, кто играет в те же часы"), S("muted-wrap", () => new GUIStyle(_muted) { wordWrap = true }));
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                if (!IsBot(_view.plot) && GUILayout.Button(new GUIContent(L("В друзья"), L("Если согласится — останетесь соседями навсегда")), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.FriendAsk(_view.plot));
                // Moving away also asks for confirmation and takes you home.
                if (Confirm("near-move", L("Переехать"), _btn, GUILayout.ExpandWidth(false)))
                {
                    // Moving away is sent before going home, in the same order as unfriending.
                    Send(Cmd.NearMove(_view.plot));
                    Send(Cmd.Home());
                }
                GUILayout.EndHorizontal();
            }

            GUILayout.Space(U(4));
            DrawGiftCard();
        }

        // A chest of gifts for the host while your hero visits. Coins are
        // left out of the chest.
        void DrawGiftCard()
        {
            bool visiting = _view != null && !string.IsNullOrEmpty(_view.hero_at);

            // The total is summed and clamped before the early return, so amounts stay within
            // stock even while the hero is not visiting.
            int given = 0;
            foreach (string id in ItemOrder)
            {
                _gift.TryGetValue(id, out int n);
                // Amounts are clamped to what is held now.
                _gift[id] = (int)System.Math.Max(0, System.Math.Min(n, Have(id)));
                given += _gift[id];
            }

            if (!visiting)
            {
                GUILayout.Label(L("Сундук-подарок — когда твой герой в гостях у соседа"), _muted);
                return;
            }

            Heading(L("Сундук для {0}", _view.hero_at));
            var have = new System.Collections.Generic.List<string>();
            // Coins never go in the chest, and at most six kinds are listed. The list fills in
            // ItemOrder order.
            foreach (string id in ItemOrder)
                if (id != "coin" && Have(id) > 0 && have.Count < 6) have.Add(id);
            // Every stepper is disabled while the chest cannot be left.
            GUI.enabled = _guiBase && visiting;
            for (int row = 0; row < have.Count; row += 2)
            {
                GUILayout.BeginHorizontal();
                for (int col = row; col < row + 2 && col < have.Count; col++)
                {
                    string id = have[col];
                    GUILayout.Label(ItemName(id), _text2, GUILayout.Width(U(62)));
                    // This item may use whatever the chest has left plus what it already holds.
                    // With a cap of 20, 7 given and 3 of them this item, room is 16.
                    int room = GiftMaxItems - given + _gift[id];
                    // The upper bound is also limited by stock, so the stepper can never exceed
                    // either the chest cap or what is held.
                    _gift[id] = Stepper(_gift[id], 0, (int)System.Math.Min(Have(id), room));
                    GUILayout.Space(U(6));
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            if (have.Count == 0)
                GUILayout.Label(L("Склад пуст — нечего положить"), _muted);
            GUILayout.FlexibleSpace();
            // The button is enabled only when something is in the chest.
            GUI.enabled = _guiBase && (visiting && given > 0);
            if (GUILayout.Button(L("Оставить сундук ({0})", given), given > 0 && visiting ? _btnPrimary : _btn, GUILayout.Height(U(32))))
            {
                Send(Cmd.Gift(_gift));
                // The chest is emptied only after the send, so the amounts go out exactly as shown
                // on the button.
                _gift.Clear();
            }
            GUI.enabled = _guiBase;
        }
    }
}
