/*
 * Draws several parts of the client's immediate-mode GUI: the finds album with achievements, a
 * resident's request row, the daily to-do list, the night-yard raid board, and each hero's pet
 * with the hearts shown after petting. The album, request and to-do views read arrays filled
 * elsewhere and reply only through Send commands. OpenAlbum sends the request and then opens the
 * panel. DrawNight paints the board in layers: tiles first, then things, then heroes, then
 * overlays, taking smoothed positions from _thingShown and _raidShown. DrawPet keeps per-hero
 * state in _petShown, _petIdle and _bellyHeart, changes it only on repaint passes, registers click
 * areas in _buttons and _petRects, and queues hearts in _hearts for DrawHearts to animate and
 * expire.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
    #region Альбом и набор
        void DrawAlbumPanel()
        {
            // This counts entries with agot above zero, so an entry that was found three times
            // still adds only one to the "X of Y" header.
            int got = 0;
            foreach (var a in _album) if (a.agot > 0) got++;
            // When PanelHeader returns false, drawing stops here and the tabs and lists are
            // skipped. The title suffix is added only when _albumTitle is non-empty.
            if (!PanelHeader(L("Альбом находок · {0} из {1}", got, _album.Length) + (string.IsNullOrEmpty(_albumTitle) ? "" : L(" · титул: {0}", _albumTitle)))) return;
            _albumTab = Segmented(_albumTab, new[] { L("Находки"), L("Моменты") });
            GUILayout.Space(U(6));
            if (_albumTab == 1) { DrawMoments(); return; }
            // OpenAlbum sends AlbumOpen before it opens the panel, so this label covers the time
            // before any entries are present.
            if (_album.Length == 0) { GUILayout.Label(L("Открываю альбом…"), _muted); return; }
            // Each group makes a full pass over _album and keeps only the entries whose akind
            // matches. Entries of any other kind are never listed.
            foreach (var group in new[] { "fish", "bug", "find" })
            {
                // The heading, and the pond hint below, depend on the group key, so a new key
                // added to the array needs its own branch here. Otherwise it falls through to the
                // "finds" heading.
                Heading(group == "fish" ? L("Рыбы — у пруда во дворе")
                    : group == "bug" ? L("Жуки — садятся на участок, лови сачком")
                    : L("Находки — редкие цветы, грибы и бабочки на участке"));
                if (group == "fish") GUILayout.Label(L("Пруд — это садовое украшение (делает плотник 2-го уровня в Ремесленной, продаёт столяр Лёша). Поставить: Меню → Внешность → Участок → Пруд. Клик по пруду — закинуть удочку"), _muted);
                int n = 0;
                GUILayout.BeginHorizontal();
                foreach (var e in _album)
                    if (e.akind == group)
                    {
                        // Rows wrap every four labels. When n reaches 4, the current horizontal
                        // group is closed and a new one begins, so entries 0–3 fill the first row
                        // and 4–7 the second. The n > 0 check stops the first entry from producing
                        // an empty row.
                        if (n > 0 && n % 4 == 0) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
                        string star = e.arare ? " ★" : "";
                        // Found entries show the name, a star if rare, and the count. Unfound
                        // entries show "???" and the awhen hint in the muted style, and a rare
                        // entry keeps its star even before it is found.
                        GUILayout.Label(e.agot > 0 ? string.Format("{0}{1} ×{2}", e.aname, star, e.agot) : "???" + star + " · " + e.awhen,
                            e.agot > 0 ? _text : _muted, GUILayout.Width(U(200)));
                        n++;
                    }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            GUILayout.Label(L("Собери всех рыб — титул «рыболов», всех жуков — «натуралист», всех вместе — «знаток природы»"), _muted);
            // The achievements block is drawn only when _achs has entries. It wraps every three
            // labels in the same way as the rows above.
            if (_achs.Length > 0)
            {
                int done = 0;
                foreach (var a in _achs) if (a.achdone) done++;
                Heading(L("Достижения · {0} из {1}", done, _achs.Length));
                int n = 0; GUILayout.BeginHorizontal();
                foreach (var a in _achs)
                {
                    if (n > 0 && n % 3 == 0) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
                    GUILayout.Label((a.achdone ? "✔ " : "· ") + a.achname, a.achdone ? _text : _muted, GUILayout.Width(U(260)));
                    n++;
                }
                GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
            }
        }
        // Просьба жителя.
        void DrawRequest(int bot)
        {
            ReqView rq = null;
            // The loop does not break, so if several requests share one rbot, the last match wins.
            foreach (var r in _reqs) if (r.rbot == bot) rq = r;
            // A resident with no request draws nothing at all, not even an empty row.
            if (rq == null) return;
            GUILayout.Label(rq.rtext, _text);
            GUILayout.BeginHorizontal();
            if (rq.rdone) GUILayout.Label(L("Сегодня уже помог — завтра будет новая просьба"), _muted);
            else
            {
                GUILayout.Label(L("Нужно: {0} · заплатит {1} монет", rq.rwant, rq.rpay), _small, GUILayout.ExpandWidth(false));
                // The button only sends ReqGive. The row stays offered until rq.rdone changes in
                // _reqs.
                if (GUILayout.Button(L("Отдать"), _btnPrimary, GUILayout.ExpandWidth(false))) Send(Cmd.ReqGive(bot));
            }
            GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
        }
        // Список дел на сегодня: три строки, отметил — вдохновение.
        void DrawTodo()
        {
            GUILayout.Space(U(6));
            Heading(L("Дела на сегодня · серия {0} дн.", _streak));
            bool anyEdited = false;
            for (int i = 0; i < _todoDraft.Length; i++)
            {
                GUILayout.BeginHorizontal();
                // A row counts as saved only when _todos has the same index with the same
                // non-empty text. For example, draft "water" over saved "water" is saved, but
                // editing it to "water plants" makes it unsaved, which hides Done and counts
                // toward Save.
                bool saved = i < _todos.Length && _todos[i].ttext == _todoDraft[i] && !string.IsNullOrEmpty(_todoDraft[i]);
                bool done = saved && _todos[i].tdone;
                string before = _todoDraft[i];
                // The ?? "" is there because TextField needs a non-null string. The value captured
                // in before is what lets the check below detect a user edit.
                _todoDraft[i] = GUILayout.TextField(_todoDraft[i] ?? "", 60, _field, GUILayout.Width(U(240f)));
                // Any keystroke sets _todoEditing. In this method it is cleared only when Save is
                // pressed.
                if (_todoDraft[i] != before) _todoEditing = true;
                if (done) GUILayout.Label(L("✔ сделано"), _text, GUILayout.ExpandWidth(false));
                else if (saved && GUILayout.Button(L("Сделано"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.TodoDone(i));
                // Only non-empty unsaved rows count. Clearing a row to empty does not by itself
                // bring up the Save button.
                if (!saved && !string.IsNullOrEmpty(_todoDraft[i])) anyEdited = true;
                GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
            }
            GUILayout.BeginHorizontal();
            // Save sends the whole draft array, empty rows included.
            if (anyEdited && GUILayout.Button(L("Сохранить дела"), _btn, GUILayout.ExpandWidth(false))) { _todoEditing = false; Send(Cmd.TodoSet(_todoDraft)); }
            GUILayout.Label(L("До трёх дел; отметил — вдохновение"), _muted);
            GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
        }
        void OpenAlbum()
        {
            Send(Cmd.AlbumOpen());
            OpenPanel(Panel.Album, 0);   // рыба и жуки — на первой вкладке
        }
    #endregion
    #region Ночной двор
        void DrawNight(ServerMsg s, float ox, float oy, float T, float W, float gh)
        {
            // UpdateCave runs whenever more than half a second has passed since _lastCaveUpdate.
            if (Time.time - _lastCaveUpdate > 0.5f) UpdateCave(0);
            for (int y = 0; y < s.h; y++)
                for (int x = 0; x < s.w; x++)
                {
                    // tiles is row-major, so cell (x, y) sits at index y * w + x. On a board 20
                    // wide, cell (3, 2) reads index 43.
                    char ch = s.tiles[y * s.w + x];
                    // Each cell is drawn half a pixel larger than T, so neighbouring cells overlap
                    // instead of leaving gaps.
                    Rect r = new Rect(ox + x * T, oy + y * T, T + 0.5f, T + 0.5f);
                    // The per-cell seed picks the hedge texture variant. When the seed divides by
                    // 7, it also adds a small darker speck to the floor.
                    int seed = CellHash(x, y);
                    if (ch == '#') { GUI.DrawTexture(r, RaidArt.Tile("hedge", seed)); continue; }
                    Fill(r, "#2a2320");
                    if (seed % 7 == 0) Fill(new Rect(r.x + T * 0.3f, r.y + T * 0.6f, T * 0.1f, T * 0.08f), "#3a302a");
                    // Dots are drawn as a red square with a lighter quarter-size square in the
                    // same top-left corner.
                    if (ch == '.')
                    {
                        float sz = T * 0.2f;
                        Fill(new Rect(r.x + T / 2 - sz / 2, r.y + T / 2 - sz / 2, sz, sz), "#d8324a");
                        Fill(new Rect(r.x + T / 2 - sz / 2, r.y + T / 2 - sz / 2, sz * 0.4f, sz * 0.4f), "#ff9aaa");
                        continue;
                    }
                    if (ch == 'P')
                    {
                        // p pulses between 0.92 and 1.08. The phase is offset by x, so pumpkins in
                        // different columns pulse out of step.
                        float p = 1 + 0.08f * Mathf.Sin(Time.time * 5 + x);
                        GUI.DrawTexture(new Rect(r.x - T * 0.1f, r.y - T * 0.1f, T * 1.2f, T * 1.2f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1f, 0.6f, 0.2f, 0.12f), 0, T * 0.6f);
                        DrawSprite(PixelArt.Refined(PumpkinSprite, PumpkinPal), r.center.x, r.yMax - T * 0.1f, T / 27f * p, false);
                        continue;
                    }
                    // Only 'E' and 'e' go past this point. Any other character keeps just the dark
                    // floor and possible speck.
                    if (ch != 'E' && ch != 'e') continue;
                    Fill(r, "#1f4a2a");   // нора — зелёный квадрат
                    Rect h = new Rect(r.x + T * 0.1f, r.y + T * 0.15f, T * 0.8f, T * 0.8f);
                    if (ch == 'E')   // зарыт: мерцает
                    {
                        float g = 0.6f + 0.4f * Mathf.Sin(Time.time * 6);
                        GUI.DrawTexture(new Rect(h.x - T * 0.15f, h.y - T * 0.15f, h.width + T * 0.3f, h.height + T * 0.3f),
                            Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1f, 0.82f, 0.3f, 0.35f * g), 0, T * 0.3f);
                        Fill(h, "#fff3a0");
                    }
                    else   // выход: земляная куча с дыркой
                    {
                        Fill(h, "#8a5a2a");
                        for (int k = 0; k < 3; k++) Fill(new Rect(h.x + T * (0.05f + 0.27f * k), h.y, T * 0.06f, h.height), "#5a3a1a");
                    }
                }
            // A null things array is treated as empty. Without a smoothed position, a thing is
            // placed at its tile's centre (x + 0.5, y + 0.5).
            foreach (var th in s.things ?? new RThing[0])
            {
                Vector2 pos;
                Vector2 shown = _thingShown.TryGetValue(th.id, out pos) ? pos : new Vector2(th.x + 0.5f, th.y + 0.5f);
                float cx = ox + shown.x * T, cy = oy + shown.y * T + T * 0.42f;
                switch (th.k)
                {
                    case "crop":
                        // The crop sways by up to 3% of a cell. The sway is offset by id so crops
                        // do not move together, and id also picks the palette by wrapping over
                        // CropPals.
                        float sway = Mathf.Sin(Time.time * 2.5f + th.id) * T * 0.03f;
                        DrawSprite(PixelArt.Refined(CropSprite, CropPals[th.id % CropPals.Length]), cx, cy + sway, T / 27f, false);
                        break;
                    case "scarecrow":
                        DrawSprite(PixelArt.Refined(YardArt("scarecrow"), YardPal), cx, cy, T / 33f, false);
                        break;
                    case "mole":
                        // fr alternates between 0 and 1 eight times a second, offset by id. A
                        // falling mole switches to the scared palette.
                        int fr = Mathf.FloorToInt(Time.time * 8 + th.id) % 2;
                        DrawSprite(PixelArt.Outlined(CreatureSprites.Mole[fr], th.falling ? CreatureSprites.MoleScaredPal : CreatureSprites.MolePal),
                            cx, cy, RaidHeroPx(T), GlideDir(GlideKey(2, th.id), 1f) < 0);   // вправо — без флипа (ось X)
                        break;
                }
            }
            // Герои.
            foreach (var h in s.rp ?? new RaidPlayerView[0])
            {
                Vector2 pos;
                // Hero coordinates are used as they are, without the half-cell offset given to
                // things. A null rp array is treated as empty.
                Vector2 shown = _raidShown.TryGetValue(h.id, out pos) ? pos : new Vector2(h.x, h.y);
                float cx = ox + shown.x * T, cy = oy + shown.y * T + T * 0.45f;
                cy -= WalkBob(shown, new Vector2(h.x, h.y), T, h.id);
                // Dead heroes are drawn at 35% alpha. GUI.color is reset right after the sprite,
                // so the name badge and all later drawing stay opaque.
                if (!h.alive) GUI.color = new Color(1, 1, 1, 0.35f);
                Rect r = DrawSprite(HeroArt.Get(h.body, h.hair, HeroFrame(GlideKey(0, h.id), h.id), Blink(h.id)), cx, cy, RaidHeroPx(T), h.dir < 0);
                GUI.color = Color.white;
                // The local player's badge is blue, and everyone else's is dark.
                Color32 badge = h.id == _me ? new Color32(47, 111, 196, 230) : new Color32(20, 24, 30, 210);
                Pill(h.alive ? h.name : L("{0} · призрак", h.name), cx, r.y - 16 * _ui, badge, _small, TextAnchor.UpperCenter);
            }
            // A faint blue tint is laid over the whole board after the sprites.
            GUI.DrawTexture(new Rect(ox, oy, s.w * T, gh), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(0.1f, 0.15f, 0.4f, 0.12f), 0, 0);
            DrawParticles(ox, oy, T);
            float py = oy + gh + 8 * _ui;
            // The newest log line replaces the controls hint for six seconds after its timestamp
            // (Item3).
            if (_log.Count > 0 && Time.time - _log[_log.Count - 1].Item3 < 6) Pill(_log[_log.Count - 1].Item1, W / 2, py, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
            else Pill(L("WASD — ход · Пробел — пугало (кроты не пройдут) · тыква пугает кротов — прогони их в нору · урожай — в мешок · Esc — свернуть"), W / 2, py, new Color32(0, 0, 0, 0), _small, TextAnchor.UpperCenter);
            // The end banner appears once _raidEndText is set. It is green with "ПОБЕДА!" on a win
            // and red otherwise, and its button calls FinishRaid.
            if (_raidEndText != null)
            {
                Rect er = new Rect(ox + s.w * T * 0.15f, oy + gh * 0.35f, s.w * T * 0.7f, gh * 0.3f);
                GUI.DrawTexture(er, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, _raidWin ? new Color32(46, 125, 79, 240) : new Color32(120, 30, 30, 240), 0, 12 * _ui);
                GUI.Label(er, (_raidWin ? L("ПОБЕДА!") + "\n" : "") + _raidEndText, S("raid-big", () => new GUIStyle(_label) { fontSize = Mathf.RoundToInt(22 * _ui), wordWrap = true }));
                Button(L("Закрыть · Esc"), er.center.x, er.yMax + 6 * _ui, new Color32(20, 24, 30, 230), () => FinishRaid(), TextAnchor.UpperCenter);
            }
        }
    #endregion
    #region Живность
        /// <summary>Выбор кадра и палитры по виду, шубке и позе.</summary>
        static (string[] fr, Dictionary<char, string> pal) PetSprite(string kind, int coat, bool sleep, int frame, PetPose pose = PetPose.Walk)
        {
            // The coat index is clamped to DogPals' range and then also used to index the cat and
            // hedgehog palettes.
            int v = Mathf.Clamp(coat, 0, DogPals.Length - 1);
            if (kind == "dog") return (sleep ? DogSleep : pose == PetPose.Lie ? DogLie : pose == PetPose.Sit ? DogSit : DogFrames[frame], DogPals[v]);
            if (kind == "cat") return (sleep ? CatSleep : pose == PetPose.Lie ? CatLie : pose == PetPose.Sit ? CatSit : CatFrames[frame], CatPals[v]);
            // Any kind other than dog or cat gets hedgehog frames, which have no sit frame. Lie
            // uses the sleep frame, and Sit uses the walking frame.
            return (sleep || pose == PetPose.Lie ? HogSleep : HogFrames[frame], HogPals[v]);
        }
        /// <summary>message(PET) — состояние своего питомца.</summary>
        bool HandlePetMsg(ServerMsg m)
        {
            // The method returns false for any other message type. A pet with an empty pkind
            // clears _myPet to null.
            if (m.t != "pet") return false;
            _myPet = m.pet != null && !string.IsNullOrEmpty(m.pet.pkind) ? m.pet : null;
            return true;
        }
        /// <summary>Питомец героя рядом с хозяином: бродит, сидит, лежит, спит, играет, охотится; его можно погладить.</summary>
        private void DrawPet(HeroView h, float heroX, float k, float gy, int px, bool repaint)
        {
            PetView pet = h.pet;
            if (pet == null || string.IsNullOrEmpty(pet.pkind)) return;
            // Питомец держится сбоку от хозяина, не под ногами.
            float petGoal = h.x - h.dir * 6f;
            if (petGoal < 2f || petGoal > 98f) petGoal = h.x + h.dir * 6f;   // у края — с другой стороны
            // An away pet walks to 108 at 7 units a second and stops being drawn at 107.5.
            bool away = pet.paway_min > 0;
            if (!_petShown.TryGetValue(h.id, out float petX))
                petX = away ? 108f : petGoal;                                          // первое появление — прямо на месте
            else if (!away && petX < PlotW && Mathf.Abs(petX - petGoal) > 30f)    // отстал далеко — сразу к хозяину
            {
                // A pet more than 30 units behind snaps to its owner, with exceptions. For the
                // local hero it does not snap while a fetch is active or within 25 seconds after
                // _fetchUntil. A dog or cat does not snap while DogChasedRecently is true.
                if (h.id != _me || (_fetch == Fetch.None && !(Time.time < _fetchUntil + 25f))) { if (!(pet.pkind == "dog" || pet.pkind == "cat") || !DogChasedRecently) petX = petGoal; }
            }
            if (away)
            {
                if (repaint) _petShown[h.id] = petX = Mathf.MoveTowards(petX, 108f, 7 * Time.deltaTime);
                if (petX >= 107.5f) return;
            }
            // Спит хозяин или питомец не в духе — питомец спит.
            bool sleep = !away && (h.anim == "sleep" || pet.pmood < 20);
            bool moving = h.anim == "walk" || away;
            float petTarget = away ? 108f : petGoal;
            float speed = away ? 7f : 9f;
            // В покое изредка ходит, ложится, садится.
            PetPose sitPose = PetPose.Walk;
            if (!moving && !sleep)
            {
                // Idle state is (pose, until, target x). It resets to sitting for 3–6 seconds when
                // missing or when the owner's goal is more than 12 units from the stored x.
                if (!_petIdle.TryGetValue(h.id, out var st) || Mathf.Abs(st.x - petGoal) > 12f) st = (PetPose.Sit, Time.time + UnityEngine.Random.Range(3f, 6f), petGoal);
                if (Time.time > st.until)
                {
                    if (st.sit != PetPose.Walk || Mathf.Abs(petX - st.x) < 0.2f)   // по сторонам не мечется: дошёл — следующий выбор
                    {
                        // Each choice has a 35% chance to walk for 6 seconds to a spot within 8
                        // units of the hero, clamped to 2..98. Sitting for 4–8 seconds and lying
                        // for 6–12 seconds take the rest, at 35% and 30%.
                        float v = UnityEngine.Random.value;
                        st = v < 0.35f ? (PetPose.Walk, Time.time + 6f, Mathf.Clamp(h.x + UnityEngine.Random.Range(-8f, 8f), 2f, 98f))
                            : v < 0.7f ? (PetPose.Sit, Time.time + UnityEngine.Random.Range(4f, 8f), petX)
                            : (PetPose.Lie, Time.time + UnityEngine.Random.Range(6f, 12f), petX);
                    }
                }
                // All idle state is written only on repaint passes, so other GUI events compute
                // the same choice but discard it.
                if (repaint) _petIdle[h.id] = st;
                sitPose = st.sit;
                petTarget = st.x;
                speed = 3f;
            }
            else if (repaint) _petIdle.Remove(h.id);
            // Behaviours run in priority order: play, fetch, greeting a guest (own pet only), dog
            // chase, then cat hunt. Each one is skipped once an earlier one has claimed the pet,
            // and it steers the pet through the ref target and speed.
            if (!moving && !sleep && !away && PetPlay(h, k, gy, px, ref petTarget, ref speed)) sitPose = PetPose.Sit;
            bool fetching = !sleep && !away && PetFetch(h, petX, k, gy, ref petTarget, ref speed);
            if (!fetching && !sleep && !away && h.id == _me && PetGreetGuest(petX, k, gy, ref petTarget, ref speed)) fetching = true;
            bool chasing = !fetching && !sleep && !away && pet.pkind == "dog" && DogChase(petX, k, ref petTarget, ref speed);
            Hunt hunt = fetching || sleep || away ? Hunt.None : pet.pkind == "cat" ? CatHunt(h, petX, k, ref petTarget, ref speed) : Hunt.None;
            // These behaviours clear moving, so run depends only on the distance to the target.
            if (fetching || chasing || hunt != Hunt.None) moving = false;
            float old = petX;
            // Speed is in units per second. At 9, the pet closes a 30-unit gap in about 3.3
            // seconds.
            if (repaint && !away) _petShown[h.id] = petX = Mathf.MoveTowards(petX, petTarget, speed * Time.deltaTime);
            bool run = Mathf.Abs(petX - petTarget) > 0.1f || moving;
            if (run) sitPose = PetPose.Walk;          // бежит — не сидит
            if (hunt == Hunt.Groom) sitPose = PetPose.Sit;   // лизнуть лапу — сидя
            // Hunting faces the bird, running faces the hero's direction or the new target,
            // fetching faces the ball, and otherwise the pet faces its owner.
            bool left = !away && (hunt != Hunt.None && hunt != Hunt.Groom ? _huntBirdX < petX
                : run ? (moving ? h.dir < 0 : petTarget < old) : fetching ? _ballPos.x / k < petX : h.x < petX);
            // The frame cycles 0–3 at 14 per second. PetSprite gets only its low bit, while
            // PetArt.Get gets the full value.
            int frame = run && !sleep ? Mathf.FloorToInt(Time.time * 14 + h.id) % 4 : 0;
            var (fr, pal) = PetSprite(pet.pkind, pet.pcoat, sleep, frame & 1, sitPose);
            int pix = HeroPx(px);
            PetArt.Pose pose = sleep ? PetArt.Pose.Sleep : sitPose == PetPose.Lie ? PetArt.Pose.Lie : sitPose == PetPose.Sit ? PetArt.Pose.Sit : PetArt.Pose.Walk;
            float petCx = petX * k;
            // The hover box is 24 by 16 sprite pixels standing on gy, and it is tested only for an
            // idle, awake pet.
            bool over = !run && !sleep && new Rect(petCx - 24 * pix / 2f, gy - 16 * pix, 24 * pix, 16 * pix).Contains(StripWindow.CursorInWindow());
            float belly = 0;   // под курсором — на спине, покачивается
            if (over && pet.pkind != "hedgehog")      // ёж на спину не ложится
            {
                pose = PetArt.Pose.Belly;
                frame = Mathf.FloorToInt(Time.time * 5 + h.id) % 2;
                belly = Mathf.Round(Mathf.Sin(Time.time * 3 + h.id)) * pix * 0.8f;
                // Belly rubs add at most one heart per 1.4 seconds for each hero.
                if (repaint && (!_bellyHeart.TryGetValue(h.id, out float hb) || Time.time > hb)) { _bellyHeart[h.id] = Time.time + 1.4f; _hearts.Add((new Vector2(petCx, gy - 16 * pix), Time.time)); }
            }
            if (pose == PetArt.Pose.Sit || pose == PetArt.Pose.Lie)
                // довольный пёс сидя машет хвостом; остальные изредка моргают
                frame = pet.pkind == "dog" && pose == PetArt.Pose.Sit && pet.pmood >= 70 ? Mathf.FloorToInt(Time.time * 6 + h.id) % 2
                    : Mathf.Repeat(Time.time + h.id * 1.7f, 3.4f) < 0.22f ? 1 : 0;
            if (hunt == Hunt.Stalk || hunt == Hunt.Wiggle)
            {
                pose = PetArt.Pose.Stalk;
                // Stalking cycles four frames at 5 per second, while wiggling holds frame 2.
                frame = hunt == Hunt.Stalk ? Mathf.FloorToInt(Time.time * 5 + h.id) % 4 : 2;
            }
            var tex = PetArt.Get(pet.pkind, pet.pcoat, pal, pose, frame, Blink(h.id + 7), pet.pacc);
            float bob = run && !sleep ? Mathf.Abs(Mathf.Sin(Time.time * 12 + h.id)) * px * 0.5f : 0;   // шаг, не «полёт»
            bob += GreetPetHop(h, px);
            // The pounce arc sin(progress·π) peaks halfway through at 4 units of px.
            if (hunt == Hunt.Pounce) bob = Mathf.Sin(PounceProgress(petX) * Mathf.PI) * px * 4;        // выпрыг — дуга
            else if (hunt == Hunt.Stalk || hunt == Hunt.Wiggle) bob = 0;                               // смотрит — без подскоков
            float wag = hunt == Hunt.Wiggle ? Mathf.Round(Mathf.Sin(Time.time * 26)) * HeroPx(px) * 0.6f : 0;
            // This is a slight bob for a pet standing awake in the walk pose, up to a quarter of
            // px.
            float drunkBob = !run && !sleep && sitPose == PetPose.Walk ? Mathf.Max(0, Mathf.Sin(Time.time * 5 + h.id)) * px * 0.25f : 0;
            // The shadow shifts with the belly sway, and bob/(6·px) tells it how high the pet is
            // lifted.
            Shadow(petCx + (pose == PetArt.Pose.Belly ? belly : 0), gy, 15 * HeroPx(px), bob / (6f * px));
            // BeginScale must be paired with the EndScale below, or the scale leaks into everything
            // drawn after it.
            var saved = BeginScale(SquashScale(SquashPet(h.id)), new Vector2(petCx, gy));
            Rect r = pose == PetArt.Pose.Belly ? DrawSprite(tex, petCx + belly, gy, HeroPx(px), left)
                : DrawSprite(tex, petCx + wag, gy - bob - drunkBob, HeroPx(px), left);
            EndScale(saved);
            // Only the local hero's pet is drawn carrying the ball.
            if (h.id == _me) CarryBall(r, left);
            if (sleep) Pill("z", r.xMax + 2 * _ui, r.y - 10 * _ui, new Color32(0, 0, 0, 0), _small, TextAnchor.UpperCenter);
            // The dog barks when raccoons are present or while it is chasing. The "Гав!" label
            // shows for 0.6 of every 1.5 seconds.
            if (!sleep && pet.pkind == "dog" && (_view?.raccoons?.Length > 0 || chasing) && Mathf.Repeat(Time.time + h.id * 0.3f, 1.5f) < 0.6f)
                Pill(L("Гав!"), r.center.x, r.y - 18 * _ui, Color.white, _labelDark, TextAnchor.UpperCenter);
            if (repaint)
            {
                // The click area is padded by 2 px at the sides, starts 3 px above the sprite and
                // ends 1 px below it. The owner is copied into a local so the closure keeps this
                // hero's id.
                int owner = h.id; Rect area = new Rect(r.x - 2 * px, r.y - 3 * px, r.width + 4 * px, r.height + 4 * px);
                // A click adds a heart at the top of the area and sends PetPat for the owner.
                _buttons.Add((area, () => { _hearts.Add((new Vector2(area.center.x, area.y), Time.time)); Send(Cmd.PetPat(owner)); }));
                _petRects.Add((area, owner));
                if (area.Contains(StripWindow.CursorInWindow()) && !string.IsNullOrEmpty(pet.pname))
                    Pill(L("{0} · {1} · погладить", pet.pname, MoodWord(pet.pmood)), r.center.x, r.y - 20f * _ui, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
            }
        }
        /// <summary>
        /// Mood 80 and above is happy and 50 to 79 is content. Below 50, the split between bored
        /// and sulking is at the same threshold that makes the pet sleep in DrawPet.
        /// </summary>
        static string MoodWord(int mood) => mood >= 80 ? L("счастлив") : mood >= 50 ? L("доволен") : mood >= 20 ? L("скучает") : L("дуется");

        /// <summary>Сердечки над поглаженным питомцем.</summary>
        void DrawHearts()
        {
            // Looping backwards lets RemoveAt drop expired hearts without skipping the next one.
            for (int i = _hearts.Count - 1; i >= 0; i--)
            {
                var (p, t0) = _hearts[i];
                float t = Time.time - t0;
                // A heart lives 1.2 seconds.
                if (t > 1.2f) { _hearts.RemoveAt(i); continue; }
                var hc = new Color(0.95f, 0.3f, 0.45f, 1 - t / 1.2f);
                var hs = S("heart", () => new GUIStyle(_label) { alignment = TextAnchor.MiddleCenter });
                var oldC = GUI.color; GUI.color = hc;
                // Alpha falls linearly, so at t = 0.6 it is 0.5 and the heart has risen 18·_ui
                // beyond its first 10. Meanwhile it wobbles 4·_ui from side to side.
                GUI.Label(new Rect(p.x - 20f * _ui + Mathf.Sin(t * 6) * 4 * _ui, p.y - t * 30f * _ui - 10 * _ui, 40f * _ui, 20f * _ui), "♥", hs);
                GUI.color = oldC;
            }
        }
    #endregion
    }
}
