/*
 * Draws the onboarding cards and runs the background self-update and the strip's small ambient
 * effects, all as parts of one MonoBehaviour that shares its fields across files. The name card,
 * the guide card, the mail card and the away card each return false when they have nothing to
 * show, or draw a full card and return true, so a caller can stack or skip them. Onboarding state
 * lives in _askName and _guidePage, where -1 means the guide is closed. The update path runs in
 * order: StartUpdater at launch, UpdateUpdater polling CheckUpdate, which downloads and verifies
 * the setup, then ApplyUpdate or RunSetup on the player's click. Specks, Wind and
 * DrawChimneyAndWind share the _specks list and the wind timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using GarriTec.Net;
using Debug = UnityEngine.Debug;
namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        // ======= onboarding's name card =======
        bool DrawNameCard(float width)
        {
            // Returning false here lets the caller draw something else; once either button clears
            // _askName, the card stops appearing on later frames.
            if (!_askName) return false;
            GUILayout.BeginVertical(_card, GUILayout.Width(width), GUILayout.ExpandHeight(true));

            Heading(L("Как зовут твоего героя?"));
            GUILayout.Label(L("Имя видят соседи по улице. Сейчас ты — {0}. Сменить можно и потом, в настройках.", _myName), _muted);

            GUILayout.Space(U(8));
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            GUILayout.Label(L("Кто твой герой? Поменять можно потом во «Внешности»."), _text);
            GUILayout.BeginHorizontal();
            // One chip per entry of BodyNames; the highlighted chip is the one whose index equals
            // _bodyChoice, and clicking another chip only changes the local choice until the card
            // is closed.
            for (int i = 0; i < BodyNames.Length; i++)
                if (GUILayout.Button(L(BodyNames[i]), i == _bodyChoice ? _chipOn : _chip, GUILayout.ExpandWidth(false))) _bodyChoice = i;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.Space(U(12));
            BodyChoicePreview();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(U(8));
            GUILayout.BeginHorizontal();
            GUI.SetNextControlName("hero-name");
            // TextField caps the draft at 16 characters, and the null check keeps the first frame
            // from handing the field a null string.
            _nameDraft = GUILayout.TextField(_nameDraft ?? "", 16, _field, GUILayout.Width(U(240f)));
            // A name counts only when it has at least two characters after trimming, so "  a " is
            // rejected and " Ян " is accepted.
            bool good = !string.IsNullOrWhiteSpace(_nameDraft) && _nameDraft.Trim().Length >= 2;
            GUI.enabled &= good;
            if (GUILayout.Button(L("Готово"), _btnPrimary, GUILayout.ExpandWidth(false)))
            {
                // Rename is sent only when the trimmed draft differs from the current name, so
                // pressing "Done" on an unchanged name sends no command.
                if (_nameDraft.Trim() != _myName) Send(Cmd.Rename(_nameDraft.Trim()));
                _askName = false;
            }
            GUI.enabled = _guiBase;
            if (GUILayout.Button(L("Оставить как есть"), _btn, GUILayout.ExpandWidth(false))) _askName = false;
            GUILayout.EndHorizontal();
            // The autostart toggle is offered only in the native build, where the strip runs as a
            // desktop window.
            if (StripWindow.IsNative)
            {
                GUILayout.Space(U(8));
                _autostartChoice = GUILayout.Toggle(_autostartChoice, L(" Запускать вместе с Windows — полоска будет на месте каждое утро"), _text);
            }
            // This runs in the same frame either button cleared _askName, so both "Done" and
            // "Leave as is" apply the autostart toggle and send the chosen body.
            if (!_askName) { SetAutostart(_autostartChoice); Send(Cmd.ChooseBody(_bodyChoice)); }
            GUILayout.EndVertical();
            return true;
        }

        /// <summary>The person being chosen in the menu, riding in place: skin, clothes and hair the way they will stand on the street.</summary>
        void BodyChoicePreview()
        {
            // Without a draft appearance there is nothing to colour the hero with, so no preview
            // space is reserved.
            if (_draft == null) return;
            // Example: with _bodyChoice 1 and a draft hairstyle of 0 the preview uses style 2; any
            // other pair keeps the draft's own style.
            int hairstyle = _bodyChoice == 1 && _draft.hairstyle == 0 ? 2 : _draft.hairstyle; // girls: bob, not bald
            Texture2D tex = HeroArt.Get(Hex(_draft.hair), Hex(_draft.skin), Hex(_draft.shirt),
                Hex(_draft.pants), Hex(_draft.shoes), 0, Blink(1), 0, HeroArt.FrontPose,
                HeroArt.Style(_bodyChoice, hairstyle, _draft.glasses), 0, 0, false);
            // Each art pixel is scaled to whole screen pixels, at least 2: _ui 0.5 gives
            // round(1.5) = 2, _ui 1 gives 3, _ui 2 gives 6.
            float px = Mathf.Max(2, Mathf.Round(3f * _ui));
            // The rect is reserved on every event so layout and repaint passes agree on positions,
            // while the texture is drawn only on Repaint.
            Rect r = GUILayoutUtility.GetRect(tex.width * px, tex.height * px, GUILayout.ExpandWidth(false));
            if (Event.current.type == EventType.Repaint)
                GUI.DrawTexture(new Rect(r.x, r.y, tex.width * px, tex.height * px), tex);
        }

        /// <summary>Renaming, character creation and the first puzzle are all held over the working menu until they are done.</summary>
        bool HoldOnboarding()
        {
            // Holds only while the menu is open and either the name card or a guide page is up;
            // then the caller gets true and the player sees an error for three seconds.
            if (!_menuOpen || (!_askName && _guidePage < 0)) return false;
            _error = L("Сначала дочитай знакомство с игрой — или закрой меню «×»");
            _errorUntil = Time.time + 3f;
            return true;
        }

        // ======= "How to play": short illustrated pages about the game =======

        /// <summary>Open the guide from the start — from the menu button and from the puzzle's “How?”.</summary>
        void OpenGuide()
        {
            // Page 0 and a zero scroll restart the guide at the top, even if it was closed
            // half-way before.
            _guidePage = 0;
            _guideScroll = Vector2.zero;
            // The guide card is drawn inside the menu, so the menu is opened first and then
            // switched to tab 0 and the main panel.
            SetMenu(true);
            OpenTab(0); // card pages hold the screen, so the missions must not sit open underneath
            _panel = Panel.Main;
        }

        /// <summary>
        /// The pages are built afresh on every call, so the text follows the current language and
        /// goal total and the page list follows what features are unlocked.
        /// </summary>
        GuidePage[] GuidePages()
        {
            // An empty dictionary handed to the world art so the sample house, tree and rock are
            // drawn without any per-player data.
            Dictionary<char, string> none = new Dictionary<char, string>();
            GuidePage[] all =
            {
                new GuidePage
                {
                    title = L("Что это за игра"),
                    lines = new[]
                    {
                        L("Полоска над панелью задач — твой участок на общей улице. Игра идёт, пока ты занят своим делом."),
                        L("Герой сам рубит деревья, копает камень и работает в постройках. Тебе — решать, что строить и делать дальше."),
                        L("Когда игра закрыта, постройки продолжают работать и копят добычу, пока не заполнится их запас. Зашёл — герой всё соберёт."),
                        L("Заглядывай, когда удобно: поставить новый рецепт, забрать подарок, сходить к соседу."),
                    },
                    art = r => { GuideArt(r, WorldArt.House(0, none, 48, 40), WorldArt.Tree(none, 1, 0)); },
                },
                new GuidePage
                {
                    title = L("Ресурсы и постройки"),
                    lines = new[]
                    {
                        L("Дерево и камень — с деревьев и камней участка. Это основа всего."),
                        L("Мастерская делает из них доски и блоки. Из досок и блоков строят хижину вместо палатки и новые постройки."),
                        L("Огород, загон, шахта и ремесленная дают остальное: еду, руду, инструменты, краску, мебель."),
                        L("Монеты — за цели, продажу скупщику и покупателям в лавке. На монеты покупают то, чего не хватает."),
                    },
                    art = r => { GuideArt(r, BuildingArt.Get("workshop", 44, 34, null), WorldArt.Rock(none, 1, 0, 0)); },
                },
                new GuidePage
                {
                    title = L("Соседи и друзья"),
                    lines = new[]
                    {
                        L("По краям полоски — двери к соседям. Деревянная табличка — живой игрок, зелёная — житель улицы: Петя, Маша и Лёша есть у всех, они помогают и торгуют, пока рядом мало живых соседей. Позови друга ссылкой — он встанет рядом."),
                        L("Соседи приходят к тебе помогать: всё, что они соберут на твоём участке, — твоё. Твой герой так же помогает им в гостях."),
                        L("За помощь, подарки и заказы растёт дружба — уровни от 0 до 5. Друг продаёт тебе в лавке со скидкой до 20%."),
                        L("Друга из жизни зови кодом друга в меню, новых соседей найдёшь на площади."),
                    },
                    art = r => { GuideArt(r, HeroArt.Get("#5a3a22", "#f1c7a1", "#4a8ad8", "#39404c", "#5a3a22", 0, false, pose: HeroArt.FrontPose), HeroArt.Get("#d85a4a", "#e0b040", 1, false)); },
                },
                new GuidePage
                {
                    title = L("Профессии и торговля"),
                    lines = new[]
                    {
                        L("Выбери профессию: основная растёт до мастера, вторая — до подмастерья."),
                        L("Рецепты чужой профессии у тебя идут вдвое медленнее. Поэтому соседям выгодно меняться: каждый делает своё."),
                        L("Продавай в своей лавке и на доске заявок на площади. Друзьям и соседям — через сундук-подарок."),
                    },
                    art = r => { GuideArt(r, BuildingArt.Get("stall", 44, 34, null), BuildingArt.Get("chest", 20, 16, null)); },
                    feature = "profs",
                },
                new GuidePage
                {
                    title = L("Рейды"),
                    lines = new[]
                    {
                        L("Вечерние мини-игры на 5–15 минут: «Подрывники», «Кладоискатели», «Обвал» и «Ночной огород»."),
                        L("Можно одному, с друзьями или встать в очередь — группа соберётся из игроков сервера. Вход — 3 камня."),
                        L("Рейд — несколько этажей, каждый сложнее прошлого, между ними — выбор усиления."),
                        L("Добыча из мешка — твоя, трофеи ставят в дом. Упавшего товарища поднимают касанием."),
                    },
                    art = r => { GuideArt(r, RaidArt.Golem(), RaidArt.Tile("crate", 0)); },
                    feature = "raid",
                },
                new GuidePage
                {
                    title = L("С чего начать"),
                    lines = new[]
                    {
                        L("На полоске чип «Цель 1/{0}» ведёт по первым шагам. Нажми на него — откроется нужное место меню. За каждую цель — 20 монет. Новые кнопки и вкладки появляются по ходу целей.", _goalTotal > 0 ? _goalTotal : 7),
                        L("Первая цель — мастерская: дерево и камень на неё у тебя уже есть."),
                        L("«Фокус» на полоске — 25 минут своей работы без отвлечений, герой трудится рядом."),
                        L("Этот рассказ всегда можно открыть снова: Меню → «Как играть»."),
                    },
                    art = r => { GuideArt(r, BuildingArt.Get("tent", 36, 30, null), BuildingArt.Get("workshop", 44, 34, null)); },
                },
            };
            // Pages with no feature are always kept; the "profs" and "raid" pages appear only once
            // IsOpen reports them, so a new player sees four pages and a fully unlocked one six.
            return Array.FindAll(all, pg => pg.feature == null || IsOpen(pg.feature));
        }

        /// <summary>Guide artwork: section pixel art, with an example thing next to it when there is one.</summary>
        static void GuideArt(Rect r, Texture2D big, Texture2D small)
        {
            // The main picture fills the top-left 80% by 75% and the example sits over the
            // bottom-right 55%; for a 130×100 rect that is 104×75 at the corner and 71.5×55
            // starting at (58.5, 45).
            if (big != null) GUI.DrawTexture(new Rect(r.x, r.y, r.width * 0.8f, r.height * 0.75f), big, ScaleMode.ScaleToFit);
            if (small != null) GUI.DrawTexture(new Rect(r.x + r.width * 0.45f, r.y + r.height * 0.45f, r.width * 0.55f, r.height * 0.55f), small, ScaleMode.ScaleToFit);
        }

        bool DrawGuideCard(float width)
        {
            if (_guidePage < 0) return false;
            GuidePage[] pages = GuidePages();
            // Clamping covers a stored page past the end, for instance when the list is shorter
            // than when the page was chosen; the last page is shown instead.
            int i = Mathf.Clamp(_guidePage, 0, pages.Length - 1);
            GuidePage pg = pages[i];

            GUILayout.BeginVertical(_card, GUILayout.Width(width), GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            // Heading shows the 1-based position, so index 2 of 6 reads as 3 of 6.
            Heading(L("Как играть · {0} из {1}", i + 1, pages.Length));
            GUILayout.FlexibleSpace();
            // Setting -1 closes the guide; the card returns true for the rest of this frame and
            // false from the next.
            if (GUILayout.Button(L("Закрыть"), _btn, GUILayout.ExpandWidth(false))) _guidePage = -1;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));
            Rect art = GUILayoutUtility.GetRect(U(130f), U(100f), GUILayout.Width(U(130f)), GUILayout.Height(U(100f)));
            // Page art draws straight with GUI.DrawTexture, so it runs only on Repaint while the
            // rect is still reserved in every pass.
            if (Event.current.type == EventType.Repaint) pg.art(art);
            GUILayout.Space(U(14));
            GUILayout.BeginVertical();
            GUILayout.Label(pg.title, _title);
            _guideScroll = GUILayout.BeginScrollView(_guideScroll);
            foreach (string line in pg.lines) GUILayout.Label("• " + line, _text);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            // "Back" is disabled on the first page; navigation is computed from the clamped index
            // i rather than from _guidePage, and each move resets the scroll.
            GUI.enabled &= i > 0;
            if (GUILayout.Button(L("← Назад"), _btn, GUILayout.ExpandWidth(false))) { _guidePage = i - 1; _guideScroll = Vector2.zero; }
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            StringBuilder dots = new StringBuilder();
            // One filled dot marks the current page among hollow ones; TrimEnd drops the trailing
            // space after the last dot.
            for (int k = 0; k < pages.Length; k++) dots.Append(k == i ? "● " : "○ ");
            GUILayout.Label(dots.ToString().TrimEnd(), _muted, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            // On the last page the primary button reads "Play!" and closes the guide instead of
            // advancing.
            bool last = i == pages.Length - 1;
            if (GUILayout.Button(last ? L("Играть!") : L("Дальше →"), _btnPrimary, GUILayout.ExpandWidth(false)))
            { _guidePage = last ? -1 : i + 1; _guideScroll = Vector2.zero; }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            return true;
        }

        // ======= the working panel's task line =======

        /// <summary>Tapping the goal line opens what the goal is about, so nobody has to hunt for it.</summary>
        void OpenTask()
        {
            // _taskTab names where the current goal points; each case opens the matching menu tab
            // or panel, and an unknown or empty value falls back to the main tab.
            switch (_taskTab)
            {
                // The house goal opens the player's own house rather than a menu tab.
                case "house": OpenHouse(_me); break;
                case "street": SetMenu(true); OpenTab(5); break;
                // The look goal lands on the painting sub-tab, which is set after OpenTab so the
                // tab switch cannot override it.
                case "look": SetMenu(true); OpenTab(3); _lookTab = LookTab.Painting; break;
                case "raid": SetMenu(true); OpenTab(0); _panel = Panel.Raid; break;
                case "build": SetMenu(true); OpenTab(0); _panel = Panel.Build; break;
                case "profs": SetMenu(true); OpenTab(2); break;
                default: SetMenu(true); OpenTab(0); break;
            }
            // a short hint note in the log, not repeated when it is already the last line
            string note = L("Подсказка: {0}", _taskHint);
            // The hint is added only when it is not already the newest log line, so repeated taps
            // do not fill the log.
            if (_log.Count == 0 || _log[_log.Count - 1].Item1 != note)
            { _log.Add((note, false, Time.time)); if (_log.Count > 40) _log.RemoveAt(0); }
        }

        // ======= letters waiting for the hero's return =======

        bool DrawMailCard(float width)
        {
            // An empty array, not null, means no mail, so this length check is enough.
            if (_mails.Length == 0) return false;
            GUILayout.BeginVertical(_card, GUILayout.Width(width));
            GUILayout.BeginHorizontal();
            // A single note gets its own heading; two or more show the count.
            Heading(_mails.Length == 1 ? L("Записка в почтовом ящике") : L("Почта · {0} записок", _mails.Length));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(L("Прочитано"), _btnPrimary, GUILayout.ExpandWidth(false)))
            { Send(Cmd.MailClear()); _mails = Array.Empty<MailView>(); }
            GUILayout.EndHorizontal();
            foreach (MailView m in _mails)
                GUILayout.Label("<b><color=#" + Rgb(Pal.Green) + ">" + m.mname + "</color></b>  " + m.mtext, _text);
            GUILayout.EndVertical();
            GUILayout.Space(U(8));
            return true;
        }

        // ======= while you were away =======

        bool DrawAwayCard(float width)
        {
            // Null means there is no away report to show.
            if (_awayLines == null) return false;
            GUILayout.BeginVertical(_card, GUILayout.Width(width), GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            // Absences under a minute get no duration in the heading.
            string span = _awaySecs >= 60 ? " · " + AwayText(_awaySecs) : "";
            Heading(L("Пока тебя не было{0}", span));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(L("Понятно"), _btnPrimary, GUILayout.ExpandWidth(false))) _awayLines = null;
            GUILayout.EndHorizontal();
            // Checked again because "Got it" may have cleared the lines earlier in this same
            // frame, and looping over null would throw.
            if (_awayLines != null)
            {
                _awayScroll = GUILayout.BeginScrollView(_awayScroll);
                foreach (string line in _awayLines) GUILayout.Label("• " + line, _text);
                GUILayout.EndScrollView();
            }
            GUILayout.EndVertical();
            return true;
        }

        /// <summary>How long the player was away, in minutes, hours or days.</summary>
        static string AwayText(long secs)
        {
            // Integer division rounds down: 3599 s shows 59 min, 5400 s shows 1 h, and 90000 s
            // shows 1 day.
            if (secs < 3600) return L("{0} мин", secs / 60);
            if (secs < 86400) return L("{0} ч", secs / 3600);
            return L("{0} дн", secs / 86400);
        }

        // ======= self-update =======
        // A new version is published as version.json (the version, the setup's size and checksum)
        // beside the setup itself. The strip downloads it in the background, checks it, and
        // offers a button — the restart is the player's click.

        /// <summary>Where a downloaded update waits (temp, so Windows cleanup takes it away).</summary>
        static string UpdateDir => Path.Combine(Path.GetTempPath(), "GarriTec-update");
        /// <summary>
        /// The downloaded installer, written here only after its size and hash have been checked.
        /// </summary>
        static string UpdateSetup => Path.Combine(UpdateDir, "GarriTec-Setup.exe");
        /// <summary>
        /// A copy of the version.json that described the setup, so a later launch can check the
        /// file on disk again.
        /// </summary>
        static string UpdateNote => Path.Combine(UpdateDir, "ready.json");

        /// <summary>
        /// Called at start by the native build. If a downloaded setup is already there and newer,
        /// it is started right away. Returns true when the setup was started and the app quits.
        /// </summary>
        bool StartUpdater()
        {
            // Updates are handled only in the native build; elsewhere the app continues normally.
            if (!StripWindow.IsNative) return false;
            try
            {
                // version.txt is read from the folder above the data folder; a read failure is
                // only logged and leaves _version as it was.
                string vf = Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? "", "version.txt");
                if (File.Exists(vf)) _version = File.ReadAllText(vf).Trim();
            }
            catch (Exception e) { Debug.LogWarning("update: " + e.Message); }
            if (string.IsNullOrEmpty(_version)) return false;               // nothing to compare with
            // Only an intact, newer setup on disk counts; otherwise the launch goes on normally.
            UpdateInfo ready = ReadyUpdate();
            if (ready == null) return false;
            if (PlayerPrefs.GetString("update_tried", "") == ready.version)
            {
                // the setup was already started for this version and still is not it —
                // the install failed, so do not reboot the player over and over
                Debug.LogWarning("update: " + ready.version + " was already tried at start, still " + _version + " — waiting for the button");
                _updateReady = ready.version;
                return false;
            }
            PlayerPrefs.SetString("update_tried", ready.version); // recorded before the setup is started
            PlayerPrefs.Save();
            Debug.Log("update: installing " + ready.version + " at start (have " + _version + ")");
            // RunSetup quits the app on success, so true here means the caller should stop
            // starting up.
            return RunSetup();
        }

        /// <summary>The downloaded update, when its write-down can still be trusted (intact and newer).</summary>
        UpdateInfo ReadyUpdate()
        {
            try
            {
                // Both the setup and its note must exist; either one alone is treated as no
                // update.
                if (!File.Exists(UpdateNote) || !File.Exists(UpdateSetup)) return null;
                UpdateInfo info = JsonUtility.FromJson<UpdateInfo>(File.ReadAllText(UpdateNote));
                // A note for the running version or an older one is ignored, so leftovers from a
                // finished install are never run again.
                if (info == null || !Newer(info.version)) return null;      // stale leftovers
                return Intact(UpdateSetup, info) ? info : null;            // half-downloaded or changed
            }
            catch (Exception e) { Debug.LogWarning("update: " + e.Message); return null; }
        }

        /// <summary>
        /// Either version missing gives false, and identical strings are not newer since the
        /// ordinal compare must be strictly greater.
        /// </summary>
        bool Newer(string remote)
        {
            // plain string order: yyyy.MM.dd.counter sorts the way the versions came out
            return !string.IsNullOrEmpty(remote) && !string.IsNullOrEmpty(_version) &&
                string.CompareOrdinal(remote, _version) > 0;
        }

        static bool Intact(string path, UpdateInfo info)
        {
            FileInfo fi = new FileInfo(path);
            // The size check comes first so a file of the wrong length is rejected without hashing
            // it.
            if (!fi.Exists || fi.Length != info.size) return false;
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(path))
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "")
                    .Equals(info.sha256 ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looks for an update every UpdateEverySecs, one check at a time, until one is ready.
        /// </summary>
        void UpdateUpdater()
        {
            // No polling without a local version, while a check is running, or once an update is
            // ready; each check runs to its end before another can start.
            if (_version == null || _updateBusy || _updateReady != null) return;
            if (Time.unscaledTime < _updateCheckAt) return;
            // The next check time is set before the coroutine starts, so a failed check still
            // waits a full UpdateEverySecs.
            _updateCheckAt = Time.unscaledTime + UpdateEverySecs;
            StartCoroutine(CheckUpdate());
        }

        IEnumerator CheckUpdate()
        {
            _updateBusy = true;
            UpdateInfo info = null;
            // The tick count makes each URL unique, so caches in between cannot return an old
            // version.json.
            using (UnityWebRequest req = UnityWebRequest.Get(_updateBase + "version.json?t=" + System.DateTime.UtcNow.Ticks))
            {
                // A 20-second timeout makes a hung server end as a failed check rather than
                // keeping _updateBusy set.
                req.timeout = 20;
                yield return req.SendWebRequest();
                if (req.result == UnityWebRequest.Result.Success)
                {
                    try { info = JsonUtility.FromJson<UpdateInfo>(req.downloadHandler.text); }
                    catch (Exception e) { Debug.LogWarning("update: bad version.json: " + e.Message); }
                }
                else Debug.LogWarning("update: check failed: " + req.error);
            }
            // nothing to do: no information, nothing newer, or nothing to check it against
            if (info == null || !Newer(info.version) || info.size <= 0 || string.IsNullOrEmpty(info.sha256))
            { _updateBusy = false; yield break; }

            // already here, downloaded by an earlier run — just wait for the button
            UpdateInfo ready = ReadyUpdate();
            // When the verified setup on disk already matches the published version, it is not
            // downloaded again.
            if (ready != null && ready.version == info.version) { UpdateDownloaded(info); yield break; }

            Debug.Log("update: downloading " + info.version + " (have " + _version + ")");
            // CreateDirectory does nothing if the folder is already there.
            Directory.CreateDirectory(UpdateDir);
            // The download goes to a ".part" name so that a half-written file never sits under the
            // setup's real name.
            string part = UpdateSetup + ".part";
            using (UnityWebRequest req = new UnityWebRequest(_updateBase + "GarriTec-Setup.exe?v=" + info.version, "GET"))
            {
                // removeFileOnAbort deletes the partial file when the request is aborted.
                req.downloadHandler = new DownloadHandlerFile(part) { removeFileOnAbort = true };
                req.timeout = 900;   // sixty megabytes over a slow link, but never forever
                yield return req.SendWebRequest();
                if (req.result != UnityWebRequest.Result.Success)
                { Debug.LogWarning("update: download failed: " + req.error); _updateBusy = false; yield break; }
            }
            try
            {
                // Size and SHA-256 are checked against version.json before the file gets the
                // setup's name.
                if (!Intact(part, info))
                {
                    // truncated by a dropped connection or a file that was changed mid-update:
                    // dropped, rather than installed as a broken strip
                    Debug.LogWarning("update: downloaded file does not match version.json — dropped");
                    File.Delete(part);
                    _updateBusy = false;
                    yield break;
                }
                // File.Move throws when the target exists, so an older setup is deleted first.
                if (File.Exists(UpdateSetup)) File.Delete(UpdateSetup);
                File.Move(part, UpdateSetup);
                // The note is written only after the verified setup is in place, so ReadyUpdate
                // never finds a note that points to an unchecked file.
                File.WriteAllText(UpdateNote, JsonUtility.ToJson(info));
                UpdateDownloaded(info);
            }
            catch (Exception e) { Debug.LogWarning("update: " + e.Message); }
            // Also reached after an exception in the move or write, so a failed step still frees
            // the updater for the next check.
            _updateBusy = false;
        }

        void UpdateDownloaded(UpdateInfo info)
        {
            // A non-null _updateReady stops further polling in UpdateUpdater and makes the strip's
            // update button appear.
            _updateReady = info.version;
            _updateBusy = false;
            Debug.Log("update: ready " + info.version);
            Notify(L("Вышло обновление GarriTec — кнопка на полоске перезапустит игру"));
        }

        /// <summary>The strip's update button: run the setup that is already on disk.</summary>
        void ApplyUpdate()
        {
            // The update is refused during a raid, since running the setup quits the app, and the
            // reason is shown for four seconds.
            if (InRaid) { _error = L("Обновление — после рейда"); _errorUntil = Time.time + 4f; return; }
            // The setup is checked again before it runs; if it has gone or changed, the button is
            // hidden and a fresh check is due in five seconds.
            if (ReadyUpdate() == null)
            { _updateReady = null; _updateCheckAt = Time.unscaledTime + 5f; return; } // nothing to apply; look again
            RunSetup();
        }

        /// <summary>Start the downloaded setup and leave the old version. False when it cannot be started.</summary>
        bool RunSetup()
        {
            try
            {
                // The setup is started directly, without the shell, with "/update" as its argument
                // and the update folder as its working directory.
                ProcessStartInfo psi = new ProcessStartInfo(UpdateSetup, "/update")
                { UseShellExecute = false, WorkingDirectory = UpdateDir };
                Process.Start(psi);
            }
            catch (Exception e) { Debug.LogWarning("update: cannot start setup: " + e.Message); return false; }
            // The app quits only after the setup process started, so a launch failure keeps the
            // current version running.
            Application.Quit();
            return true;
        }

        /// <summary>Strip button shown once an update is downloaded; returns the x after it.</summary>
        float DrawUpdateStripButton(float x, float y)
        {
            // With nothing ready, no button is drawn and the x position is handed back as it was.
            if (_updateReady == null) return x;
            // The next strip item starts 6 UI units to the right of the button's right edge.
            return Button(L("Обновление готово · перезапустить"), x, y, new Color32(46, 125, 79, 240), ApplyUpdate).xMax + 6 * _ui;
        }

        // ======= soft dancing specks =======

        void Specks(Vector2 at, int n, string hex, float speed, float life, float size, float gravity = 0f, Vector2 drift = default)
        {
            // In calm mode no specks are made at all, so DrawSpecks has nothing to draw.
            if (s_calm) return;
            Color col = PixelArt.Hex(hex);
            // The list is capped at 300 live specks overall, so a large burst is cut short once
            // the cap is reached.
            for (int i = 0; i < n && _specks.Count < 300; i++)
            {
                // A random direction per speck; the -0.6 added to its y below tips most of them
                // upward, because GUI y grows downward.
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                // Speed ranges from 35% to 100% of the given speed.
                float s = speed * (0.35f + UnityEngine.Random.value * 0.65f);
                _specks.Add(new Speck
                {
                    pos = at, vel = new Vector2(Mathf.Cos(a), Mathf.Sin(a) - 0.6f) * s + drift,
                    color = Color.Lerp(col, Color.white, UnityEngine.Random.value * 0.2f),
                    life = life * (0.6f + UnityEngine.Random.value * 0.4f), max = life,
                    size = size * (0.7f + UnityEngine.Random.value * 0.6f), gravity = gravity,
                });
            }
        }

        /// <summary>Moves and draws the sparks.</summary>
        void DrawSpecks()
        {
            // Movement happens only in the Repaint pass, so the several OnGUI events in one frame
            // do not move the specks several times.
            if (Event.current.type != EventType.Repaint) return;
            float dt = Time.deltaTime;
            // Iterating backwards lets RemoveAt drop a dead speck without skipping the next one.
            for (int i = _specks.Count - 1; i >= 0; i--)
            {
                Speck a = _specks[i];
                a.life -= dt;
                if (a.life <= 0f) { _specks.RemoveAt(i); continue; }
                a.vel.y += a.gravity * dt;
                a.pos += a.vel * dt;
                // The updated speck is written back so its new life, velocity and position carry
                // into the next frame.
                _specks[i] = a;
                Color c = a.color;
                // Opacity stays full until life falls below two-thirds of max, then fades
                // linearly: with max 4 s the fade covers the last 2.67 s, further scaled by _fade.
                c.a *= Mathf.Clamp01(a.life / a.max * 1.5f) * _fade;
                GUI.DrawTexture(new Rect(a.pos.x - a.size / 2, a.pos.y - a.size / 2, a.size, a.size),
                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, c, 0, 0);
            }
        }

        /// <summary>The place's moods: wind comes in two-minute gusts every 20–40 minutes.</summary>
        float Wind()
        {
            if (s_calm) return 0f;
            float now = Time.time;
            // A new gust is scheduled only once both the last gust and the pause after it are
            // over: it lasts 120 s, then the next cannot start for 1200–2400 s more.
            if (now > _windUntil && now > _windFrom)
            {
                _windUntil = now + 120f;
                _windFrom = _windUntil + UnityEngine.Random.Range(1200f, 2400f);
            }
            if (now < _windUntil && now > _windUntil - 120f)
                return Mathf.Sin((now - (_windUntil - 120f)) / 120f * Mathf.PI) * (0.7f + 0.3f * Mathf.Sin(now * 1.3f));
            return 0f;
        }

        string LeafColor()
        {
            // A missing season falls through to the default green, like any season other than the
            // three listed.
            switch (_season?.id)
            {
                // In autumn each call picks one of two orange tones at even odds; spring gives
                // pink 40% of the time and green otherwise.
                case "autumn": return UnityEngine.Random.value < 0.5f ? "#e0802a" : "#c8502a";
                case "winter": return "#f3f6ff";
                case "spring": return UnityEngine.Random.value < 0.4f ? "#f0a0c8" : "#6cc070";
                default: return "#5aa04a";
            }
        }

        /// <summary>Smoke from the inhabited hearths and grove leaves on the wind, for the views of the plot.</summary>
        void DrawChimneyAndWind(int px)
        {
            // Without a view or its building list there is nothing to decorate.
            if (_view?.buildings == null) return;
            int hp = HeroPx(px);
            float wind = Wind();
            foreach (BuildingView b in _view.buildings)
            {
                // Sites are skipped, so only finished buildings smoke or shed leaves.
                if (b.site) continue;
                Rect rect = default; bool found = false;
                // Screen rects come from _buildingRects by building id; a building without a rect
                // this frame is skipped, and with several matches the last one wins.
                foreach ((Rect r, int id) in _buildingRects) if (id == b.id) { rect = r; found = true; }
                if (!found) continue;
                // Only hut, house and manor get smoke, from a point 72% across and 10% down their
                // rect.
                if (b.kind == "hut" || b.kind == "house" || b.kind == "manor")
                    SmokeColumn(rect.x + rect.width * 0.72f, rect.y + rect.height * 0.1f, hp, b.id, wind);
                // Grove leaves fall only above 0.2 wind, with a per-call chance of a quarter of
                // the wind: at wind 1 that is 25%, at 0.4 it is 10%.
                if (b.kind == "grove" && wind > 0.2f && UnityEngine.Random.value < wind * 0.25f)
                {
                    Vector2 at = new Vector2(rect.x + UnityEngine.Random.value * rect.width, rect.y + UnityEngine.Random.value * rect.height * 0.5f);
                    // Each leaf lives up to 4 s, falls slowly with gravity 6 UI units, and drifts
                    // sideways at 60 UI units per second scaled by the wind.
                    Specks(at, 1, LeafColor(), 8f * _ui, 4f, 1.4f * px, 6f * _ui,
                        drift: new Vector2(wind * 60f * _ui, 0f));
                }
            }
        }
    }
}
