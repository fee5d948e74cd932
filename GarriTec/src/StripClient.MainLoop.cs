using System;
using System.Collections.Generic;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    /// <summary>The strip: a thin window pinned to the bottom of the screen with the client inside.</summary>
    public partial class StripClient : MonoBehaviour
    {
        // ---------- Plot event: one more surprise by the door ----------
        private void DrawPlotEvent(float W, float k, float gy, float px)
        {
            var ev = _view?.@event;
            // An eid of 0 means there is no event, even when the view carries an event object.
            if (ev is null || ev.eid == 0) return;
            float ex = ev.ex * k;
            switch (ev.ekind)
            {
                case "rain":
                    var e = Event.current;
                    // Rain has no button, so on every non-Repaint pass the whole method returns
                    // here and draws nothing. Layout and input events get no rects from it.
                    if (e.type != EventType.Repaint) return;
                    float t = Time.time;
                    for (int i = 0; i < 70; i++)
                    {
                        // Mathf.Repeat wraps each drop across the width. The 97.3 step spreads the
                        // 70 drops so they do not bunch: at t = 0, drop 1 sits at 97.3 and drop 2
                        // at 194.6.
                        var x = Mathf.Repeat(i * 97.3f + t * 41, W);
                        // Drops fall at 120 units a second inside a band 26 px tall that ends at
                        // the ground line. When a drop passes the bottom it wraps back to the top
                        // of the band, so rain never reaches above gy - 26 px.
                        var y = (gy - 26 * px) + Mathf.Repeat(i * 13.7f + t * 120, 26 * px);
                        Plate(new Rect(x, y, 0.35f * px, 1.4f * px), new Color(0.55f, 0.75f, 1f, 0.55f * _fade), 0);
                    }
                    break;
                case "star":
                    // A twinkling star bobbing over the plot
                    float bob = Mathf.Sin(Time.time * 3f) * px;
                    float shine = 0.6f + 0.4f * Mathf.Sin(Time.time * 7f);
                    var glow = new Color(1f, 0.85f, 0.3f, shine * _fade);
                    float sy = gy - 9 * px + bob;
                    Plate(new Rect(ex - 1 * px, sy - 3 * px, 2 * px, 6 * px), glow, 0);
                    Plate(new Rect(ex - 3 * px, sy - 1 * px, 6 * px, 2 * px), glow, 0);
                    Plate(new Rect(ex - 0.5f * px, sy - 0.5f * px, 1 * px, 1 * px), new Color(1, 1, 1, _fade), 0);
                    Button(L("★ поймать"), ex, sy - 14 * px, new Color32(196, 35, 30, 240),
                        () => Send(Cmd.EventTake(ev.eid)));
                    break;
                case "stray":
                    DrawStray(ev, k, gy, px);
                    break;
                case "traveler":
                    // A tiny hooded figure carrying a bundle, heading for the hut
                    var cloak = new Color(0.35f, 0.3f, 0.45f, _fade);
                    Plate(new Rect(ex - 2 * px, gy - 9 * px, 4 * px, 9 * px), cloak, 0);
                    Plate(new Rect(ex - 1.5f * px, gy - 12 * px, 3 * px, 3 * px),
                        new Color(0.95f, 0.78f, 0.63f, _fade), 0);          // head
                    Plate(new Rect(ex - 2.5f * px, gy - 4 * px, 5 * px, 1.5f * px),
                        new Color(0.45f, 0.3f, 0.2f, _fade), 0);            // bundle
                    Plate(new Rect(ex + 3 * px, gy - 4 * px, 0.7f * px, 4 * px),
                        new Color(0.5f, 0.35f, 0.2f, _fade), 0);            // stick
                    Button(L("Путник: {0} · помочь", ev.etext),
                        ex, gy - 22 * px, new Color32(90, 70, 130, 240),
                        () => Send(Cmd.EventTake(ev.eid)));
                    break;
            }
        }

        // ---------- The notice board ----------
        /// <summary>Moments that earn an alert.</summary>
        private static bool Important(string text) =>
            text.Contains("зовёт тебя в соседи")   // invited into a street — get back in there
            || text.StartsWith("Набег енотов!")    // your street is being raided
            || text.StartsWith("Еноты забрались к") // the raid found your house
            || text.Contains("invites you to be neighbours")
            || text.StartsWith("Raccoon raid!")
            || text.StartsWith("Raccoons got into");
        private void Update()
        {
            Stall.At("update");
            Stall.Frame();
            if (Time.unscaledDeltaTime > 1.5f && Time.frameCount > 300)
                Debug.LogWarning($"[stall] {DateTime.Now:HH:mm:ss} long frame {Time.unscaledDeltaTime:0.0} s (menu {_menuOpen}, window {Screen.height}px)");
            if (_autoMoment && MyHero() is not null)
            {
                _autoMoment = false;
                _askName = false;
                SetMenu(false);
                Moment("test:" + DateTime.Now.Ticks, "Проба", ShownUnits(MyHero()!) * (Screen.width / PlotW), 3f);
            }
            FlushNotify();
            UpdateInvite();
            Music.Update(_soundOff ? 0f : _musicVolume);
            UpdateHeroDrag();
            UpdateBallDrag();
            UpdateMoments();
            // This drains every queued message in one frame. A message that fails to parse is
            // logged and skipped, so it never blocks the rest of the queue.
            while (_conn.Incoming.TryDequeue(out var raw))
            {
                Stall.At("net:parse");
                ServerMsg m;
                try { m = JsonUtility.FromJson<ServerMsg>(raw); }
                catch (Exception e) { Debug.LogWarning("плохое сообщение: " + e.Message); continue; }
                Stall.At("net:" + m.t);
                Handle(m);
            }
            Stall.At("update:after-net");
            // A connection that has gone quiet past SilenceLimit is dropped on purpose. This check
            // runs only while online, so an offline client is never dropped twice.
            if (_online && _conn.SilentFor > SilenceLimit)
            {
                Debug.LogWarning($"[net] {DateTime.Now:HH:mm:ss} server silent {_conn.SilentFor:0.0} s, dropping the connection");
                _conn.Drop();
            }
            UpdateRaid();
            // Autoplay gesture follows the destination hero, once.
            if (_autoGesture != null && _view?.heroes != null && MyHeroHere())
            {
                // Only once we have found ourselves among the heroes without stepping away
                if (_gestureAway && _view.home) { }
                else if (MyHero()?.anim != "walk")
                foreach (var h in _view.heroes)
                    if (h.id != _me && (h.anim == "work" || h.anim == "idle"))
                    { Send(Cmd.Gesture(h.id, _autoGesture)); _autoGesture = null; break; }
            }
            foreach (var h in _view?.heroes ?? Array.Empty<HeroView>())
            {
                // We remember where we dropped the sprite; server confirmation can lag that frame.
                float? drop = h.id == _me && Time.time < _dropUntil && Mathf.Abs(h.x - _dropX) > 0.5f ? _dropX : null;
                if (h.id == _me && drop is null) drop = GreetHold(); // being walked over while the greeter watches
                // Keep the trail a little behind the pointer, whatever the sender's frame loss was.
                if (h.id == _me && _dragging)
                    TrailReset(h.id, Mathf.Clamp(StripWindow.CursorInWindow().x / (Screen.width / PlotW), 1f, 99f));
                // Every hero's shown x is rebuilt from its trail each frame. The drawing and the
                // hit rects read _shownX, not h.x.
                _shownX[h.id] = HeroTrail(h.id, h.x, drop);
            }
            TrackPath(Time.deltaTime);
            NoteLastSeen();
            UpdateResize();
            UpdateReveal();
            UpdateHide();
            UpdateUpdater();
            // These window checks are throttled to twice a second because they query the desktop.
            // They are skipped while the window is hidden for a resize.
            if (StripWindow.IsNative && !HiddenForResize && Time.unscaledTime >= _nextPositionCheck)
            {
                _nextPositionCheck = Time.unscaledTime + 0.5f;
                StripWindow.TrackForeground();
                StripWindow.KeepOnTop();
                StripWindow.SetFullscreenHidden(_hideFullscreen && StripWindow.OtherIsFullscreen());
                AudioListener.pause = StripWindow.Hidden;
                CheckDisplayChanged();
                StripWindow.EnsurePosition(_windowHeight, _row * _height);
            }
            var cursor = StripWindow.CursorInWindow();
            bool interactive = IsInteractive(cursor);
            StripWindow.SetClickThrough(!interactive);
            UpdateFade(cursor, interactive);
            // Idle keeps the laptop cool; a window you are pointing at stays responsive.
            int want = StripWindow.Hidden ? 5 : InRaid && _raidExpanded ? 20 : (interactive || InRaid || _menuOpen || _houseOpen ? 30 : 15);
            // The frame rate is written only when it changes.
            if (Application.targetFrameRate != want) Application.targetFrameRate = want;
        }

        private void Handle(ServerMsg m)
        {
            // The handlers are tried in this order, and the first one that claims a message ends
            // dispatch. Reordering them changes which handler sees a message type that two of them
            // could accept.
            if (HandleRaidMsg(m)) return;
            if (HandleTradeMsg(m)) return;
            if (HandleFocusMsg(m)) return;
            if (HandleCraftMsg(m)) return;
            if (HandleSquareMsg(m)) return;
            if (HandleForestMsg(m)) return;
            if (HandleHouseMsg(m)) return;
            if (HandleStreetMsg(m)) return;
            if (HandleSeasonMsg(m)) return;
            if (HandleTutorialMsg(m)) return;
            if (HandlePetMsg(m)) return;
            if (HandleNatureMsg(m)) return;
            switch (m.t)
            {
                case "welcome":
                    Debug.Log($"[net] {DateTime.Now:HH:mm:ss} welcome");
                    // The session is reset before _me and the name are set, because the reset must
                    // not clear the identity this message brings.
                    ResetSession();
                    _me = m.you; _myName = m.name;
                    _online = true;   // before set_tz below, which Send refuses while offline
                    // The offset is sent in whole minutes. For example, UTC+3 sends 180 and
                    // UTC-5:30 sends -330.
                    Send(Cmd.SetTz((int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes));
                    _nameDraft = m.name;
                    GreetOnWelcome(m.fresh);
                    // A recording (_film) never opens the name prompt or the guide, even for a
                    // fresh player.
                    if (m.fresh && !_film) { _askName = true; _guidePage = 0; SetMenu(true); OpenTab(Tab.Guide); }
                    _code = m.code;
                    _status = "";
                    // The server may hand over a new token; always keep the current one.
                    if (m.token != _token) { _token = m.token; SaveToken(m.token); }
                    if (_autoDecorate)
                    {
                        _autoDecorate = false;
                        var pool = new[] { "table", "chair", "rug", "bed", "lamp", "shelf" };
                        for (int i = 0; i < pool.Length; i++)
                            Send(Cmd.DecorPlace(i < 3 ? 0 : 2, false, i < 3 ? i + 1 : i - 2, pool[i]));
                        Send(Cmd.DecorPlace(0, true, 1, "painting"));
                        Send(Cmd.DecorPlace(2, true, 0, "painting"));
                        Send(Cmd.DecorPlace(1, false, 2, "golemshard"));
                        Send(Cmd.DecorPlace(1, false, 4, "goldidol"));
                        // A street to be a member of, and something paid into it
                        Send(Cmd.StreetCreate("Липовая"));
                        Send(Cmd.StreetDonate("block", 60));
                        Send(Cmd.StreetDonate("plank", 25));
                        Send(Cmd.BuyStars(1));
                        Send(Cmd.StarBuy("hat:wizard"));
                    }
                    // Each scripted hook clears its own flag before acting, so a later welcome
                    // after a reconnect never repeats it.
                    if (_autoPop) { _autoPop = false; HeroChosen(_me); }
                    if (_autoHouse) { _autoHouse = false; OpenHouse(_me); }
                    if (_autoFriend != null) { Send(Cmd.AddFriend(_autoFriend)); _autoFriend = null; }
                    if (_autoMenu > 0) { SetMenu(true); OpenTab((Tab)(_autoMenu - 1)); _autoMenu = 0; }
                    if (_autoKitchen) { _autoKitchen = false; WantRaid(); Send(Cmd.RaidOpen("kitchen")); Send(Cmd.RaidStart()); }
                    if (_autoManor) { _autoManor = false; WantRaid(); Send(Cmd.RaidOpen("manor")); Send(Cmd.RaidStart()); }
                    if (_autoNight) { _autoNight = false; WantRaid(); Send(Cmd.RaidOpen("night")); Send(Cmd.RaidStart()); }
                    if (_autoCave) { _autoCave = false; WantRaid(); Send(Cmd.RaidOpen("cave")); Send(Cmd.RaidStart()); }
                    if (_autoTreasure) { _autoTreasure = false; WantRaid(); Send(Cmd.RaidOpen("treasure")); Send(Cmd.RaidStart()); }
                    if (_autoSquare) { _autoSquare = false; Send(Cmd.SquareEnter()); }
                    if (_autoForest) { _autoForest = false; Send(Cmd.ForestEnter()); }
                    if (_autoFocus) { _autoFocus = false; Send(Cmd.FocusStart()); }
                    if (_autoQueue) { _autoQueue = false; WantRaid(); Send(Cmd.RaidQueue("bomber", "normal")); }
                    if (_autoRaid) { _autoRaid = false; WantRaid(); Send(Cmd.RaidOpen()); Send(Cmd.RaidStart()); }
                    break;

                case "street":
                    // A missing side becomes an empty array, so later loops never meet null.
                    _left = m.left ?? Array.Empty<PlotInfo>();
                    _right = m.right ?? Array.Empty<PlotInfo>();
                    if (_autoVisit != null)
                        foreach (var n in AllNeighbours()) if (n.name == _autoVisit) { Send(Cmd.Visit(n.id)); _autoVisit = null; break; }
                    break;

                case "ball": OnBall(m); break;
                case "view":
                    // Another plot: the positions shown so far belong to the old one.
                    if (_view is not null && _view.plot != m.plot) { _shownX.Clear(); _trails.Clear(); }
                    // CheckBuilt, CheckArrivals and JoyMoment compare the old view with the new
                    // one, so they must run before _view is replaced.
                    CheckBuilt(_view, m);
                    CheckArrivals(_view, m);
                    JoyMoment(_view, m);
                    _view = m;
                    TrailsFromView(m);
                    GreetOnView(m);
                    foreach (var h in m.heroes ?? Array.Empty<HeroView>())
                        if (h.id == _me && h.name != _myName)
                        {
                            // Follow the name everywhere we still show the old one
                            if (_nameDraft == _myName) _nameDraft = h.name;
                            _myName = h.name;
                        }
                    break;
                case "inv":  HandleInv(m); break;
                case "masters": _masters = m.masters ?? Array.Empty<MasterShop>(); break;
                case "catalog": HandleCatalog(m); HandleArtCatalog(m); break;
                case "my_look": HandleMyLook(m); break;
                case "friends": _friends = m.list ?? Array.Empty<FriendView>(); break;
                case "near_state": _nearOn = m.near_on; break;
                case "muted": _mutedList = m.muted ?? Array.Empty<MutedView>(); break;
                case "mail": _mails = m.mails ?? Array.Empty<MailView>(); break;
                case "log":
                    // Server-tagged lines go only to the console. They never enter the on-screen
                    // log and never notify.
                    if (m.srv) { Debug.Log("[S] " + m.text); break; }
                    _log.Add((m.text, m.srv, Time.time));
                    // The log keeps the latest 40 entries and drops the oldest first.
                    if (_log.Count > 40) _log.RemoveAt(0);
                    if (Important(m.text)) Notify(m.text);
                    Debug.Log((m.srv ? "[S] " : "") + m.text);
                    break;
                case "error":
                    _error = m.text;
                    _errorUntil = Time.time + 4f;
                    break;
                case "offline":
                    // Everything else already says "there is no connection". This one
                    // keeps its reason: a kick or a closed room is worth seeing once.
                    if (_online) Debug.LogWarning($"[net] {DateTime.Now:HH:mm:ss} offline: {m.text} (silent {_conn.SilentFor:0.0} s)");
                    // The session is reset only on the online-to-offline transition. Repeated
                    // offline messages only refresh the status text.
                    if (_online) ResetSession();
                    _online = false; _status = L("нет связи с сервером, переподключаюсь…");
                    break;
            }
        }

        /// <summary>Things bound to a session: dropped whenever the connection starts over.</summary>
        private void ResetSession()
        {
            _invite = null;        // an invitation to a room we may have just left
            _lobby = null;
            // FinishRaid runs whenever any raid state lingers, including the end screen
            // (_raidEndUntil > 0).
            if (InRaid || _raidExpanded || _raidEndUntil > 0) FinishRaid();
            _squareId = 0;
            _square = Array.Empty<SquareMember>();
            _forestId = 0;
            _forest = Array.Empty<SquareMember>();
            _friendAsks.Clear();
            _board = null;
            _houseOpen = false;
            _pickOn = false;
            _house = null;
            _trade = null;
            _focusActive = false;
            _focusBreak = false;
            // Panels tied to the session fall back to the guide tab so they do not show data from
            // a dead session.
            if (_panel is Panel.Bourse or Panel.Board or Panel.Person or Panel.People) OpenTab(Tab.Guide);
        }
        private void Send(string json)
        {
            // Refuse locally and name the reason: a write at the socket while the link is
            // down is swallowed without a trace — that is where silent failures come from.
            if (!_online) { _error = L("Нет связи с сервером — действие не отправлено"); _errorUntil = Time.time + 3f; return; }
            _conn.Send(json);
        }

        // ---------- Input: the window passes clicks through off the hero and buildings ----------
        private bool IsInteractive(Vector2 p)
        {
            // _dragArm keeps the whole window interactive for the length of a press.
            if (_dragArm) return true;   // while holding, the button's own rect covers only the sprite
            if (BallInteractive(p)) return true;
            // The expanded raid owns the whole window; map clicks simply are not for us.
            if (InRaid && _raidExpanded) return _raidPanel.Contains(p);
            foreach (var (r, _) in _buttons) if (r.Contains(p)) return true;
            // While a menu is open, the whole of it is ours
            if (_menuOpen && _menuRect.Contains(p)) return true;
            if (_houseOpen) { if (_houseRect.Contains(p) || _pickRect.Contains(p)) return true; }
            if (_popOpen && _popRect.Contains(p)) return true;
            // While placing, the whole window is ours — the action is drawn along its top
            if (Placing && p.y >= Screen.height - _height) return true;
            // The menu button is always there, whether the window is compact or full
            if (_menuButton.Contains(p) || _homeButton.Contains(p)) return true;
            foreach (var (r, _) in _heroRects) if (r.Contains(p)) return true;
            foreach (var (r, _) in _chestRects) if (r.Contains(p)) return true;
            foreach (var (r, _) in _buildingRects) if (r.Contains(p)) return true;
            foreach (var (r, _) in _nameRects) if (r.Contains(p)) return true;
            // Square and forest rects count only while the player is in that place, so stale rects
            // from a visit are ignored.
            foreach (var (r, _, _) in _squareRects) if (InSquare && r.Contains(p)) return true;
            foreach (var (r, _) in _forestRects) if (InForest && r.Contains(p)) return true;
            if (InForest && BeastAt(p)) return true;
            return false;
        }

        // ---------- Drawing ----------
        private void EnsureStyles()
        {
            // Styles are built on the first OnGUI with the _ui value at that moment, and again
            // whenever ApplySize clears _label for a new _ui.
            if (_label != null) return;
            BuildTheme();
            _label = new GUIStyle(GUI.skin.label)
            {
                font = s_font,
                fontSize = Mathf.Max(11, Mathf.RoundToInt(12 * _ui)),
                fontStyle = FontStyle.Bold,                             // readable at any strip size
                alignment = TextAnchor.MiddleCenter,
                normal = { textColor = Color.white },
                padding = new RectOffset(0, 0, 0, 0),
                wordWrap = false,
            };
            _labelDark = new GUIStyle(_label) { normal = { textColor = new Color32(22, 32, 42, 255) } };
            _small = new GUIStyle(_label) { fontSize = Mathf.Max(10, Mathf.RoundToInt(11 * _ui)), fontStyle = FontStyle.Normal };
            _smallDark = new GUIStyle(_small) { fontStyle = FontStyle.Bold, normal = { textColor = Pal.GoldText } };
        }

        private void OnGUI()
        {
            Stall.At("ongui:" + Event.current.type);
            EnsureStyles();
            // Hidden to the tray: the window still exists, so it must claim nothing — a
            // clear over input we already stopped passing through is still a clear.
            if (HiddenForResize) return;
            float W = Screen.width;
            float barBottom = Screen.height - _height;   // the strip proper, buildings the only overflow
            float gy = Screen.height - GroundDepth;
            // k converts plot units to screen pixels. For example, a width of 1280 with a PlotW of
            // 100 gives 12.8 px per unit.
            float k = W / PlotW;
            int px = _px; // crisp integer pixel-art scale
            // Draw-list events ignore click coverage; keep rectangles consistent with input.
            bool repaint = Event.current.type == EventType.Repaint;
            // Click rects are rebuilt only on Repaint. Layout and mouse events are tested against
            // the rects from the last repaint.
            if (repaint) _buttons.Clear();

            static void ResetTint()
            {
                s_alpha = 1f;
                GUI.color = Color.white;
            }

            ResetTint();
            // An expanded raid returns early, before the map rects are cleared. Those rects keep
            // their last values, but IsInteractive ignores them in this mode.
            if (InRaid && _raidExpanded)
            {
                RaidKeys(Event.current);
                if (!InRaid) return;   // Esc closed the result: the raid is over
                DrawRaid();
                // The floor still reads as the focus mode
                DrawFloorBanner();
                HandleClicks();
                return;
            }

            if (repaint)
            {
                _heroRects.Clear();
                _nameRects.Clear();
                _heroLabels.Clear();
                _chestRects.Clear();
                _buildingRects.Clear();
                _petRects.Clear();
            }
            // Esc cancels placing.
            var e = Event.current;
            if (Placing && e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                StopPlacing();
                e.Use();
            }
            // Everything in the window fades together
            s_alpha = _fade;

            Color tint = DayTint();
            s_tint = tint;
            GUI.color = new Color(tint.r, tint.g, tint.b, _fade);

            if (InSquare)
            {
                // Nothing keeps the day-tint here: it could hide a marker somebody is
                // trying to read.
                s_tint = Color.white;
                GUI.color = new Color(1f, 1f, 1f, _fade);
                if (repaint) _buildingRects.Clear();
                DrawSquare(W, barBottom, gy, k, px, repaint);
            }
            if (InForest)
            {
                if (repaint) _buildingRects.Clear();
                DrawForest(W, barBottom, gy, k, px, repaint, tint);
            }

            // An unknown or missing theme falls back to the meadow ground.
            if (!PixelArt.Ground.TryGetValue(_view?.house?.theme ?? "meadow", out var ground))
                ground = PixelArt.Ground["meadow"];
            // The plot's own ground is drawn only at home.
            if (!Away)
            {
                DrawGroundBand(W, gy, ground, false);
                DrawPath(W, gy, px, ground);           // path first: grass grows over its edges
                DrawGrass(W, gy, px, ground);          // varied lawn instead of a flat strip
                DrawSeasonGround(W, gy, px);           // the season's mark on the grass itself
            }

            if (_houseOpen && !Away)
            {
                DrawInterior(W, barBottom, gy, px, repaint);
            }
            else if (_view != null && !Away)
            {
                if (repaint) _litWindows.Clear(); // rebuilt by this frame's window pass
                DrawBuildings(k, gy, px, repaint);
                s_tint = Color.white; GUI.color = new Color(1, 1, 1, _fade);
                DrawStreetSign(gy, px);
                // One tint for every moving character, and none for the buildings.
                Color charTint = CharacterTint(tint);
                s_tint = charTint;
                GUI.color = new Color(charTint.r, charTint.g, charTint.b, _fade);
                // Chests first: someone may walk in front of them
                foreach (var ch in _view.chests ?? Array.Empty<ChestView>())
                {
                    Shadow(ch.x * k, gy, 9 * HeroPx(px));
                    var cr = DrawSprite(Bld("chest", PixelArt.Chest, px), ch.x * k, gy - ChestHop(ch.id, px), HeroPx(px));
                    if (repaint) _chestRects.Add((cr, ch.id));
                    if (repaint && cr.Contains(StripWindow.CursorInWindow()))
                        Pill(L("от {0}: {1}", ch.from, ch.items), cr.center.x, cr.y - 20f * _ui, new Color32(40, 24, 30, 220), _small);
                }
                DrawYard(k, gy, px);
                DrawCelebrations(k, gy, px);
                DrawPlotEvent(W, k, gy, px);
                DrawProgress(gy, px);
                DrawChimneyAndWind(px);
                var heroes = new List<HeroView>(_view.heroes ?? Array.Empty<HeroView>());
                // CompareTo orders false before true, so my hero sorts last and is drawn over the
                // others.
                heroes.Sort((a, b) => (a.id == _me).CompareTo(b.id == _me));   // me above the rest
                var slots = LayoutLabels(heroes, k);
                // Meetings are checked only on Repaint, so the many event passes per frame do not
                // count them more than once.
                if (repaint) CheckMeetings();
                foreach (var h in heroes)
                    DrawHero(h, k, gy, px, repaint, slots[h.id]);
                DrawHighFives(k, gy, px);
                DrawToys(W, k, gy, px, repaint);
                DrawRaccoons(W, k, gy, px, repaint);
                DrawBugs(k, gy, px, repaint);
                DrawFidgets(k, gy, px, repaint);
                DrawCritters(W, k, barBottom, gy, px);
                DrawWeather(W, k, gy, px);
                DrawAtmosphere(W, gy, px);
                DrawSpecks();
                DrawHearts();
            }

            s_tint = Color.white; GUI.color = new Color(1, 1, 1, _fade);
            // The square and the forest carry their own labels
            if (!_houseOpen || Away)
                if (_view != null && !Away) DrawBuildingLabels();
            DrawHoverHero();
            if (Placing) DrawPlacement(W, barBottom, gy, k);
            if (!Away && !_houseOpen) DrawDoors(barBottom);

            if (_film)
            {
                // No chrome in a recording: the menu and home buttons take no clicks.
                _menuButton = _homeButton = Rect.zero;
                // The bag still belongs on screen: a recorded purchase has to be seen.
                DrawFlyers();
                s_alpha = 1f; GUI.color = Color.white;
                if (_menuOpen) DrawMenuSpringy(W, barBottom); else _menuShown = false;
                HandleClicks();
                return;
            }
            _menuButton = Pill(_menuOpen ? L("Закрыть") : (_awayLines != null ? L("Меню") + " •" : L("Меню")),
                6 * _ui, barBottom + 24 * _ui, Pal.Gold, _smallDark, TextAnchor.UpperLeft);
            var soundBtn = Button(_soundOff ? "♪ ×" : "♪", _menuButton.xMax + 6 * _ui, barBottom + 24 * _ui,
                _soundOff ? new Color32(90, 90, 100, 235) : new Color32(70, 110, 160, 235), ToggleSound, TextAnchor.UpperLeft);
            // The window can hand itself to the tray; without this the only way to get it
            // back was the tray icon, which most people never right-click.
            if (StripWindow.IsNative)
                soundBtn = Button("–", soundBtn.xMax + 6 * _ui, barBottom + 24 * _ui,
                    new Color32(90, 90, 100, 235), () => SetHidden(true), TextAnchor.UpperLeft);
            _homeButton = Rect.zero;
            if (_view != null && !_view.home)
                _homeButton = Pill(L("← Домой"), soundBtn.xMax + 6 * _ui, barBottom + 24 * _ui, Pal.Green, _smallDark, TextAnchor.UpperLeft);
            else if (_view != null && !string.IsNullOrEmpty(_view.hero_at))
                _homeButton = Pill(L("Твой герой у {0} · показать", _view.hero_at), soundBtn.xMax + 6 * _ui, barBottom + 24 * _ui, Pal.Green, _smallDark, TextAnchor.UpperLeft);
            // The focus button starts after whichever is further right: the sound or minimise
            // button, or the home pill. When there is no home pill, its Rect.zero xMax of 0 is
            // never the larger value.
            var focusBtn = DrawFocusStripButton(Mathf.Max(soundBtn.xMax, _homeButton.xMax) + 6 * _ui, barBottom + 24 * _ui);
            float raidEnd = DrawRaidStripButtons(focusBtn.xMax + 6 * _ui, barBottom + 24 * _ui);
            var squareBtns = DrawSquareStripButtons(raidEnd + 6 * _ui, barBottom + 24 * _ui);
            var forestBtns = DrawForestStripButtons(squareBtns.xMax + 6 * _ui, barBottom + 24 * _ui, squareBtns);
            // When the album button is not drawn, its rect is the forest buttons' rect, so the
            // goal button keeps its place in the chain.
            var albumBtn = Away || !IsOpen("album") ? forestBtns
                : Button(L("Альбом"), forestBtns.xMax + 6 * _ui, barBottom + 24 * _ui,
                    new Color32(40, 110, 130, 235), OpenAlbum, TextAnchor.UpperLeft);
            DrawGoalStripButton(albumBtn.xMax + 6 * _ui, barBottom + 24 * _ui);
            DrawTradeStripButton(W, barBottom);
            DrawHud(W, barBottom);
            DrawFlyers();

            // Menu and popup are drawn untinted and fully opaque.
            s_alpha = 1f; GUI.color = Color.white;
            if (_menuOpen)
            {
                DrawMenuSpringy(W, barBottom);
            }
            else
            {
                _menuShown = false;
                if (_houseOpen) DrawHouseOverlay(W, barBottom);
            }
            // The popup is hidden whenever the menu is open. Clearing _popShown makes it spring in
            // again the next time it appears.
            if (_popOpen && !_menuOpen) DrawPopupSpringy(W, barBottom); else _popShown = false;

            // Clicks are handled last, after every rect for this pass has been placed.
            HandleClicks();
        }
    }
}
