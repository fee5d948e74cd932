/*
 * Draws the raid and season screens with Unity's immediate-mode GUI: the in-raid HUD and the
 * treasure-style playfield, the raid picker with its lobby card and friends list, and the season
 * pass. Everything shown is read from shared fields of the partial class, such as the ServerMsg
 * snapshot, _lobby, _season, _friends, _raidMatch and _raidCompanion. Game actions go to the
 * server as Cmd messages; only the group-mode and companion toggles change local state directly.
 * These methods run on every GUI event, so Begin/End layout calls must stay paired, and temporary
 * GUI.enabled and GUI.color changes are reset before the next control. HandleSeasonMsg caches
 * season_info for DrawSeasonPanel to read.
 */
using System;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Draws the top strip over the raid field: the mode title at left, then either kitchen
        /// orders or a progress bar in the centre, with leave, timer, floor and bag pills packed
        /// leftward from the right edge.
        /// </summary>
        void DrawRaidHud(GarriTec.Net.ServerMsg s, float ox, float gw)
        {
            float y = 14f * _ui;
            GUIStyle title = S("raid-title", () => new GUIStyle(_label)
            {
                fontSize = Mathf.RoundToInt(20f * _ui),
                alignment = TextAnchor.MiddleLeft,
            });
            // Any mode not matched in this chain, including bomber, falls through to the last
            // title.
            GUI.Label(new Rect(ox, y, 260f * _ui, 26f * _ui), s.mode == "treasure" ? L("КЛАДОИСКАТЕЛИ") : s.mode == "cave" ? L("ОБВАЛ") : s.mode == "night" ? L("НОЧНОЙ ОГОРОД") : s.mode == "kitchen" ? L("ЯРМАРОЧНАЯ КУХНЯ") : s.mode == "manor" ? L("ПРИЗРАКИ УСАДЬБЫ") : L("ПОДРЫВНИКИ"), title);
            if (s.mode == "kitchen")
            {
                // Kitchen mode draws its orders in place of the progress bar, even when s.boss is
                // set.
                DrawKitchenOrders(s, ox, gw, y);
            }
            else if (s.boss != null)
            {
                float w = gw * 0.5f;
                float bx = ox + gw / 2f - w / 2f;
                Rect bar = new Rect(bx, y + 30f * _ui, w, 16f * _ui);
                GUI.DrawTexture(bar, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color32(58, 26, 26, 255), 0f, 5f * _ui);
                // A max of zero or less gives an empty bar, which avoids dividing by zero.
                // Example: hp 30, max 40 gives 0.75.
                float frac = s.boss.max > 0 ?
                    Mathf.Clamp01((float)s.boss.hp / s.boss.max) : 0f;
                bool gained = s.mode == "treasure" || s.mode == "cave" || s.mode == "night" || s.mode == "manor";
                // In collecting modes hp counts what is still left, so the bar is inverted to show
                // progress. With hp 30 and max 40 it fills 0.25, and the label below reads 10 /
                // 40.
                if (gained) frac = 1f - frac;
                if (frac > 0f)
                {
                    GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * frac, bar.height), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, gained ? new Color32(214, 170, 40, 255) : new Color32(224, 67, 58, 255), 0f, 5f * _ui);
                }
                // Collecting modes show the collected count and, when boss.warn is set, an exit
                // hint. Otherwise a positive max shows golem hp. Without one the label shows the
                // slime count, then whether a 'D' tile exists in the map string.
                GUI.Label(bar, s.mode == "treasure" ? L("Золото: {0} / {1}", s.boss.max - s.boss.hp, s.boss.max) + (s.boss.warn ? L(" · выход открыт — наверх слева!") : "") : s.mode == "cave" ? L("Самоцветы: {0} / {1}", s.boss.max - s.boss.hp, s.boss.max) + (s.boss.warn ? L(" · выход открыт — к двери в углу!") : "") : s.mode == "night" ? L("Ягоды: {0} / {1}", s.boss.max - s.boss.hp, s.boss.max) + (s.boss.warn ? L(" · калитка открыта — вниз!") : "") : s.mode == "manor" ? L("Свечи: {0} / {1}", s.boss.max - s.boss.hp, s.boss.max) + (s.boss.warn ? L(" · дверь открыта — вниз!") : "") : s.boss.max > 0 ? L("Каменный голем · {0} / {1}", s.boss.hp, s.boss.max) : (s.slimes?.Length ?? 0) > 0 ? L("Слизни: осталось {0}", s.slimes.Length) + (s.tiles.IndexOf('D') >= 0 ? L(" · дверь найдена") : "") : s.tiles.IndexOf('D') >= 0 ? L("Дверь открыта — к ней!") : L("Слизней нет — ищите дверь под ящиками!"), _small);
            }
            // Rounding up keeps a fraction of a second on screen as 0:01. Example: 125.3 becomes
            // 126 and shows 2:06.
            int left = Mathf.CeilToInt(s.time);
            float rightEdge = ox + gw;
            // Send runs only when Arm returns true; while "raid-leave" is armed, the label and red
            // colour switch to the confirmation form.
            Rect quit = Button(IsArmed("raid-leave") ? L("Точно? Мешок пропадёт") : L("Выйти из рейда"), rightEdge, y + 2f * _ui, IsArmed("raid-leave") ? new Color32(150, 40, 40, 235) : new Color32(20, 24, 30, 220), () => { if (Arm("raid-leave")) Send(Cmd.RaidLeave()); }, TextAnchor.UpperRight);
            // Each pill is right-anchored 8 units left of the x of the rect drawn before it, so
            // the row grows leftward from the quit button.
            Rect timer = Pill(string.Format("{0}:{1:00}", left / 60, left % 60), quit.x - 8f * _ui, y + 2f * _ui, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperRight);
            if (s.floors > 0)
            {
                // floor is zero-based here, so it is shown plus one against the total. Reassigning
                // timer makes the bag pill sit left of this pill.
                timer = Pill(L("Этаж {0}/{1}", s.floor + 1, s.floors), timer.x - 8f * _ui, y + 2f * _ui, new Color32(70, 60, 130, 230), _small, TextAnchor.UpperRight);
            }
            // A null rp is treated as empty. If the local player is not in the list, none of the
            // bag or charge pills are drawn.
            RaidPlayerView me = Array.Find(s.rp ?? Array.Empty<RaidPlayerView>(), p => p.id == _me);
            if (me != null)
            {
                // A bag_cap of zero or less falls back to 10 as the displayed capacity.
                Rect bag = Pill(L("Мешок {0}/{1}", me.bag, s.bag_cap > 0 ? s.bag_cap : 10), timer.x - 8f * _ui, y + 2f * _ui, new Color32(120, 84, 40, 230), _small, TextAnchor.UpperRight);
                // In night mode charges is shown as a count.
                if (s.mode == "night")
                {
                    Pill(L("Пугала: {0}", me.charges), bag.x - 8f * _ui, y + 2f * _ui, new Color32(46, 90, 60, 230), _small, TextAnchor.UpperRight);
                }
                // In manor mode charges is only tested for being above zero, choosing between the
                // ready and charging labels and colours.
                if (s.mode == "manor")
                {
                    Pill(me.charges > 0 ? L("Вспышка готова") : L("Фонарь заряжается"), bag.x - 8f * _ui, y + 2f * _ui, me.charges > 0 ? new Color32(180, 140, 40, 230) : new Color32(60, 60, 70, 230), _small, TextAnchor.UpperRight);
                }
            }
        }

        /// <summary>
        /// Renders the treasure field from s.tiles, a row-major string of s.w by s.h characters,
        /// then mobs, players, particles, the hint or log line, and the end banner, in that order
        /// so later layers draw on top.
        /// </summary>
        void DrawTreasure(GarriTec.Net.ServerMsg s, float ox, float oy, float T, float W, float gh)
        {
            for (int y = 0; y < s.h; y++)
            for (int x = 0; x < s.w; x++)
            {
                // Example: with w 20, cell (3, 2) reads index 2*20+3 = 43.
                char ch = s.tiles[y * s.w + x];
                Rect cell = new Rect(ox + x * T, oy + y * T, T, T);
                Fill(cell, "#1d1a2b");
                // Each handled glyph ends with continue. Only 'o' breaks out to the shared fill
                // after the switch, and unknown glyphs keep just the background.
                switch (ch)
                {
                case '=':
                    GUI.DrawTexture(cell, RaidArt.Tile("brick", CellHash(x, y)));
                    continue;
                case '#':
                    GUI.DrawTexture(cell, RaidArt.Tile("solid", CellHash(x, y)));
                    continue;
                case 'H':
                    GUI.DrawTexture(cell, RaidArt.Tile("ladder", 0));
                    continue;
                case '-':
                    Fill(new Rect(cell.x, cell.y + T * 0.12f, T, T * 0.08f), "#c3cad2");
                    continue;
                case '$':
                    // Adding x to the phase keeps neighbouring coins from bobbing in step.
                    float bob = Mathf.Sin(Time.time * 3f + x) * T * 0.03f;
                    Fill(new Rect(cell.x + T * 0.25f, cell.y + T * 0.55f + bob, T * 0.5f, T * 0.35f), "#f2d04b");
                    Fill(new Rect(cell.x + T * 0.3f, cell.y + T * 0.6f + bob, T * 0.4f, T * 0.08f), "#fff3a0");
                    // The sparkle shows during the first 7% of each cycle. At rate 0.6 that is
                    // about 0.12 s every 1.67 s, offset per cell.
                    if (Mathf.Repeat(Time.time * 0.6f + x * 0.31f + y * 0.17f, 1f) < 0.07f)
                    {
                        Fill(new Rect(cell.x + T * 0.62f, cell.y + T * 0.5f + bob, T * 0.1f, T * 0.1f), "#ffffff");
                    }
                    continue;
                case 'o':
                    break;
                default:
                    continue;
                }
                // Reached only for 'o' tiles, drawing a dark band across the lower 40% of the
                // cell.
                Fill(new Rect(cell.x + 2f, cell.y + T * 0.6f, T - 4f, T * 0.4f), "#3a2418");
            }
            RCell[] mobs = s.mobs ?? Array.Empty<RCell>();
            for (int i = 0; i < mobs.Length; i++)
            {
                RCell b = mobs[i];
                Vector2 target = new Vector2(b.x + 0.5f, b.y + 0.5f);
                // Smoothed positions in _mobShown are keyed by mob index. A mob with no entry is
                // drawn straight at its cell centre.
                Vector2 at = _mobShown.TryGetValue(i, out Vector2 sb) ? sb : target;
                float pulse = 0f;
                // A lit fuse makes the mob translucent and shakes it sideways. Frame 0 below holds
                // the sprite still instead of animating the walk.
                if (b.fuse > 0f)
                {
                    GUI.color = new Color(1f, 1f, 1f, 0.6f);
                    pulse = Mathf.Sin(Time.time * 40f) * T * 0.05f;
                }
                Texture2D bomb = HeroArt.Get("#b3261e", "#23252a", b.fuse > 0f ? 0 : HeroFrame(GlideKey(1, i), i + 7), false);
                bool flip = GlideDir(GlideKey(1, i), 1f) < 0f;
                DrawSprite(bomb, ox + at.x * T + pulse, oy + at.y * T + T * 0.45f - WalkBob(at, target, T, i + 7), RaidHeroPx(T), flip);
                // Reset so the translucency does not carry into later draws.
                GUI.color = Color.white;
            }
            foreach (var p in s.rp ?? Array.Empty<RaidPlayerView>())
            {
                Vector2 target = new Vector2(p.x, p.y);
                // Players use _raidShown keyed by id, falling back to the server position when no
                // smoothed value exists.
                Vector2 at = _raidShown.TryGetValue(p.id, out Vector2 sp) ? sp : target;
                float px = ox + at.x * T, py = oy + at.y * T + T * 0.45f - WalkBob(at, target, T, p.id);
                // Dead players are drawn at 35% alpha, and their tag gets the ghost suffix.
                if (!p.alive)
                {
                    GUI.color = new Color(1f, 1f, 1f, 0.35f);
                }
                Rect rp = DrawSprite(HeroArt.Get(p.body, p.hair, HeroFrame(GlideKey(0, p.id), p.id), Blink(p.id)), px, py, RaidHeroPx(T), p.dir < 0f);
                GUI.color = Color.white;
                // The local player's name tag is blue; others get a dark tag.
                Color32 tag = p.id == _me ? new Color32(47, 111, 196, 230) : new Color32(20, 24, 30, 210);
                Pill(p.alive ? p.name : L("{0} · призрак", p.name), px, rp.y - 16f * _ui, tag, _small, TextAnchor.UpperCenter);
            }
            DrawParticles(ox, oy, T);

            float hy = oy + gh + 8f * _ui;
            // The newest log entry replaces the control hint for 6 seconds after its timestamp.
            if (_log.Count > 0 && Time.time - _log[_log.Count - 1].at < 6f)
            {
                Pill(_log[_log.Count - 1].text, W / 2f, hy, new Color32(20, 24, 30, 220), _small, TextAnchor.UpperCenter);
            }
            else
            {
                Pill(L("WASD — ход и лестницы · Пробел — копать кирпич · 1 еда · 2 лестница · Esc — свернуть"), W / 2f, hy, new Color32(0, 0, 0, 0), _small, TextAnchor.UpperCenter);
            }

            // Исход рейда — баннер поверх поля.
            if (_raidEndText != null)
            {
                // The banner spans the middle 70% of the field width and 30% of its height,
                // starting 35% down.
                Rect banner = new Rect(ox + T * s.w * 0.15f, oy + gh * 0.35f, T * s.w * 0.7f, gh * 0.3f);
                GUI.DrawTexture(banner, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, _raidWin ? new Color32(46, 125, 79, 240) : new Color32(120, 30, 30, 240), 0f, 12f * _ui);
                GUIStyle big = S("raid-big-menu", () => new GUIStyle(_label)
                {
                    fontSize = Mathf.RoundToInt(22f * _ui),
                    wordWrap = true,
                });
                GUI.Label(banner, (_raidWin ? L("ПОБЕДА!") + "\n" : "") + _raidEndText, big);
                // The button sits just under the banner and calls FinishRaid.
                Button(L("Закрыть · Esc"), banner.center.x, banner.yMax + 6f * _ui, new Color32(20, 24, 30, 230), FinishRaid, TextAnchor.UpperCenter);
            }
        }

        /// <summary>
        /// Raid picker tab. It shows the seasonal entry, then either the unmatched lobby card or
        /// the group-mode toggles, a mode × difficulty button grid, and the friends list.
        /// </summary>
        void DrawRaidPanel()
        {
            // When PanelHeader returns false, nothing else in the panel is drawn.
            if (!PanelHeader(L("Рейд · вход 3 камня · первая победа дня — кристаллы ×2, после 3 побед — только мешок")))
                return;
            (string mode, string title, string hint)[] kinds = {
                ("bomber", L("Подрывники"), L("бомбы, цепи, каменный голем")),
                ("treasure", L("Кладоискатели"), L("золото, лестницы, ямы и стражи")),
                ("cave", L("Обвал"), L("шахта, валуны, самоцветы и жуки")),
                ("night", L("Ночной огород"), L("ягоды, тыквы, кроты и пугала")),
                ("kitchen", L("Ярмарочная кухня"), L("заказы, доски и котлы — готовьте вместе")),
                ("manor", L("Призраки усадьбы"), L("темнота, свечи и фонари; вчетвером один — призрак"))
            };
            // The seasonal row appears only when the cached season names a raid.
            if (_season != null && !string.IsNullOrEmpty(_season.raid))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(L("Сезонный «{0}»: {1} и кубок сезона за первую победу", _season.raid, ItemName(_season.resource)), _small, GUILayout.Width(300f * _ui));
                if (GUILayout.Button(L("Начать сезонный"), _btnDanger, GUILayout.ExpandWidth(false)))
                {
                    WantRaid();
                    Send(Cmd.RaidOpenSeasonal());
                    SetMenu(false);
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            // While an unmatched lobby exists, the lobby card replaces the rest of the picker.
            if (_lobby != null && !_lobby.matched)
            {
                DrawLobbyCard();
                return;
            }
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Группа:"), _small, GUILayout.ExpandWidth(false));
            // The leading dot marks the active mode: no dot on this button means matchmaking is
            // on.
            if (GUILayout.Button(new GUIContent((_raidMatch ? "" : "● ") + L("Позвать соседей"), L("Лобби, приглашение друзьям в сети; кто зайдёт позже — тоже получит. Людей на улице нет — рейд сразу")), _btn, GUILayout.ExpandWidth(false)))
            {
                _raidMatch = false;
            }
            if (GUILayout.Button(new GUIContent((_raidMatch ? "● " : "") + L("Подбор группы"), L("Встать в общую очередь: до 4 игроков сервера, начать можно в любой момент")), _btn, GUILayout.ExpandWidth(false)))
            {
                _raidMatch = true;
            }
            // The companion toggle appears only outside matchmaking, because only RaidOpen takes
            // the flag.
            if (!_raidMatch && GUILayout.Button(new GUIContent((_raidCompanion ? "☑ " : "☐ ") + L("Спутник-бот"), L("Бот-герой пойдёт с тобой, если друзей не будет: собирает цель этажа и оживляет. Кристаллы и шанс трофея — вдвое меньше")), _btn, GUILayout.ExpandWidth(false)))
            {
                _raidCompanion = !_raidCompanion;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            (string mode, string label, string orb)[] levels = {
                ("normal", L("обычная · 5 эт."), ""), ("heroic", L("героическая ×2 · 7 эт."), "keyheroic"),
                ("nightmare", L("кошмар ×3 · 10 эт."), "keynightmare")
            };
            foreach (var k in kinds)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(k.title + ": " + k.hint, _small, GUILayout.Width(300f * _ui));
                foreach (var l in levels)
                {
                    // Three stones are always required. The level's orb item is required only when
                    // the orb name is non-empty.
                    bool stone = Have("stone") >= 3, orb = Have(l.orb) > 0;
                    int waiting = _raidMatch ? Waiting(k.mode, l.mode) : 0;
                    // The orb can be skipped when others are already queued. Example: heroic with
                    // no orb, 2 waiting and 3 stones is allowed. Normal needs stones only.
                    bool ok = (l.orb == "" || orb || waiting > 0) && stone;
                    // GUI.enabled is restored to _guiBase after each button, so one disabled
                    // button does not disable the rest.
                    GUI.enabled = _guiBase && ok;
                    // need becomes the button tooltip and is shown by the bottom label when
                    // hovered. It stays empty when nothing is missing.
                    string need = !stone ? L("нужно 3 камня (есть {0})", Have("stone")) : l.orb == "" || waiting > 0 ? "" : L("нужен {0} (есть {1}) — делает кузнец", ItemName(l.orb), Have(l.orb));
                    if (GUILayout.Button(new GUIContent(waiting > 0 ? L("{0} · ждут {1}", l.label, waiting) : l.label, need), _btn, GUILayout.ExpandWidth(false)))
                    {
                        WantRaid();
                        // Matchmaking queues for the mode and level; otherwise a raid is opened
                        // directly with the companion choice.
                        Send(_raidMatch ? Cmd.RaidQueue(k.mode, l.mode) : Cmd.RaidOpen(k.mode, l.mode, _raidCompanion));
                        // The menu closes only after queueing.
                        if (_raidMatch) SetMenu(false);
                    }
                    GUI.enabled = _guiBase;
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            if (!_raidMatch)
            {
                DrawRaidFriends(false);
            }
            GUILayout.Label(L("В рейде: 1 — еда (оживить себя, 2 раза за рейд), 2 — лестница плотника, 3 — усилитель бомб кузнеца, 4 — каска кузнеца в «Обвале» или пугало фермера в «Ночном огороде». Трофей: хозяину героики и кошмара — всегда, в «Толпу» — чаще"), _small);
            // GUI.tooltip holds the hovered control's tooltip, so the missing-item text or button
            // hints replace the default line.
            GUILayout.Label(string.IsNullOrEmpty(GUI.tooltip) ? L("Модификатор недели виден в лобби") : GUI.tooltip, _small);
        }

        void OpenRaidPanel()
        {
            SetMenu(true);
            OpenTab(0);
            _panel = Panel.Raid;
        }

        /// <summary>
        /// True only while the local player hosts a lobby that has not yet been matched.
        /// </summary>
        bool HostingLobby => _lobby != null && !_lobby.matched && _lobby.host_id == _me;

        /// <summary>
        /// Lobby contents and controls. Start and companion buttons show only to the host; Leave
        /// shows to everyone.
        /// </summary>
        void DrawLobbyCard()
        {
            // A null names array counts as an empty lobby of 0/4.
            string[] names = _lobby.names ?? Array.Empty<string>();
            GUILayout.Label(L("Лобби: {0} · {1} ({2}/4)", _lobby.info, string.Join(", ", names), names.Length), _text);
            GUILayout.BeginHorizontal();
            if (HostingLobby && GUILayout.Button(L("Старт (3 камня)"), _btnPrimary, GUILayout.ExpandWidth(false)))
            {
                WantRaid();
                Send(Cmd.RaidStart());
                SetMenu(false);
            }
            // The companion is found by either its localized name or its raw name, so detection
            // works in both languages.
            bool hasCompanion = Array.IndexOf(names, L("Спутник")) >= 0 || Array.IndexOf(names, "Спутник") >= 0;
            // The host may add a companion only while alone, and may release one once it is
            // present.
            if (HostingLobby && (names.Length == 1 || hasCompanion) && GUILayout.Button(hasCompanion ? L("Отпустить спутника") : L("Взять спутника-бота"), _btn, GUILayout.ExpandWidth(false)))
            {
                Send(Cmd.RaidCompanion());
            }
            if (GUILayout.Button(L("Выйти"), _btn, GUILayout.ExpandWidth(false)))
            {
                Send(Cmd.RaidLeave());
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            if (!HostingLobby)
            {
                GUILayout.Label(L("Ждём, когда хозяин начнёт рейд"), _muted);
            }
            DrawRaidFriends(HostingLobby);
        }

        /// <summary>
        /// Lists non-bot friends with a status. canCall is true only from the lobby card and adds
        /// per-friend call buttons.
        /// </summary>
        void DrawRaidFriends(bool canCall)
        {
            GUILayout.Space(U(6));
            Heading(L("Друзья и соседи"));
            int count = 0;
            string[] inLobby = _lobby?.names ?? Array.Empty<string>();
            foreach (FriendView f in _friends)
            {
                // Bots are skipped and not counted, so a list of only bots shows the no-friends
                // hint.
                if (f.bot)
                {
                    continue;
                }
                count++;
                // Lobby membership is matched by display name, not by id.
                bool inside = System.Array.IndexOf(inLobby, f.name) >= 0;
                GUILayout.BeginHorizontal();
                GUILayout.Label(f.name, _text, GUILayout.Width(U(160)));
                string status = inside ? L("в лобби") : f.in_raid ? L("в рейде") : f.online ? L("в сети") : L("не в сети");
                // Green marks exactly the friends who can be called: online, not raiding, not in
                // the lobby.
                GUILayout.Label(f.online && !f.in_raid && !inside ? "<color=#" + Rgb(Pal.Green) + ">" + status + "</color>" : status, _muted, GUILayout.Width(U(90)));
                if (canCall && f.online && !f.in_raid && !inside && GUILayout.Button(L("Позвать"), _btn, GUILayout.ExpandWidth(false)))
                {
                    Send(Cmd.RaidCall(f.id));
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            // The empty-state hint takes priority; otherwise the call tip appears only when
            // calling is off.
            if (count == 0)
            {
                GUILayout.Label(L("Друзей пока нет — добавь по коду друга на главной или найди соседей на площади"), _muted);
            }
            else if (!canCall)
            {
                GUILayout.Label(L("Выбери рейд — друзья в сети получат приглашение, дальше зови здесь по одному"), _muted);
            }
        }

        /// <summary>
        /// Consumes only "season_info" messages, replacing the cached season, and returns false for
        /// any other type.
        /// </summary>
        bool HandleSeasonMsg(GarriTec.Net.ServerMsg m)
        {
            if (m.t != "season_info")
            {
                return false;
            }
            _season = m.season;
            return true;
        }

        void DrawSeasonPanel()
        {
            SeasonView s = _season;
            // A missing season or an empty id is treated as still loading.
            if (s == null || string.IsNullOrEmpty(s.id))
            {
                GUILayout.Label(L("Загружаю сезон…"), _muted);
                return;
            }
            GUILayout.BeginHorizontal();
            // Tab labels are localized through L before being shown.
            _seasonTab = Segmented(_seasonTab, Array.ConvertAll(SeasonTabs, L));
            GUILayout.Space(U(12));
            GUILayout.Label(L("<b>{0}</b> <color=#{1}>· день {2} из {3}</color>", s.name, Rgb(Pal.Muted), s.day, s.days), _text, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.Label("<color=#" + Rgb(Pal.GoldNum) + ">★ " + Have("star") + "</color>", S("star-count", () => new GUIStyle(_mono) { fontStyle = FontStyle.Bold }), GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
            GUILayout.Space(U(4));
            // Any tab index other than 0 or 1 shows the fair tab.
            switch (_seasonTab)
            {
            case 0:
                DrawPassTab(s);
                break;
            case 1:
                DrawShopTab(s);
                break;
            default:
                DrawFairTab(s);
                break;
            }
        }

        /// <summary>
        /// Pass tab: a level progress bar, a buy button for the paid branch, and a horizontal strip
        /// of reward cards.
        /// </summary>
        void DrawPassTab(SeasonView s)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Уровень <b>{0}</b> из {1}", s.level, s.max_level), _text, GUILayout.ExpandWidth(false));
            GUILayout.BeginVertical(GUILayout.Width(U(180)));
            GUILayout.Space(U(9));
            // into is the XP earned within the current level. Example: per_level 100, level 3, xp
            // 345 gives 45, and the bar is 0.45. At max level it is pinned to per_level for a full
            // bar.
            int into = s.level >= s.max_level ? s.per_level : s.xp - s.level * s.per_level;
            Progress((float)into / s.per_level, U(180), Pal.Gold);
            GUILayout.EndVertical();
            GUILayout.Label(s.level >= s.max_level ? L("максимум") : L("{0}/{1} опыта", into, s.per_level), _muted, GUILayout.ExpandWidth(false));
            GUILayout.Label(L("· опыт за сбор, крафт, рейды, фокус, вклады в улицу и ярмарку"), _hint, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            if (!s.premium)
            {
                // Buying is enabled only when stars cover pass_price. The button also uses the
                // primary style only in that case.
                GUI.enabled = _guiBase && Have("star") >= s.pass_price;
                if (Confirm("buy-pass", L("Платная ветка · {0} ★", s.pass_price), GUI.enabled ? _btnPrimary : _btn, GUILayout.ExpandWidth(false)))
                {
                    Send(Cmd.StarBuy("pass"));
                }
                GUI.enabled = _guiBase;
            }
            else
            {
                GUILayout.Label(L("<color=#{0}>платная ветка открыта</color>", Rgb(Pal.GoldNum)), _text2, GUILayout.ExpandWidth(false));
            }
            GUILayout.EndHorizontal();
            // Only a horizontal scrollbar style is given, so the cards scroll sideways.
            _passScroll = GUILayout.BeginScrollView(_passScroll, false, false, GUI.skin.horizontalScrollbar, GUIStyle.none, GUIStyle.none, GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            PassRewardView[] rewards = s.rewards ?? Array.Empty<PassRewardView>();
            for (int i = 0; i < rewards.Length; i++)
            {
                PassRewardView r = rewards[i];
                // A reward is open once its level is at or below the current level.
                bool open = r.level <= s.level;
                GUILayout.BeginVertical(_card, GUILayout.Width(U(128)));
                // Open and locked labels use separately cached styles keyed by name.
                GUILayout.Label("<b>" + r.level + "</b>", S(open ? "pass-lvl-open" : "pass-lvl", () => new GUIStyle(open ? _monoGold : _mono) { alignment = TextAnchor.MiddleCenter }));
                RewardCell(r.free, open, r.free_claimed, true, () => Send(Cmd.PassClaim(r.level, false)), false);
                // The premium cell is claimable only when the level is open and the paid branch is
                // owned.
                RewardCell(r.premium, open && s.premium, r.premium_claimed, s.premium, () => Send(Cmd.PassClaim(r.level, true)), true);
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
        }
    }
}
