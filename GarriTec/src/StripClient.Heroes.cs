/*
 * Draws the heroes in the strip, stacks their name and bubble plates in rows, and turns mouse
 * events into actions. LayoutLabels gives each hero id a row level, and DrawHero uses that level
 * to place the hero's plates. DrawHero briefly overwrites the snapshot hero's x, anim and dir with
 * the values to display, draws the hero, then puts the real values back. During Repaint it also
 * collects the hero rects, name rects and label data that HeroesAt, DrawHoverHero, HeroChosen and
 * HandleClicks later read. HandleClicks checks drags, placement, buttons, open panels, heroes,
 * chests and buildings in a fixed order of priority.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    /// <summary>
    /// Полоска внизу экрана: Unity рисует персонажей и соцслой (IMGUI),
    /// авторитарный мир на сервере.
    /// </summary>
    public partial class StripClient : MonoBehaviour
    {
        #region Drawing

        /// <summary>
        /// Searches the view's heroes one by one for the id equal to _me; returns null when there
        /// is no view, no hero list or no match.
        /// </summary>
        private GarriTec.Net.HeroView MyHero()
        {
            if (_view?.heroes == null) return null;
            foreach (var h in _view.heroes) if (h.id == _me) return h;
            return null;
        }

        /// <summary>Отрисовочная позиция героя: интерполяция хода между снимками (юниты полоски).</summary>
        private float ShownX(HeroView h, float k)
        {
            // Uses the smoothed position from _shownX when it has an entry for this id, otherwise
            // the snapshot x, then scales by k to pixels; e.g. x = 50 with k = 8 gives 400.
            return (_shownX.TryGetValue(h.id, out float x) ? x : h.x) * k;
        }

        private string BubbleOf(HeroView h)
        {
            // A local bubble wins while its expiry time is still ahead; after that the server
            // bubble is used, and if that is empty, ChatLine for the hero.
            if (_localBubbles.TryGetValue(h.id, out var lb) && lb.until > Time.time) return lb.text;
            return string.IsNullOrEmpty(h.bubble) ? ChatLine(h) : h.bubble;
        }

        /// <summary>
        /// Ряды ярлыков героев: свой первым, остальные слева направо; перекрывающиеся уходят выше.
        /// Соседи в полосе бывают вплотную — без ряда они слипались в одно пятно.
        /// </summary>
        private Dictionary<int, int> LayoutLabels(List<HeroView> heroes, float k)
        {
            // Sorts a copy, so the caller's list keeps its order.
            var order = new List<HeroView>(heroes);
            order.Sort((a, b) => {
                int ma = a.id == _me ? 1 : 0, mb = b.id == _me ? 1 : 0;
                // ma is 1 only for our own hero, so it sorts before everyone and claims the lowest
                // rows first; the rest are ordered by shown pixel x.
                if (ma != mb) return ma < mb ? 1 : -1;  // своё имя первым — ему нижний ряд
                return ShownX(a, k).CompareTo(ShownX(b, k));
            });
            var rows = new List<List<(float l, float r)>>();
            var levels = new Dictionary<int, int>();
            // The padding on both sides makes plates that nearly touch count as overlapping.
            float gap = 6 * _ui;
            foreach (var h in order)
            {
                float w = PlateW(h.name, _label);
                string bub = BubbleOf(h);
                int pair = 1;
                // A hero with a bubble needs two stacked rows, name and bubble above it, and the
                // reserved width is the wider of the two plates.
                if (!string.IsNullOrEmpty(bub)) { w = Mathf.Max(w, PlateW(bub, _labelDark)); pair = 2; }
                float cx = ShownX(h, k), l = cx - w / 2 - gap, r = cx + w / 2 + gap;
                // Climbs until all pair rows starting at row are clear over [l, r]; rows not yet
                // created count as clear, so the loop always ends.
                int row = 0;
                while (!RowsFree(rows, row, pair, l, r)) row++;
                int need = row + pair;
                while (rows.Count < need) rows.Add(new List<(float, float)>());
                // Reserves the interval in every row used. Example: A has a bubble and takes
                // [64,136] in rows 0 and 1; B at [90,150] with no bubble is blocked in rows 0 and
                // 1 and gets level 2.
                for (int i = row; i < need; i++) rows[i].Add((l, r));
                levels[h.id] = row;
            }
            return levels;
        }

        private static bool RowsFree(List<List<(float l, float r)>> rows, int from, int count,
            float l, float r)
        {
            // Strict comparisons make it an open-interval test, so segments that only touch at an
            // end do not collide; indexes at or past rows.Count have no segments.
            for (int i = from; i < from + count && i < rows.Count; i++)
                foreach (var seg in rows[i])
                    if (l < seg.r && r > seg.l) return false;
            return true;
        }

        /// <summary>
        /// Нижний край кнопки меню: чужой ярлык выше этой границы не рисуем,
        /// чтобы он не наезжал на кнопку.
        /// </summary>
        private float TopRowBottom()
        {
            // The negated comparison also treats a NaN height as no button; float.MinValue makes
            // the by < topRow test always fail.
            if (!(_menuButton.height > 0)) return float.MinValue;
            return _menuButton.yMax + 2 * _ui;
        }

        /// <summary>
        /// k converts strip units to pixels, gy is the ground y, px is the world pixel size, and
        /// level is the row index from LayoutLabels.
        /// </summary>
        private void DrawHero(HeroView h, float k, float gy, int px, bool repaint, int level)
        {
            // своего героя тащат мышью — он идёт за курсором
            bool drag = _dragging && h.id == _me;
            Vector2 mp = drag ? StripWindow.CursorInWindow() : Vector2.zero;
            var look = Outfit(h, h.look);
            // h is the snapshot object itself, so its real values are saved here and restored at
            // the end of the method.
            var realX = h.x; var realAnim = h.anim; var realDir = h.dir;
            h.x = ShownUnits(h);           // позиция — интерполяция снимков ходока
            // While dragged, the position follows the cursor, clamped to 1..99 strip units, and
            // the hero faces the side it has moved toward from the drag start.
            if (drag) { h.x = Mathf.Clamp(mp.x / k, 1, 99); h.anim = "walk"; h.dir = mp.x >= _dragStart.x ? 1 : -1; }
            bool trail = !drag && TrailMoving(h.id);
            // gt is -1 while dragging; a value of 0 or more means a greeting is running: the hero
            // is drawn asleep until 1.6, then idle.
            float gt = drag ? -1 : GreetT(h);
            if (gt >= 0) { trail = false; h.anim = gt < 1.6f ? "sleep" : "idle"; }
            if (trail)
            {
                h.anim = "walk";
                h.dir = TrailDir(h.id, h.dir);
            }
            float cx = drag ? mp.x : ShownX(h, k);
            int fp = HeroPx(px);       // фигура героя мельче мира
            // В пути ходят кадрами, на месте — стоят
            int frame = drag ? ((int)(Time.time * 22) % 8) : trail ? TrailFrame(h.id) : 0;
            float marker = 0;
            float heroY = gy;      // земля под героем — для тени и питомца
            // Lifts the dragged figure toward the cursor (36 fp is its height), while heroY keeps
            // the real ground for the shadow and the pet.
            if (drag) gy = Mathf.Min(gy, mp.y + 36 * fp + px);
            // за столом: героя прикрывает парта — и подпись выше
            bool focusing = h.anim == "focus";
            // marker is subtracted from gy in DrawHeroBody, so -2 px draws the body two px lower,
            // behind the desk.
            if (focusing) { DrawFocusDesk(cx, gy, px, h.dir); marker = -2 * px; }
            SocialBefore(h);
            // The second argument is the lift ratio: 0 when the hero stands on the ground, and it
            // grows as the drag raises the figure.
            Shadow(cx, heroY, 22 * fp * 0.6f, (heroY - gy) / (36 * fp * 1.5f));
            DrawPet(h, cx, k, heroY, px, repaint);
            int pose = 0;
            if (h.anim == "work")
            {
                var (t0, s0) = WorkTool(h.task);
                // The per-id offset 0.37 * id keeps heroes out of step; the phase wraps every 2 /
                // speed seconds, e.g. about 0.56 s for the axe at 3.6.
                pose = HeroArt.Work(t0, HeroArt.SwingPhase(Mathf.Repeat((Time.time * s0 + h.id * 0.37f) / 2, 1)));
                WorkHit(h, cx, gy, fp, t0, s0);
            }
            float dir = h.dir;
            if (h.joy && trail && !s_calm)        // радостный подпрыгивает на ходу
                marker += Mathf.Round(Mathf.Abs(Mathf.Sin(Time.time * 9 + h.id)) * 1.5f) * fp;
            if (h.anim == "idle" && !drag)        // мелкая жизнь стоячего: переступ и задумчивый взгляд
            {
                float ph = Time.time + h.id * 1.3f;
                // For 0.35 s out of every 2.6 s the body drops one hero pixel, and for 1.8 s out
                // of every 9 s only the drawn facing flips; h.dir is untouched.
                if (Mathf.Repeat(ph, 2.6f) < 0.35f) marker = -fp;
                if (Mathf.Repeat(ph, 9f) < 1.8f) dir = -dir;
            }
            // Our own hero raises a hand while the cursor is over its 22 by 36 hero-pixel box and
            // it is idle or resting.
            bool point = h.id == _me && !drag && (h.anim == "idle" || h.anim == "rest")
                && new Rect(cx - 22 * fp / 2f, gy - 36 * fp, 22 * fp, 36 * fp).Contains(
                    StripWindow.CursorInWindow());
            if (!drag && PointsUp(h)) point = true;
            if (h.id == _me && !drag && Time.time < _celebrateUntil && h.anim != "walk" && h.anim != "rest") { point = true; pose = 0; }
            // машет рукой — жест виден всем
            if (!drag && gt < 0 && WaveNow(h.id) && h.anim != "rest") { point = true; pose = 0; }
            // зевок — только у нас, не серверный факт
            if (!drag && gt < 0 && Yawning(h))
            {
                point = true; pose = 0;
                // Writes a new bubble only when there is none or it has expired, so the 1.4 s
                // expiry is not pushed forward on every frame.
                if (!_localBubbles.TryGetValue(h.id, out var yb) || yb.until < Time.time)
                    _localBubbles[h.id] = (L("Ааах…"), Time.time + 1.4f);
            }
            // дыхание: покой чуть тянется, идущий приседает на шагах; тащимого вытягивает
            var matS = BeginScale(drag ? new Vector2(0.95f, 1.06f) : SquashScale(h.id),
                                  new Vector2(cx, gy));
            // The greeting wins, then rest unless pointing, else the normal body; its last
            // argument is the wave pose when pointing, -1 when standing without work or sleep,
            // otherwise 0.
            Rect r = gt >= 0
                ? DrawGreeting(h, look, cx, gy, fp, gt)
                : h.anim == "rest" && !point
                ? DrawRest(h, look, cx, gy, px, fp)
                : DrawHeroBody(look, cx, gy - marker, fp, dir < 0, frame, Blink(h.id), pose,
                            point ? HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Wave, HeroArt.Prop.None) :
                            (!trail && !drag && pose == 0 && h.anim != "sleep") ? -1 : 0);
            // Closes the scale opened above, so the rod, the social marks and the labels are drawn
            // unscaled.
            EndScale(matS);
            DrawRod(h, r, px, gy);
            DrawSocial(h, r, cx, gy, fp);
            // One label row is at least 18 UI units high, or the plate height plus padding if that
            // is taller.
            float bubT = Mathf.Max(18f * _ui, PlateH + 3 * PlateP);
            float bottom = gy - 36 * fp - HatRisePx(look != null ? look.hat : null, fp);
            DrawJoyNotes(h, cx, bottom, fp);
            // Each level raises the plate one more row: bottom 300, bubT 20, level 2 gives by =
            // 300 - 20 - 40 = 240.
            float by = bottom - bubT - level * bubT;
            // чужой ярлык слишком высоко или под кнопкой меню не рисуем; свой прижимаем под кнопку
            float topRow = TopRowBottom();
            // Another hero's label becomes thin when it is above MaxLabelLevel or would reach up
            // under the menu button; thin labels get no plate, bubble, connector or name rect. Our
            // own label is never thin and is pushed down instead.
            bool thin = (level > MaxLabelLevel || by < topRow) && h.id != _me;
            if (h.id == _me) by = Mathf.Max(by, topRow);
            // поднятый ярлык связан с героем тонкой чертой
            if (level > 0 && !thin)
                Fill(new Rect(cx - 0.5f * _ui, by + bubT - 2 * _ui, _ui, bottom - by - bubT + 2 * _ui), "#ffffff99");

            if (h.anim == "sleep") Pill("z Z", cx + 12 * _ui, bottom - 4 * _ui, new Color(0, 0, 0, 0), _label, TextAnchor.UpperCenter);
            if (focusing) Pill(L("в фокусе"), cx - 6 * px, bottom + 4 * px,
                new Color32(92, 70, 30, 200), _small, TextAnchor.UpperRight);
            // Штамп "бот": житель улицы, не живой игрок — и это видно
            bool bot = !string.IsNullOrEmpty(h.bot);
            string title = bot ? $"{h.name} · {h.bot}" :
                string.IsNullOrEmpty(h.title) ? h.name : $"{h.name} · {h.title}";
            // A thin label gets a zero-size rect, which DrawHoverHero detects by its height of 0.
            Rect nameRect = thin ? new Rect(cx, bottom - bubT, 0, 0) :
                Plate(title, cx, by, false, h.id == _me ? PlateMine :
                    bot ? PlateBot : PlateDark, _label);
            // Что значит штамп "бот" словами — подсказка при наведении на ярлык
            if ((bot && !thin) && repaint && nameRect.Contains(StripWindow.CursorInWindow()))
                Pill(L("Житель улицы, не живой игрок: помогает и торгует, пока рядом мало соседей"),
                     cx, by - 2 * bubT,
                     new Color32(30, 24, 30, 235), _small);
            string bubble = BubbleOf(h);
            // The bubble sits one row above the name, matching the two rows reserved in
            // LayoutLabels.
            if (!string.IsNullOrEmpty(bubble) && !thin)
                Plate(bubble, cx, by - bubT, true, PlateLight, _labelDark);
            // Hit-test lists are filled only on Repaint; our own hero's rect is padded by 4 UI
            // units on each side, so it is easier to hit.
            if (repaint)
            {
                float pad = h.id == _me ? 4 * _ui : 0;
                _heroRects.Add((new Rect(r.x - pad, r.y - pad, r.width + pad * 2, r.height + pad * 2), h.id));
                if (!thin) _nameRects.Add((nameRect, h.id));
                _heroLabels[h.id] = (nameRect, h.name, cx, bottom);
            }
            // вернуть снимку настоящие значения
            h.x = realX; h.anim = realAnim; h.dir = realDir;
        }

        /// <summary>
        /// A hit on a name plate returns that single id at once; otherwise every body rect under p
        /// is collected, nearest centre x first, without duplicates.
        /// </summary>
        private List<int> HeroesAt(Vector2 p)
        {
            var ids = new List<int>();
            foreach (var n in _nameRects) if (n.rect.Contains(p)) { ids.Add(n.id); return ids; }
            var cands = new List<(float d, int id)>();
            foreach (var hr in _heroRects)
                if (hr.rect.Contains(p)) cands.Add((Mathf.Abs(hr.rect.center.x - p.x), hr.id));
            cands.Sort((a, b) => a.d.CompareTo(b.d));   // ближе к курсору — первее
            foreach (var c in cands) if (!ids.Contains(c.id)) ids.Add(c.id);
            return ids;
        }

        private void DrawHoverHero()
        {
            // Draws only on Repaint, on top of the strip.
            if (Event.current.type != EventType.Repaint) return;
            var ids = HeroesAt(StripWindow.CursorInWindow());
            if (ids.Count == 0 || !_heroLabels.TryGetValue(ids[0], out var lb)) return;
            // Item2 is the name; with three ids under the cursor the plate reads "+2".
            string title = lb.Item2 + (ids.Count > 1 ? L("  (+{0} рядом — клик покажет всех)", ids.Count - 1) : "");
            // A thin label has height 0, so the hover plate goes 18 UI units above the head point.
            float y = lb.Item1.height > 0 ? lb.Item1.y : lb.Item4 - 18 * _ui;
            Plate(title, lb.Item3, y, false, PlateHover, _labelDark);
        }

        private void HeroChosen(int id)
        {
            // Away from the yard, only another hero opens the person panel; clicking our own hero
            // does nothing.
            if (Away)
            {
                if (id != _me) { _personId = id; OpenPanel(Panel.Person); }
                return;
            }
            Rect anchor = _heroLabels.TryGetValue(id, out var lb) ?
                new Rect(lb.Item3 - 1, lb.Item4, 2, 2) : new Rect(Screen.width / 2f, Screen.height - _height, 2, 2);
            OpenPopup(Panel.Hero, id, anchor);
        }

        private void DrawPickPanel()
        {
            if (!PanelHeader(L("Кого выбрать? Здесь стоят несколько"))) return;
            const int cols = 4;
            // Four buttons per row: six ids give rows of 4 and 2.
            for (int i = 0; i < _pickIds.Count; i += cols)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < i + cols && j < _pickIds.Count; j++)
                {
                    int id = _pickIds[j];
                    // Falls back to "#" plus the id when no label was recorded.
                    string nm = _heroLabels.TryGetValue(id, out var lb) ? lb.Item2 : "#" + id;
                    if (id == _me) nm += L(" (ты)");
                    if (GUILayout.Button(nm, _btn, GUILayout.Width(180 * _ui))) HeroChosen(id);
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
        }

        private string NoteByName(string name)
        {
            // Uses the first neighbour with that name; returns an empty note when none matches.
            foreach (var p in AllNeighbours())
                if (p.name == name) return DoorNote(p);
            return "";
        }

        private static string DoorNote(PlotInfo p)
        {
            // Online and focusing gives the focus note, online otherwise gives nothing, offline
            // gives the asleep note.
            if (p.online) return p.focus ? L(" (в фокусе)") : "";
            return L(" (спит)");
        }

        private void DrawDoors(float top)
        {
            // With a server view the door names come from it; without one, from the first entries
            // of _left and _right.
            string l = _view != null
                ? (string.IsNullOrEmpty(_view.door_left) ? L("край улицы") : "← " + _view.door_left + NoteByName(_view.door_left))
                : _left.Length != 0 ? "← " + _left[0].name + DoorNote(_left[0]) : L("край улицы");
            string r = _view != null
                ? (string.IsNullOrEmpty(_view.door_right) ? L("край улицы") : _view.door_right + NoteByName(_view.door_right) + " →")
                : _right.Length != 0 ? _right[0].name + DoorNote(_right[0]) + " →" : L("край улицы");
            // An id of 0 means the name matched no neighbour, and the door is drawn as a plain
            // label instead of a Visit button.
            int leftId = DoorId(_view != null ? _view.door_left : _left.Length != 0 ? _left[0].name : null);
            int rightId = DoorId(_view != null ? _view.door_right : _right.Length != 0 ? _right[0].name : null);
            var col = new Color(PlateDark.r, PlateDark.g, PlateDark.b, 0.55f);
            if (leftId > 0) PlateButton(l, 6 * _ui, top + 4 * _ui, IsBot(leftId) ? PlateBot : PlateWood, () => Send(Cmd.Visit(leftId)), TextAnchor.UpperLeft);
            else Plate(l, 6 * _ui, top + 4 * _ui, false, col, _small, TextAnchor.UpperLeft);
            if (rightId > 0) PlateButton(r, Screen.width - 6 * _ui, top + 4 * _ui, IsBot(rightId) ? PlateBot : PlateWood, () => Send(Cmd.Visit(rightId)), TextAnchor.UpperRight);
            else Plate(r, Screen.width - 6 * _ui, top + 4 * _ui, false, col, _small, TextAnchor.UpperRight);
        }

        private int DoorId(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            // Left is searched before right, and the first match wins when names repeat.
            foreach (var p in _left) if (p.name == name) return p.id;
            foreach (var p in _right) if (p.name == name) return p.id;
            return 0;
        }

        /// <summary>Плашка инвентаря нужна, когда в ней есть на что смотреть: запас менялся
        /// (и ещё пять секунд после этого), открыто меню, летят предметы, курсор над полосой
        /// или какой-то запас упёрся в потолок.</summary>
        private bool InvBarWanted()
        {
            // A rolling hash of keys and counts; any change restarts the five-second display
            // window.
            long sig = 17;
            foreach (var kv in _inv) sig = sig * 31 + kv.Key.GetHashCode() * 7 + kv.Value;
            if (sig != _invSig) { _invSig = sig; _invShowUntil = Time.time + 5f; }
            if (Time.time < _invShowUntil || _menuOpen || _flyers.Count > 0) return true;
            // курсор над полоской — плашка видна
            var cm = StripWindow.CursorInWindow();
            // Covers the whole window, so it holds whenever the cursor is anywhere over the strip.
            if (cm.x >= 0 && cm.y >= 0 && cm.x <= Screen.width && cm.y <= Screen.height) return true;
            // запас у потолка — класть уже некуда
            if (_cap > 0) foreach (var kv in _inv)
                if (kv.Key != "coin" && kv.Value >= _cap) return true;
            return false;
        }

        private void DrawHud(float W, float top)
        {
            Rect bar;
            // Offline or away, a status pill replaces the inventory bar, and _hudRect is cleared.
            if (!_online || Away)
            {
                string status = !_online ? _status :
                    InForest ? L("Осенний лес · {0} из 20 · ♦ соседи · {1}", _forest.Length, InventoryText(false)) :
                    L("Площадь · зал {0} · {1} из 40 · ♦ соседи · {2}", _squareId, _square.Length, InventoryText(false));
                bar = Pill(status, W / 2f, top + 4 * _ui, new Color32(30, 24, 30, 150), _small);
                _hudRect = Rect.zero;
            }
            else if (InvBarWanted())
            {
                // в гостях плашка подписана хозяином двора
                string where = _view != null && !_view.home ? L("В гостях у {0}", _view.owner) : null;
                bar = DrawInvBar(W / 2f, top + 4 * _ui, where);
            }
            else
                bar = new Rect(W / 2f, top + 4 * _ui, 0, 0);
            // «Сегодня» — рядом с плашкой, ровно в её строке
            if (!Away && bar.width > 0) DrawToday(bar.x - 6 * _ui, top + 4 * _ui);
            if (_online && (_forceInvTip || bar.Contains(StripWindow.CursorInWindow())))
                DrawInvTip(bar);

            float by = top + 46 * _ui;
            // последние две строки лога, не старше восьми секунд
            for (int i = Mathf.Max(0, _log.Count - 2); i < _log.Count; i++)
            {
                var (ln, sent, t) = _log[i];
                if (Time.time - t > 8) continue;
                Pill((sent ? "S → " : "") + ln, W / 2f, by,
                    sent ? new Color32(46, 125, 79, 200) : new Color32(30, 24, 30, 170), _small);
                by += 18 * _ui;
            }

            if (_error != null && Time.time < _errorUntil)
                Pill(_error, W / 2f, by, new Color32(179, 38, 30, 230), _small);
        }

        #endregion

        #region Input

        private void SendChat()
        {
            // Whitespace-only text is not sent; after sending, the field is cleared and focused
            // again.
            string t = _chatText.Trim();
            if (t.Length == 0) return;
            Send(Away ? Cmd.SquareChat(t) : Cmd.Chat(t));
            _chatText = "";
            _focusChat = true;
        }

        private void ToggleMenu()
        {
            SetMenu(!_menuOpen);
        }

        private void HandleClicks()
        {
            var e = Event.current;
            // An active hero drag takes every event before anything else.
            if (HandleHeroDrag(e)) return;          // перетаскивание своего героя
            // The ball drag is skipped while the cursor is over the open menu.
            if (!_menuOpen || !_menuRect.Contains(e.mousePosition))
                if (HandleBallDrag(e)) return;      // перетаскивание своего шара

            if (e.type != EventType.MouseDown) return;

            if (!InRaid || !_raidExpanded)
                if ((!_menuOpen || !_menuRect.Contains(e.mousePosition)) && PlacementClick(e)) { e.Use(); return; }

            // Сначала кнопки — только левой кнопкой мыши
            if (e.button > 1) return;
            bool right = e.button == 1;
            if (!right)
                for (int i = _buttons.Count - 1; i >= 0; i--)   // the one drawn on top first
                {
                    var b = _buttons[i];
                    if (!b.r.Contains(e.mousePosition)) continue;
                    b.act();
                    e.Use();
                    return;
                }

            if (InRaid && _raidExpanded) return;

            // клик по открытым плашкам не проваливается во двор
            if (_menuOpen && _menuRect.Contains(e.mousePosition)) return;
            if (_houseOpen)
                if (_houseRect.Contains(e.mousePosition) || _pickRect.Contains(e.mousePosition)) return;
            if (_popOpen && _popRect.Contains(e.mousePosition)) return;

            if (!right && _menuButton.Contains(e.mousePosition))
            {
                // Closes the house before toggling the menu, so the two don't stay open together.
                CloseHouse();
                ToggleMenu(); e.Use();
                return;
            }
            // кнопка дома: из гостей — домой, дома — наблюдать
            if (!right && _homeButton.Contains(e.mousePosition))
            {
                if (_view != null && !_view.home) Send(Cmd.Home());
                else Send(Cmd.Watch(true));
                e.Use();
                return;
            }

            if (!right)
                if (SquareClick(e.mousePosition) || ForestClick(e.mousePosition)) { e.Use(); return; }

            // своего героя берут левой кнопкой
            if (InForest || !Away && _view != null)
                if (e.button == 0 && OwnHeroAt(e.mousePosition)) { _dragArm = true; _dragging = false; _dragStart = e.mousePosition; e.Use(); return; }

            // питомцы — на правую кнопку
            if (right) foreach (var pr in _petRects)
                if (pr.rect.Contains(e.mousePosition))
                {
                    OpenPopup(Panel.Pet, pr.id, pr.rect);
                    e.Use(); return;
                }

            var ids = HeroesAt(e.mousePosition);
            // One hero: a right click or being away opens it; a left click in the yard only shows
            // a local greeting bubble over our own hero for 2 s.
            if (ids.Count == 1)
            {
                if (right || Away) HeroChosen(ids[0]);
                else _localBubbles[_me] = (L("Привет!"), Time.time + 2f);   // приветствие только у себя, без сети
                e.Use(); return;
            }
            // Several heroes under the cursor open a pick list anchored at the click.
            if (ids.Count > 1)
            {
                _pickIds = ids;
                OpenPopup(Panel.Pick, 0, new Rect(e.mousePosition, Vector2.zero));
                e.Use(); return;
            }

            // Chests open only with the left button, and only in our own yard.
            foreach (var c in _chestRects)
                if (!right && _view != null && _view.home && c.rect.Contains(e.mousePosition))
                {
                    Send(Cmd.OpenChest(c.id));
                    e.Use(); return;
                }

            foreach (var b in _buildingRects)
                if (b.rect.Contains(e.mousePosition))
                {
                    BuildingView bld = FindBuilding(b.id);
                    // isHome needs a finished building (not a site) whose definition has the home
                    // flag.
                    bool isHome = bld != null && !bld.site && Def(bld.kind) is { home: true };
                    // A stall opens the market at home or the shop when visiting, for either
                    // button; otherwise right opens the building popup, left opens the house or
                    // sends Focus.
                    if (bld != null && !bld.site && bld.kind == "stall")
                        OpenPopup(_view.home ? Panel.Market : Panel.Shop, 0, b.rect);
                    else if (right)
                        OpenPopup(Panel.Building, b.id, b.rect);
                    else if (isHome)
                        OpenHouse(_view.plot);
                    else if (bld != null)
                    {
                        ClosePopup();
                        Send(Cmd.Focus(b.id));
                    }
                    e.Use(); return;
                }

            // On empty ground a left click closes one thing per click: the menu, then the house,
            // then the popup; HoldOnboarding can keep the menu open.
            if (right) return;
            if (_menuOpen)
            {
                if (!HoldOnboarding()) SetMenu(false);
                e.Use(); return;
            }
            if (_houseOpen) { CloseHouse(); e.Use(); return; }
            if (_popOpen) { ClosePopup(); e.Use(); }
        }

        #endregion

        #region Hero art

        private static void Fill(Rect r, string hex)
        {
            // Each hex string is parsed once and then served from ColorCache.
            if (!ColorCache.TryGetValue(hex, out Color c))
                ColorCache[hex] = c = PixelArt.Hex(hex);
            // Multiplies by the global tint and alpha before drawing the white texture.
            c = new Color(c.r * s_tint.r, c.g * s_tint.g, c.b * s_tint.b, c.a * s_alpha);
            GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, c, 0, 0);
        }

        private static int HeroPx(float px)
        {
            // Hero pixels are 42% of world pixels and never below 1: px 5 gives 2, px 1 gives 1.
            return Mathf.Max(1, Mathf.RoundToInt(px * 0.42f));
        }

        private static bool Blink(int seed)
        {
            // Eyes close for 0.12 s out of every 4.3 s, shifted by the seed.
            return (Time.time + seed * 0.37f) % 4.3f < 0.12f;
        }

        /// <summary>Инструмент и темп взмаха по зданию, где занят герой.</summary>
        private (HeroArt.Tool tool, float speed) WorkTool(int task)
        {
            // The last building with a matching id wins; no task or no match falls back to the
            // axe.
            BuildingView bld = null;
            if (task != 0 && _view?.buildings != null)
                foreach (var b in _view.buildings)
                    if (b.id == task) bld = b;
            if (bld == null) return (HeroArt.Tool.Axe, 3.6f);
            if (bld.site) return (HeroArt.Tool.Hammer, 5f);
            switch (bld.kind)
            {
                case "quarry":
                case "mine":
                    return (HeroArt.Tool.Pick, 2.6f);
                case "beds":
                    return (HeroArt.Tool.Beds, 1.4f);
                case "flowers":
                    return (HeroArt.Tool.Flowers, 1.4f);
                case "pen":
                    return (HeroArt.Tool.Bucket, 1.2f);
                case "workshop":
                case "atelier":
                    return (HeroArt.Tool.Hammer, 5f);
                default:
                    return (HeroArt.Tool.Axe, 3.6f);
            }
        }

        private Rect DrawHeroBody(HeroLook lk, float cx, float bottom, float fp, bool flip, int frame, bool blink,
            int work = 0, int pose = 0)
        {
            // наклон на ветру и неспешный вдох стоячего
            float sway = Wind() * (flip ? 1 : -1) * 1.4f + Mathf.Sin(Time.time * 1.1f + cx * 0.013f) * 0.7f;
            // Leans only when the sway reaches 0.55; in calm mode never.
            int lean = s_calm || Mathf.Abs(sway) < 0.55f ? 0 : (int)Mathf.Sign(sway);
            // Breathes only on standing frame 0 with no work pose, for 45% of a cycle of about 2.4
            // s.
            int breath = s_calm || frame != 0 || work != 0
                || !(Mathf.Repeat(Time.time * 0.42f + cx * 0.0137f, 1) < 0.45f) ? 0 : 1;
            Rect body = DrawSprite(HeroArt.Get(lk, frame, blink, work, pose, lean, breath, false), cx,
                bottom + HeroArt.FootGap(work, pose) * fp, fp, flip);
            Vector2Int tilt = HeroArt.Lean(work);
            // Total vertical offset of the body, so the emblem and the hat follow it.
            int drop = HeroArt.Bob(frame) + HeroArt.WorkDrop(work) + HeroArt.PoseDrop(pose) + tilt.y + breath;
            // A front pose uses a fixed column; a flipped side view uses column 10 and mirrors the
            // tilt.
            int emblemX = HeroArt.Front(pose) ? HeroArt.EmblemColFront : (flip ? 10 : HeroArt.EmblemCol) + (flip ? -tilt.x : tilt.x);
            DrawCanvas(lk?.emblem, body.x + emblemX * fp, body.y + (HeroArt.EmblemRow + drop) * fp, fp, false);
            // поверх эмблемы — руки
            if (lk?.emblem != null && lk.emblem.w > 0)
                DrawSprite(HeroArt.Get(lk, frame, blink, work, pose, lean, breath, true), cx,
                    bottom + HeroArt.FootGap(work, pose) * fp, fp, flip);
            // The hat box shifts by the same tilt as the head.
            var hatBox = new Rect(body.x + (flip ? -tilt.x : tilt.x) * fp, body.y, body.width, body.height);
            DrawHat(lk?.hat, hatBox, fp, flip, drop, HeroArt.Front(pose));
            return body;
        }

        #endregion

    }
}
