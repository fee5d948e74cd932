/*
 * Draws a hero, pet and decor inside a house, the house action bar and the decor picker, and also
 * handles invite links and small spring animations. DrawDecorCell draws each room cell, records
 * the pet bed rectangle and the hover tip, and selects a cell for the picker. DrawHouseOverlay
 * shows the title and actions, and opens DrawPicker, which sends place or take commands. Walking
 * state advances only on Repaint events, so the other GUI passes see the same positions. A second
 * instance detects the running one through a named mutex and hands over its invite code through a
 * per-profile file that UpdateInvite polls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>Your hero wandering around inside a house: picks a spot, strolls there,
        /// waits a little, picks the next one.</summary>
        void DrawInsideHero(float left, float right, float floorY, int px, bool repaint, int houseOf)
        {
            // Without the player's own hero there is nothing to place, so nothing is drawn, not
            // even the pet.
            var me = MyHero();
            if (me == null) return;
            float cell = Screen.width / PlotW;
            // Walk bounds are in plot cells, with a three-cell margin inside the room's left and
            // right pixel edges.
            float minX = left / cell + 3f;
            float maxX = right / cell - 3f;
            // On entering a different house, the hero starts two cells left of the walk area and
            // walks six cells in, so it looks like it comes through the door.
            if (_insideOf != houseOf)
            {
                _insideOf = houseOf;
                _insideX = minX - 2f;
                _insideTo = minX + 6f;
                _insideWait = 0f;
            }
            bool walking = false;
            // Only the Repaint pass moves the hero, because OnGUI runs several events per frame
            // and would otherwise advance the position more than once.
            if (repaint)
            {
                if (_insideWait > 0f) _insideWait -= Time.deltaTime;
                else if (Mathf.Abs(_insideTo - _insideX) < 0.1f)
                {
                    _insideTo = UnityEngine.Random.Range(minX, maxX);
                    _insideWait = UnityEngine.Random.Range(2f, 5f);
                }
                else
                {
                    _insideDir = Mathf.Sign(_insideTo - _insideX);
                    // Moves 5 cells per second. The facing sign is taken before the step so it
                    // matches the direction of travel.
                    _insideX = Mathf.MoveTowards(_insideX, _insideTo, 5f * Time.deltaTime);
                    walking = true;
                }
            }
            else walking = _insideWait <= 0f && Mathf.Abs(_insideTo - _insideX) >= 0.1f;

            var inside = new HeroView { id = me.id, name = me.name, look = me.look, x = _insideX, dir = _insideDir, anim = walking ? "walk" : "idle", pet = me.pet, bubble = "" };
            // The pet sleeps on the bed only if a pet bed cell has been drawn (its rectangle has
            // width), the pet has a kind, and paway_min is zero or below. Otherwise it follows the
            // hero.
            if (_petBedRect.width > 0f && me.pet != null && !string.IsNullOrEmpty(me.pet.pkind) && me.pet.paway_min <= 0)
                DrawPetOnBed(me, px, repaint);   // a pet at home sleeps on its bed
            else
                DrawPet(inside, _insideX * cell, cell, floorY, px, repaint);
            // The walk cycle runs at 16 frames per second over 8 frames. Standing uses frame 0.
            int frame = walking ? Mathf.FloorToInt(Time.time * 16f) % 8 : 0;
            DrawHeroBody(inside.look, _insideX * cell, floorY, HeroPx(px), _insideDir < 0f, frame, Blink(inside.id), 0, 0);
        }

        void DrawPetOnBed(HeroView me, int px, bool repaint)
        {
            var pet = me.pet;
            // Only the palette of the walk-pose sprite is used here. It colours the sleeping
            // texture fetched next.
            Dictionary<char, string> pal = PetSprite(pet.pkind, pet.pcoat, true, 0, PetPose.Walk).Item2;
            Texture2D tex = PetArt.Get(pet.pkind, pet.pcoat, pal, PetArt.Pose.Sleep, 0, false, pet.pacc);
            // Breathing lifts the sprite by up to 0.2 px for half of each sine period and leaves
            // it resting for the other half.
            float breath = Mathf.Max(0f, Mathf.Sin(Time.time * 2f)) * px * 0.2f;
            Rect r = DrawSprite(tex, _petBedRect.center.x, _petBedRect.yMax - _petBedRect.height * 0.35f - breath, HeroPx(px), false);
            Pill("z", r.xMax + 2f * _ui, r.y - 10f * _ui, new Color(0f, 0f, 0f, 0f), _small, TextAnchor.UpperCenter);
            // The click area and hover label are set up on Repaint only, so each is registered
            // once per frame.
            if (!repaint) return;

            int owner = me.id;
            // The hit area pads the sprite by 2 px on each side and starts 3 px above it, with 4
            // px of extra height.
            var area = new Rect(r.x - 2 * px, r.y - 3 * px, r.width + 4 * px, r.height + 4 * px);
            _buttons.Add((area, () =>
            {
                // A pat spawns a heart at the top centre of the hit area and sends the owner's id,
                // which was captured before the lambda.
                _hearts.Add((new Vector2(area.center.x, area.y), Time.time));
                Send(Cmd.PetPat(owner));
            }));
            if (area.Contains(StripWindow.CursorInWindow()) && !string.IsNullOrEmpty(pet.pname))
                Pill(L("{0} спит на лежанке · погладить", new object[] { pet.pname }), r.center.x, r.y - 20f * _ui, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
        }

        void DrawHouseOverlay(float W, float top)
        {
            var m = _house;
            if (m == null) return;
            // The bar sits 24 scaled units above the strip's top edge. Each control after the
            // title pill begins 6 units right of the previous one's xMax.
            float y = Screen.height - _height - U(24f);
            string title = m.can_edit ? L("Твой дом") : L("Дом соседа {0}", new object[] { m.house_owner });
            Rect pill = Pill(title + " · " + L("уют {0} · гость работает быстрее на {1}%", new object[] { m.cozy, m.cozy_bonus }), _houseRect.x, y, new Color32(20, 24, 30, 225), _small, TextAnchor.UpperLeft);
            float x = pill.xMax + U(6f);
            // Owners get an upgrade button only when their home building's kind has a NextHome
            // entry and that kind has a definition. The button opens the building panel for the
            // current home.
            if (m.can_edit)
            {
                var home = HomeBuilding();
                if (home != null && NextHome.TryGetValue(home.kind, out var nextKind))
                {
                    var next = Def(nextKind);
                    if (next != null)
                        x = Button(L("Улучшить: {0} — больше комнат", new object[] { next.name }), x, y, new Color32(46, 125, 79, 235), () => OpenPanel(Panel.Building, home.id), TextAnchor.UpperLeft).xMax + U(6f);
                }
            }
            else if (!m.liked)
            {
                x = Button(L("Похвалить дом"), x, y, new Color32(196, 140, 30, 240), () => Send(Cmd.HouseLike(m.house_of)), TextAnchor.UpperLeft).xMax + U(6f);
            }
            else
            {
                x = Pill(L("Похвалено сегодня"), x, y, new Color32(20, 24, 30, 200), _small, TextAnchor.UpperLeft).xMax + U(6f);
            }
            Button(L("Выйти · Esc"), x, y, new Color32(20, 24, 30, 225), CloseHouse, TextAnchor.UpperLeft);

            // When the picker is closed, _pickRect is zeroed so DrawDecorCell no longer treats the
            // mouse as being over the picker.
            if (_pickOn && m.can_edit && m.rooms != null) DrawPicker(m);
            else _pickRect = Rect.zero;

            // A hover tip from DrawDecorCell takes precedence over the default hint. The tip is
            // hidden while the picker is open.
            string tip = _houseTip ?? (m.can_edit
                ? L("Нажми на пустую клетку: на пол — мебель и трофеи, на стену — картины. Уют ускоряет гостей, которые работают у тебя")
                : L("Наведи на вещь, чтобы узнать, что это. Похвали дом — вам обоим +2 к дружбе"));
            if (!_pickOn)
                Pill(tip, _houseRect.x, y - U(22f), new Color32(20, 24, 30, 200), _small, TextAnchor.UpperLeft);
        }

        void DrawDecorCell(Rect r, DecorCell cell, int room, bool wall, int idx, bool edit)
        {
            Event ev = Event.current;
            Vector2 mouse = ev.mousePosition;
            // Hover and clicks are ignored under an open picker, so a click on a picker button
            // does not also select the cell beneath it.
            bool overPicker = _pickOn && _pickRect.Contains(mouse);
            bool hover = r.Contains(mouse) && !overPicker;
            bool empty = cell == null || string.IsNullOrEmpty(cell.decor);
            bool picked = _pickOn && _pickRoom == room && _pickWall == wall && _pickCell == idx;

            if (!empty && ev.type == EventType.Repaint) DrawDecor(cell, r, wall);
            // Drawing a pet bed cell records its rectangle, which DrawInsideHero uses to put the
            // pet to sleep there.
            if (!empty && cell.decor == "petbed") _petBedRect = r;

            if (edit && (empty || hover || picked))
            {
                // In edit mode the frame is solid gold on the picked cell, 70% gold under the
                // mouse, and a faint dark outline on other empty cells.
                Color frame = picked ? Pal.Gold
                    : hover ? new Color(Pal.Gold.r, Pal.Gold.g, Pal.Gold.b, 0.7f)
                    : new Color(0f, 0f, 0f, 0.18f);
                Frame(r, frame, U(3f));
                if (empty && (hover || picked))
                    GUI.Label(r, "+", S("cell-plus", () => new GUIStyle(_title) { alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.3f, 0.22f, 0.1f, 0.8f) } }));
            }
            if (hover && !empty)
            {
                DecorNames.TryGetValue(cell.decor, out var name);
                string titled = string.IsNullOrEmpty(cell.title) ? "" : " «" + cell.title + "»";
                // If the lookup misses, name is null, and the raw decor id is used when L returns
                // null.
                _houseTip = (L(name) ?? cell.decor) + titled
                    + (string.IsNullOrEmpty(cell.author) ? "" : L(" · автор {0}", new object[] { cell.author }))
                    + (edit ? L(" · нажми, чтобы убрать") : "");
            }
            // An invisible button covers the whole cell. Clicking the picked cell again closes the
            // picker, and clicking any other cell opens it there. Zeroing _pickRect makes
            // DrawPicker compute it again.
            if (edit && !overPicker && GUI.Button(r, GUIContent.none, GUIStyle.none))
            {
                _pickOn = !picked;
                _pickRoom = room;
                _pickWall = wall;
                _pickCell = idx;
                _pickRect = Rect.zero;
            }
        }

        void DrawDecor(DecorCell cell, Rect r, bool wall)
        {
            if (cell.decor == "painting" && cell.art != null && !string.IsNullOrEmpty(cell.art.pixels))
            {
                // a painted canvas: wooden frame, paper, then the pixels
                float scale = Mathf.Max(1f, Mathf.Floor(Mathf.Min(r.width, r.height) * 0.9f / 18f));
                float size = 18f * scale;
                var frame = new Rect(r.center.x - size / 2f, r.center.y - size / 2f, size, size);
                GUI.DrawTexture(frame, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, PixelArt.Hex("#8a5a2a"), 0f, 0f);
                // The paper is inset by one scale unit on each side, which leaves 16×16 canvas
                // pixels for DrawCanvas.
                GUI.DrawTexture(new Rect(frame.x + scale, frame.y + scale, 16f * scale, 16f * scale), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, PixelArt.Hex("#f3efe2"), 0f, 0f);
                DrawCanvas(cell.art, frame.x + scale, frame.y + scale, scale, false);
                return;
            }
            var (art, pal) = DecorSprite(cell);
            // Unknown decor ids get no sprite from DecorSprite and draw nothing.
            if (art == null) return;
            Texture2D tex = PixelArt.Refined(art, pal);
            int cols = 0;
            foreach (string row in art) cols = Mathf.Max(cols, row.Length);
            int rows = art.Length;
            // Pixel size is the largest whole number that fits 95% of the cell in both directions,
            // capped at _px and never below 1. For example, an 80×60 cell with 20×10 art gives
            // min(3.8, 5.7), floored to 3.
            float px = Mathf.Max(1f, Mathf.Min(_px, Mathf.Floor(Mathf.Min(r.width * 0.95f / cols, r.height * 0.95f / rows))));
            // Rugs are sized by width only, so they can exceed _px and the cell's height.
            if (cell.decor == "rug") px = Mathf.Max(1f, Mathf.Floor(r.width * 0.95f / cols));
            float w = cols * px;
            float h = rows * px;
            // Wall items are centred in the cell, while floor items stand on its bottom edge.
            GUI.DrawTexture(wall ? new Rect(r.center.x - w / 2f, r.center.y - h / 2f, w, h) : new Rect(r.center.x - w / 2f, r.yMax - h, w, h), tex);
        }

        (string[], Dictionary<char, string>) DecorSprite(DecorCell cell)
        {
            switch (cell.decor)
            {
                case "table": return (TableArt, WoodPal);
                case "chair": return (ChairArt, WoodPal);
                case "bed": return (BedArt, BedPal);
                case "shelf": return (ShelfArt, ShelfPal);
                case "lamp": return (LampArt, LampPal);
                case "rug": return (RugArt, RugPal);
                case "petbed": return (PetBedArt, PetBedPal);
                case "golemshard": return (ShardArt, ShardPal);
                case "goldidol": return (IdolArt, IdolPal);
                case "geode": return (GeodeArt, GeodePal);
                case "goldturnip": return (TurnipArt, TurnipPal);
                case "goldladle": return (LadleArt, LadlePal);
                case "ghostlamp": return (GhostLampArt, GhostLampPal);
                case "mushroomlamp": return (MushroomArt, MushroomPal);
                case "icestatue": return (IceArt, IcePal);
                case "beehive": return (HiveArt, HivePal);
                case "berrybasket": return (BasketArt, BasketPal);
                case "seasoncup": return (CupArt, SeasonCupPal);
                case "faircup": return (CupArt, FairCupPal);
                case "rockingchair": return (RockingChairArt, WoodPal);
                case "cupboard": return (CupboardArt, CupboardPal);
                case "stainedglass": return (StainedGlassArt, StainedGlassPal);
                case "tapestry": return (TapestryArt, TapestryPal);
                case "masterpiece": return (MasterpieceArt, MasterpiecePal);
                case "painting":
                {
                    // a bought painting without pixels: one of five palettes, chosen by its author
                    int seed = string.IsNullOrEmpty(cell.author) ? 0 : cell.author.GetHashCode() & int.MaxValue;
                    // At most five palettes are ever built, one per seed % 5. Each is cached in
                    // PaintingPals and reused by every painting with the same remainder.
                    if (!PaintingPals.TryGetValue(seed % 5, out var pal))
                    {
                        string[] skies = { "#8cc8f0", "#f3b27a", "#b9a6e8", "#9ad6c3", "#f0d27a" };
                        string[] grounds = { "#5a9a4a", "#7a6a3a", "#4a6a8a", "#3f8a5a", "#9a5a4a" };
                        pal = new Dictionary<char, string>
                        {
                            { 'f', "#8a5a2a" },
                            { 'b', skies[seed % 5] },
                            { 'g', grounds[seed % 5] },
                            { 'y', "#fff2a8" },
                        };
                        PaintingPals[seed % 5] = pal;
                    }
                    return (PaintingArt, pal);
                }
                // Any other id, including null, returns no art, and callers then skip drawing.
                default: return (null, null);
            }
        }

        void DrawPicker(ServerMsg m)
        {
            // If the rooms or cells changed since the cell was picked and the index is now out of
            // range, the picker closes itself instead of indexing past the end.
            if (_pickRoom >= m.rooms.Length) { _pickOn = false; return; }
            RoomView room = m.rooms[_pickRoom];
            DecorCell[] cells = _pickWall ? room.wall : room.floor;
            if (cells == null || _pickCell >= cells.Length) { _pickOn = false; return; }
            DecorCell cell = cells[_pickCell];
            bool empty = string.IsNullOrEmpty(cell?.decor);

            var options = new List<(string, long)>();
            if (empty && _pickWall)
            {
                // On an empty wall cell, painting is always offered even with none owned. Its chip
                // then appears disabled beside the hint about where paintings come from.
                options.Add(("painting", Have("painting")));
                foreach (string kind in WallDecor)
                    if (Have(kind) > 0L) options.Add((kind, Have(kind)));
            }
            if (empty && !_pickWall)
            {
                // Every furniture kind is listed and shows the same shared "furniture" count.
                // Special decor appears only if owned, except golemshard and goldidol, which are
                // always listed.
                foreach (string kind in FurnitureKinds)
                    options.Add((kind, Have("furniture")));
                foreach (string kind in SpecialDecor)
                    if (Have(kind) > 0L || kind == "golemshard" || kind == "goldidol")
                        options.Add((kind, Have(kind)));
            }

            // Floor pickers are 330 wide. Height is 118 plus 30 for each row beyond two at four
            // chips per row, so 13 options give (13 + 3) / 4 = 4 rows and a height of 178. An
            // occupied cell has no options and gets 240×74.
            float w = U(empty && !_pickWall ? 330 : empty && options.Count > 1 ? 330 : 240);
            float h = U(empty && !_pickWall ? 118 + 30 * Mathf.Max(0, (options.Count + 3) / 4 - 2) : empty && options.Count > 2 ? 104 : 74);
            // The panel is centred on the house, clamped to stay 8 units inside the screen edges,
            // and placed just above the strip.
            var pos = new Vector2(Mathf.Clamp(_houseRect.center.x - w / 2f, U(8f), Screen.width - w - U(8f)), Screen.height - _height - U(30f) - h);
            _pickRect = new Rect(pos.x, pos.y, w, h);
            GUI.Box(_pickRect, GUIContent.none, _card);
            GUILayout.BeginArea(new Rect(_pickRect.x + U(12f), _pickRect.y + U(8f), w - U(24f), h - U(16f)));

            GUILayout.BeginHorizontal();
            Heading(empty ? (_pickWall ? L("Повесить на стену") : L("Поставить на пол")) : L("Клетка занята"));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("×", _sq)) _pickOn = false;
            GUILayout.EndHorizontal();

            if (!empty)
            {
                DecorNames.TryGetValue(cell.decor, out var name);
                GUILayout.BeginHorizontal();
                GUILayout.Label((L(name) ?? cell.decor) + (string.IsNullOrEmpty(cell.author) ? "" : L(" · автор {0}", new object[] { cell.author })), _text, GUILayout.ExpandWidth(false));
                GUILayout.FlexibleSpace();
                if (GUILayout.Button(L("Убрать в инвентарь"), _btn, GUILayout.ExpandWidth(false)))
                {
                    // Taking sends room, wall flag and cell index. The picker closes without
                    // waiting for a reply.
                    Send(Cmd.DecorTake(_pickRoom, _pickWall, _pickCell));
                    _pickOn = false;
                }
                GUILayout.EndHorizontal();
            }
            else
            {
                int n = 0;
                GUILayout.BeginHorizontal();
                foreach (var (kind, count) in options)
                {
                    if (n > 0 && n % 4 == 0)   // four chips a row
                    {
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                    }
                    n++;
                    // Chips with a count of zero are disabled, and GUI.enabled is restored to
                    // _guiBase after each chip so the rest of the GUI is not affected.
                    GUI.enabled = _guiBase && count > 0L;
                    if (GUILayout.Button(L(DecorNames[kind]) + " <color=#" + Rgb(Pal.Muted) + ">" + count + "</color>", _chip, GUILayout.ExpandWidth(false)))
                    {
                        Send(Cmd.DecorPlace(_pickRoom, _pickWall, _pickCell, kind));
                        _pickOn = false;
                    }
                    GUI.enabled = _guiBase;
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                if (_pickWall && Have("painting") <= 0L)
                    GUILayout.Label(L("Картины пишут в ремесленной (художник) или покупают на доске площади"), _muted);
            }
            GUILayout.EndArea();
        }

        /// <summary>
        /// The file is per profile, so each profile has its own handoff channel between a second
        /// instance that writes the code and the running one that reads it.
        /// </summary>
        string InvitePendingPath => Path.Combine(Application.persistentDataPath, "invite-" + _profile + ".pending");

        static string InviteFromArg(string arg)
        {
            var match = Regex.Match(arg ?? "", "^(?:garritec://friend/|https?://[^/]+/f/)([A-Za-z0-9]{6})/?$");
            if (!match.Success) return null;
            return match.Groups[1].Value.ToUpperInvariant();
        }

        /// <summary>A second copy of the game hands its invite code (or just a "come back") to the
        /// one already running and quits.</summary>
        bool TakeInviteArg()
        {
            bool createdNew;
            // If several arguments carry a code, the last one wins.
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                string code = InviteFromArg(arg);
                if (code != null) _inviteCode = code;
            }
            // The named mutex is per profile. createdNew is false only when another process
            // already holds that name. If creating the mutex throws, this instance carries on as
            // the first one.
            try { s_instance = new Mutex(false, "GarriTec.Strip." + _profile, out createdNew); }
            catch (Exception) { createdNew = true; }
            if (createdNew) return false;

            if (_inviteCode == null)
            {
                // With no code, the second instance quits only if HandOffShow succeeds. Otherwise
                // it returns false.
                if (!HandOffShow()) return false;
                Debug.Log("show: asked the running game to come back");
                Application.Quit();
                return true;
            }
            // If the code cannot be written, this instance keeps running rather than quitting and
            // losing the code.
            try { File.WriteAllText(InvitePendingPath, _inviteCode); }
            catch (Exception e)
            {
                Debug.LogWarning("invite handoff: " + e.Message);
                return false;
            }
            Debug.Log("invite: handed code to the running game");
            Application.Quit();
            return true;
        }

        void UpdateInvite()
        {
            // Nothing is sent or polled until online, so a code taken from the arguments or the
            // file waits here.
            if (!_online) return;
            if (_inviteCode != null)
            {
                // After sending the friend code, the menu is revealed on its first tab.
                Send(Cmd.AddFriend(_inviteCode));
                Debug.Log("invite: sent friend code " + _inviteCode);
                _inviteCode = null;
                SetHidden(false, null);
                SetMenu(true);
                OpenTab(0);
            }
            if (Time.unscaledTime < _invitePollAt) return;
            // The pending file is checked at most every two seconds of unscaled time, so pausing
            // or time scaling does not delay it.
            _invitePollAt = Time.unscaledTime + 2f;
            try
            {
                if (!File.Exists(InvitePendingPath)) return;
                string code = File.ReadAllText(InvitePendingPath).Trim();
                // The file is deleted right after reading, so each handed-over code is picked up
                // once. Only trimmed six-character codes are kept and then sent on a later call.
                File.Delete(InvitePendingPath);
                if (code.Length == 6) _inviteCode = code;
            }
            catch (Exception e)
            {
                Debug.LogWarning("invite pickup: " + e.Message);
            }
        }

        string InviteText()
        {
            return L("Заходи ко мне на улицу в GarriTec: {0}", new object[] { InviteBase + _code });
        }

        /// <summary>Registers the garritec:// link scheme for the current user, once per exe path.</summary>
        void RegisterLinkProtocol()
        {
            // Looks for the exe next to the data folder first. If it is not there, the running
            // process's main module is used, and if that fails too, nothing is registered.
            string exe = Path.GetFullPath(Path.Combine(Application.dataPath, "..", Application.productName + ".exe"));
            if (!File.Exists(exe))
            {
                try { exe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName; }
                catch (Exception) { return; }
            }
            // Registration is skipped when the stored path matches. Moving the exe triggers it
            // again.
            if (PlayerPrefs.GetString("linkExe", "") == exe) return;
            string key = "HKCU\\Software\\Classes\\garritec";
            // The three reg.exe calls short-circuit, so after a failure the rest are skipped and
            // the path is not saved, and the next run tries again. The open command passes the
            // link as "%1", which reaches InviteFromArg as a command-line argument.
            if (Reg("add \"" + key + "\" /ve /d \"URL:GarriTec\" /f")
                && Reg("add \"" + key + "\" /v \"URL Protocol\" /d \"\" /f")
                && Reg("add \"" + key + "\\shell\\open\\command\" /ve /d \"\\\"" + exe + "\\\" \\\"%1\\\"\" /f"))
                PlayerPrefs.SetString("linkExe", exe);
        }

        static bool Reg(string args)
        {
            try
            {
                var info = new System.Diagnostics.ProcessStartInfo("reg.exe", args)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };
                using (var proc = System.Diagnostics.Process.Start(info))
                {
                    // A reg process that is still running after three seconds counts as a failure,
                    // just like a non-zero exit code.
                    proc.WaitForExit(3000);
                    return proc.HasExited && proc.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("reg: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Setting bit 40 and putting the owner's bits in the low 32 keeps pet keys out of the
        /// range of any key that fits in 32 bits. For example, owner -1 becomes 2^40 + 4294967295.
        /// </summary>
        static long SquashPet(int owner) { return (1L << 40) | (uint)owner; }

        void Squash(long key) { _squashAt[key] = Time.time; }

        /// <summary>A damped wobble for half a second after a squash.</summary>
        Vector2 SquashScale(long key)
        {
            // The wobble is turned off by s_calm and by keys that were never squashed.
            if (s_calm || !_squashAt.TryGetValue(key, out var at)) return Vector2.one;
            float t = Time.time - at;
            // After half a second the entry is removed, so _squashAt only holds active wobbles.
            if (t > 0.5f)
            {
                _squashAt.Remove(key);
                return Vector2.one;
            }
            // At t = 0, k = 0.24 gives a scale of (1.168, 0.76), wide and flat. It then swings at
            // 26 rad/s while decaying by e^(-9t).
            float k = 0.24f * Mathf.Exp(-9f * t) * Mathf.Cos(26f * t);
            return new Vector2(1f + k * 0.7f, 1f - k);
        }

        static Matrix4x4 BeginScale(Vector2 scale, Vector2 pivot)
        {
            // Returns the previous GUI.matrix. Each BeginScale must be paired with EndScale, or
            // the scaling carries over into later GUI drawing.
            Matrix4x4 saved = GUI.matrix;
            if (scale != Vector2.one) GUIUtility.ScaleAroundPivot(scale, pivot);
            return saved;
        }

        static void EndScale(Matrix4x4 m) { GUI.matrix = m; }

        static float PopScale(float t0)
        {
            float t = Time.time - t0;
            // Starts at 0.92 and oscillates back to 1. After 0.4 s, or when s_calm is set, it is
            // exactly 1, and BeginScale then leaves the matrix unchanged.
            if (!s_calm && !(t > 0.4f))
                return 1f - 0.08f * Mathf.Exp(-12f * t) * Mathf.Cos(20f * t);
            return 1f;
        }

        void DrawMenuSpringy(float W, float top)
        {
            // The pop restarts each time this runs while _menuShown is false. The menu scales from
            // the bottom centre of its rectangle.
            if (!_menuShown)
            {
                _menuShown = true;
                _menuAt = Time.time;
            }
            Matrix4x4 saved = BeginScale(Vector2.one * PopScale(_menuAt), new Vector2(_menuRect.center.x, _menuRect.yMax));
            DrawMenu(W, top);
            EndScale(saved);
        }

        void DrawPopupSpringy(float W, float top)
        {
            var key = (_popPanel, _popId);
            // A new panel or a new id restarts the pop, so switching between popups animates each
            // one.
            if (!_popShown || key.Item1 != _popKey.Item1 || key.Item2 != _popKey.Item2)
            {
                _popShown = true;
                _popKey = key;
                _popAt = Time.time;
            }
            // Before the popup's rectangle has been measured (width 0), the pivot is the anchor's
            // centre at the top edge.
            Vector2 pivot = _popRect.width > 0f ? new Vector2(_popRect.center.x, _popRect.yMax) : new Vector2(_popAnchor.center.x, top);
            Matrix4x4 saved = BeginScale(Vector2.one * PopScale(_popAt), pivot);
            DrawPopup(W, top);
            EndScale(saved);
        }

        static (string[], Dictionary<char, string>) KitchenIcon(string what)
        {
            switch (what)
            {
                case "v": return (CarrotIcon, CarrotPal);
                case "V": return (CarrotCut, CarrotPal);
                case "m": return (MeatIcon, MeatPal);
                case "M": return (MeatCut, MeatPal);
                case "g": return (MushIcon, MushPal);
                case "G": return (MushCut, MushPal);
                case "slop": return (BowlIcon, SlopPal);
                default:
                    // Dishes are "d" followed by one digit. The digit indexes SoupPals and is
                    // clamped to the last palette when it is larger.
                    if (what != null && what.Length == 2 && what[0] == 'd' && char.IsDigit(what[1]))
                        return (BowlIcon, SoupPals[Mathf.Clamp(what[1] - '0', 0, SoupPals.Length - 1)]);
                    return (null, null);
            }
        }

        static string KitchenItemName(string what)
        {
            switch (what)
            {
                case "v": return L("морковь");
                case "V": return L("нарезанная морковь");
                case "m": return L("мясо");
                case "M": return L("нарезанное мясо");
                case "g": return L("грибы");
                case "G": return L("нарезанные грибы");
                case "slop": return L("бурда");
                default:
                    if (what != null && what.Length == 2 && what[0] == 'd' && char.IsDigit(what[1]))
                        return L(DishNames[Mathf.Clamp(what[1] - '0', 0, DishNames.Length - 1)]);
                    // Unknown ids are returned unchanged, and null becomes an empty string.
                    return what ?? "";
            }
        }
    }
}
