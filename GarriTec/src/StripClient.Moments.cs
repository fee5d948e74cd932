/*
 * Draws the strip's settings panel and runs several small scene behaviours. The settings panel is
 * built from segmented rows: each row returns the chosen index, and a change is applied only when
 * that index differs from the current one. "Moments" are one-time events queued by key. After a
 * delay, one at a time, a region of the screen is captured to a PNG, listed in a JSON index under
 * persistent data, and shown as cards. The scene behaviours are night yawns, joy notes, waves when
 * heroes pass each other, high fives, arrival greetings and the pet's greeting. The welcome
 * greeting is decided from a last-seen stamp kept in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// IMGUI calls this on every event, so each row compares the returned index with the
        /// current one and sends or saves only on a real change. For two-option rows, index 0 means
        /// on in most cases.
        /// </summary>
        private void DrawSettingsPanel()
        {
            // A missing view counts as following, so the camera row shows "За героем" before the
            // first view arrives.
            var follow = _view == null || _view.follow;
            int camera = SettingRow(L("Камера"), L("что показывает полоска"), follow ? 0 : 1,
                L("За героем"), L("Неподвижно"));
            // Index 0 maps to Watch(true). Nothing is changed locally here; the next view's follow
            // flag moves the selection.
            if (camera != (follow ? 0 : 1)) Send(Cmd.Watch(camera == 0));
            int size = SettingRow(L("Размер панели"), L("по высоте экрана"), (int)_size, L("Компакт"), L("Обычный"), L("Крупный"));
            // The size index is cast straight to StripSize and back, so the three options must
            // follow the enum's order starting at 0.
            if (size != (int)_size) SetSize((StripSize)size);
            int fade = SettingRow(L("Прятать у курсора"), L("полоска бледнеет под мышью"), _fadeNearCursor ? 0 : 1,
                L("Вкл"), L("Выкл"));
            if (fade != (_fadeNearCursor ? 0 : 1)) SetFadeNearCursor(fade == 0);

            // Имя героя.
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Имя героя"), _text, GUILayout.Width(U(170)));
            // A null draft is shown as an empty field, and input is capped at 16 characters.
            _nameDraft = GUILayout.TextField(_nameDraft ?? "", 16, _field, GUILayout.Width(U(200)));
            // Save is enabled only for a non-blank name that differs after trimming. For example,
            // "  Ann " while _myName is "Ann" keeps the button disabled.
            var nameOk = !string.IsNullOrWhiteSpace(_nameDraft) && _nameDraft.Trim() != _myName;
            GUI.enabled &= nameOk;
            if (GUILayout.Button(L("Сохранить"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.Rename(_nameDraft.Trim()));
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            RowEnd();

            // Полноэкранные окна — только в настоящем окне полоски.
            if (StripWindow.IsNative)
            {
                int fullscreen = SettingRow(L("Полноэкранные окна"),
                    L("полоска прячется, пока идёт игра или видео на весь экран"), _hideFullscreen ? 0 : 1,
                    L("Прятать"), L("Оставлять"));
                // This choice lives only on the client: it is saved locally and nothing is sent to
                // the server.
                if (fullscreen != (_hideFullscreen ? 0 : 1)) { _hideFullscreen = fullscreen == 0; SaveSettings(); }
            }

            // Автозапуск — только в настоящем exe (не Editor, не Mac).
            if (StripWindow.IsNative)
            {
                // Autostart is read once, so the shown index and the comparison use the same
                // value.
                var auto = Autostart;
                int autostart = SettingRow(L("Запуск с Windows"), L("полоска появляется сама после входа в систему"), auto ? 0 : 1,
                    L("Вкл"), L("Выкл"));
                if (autostart != (auto ? 0 : 1)) SetAutostart(autostart == 0);
            }

            // Звуки — три точки: выключено, тихо, громко.
            var sfxStep = _sfxVolume <= 0f ? 0 : _sfxVolume < 0.5f ? 1 : 2;
            // The volume is mapped to three steps: 0 or less is off, below 0.5 is quiet, anything
            // else is loud. The preset values 0.3 and 0.7 map back to steps 1 and 2, so the row
            // stays put after a change.
            int sfx = SettingRow(L("Звуки"), L("гости, стройка, рейды"), sfxStep, L("Выкл"), L("Тихо"), L("Громко"));
            if (sfx != sfxStep)
            {
                // For example, choosing "Тихо" sets 0.3, and 0.3 < 0.5 reads back as step 1 on the
                // next frame.
                _sfxVolume = sfx switch { 1 => 0.3f, 0 => 0f, _ => 0.7f };
                // The new level is pushed to Sfx at once and a sample is played, so the user hears
                // the result.
                Sfx.Volume = _sfxVolume; SaveSettings(); Sfx.Play("gem");
            }
            // Music uses a 0.4 threshold, and its presets 0.25 and 0.55 read back as steps 1 and
            // 2. Here the level is only stored and saved.
            var musicStep = _musicVolume <= 0f ? 0 : _musicVolume < 0.4f ? 1 : 2;
            int music = SettingRow(L("Музыка"), L("тихая мелодия улицы; ♪ на полоске выключает весь звук"), musicStep, L("Выкл"), L("Тихо"), L("Громко"));
            if (music != musicStep)
            {
                _musicVolume = music switch { 1 => 0.25f, 0 => 0f, _ => 0.55f };
                SaveSettings();
            }

            // Язык интерфейса.
            var langStep = System.Array.IndexOf(Loc.Codes, Loc.Lang);
            // Loc.Codes and Loc.Names share indexing, so the selected position picks the code to
            // set.
            int langSet = SettingRow("Язык · Language", "", langStep, Loc.Names);
            if (langSet != langStep)
            {
                // During a raid, lobby or trade the change is refused, and a message is shown for
                // four seconds.
                if (InRaid || _lobby != null || _trade != null)
                {
                    _error = L("Язык можно сменить после рейда или обмена");
                    _errorUntil = Time.time + 4f;
                }
                else
                {
                    Loc.Set(Loc.Codes[langSet]);
                    SaveSettings();
                    // Settings are saved before the connection is dropped, so the new language
                    // survives a reconnect.
                    _conn.Drop();   // язык уходит при входе — чтобы диалоги шли на нём уже с первым словом
                }
            }

            // Свой сервер: адрес вводится здесь; «Основной» возвращает к серверу по умолчанию.
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Сервер"), _text, GUILayout.Width(U(170)));
            // The address field is capped at 120 characters, and it is trimmed before any check.
            _serverDraft = GUILayout.TextField(_serverDraft ?? "", 120, _field, GUILayout.Width(U(260)));
            var sv = (_serverDraft ?? "").Trim();
            bool svLocked = InRaid || _lobby != null || _trade != null;
            // Connect is enabled only when the connection is not locked, the address differs from
            // the current server and ValidServer accepts it.
            GUI.enabled = _guiBase && !svLocked && sv != _server && ValidServer(sv);
            if (GUILayout.Button(L("Подключиться"), _btn, GUILayout.ExpandWidth(false))) SwitchServer(sv);
            // "Основной" is enabled only when the client is not already on DefaultServer. It is
            // locked by the same conditions.
            GUI.enabled = _guiBase && !svLocked && _server != DefaultServer;
            if (GUILayout.Button(L("Основной"), _btn, GUILayout.ExpandWidth(false))) SwitchServer(DefaultServer);
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // The format hint appears only for a non-empty, changed and invalid address, under the
            // server row and before its separator line.
            if (sv.Length > 0 && sv != _server && !ValidServer(sv))
                GUILayout.Label(L("Адрес вида wss://host или ws://host:7878"), _muted);
            RowEnd();

            // Соседи-незнакомцы рядом: не дают улице опустеть.
            int near = SettingRow(L("Подселять соседей"), L("если друзей мало — рядом поселятся другие игроки"), _nearOn ? 0 : 1,
                L("Да"), L("Нет"));
            // Neighbour placement is sent to the server and mirrored in _nearOn, without a local
            // save here.
            if (near != (_nearOn ? 0 : 1))
            {
                _nearOn = near == 0;
                Send(Cmd.NearSet(_nearOn));
            }

            // Кого заглушил — вернуть звук.
            if (_mutedList.Length > 0)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(L("Заглушены"), _text, GUILayout.Width(U(170)));
                // Each muted entry is a chip showing its name. A click sends Mute(id, false), and
                // _mutedList itself is not edited here.
                foreach (var mi in _mutedList)
                    if (GUILayout.Button(new GUIContent(mi.mname + "  ×", L("Вернуть звук")), _chip, GUILayout.ExpandWidth(false)))
                        Send(Cmd.Mute(mi.mid, false));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.Space(U(6));
            }

            int notes = SettingRow(L("Уведомления"), L("продажи, приглашения, конец фокуса"), _notify ? 0 : 1,
                L("Вкл"), L("Выкл"));
            // Notifications are stored locally only.
            if (notes != (_notify ? 0 : 1))
            {
                _notify = notes == 0;
                SaveSettings();
            }
            int calm = SettingRow(L("Потише"), L("меньше движения: без частиц, зверей, ветра и полёта добычи"), s_calm ? 0 : 1,
                L("Вкл"), L("Выкл"));
            // s_calm is static, so the setting is shared across all instances of this class, and
            // it is saved with the other settings.
            if (calm != (s_calm ? 0 : 1))
            {
                s_calm = calm == 0;
                SaveSettings();
            }
            if (StripWindow.IsNative)
            {
                // The mapping is reversed here: "Вкл" (index 0) matches _appBarMode false, so
                // choosing index 1 turns app-bar mode on.
                int bar = SettingRow(L("Поверх окон"), L("выкл — окна не заходят на полоску"), _appBarMode ? 1 : 0,
                    L("Вкл"), L("Выкл"));
                if (bar != (_appBarMode ? 1 : 0)) SetAppBarMode(bar == 1);

                // Убрать полоску нажатием одной клавиши — по желанию.
                var hideNames = new string[HideKeys.Length];
                // A HideKeys entry with an empty name is shown as "Выкл".
                for (int i = 0; i < hideNames.Length; i++)
                    hideNames[i] = string.IsNullOrEmpty(HideKeys[i].Item1) ? L("Выкл") : HideKeys[i].Item1;
                // The hint has three cases: no key chosen, key registered (StripHost.HotkeyOk), or
                // key taken by another program.
                var hideNote = string.IsNullOrEmpty(HideKeyName)
                    ? L("только кнопка «–» и значок в трее")
                    : StripHost.HotkeyOk
                        ? L("спрятать и вернуть; ещё — кнопка «–» и значок в трее")
                        : L("сочетание занято другой программой — выберите другое");
                int hk = SettingRow(L("Спрятать полоску"), hideNote,
                    Mathf.Clamp(_hideKey, 0, hideNames.Length - 1), hideNames);
                if (hk != _hideKey) SetHideKey(hk);
            }

            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // «Выйти из игры» — в углу с красной подсветкой, с подтверждением.
            var quitBtn = S("quit", () => new GUIStyle(_btnDanger)
            {
                normal = { background = RoundTexCached("quit", Pal.Panel, Pal.DangerLine, 6), textColor = Pal.DangerText },
            });
            // Quitting takes two clicks. While "quit" is armed the label asks for confirmation,
            // and Application.Quit runs only when Arm("quit") returns true. The button style is
            // built once and cached under "quit".
            if (GUILayout.Button(IsArmed("quit") ? L("Точно выйти?") : L("Выйти из игры"), quitBtn,
                    GUILayout.ExpandWidth(false), GUILayout.Height(U(30f))) && Arm("quit"))
                Application.Quit();
            GUILayout.EndHorizontal();
        }

        // Строка настройки: имя слева, подсказка бледным рядом с именем,
        // значения-сегменты справа; под строкой — тонкая черта.
        private int SettingRow(string name, string note, int value, params string[] options)
        {
            // Every row uses the same 170-unit name column as the hand-built name and server rows,
            // so the labels line up.
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, _text, GUILayout.Width(U(170)));
            GUILayout.Label(note, _muted, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            // The row returns Segmented's result unchanged; callers detect a change by comparing
            // it with the value they passed in.
            value = Segmented(value, options);
            GUILayout.EndHorizontal();
            RowEnd();
            return value;
        }

        // Черта под строкой настройки.
        private void RowEnd()
        {
            // The separator is drawn only on Repaint, under the last layout element: the row just
            // ended, or the server hint label when that is shown.
            if (Event.current.type == EventType.Repaint)
            {
                var b = GUILayoutUtility.GetLastRect();
                Plate(new Rect(b.x, b.yMax + U(5), b.width, 1), Pal.Line);
            }
            // The spacing is added on every event type, because IMGUI needs the same layout calls
            // in the Layout and Repaint passes.
            GUILayout.Space(U(10));
        }

        // ---- Моменты: куда складывать превью
        private static string MomentsDir => System.IO.Path.Combine(Application.persistentDataPath, "moments");
        private static string MomentsIndexPath => System.IO.Path.Combine(MomentsDir, "index.json");

        /// <summary>
        /// The index is loaded lazily and cached. A missing file, a read or parse failure, or a
        /// null result all yield a fresh empty index, which the next capture writes over the old
        /// file.
        /// </summary>
        private MomentIndex Moments()
        {
            if (_moments != null) return _moments;
            try
            {
                _moments = System.IO.File.Exists(MomentsIndexPath)
                    ? JsonUtility.FromJson<MomentIndex>(System.IO.File.ReadAllText(MomentsIndexPath))
                    : null;
            }
            catch { _moments = null; }
            return _moments ??= new MomentIndex();
        }

        // Поставить момент в очередь на снимок — через delay секунд (дать кадру
        // отрисоваться), с рамкой вокруг x шириной span. Однократно на ключ.
        private void Moment(string key, string text, float x, float delay = 0.8f, float span = 0f)
        {
            // Nothing is queued without a view or while Away. The key is marked in PlayerPrefs
            // before queueing, so each key is queued at most once across runs, even if its capture
            // later expires.
            if (_view == null || Away) return;
            const string seen = "moment:";              // один раз за всё время
            try
            {
                // If PlayerPrefs throws, the error is swallowed and the moment is still queued.
                if (PlayerPrefs.GetInt(seen + key, 0) == 1) return;
                PlayerPrefs.SetInt(seen + key, 1);
                PlayerPrefs.Save();
            }
            catch { }
            // Tuple layout: start is now plus delay, and expire is 20 seconds after start.
            // The entry is dropped if it has not been taken by then.
            _momentQueue.Add((key, text, x, span, Time.time + delay, Time.time + delay + 20f));
        }

        // Снимок — отдельная короткая корутина, одна за раз.
        private void UpdateMoments()
        {
            // _capturing allows only one capture at a time. The queue is strictly ordered, so a
            // head entry that is not yet due holds back every later entry.
            if (_capturing || _momentQueue.Count == 0) return;
            var m = _momentQueue[0];
            if (Time.time < m.start) return;                 // ещё рано
            // An entry past its expiry, or any entry during a raid, is discarded so the next one
            // can run.
            if (Time.time > m.expire || InRaid)              // опоздали — и ладно
            {
                _momentQueue.RemoveAt(0);
                return;
            }
            // With a menu, popup or house open, or while resizing, the entry waits in place. Its
            // expiry keeps running, so a wait over 20 seconds drops it.
            if (_menuOpen || _popOpen || _houseOpen || HiddenForResize) return;
            _momentQueue.RemoveAt(0);
            StartCoroutine(CaptureMoment(m.text, m.x, m.span));
        }

        // Кадр по сцене вокруг точки x: не ниже пары высот героя, не уже span.
        private RectInt MomentFrame(float x, float span)
        {
            // Example with HeroPx 2, GroundDepth 80 and span 0: th 72, pad 44, root 36, frameH
            // 158.4+36=194.4, frameW 291.6. That gives w 292, yh 44 and h 194, and for x 500 the
            // left edge is 354.
            float th = 36 * HeroPx(_px), pad = 22 * HeroPx(_px);
            float root = GroundDepth * 0.45f;
            float frameH = Mathf.Max(th * 2.2f, span * 0.8f) + root;
            float frameW = Mathf.Max(frameH * 1.5f, span + pad * 2);
            int w = Mathf.Min(Screen.width, Mathf.RoundToInt(frameW));
            int yh = Mathf.Max(0, Mathf.RoundToInt(GroundDepth - root));
            int h = Mathf.Min(Screen.height - yh, Mathf.RoundToInt(frameH));
            // Clamping x keeps the whole frame on screen. A frame as wide as the screen starts at
            // 0.
            return new RectInt(Mathf.Clamp(Mathf.RoundToInt(x - w / 2f), 0, Screen.width - w), yh, w, h);
        }

        private System.Collections.IEnumerator CaptureMoment(string text, float x, float span)
        {
            // The flag is set before the first yield, so UpdateMoments cannot start a second
            // capture in between.
            _capturing = true;
            // ReadPixels has to run after the frame has been rendered, hence the wait for end of
            // frame.
            yield return new WaitForEndOfFrame();     // кадр уже собран
            try
            {
                var f = MomentFrame(x, span);
                int w = f.width, h = f.height;
                var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                tex.ReadPixels(new Rect(f.x, f.y, w, h), 0, 0);
                tex.Apply();
                Directory.CreateDirectory(MomentsDir);
                // Millisecond timestamps keep file names distinct when two captures land in the
                // same second.
                var file = System.DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".png";
                File.WriteAllBytes(System.IO.Path.Combine(MomentsDir, file), tex.EncodeToPNG());
                Destroy(tex);

                var mi = Moments();
                mi.items.Add(new MomentData
                {
                    file = file,
                    text = text,
                    at = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                });
                // Items are appended, so index 0 is the oldest. Its PNG is deleted before the
                // entry goes, until the count fits MaxMoments.
                while (mi.items.Count > MaxMoments)      // дальше — удалить самый старый и его файл
                {
                    try { File.Delete(System.IO.Path.Combine(MomentsDir, mi.items[0].file)); } catch { }
                    mi.items.RemoveAt(0);
                }
                // The whole index is rewritten after each capture.
                File.WriteAllText(MomentsIndexPath, JsonUtility.ToJson(mi));
            }
            catch (System.Exception e) { Debug.LogWarning("moment: " + e.Message); }
            // This runs after the catch, so a failed capture still frees the queue for the next
            // moment.
            _capturing = false;
        }

        // Превью — картинка с диска одним куском.
        private Texture2D MomentTexture(string file)
        {
            // Results are cached by file name, including failed loads stored as null.
            if (_momentTex.TryGetValue(file, out var t)) return t;
            t = null;
            try
            {
                var path = System.IO.Path.Combine(MomentsDir, file);
                if (File.Exists(path))
                {
                    // The 2×2 size is replaced by LoadImage with the PNG's real dimensions.
                    t = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                    {
                        filterMode = FilterMode.Point,       // пиксельное — как весь интерфейс
                    };
                    t.LoadImage(File.ReadAllBytes(path));
                }
            }
            catch { t = null; }
            return _momentTex[file] = t;                     // даже пустой — без повторных попыток каждый кадр
        }

        // Карточки моментов рядами по ширине панели.
        private void DrawMoments()
        {
            var items = Moments().items;
            if (items.Count == 0)
            {
                GUILayout.Label(L("Пока пусто. Игра сама сохранит сюда памятные мгновения: новый дом, уровень, гостей, игры питомца"), _muted);
                return;
            }
            float cardW = U(260);
            // Example: with cardW + U(10) equal to 270 and _bodyW 800, perRow is 2. At least one
            // card per row is always placed.
            int perRow = Mathf.Max(1, Mathf.FloorToInt(_bodyW / (cardW + U(10))));
            int n = 0;
            GUILayout.BeginHorizontal();
            // The list is walked from the end, so the newest moments come first.
            for (int i = items.Count - 1; i >= 0; i--)        // свежие сверху
            {
                var it = items[i];
                // A new horizontal row is opened after every perRow cards.
                if (n > 0 && n % perRow == 0)
                {
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    GUILayout.Space(U(8));
                    GUILayout.BeginHorizontal();
                }
                GUILayout.BeginVertical(_card, GUILayout.Width(cardW));
                var tex = MomentTexture(it.file);
                if (tex != null)
                {
                    // The height follows the image's aspect ratio, and Max(1, width) avoids
                    // division by zero.
                    float imgW = cardW - U(16), imgH = imgW * tex.height / Mathf.Max(1, tex.width);
                    // GetRect is called on every event, to keep the layout stable, while drawing
                    // happens only on Repaint.
                    var r = GUILayoutUtility.GetRect(imgW, imgH, GUILayout.ExpandWidth(false));
                    if (Event.current.type == EventType.Repaint)
                    {
                        GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                            new Color32(150, 190, 225, 255), 0, U(4));              // скруглённая подложка превью
                        GUI.DrawTexture(r, tex, ScaleMode.ScaleToFit);
                    }
                }
                GUILayout.Label(it.text, _text);
                var when = System.DateTimeOffset.FromUnixTimeSeconds(it.at).ToLocalTime();
                GUILayout.Label(when.ToString("d MMMM yyyy, HH:mm", Loc.Culture()), _muted);
                GUILayout.EndVertical();
                // A gap is added after every card except the last in a row.
                if (n % perRow != perRow - 1) GUILayout.Space(U(10));
                n++;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        // ---- Сон: поздно ночью герой зевает
        private bool Sleepy()
        {
            // Sleepy covers local hours 22:00 to 04:59.
            var h = LocalHour();
            return h >= 22 || h < 5;
        }

        // Зевок — на несколько кадров посреди стояния или работы.
        private bool Yawning(HeroView h)
        {
            // Only idle or working heroes yawn, and only during sleepy hours.
            if (!Sleepy() || h.anim != "idle" && h.anim != "work") return false;
            // Each hero runs a 140-second cycle with a 1.4-second yawn window, offset by id×37.3
            // so heroes don't yawn together. For example, id 1 yawns when (time+37.3) mod 140 <
            // 1.4.
            return Mathf.Repeat(Time.time + h.id * 37.3f, 140f) < 1.4f;
        }

        // ---- Праздник: счастливый герой — пара нот над головой
        private void JoyMoment(ServerMsg old, ServerMsg m)
        {
            // This fires only when one's own joy flag flips from false to true between two home
            // views.
            if (old?.heroes == null || m.heroes == null || !m.home) return;
            var o0 = Array.Find(old.heroes, h => h.id == _me);
            var n0 = Array.Find(m.heroes, h => h.id == _me);
            // The key carries today's date, so at most one level moment is captured per day.
            if (o0 != null && n0 != null && !o0.joy && n0.joy)   // новый уровень только что сел
                Moment("level:" + System.DateTime.Now.ToString("yyyyMMdd"), L("Новый уровень!"),
                    ShownUnits(n0) * (Screen.width / PlotW), delay: 0.5f);
        }

        private void DrawJoyNotes(HeroView h, float x, float spriteTop, int fp)
        {
            if (!h.joy || Event.current.type != EventType.Repaint) return;
            var art = PixelArt.Get(NoteArt, NotePal);
            for (int i = 0; i < 2; i++)
            {
                // Two notes run on a one-second phase cycle at 0.6 per second, offset by 0.5 and
                // by hero id.
                float t = Mathf.Repeat(Time.time * 0.6f + i * 0.5f + h.id * 0.13f, 1f);
                // The sideways offset is mirrored by facing direction and wobbles with a sine.
                float nx = x + (6 + i * 4) * fp * (h.dir < 0 ? -1 : 1) + Mathf.Sin(t * 6 + i) * 2f * fp;
                float ny = spriteTop + 10 * fp - t * 14f * fp;
                var prev = GUI.color;
                // Alpha follows sin(tπ), so each note fades in and out over its 14-pixel-unit
                // rise. The previous GUI.color is restored afterwards.
                GUI.color = new Color(1, 1, 1, prev.a * Mathf.Sin(t * Mathf.PI));
                DrawSprite(art, nx, ny, Mathf.Max(1, fp * 0.8f), false);
                GUI.color = prev;
            }
        }

        // ---- Встречи: герои замечают друг друга, а не идут сквозь
        private bool WaveNow(int id) { return _waveUntil.TryGetValue(id, out var t) && Time.time < t; }

        private void Wave(int id, float secs, string bubble = null)
        {
            // A wave replaces any earlier deadline for the same hero. The bubble outlives the wave
            // by 0.6 seconds.
            _waveUntil[id] = Time.time + secs;
            if (bubble != null) _localBubbles[id] = (bubble, Time.time + secs + 0.6f);
        }

        private bool IsFriend(int id)
        {
            foreach (var f in _friends) if (f.id == id) return true;
            return false;
        }

        // Герои рядом на ходу здороваются — одна пара не чаще раза в две минуты.
        private void CheckMeetings()
        {
            if (_view?.heroes == null || Away || _houseOpen) return;
            var hs = _view.heroes;
            // Every unordered pair is checked once, so the cost grows with the square of the hero
            // count.
            for (int a = 0; a < hs.Length; a++)
                for (int b = a + 1; b < hs.Length; b++)
                {
                    var h = hs[a]; var o = hs[b];
                    if (h.anim == "sleep" || o.anim == "sleep") continue;
                    // At least one of the pair must be moving, and they must be within 3 units of
                    // each other.
                    if (!TrailMoving(h.id) && !TrailMoving(o.id)) continue;
                    if (Mathf.Abs(ShownUnits(h) - ShownUnits(o)) > 3f) continue;
                    // The key is ordered by id, so both orders of a pair share one 120-second
                    // cooldown.
                    var key = h.id < o.id ? (h.id, o.id) : (o.id, h.id);
                    if (_metAt.TryGetValue(key, out var t) && Time.time - t < 120f) continue;
                    _metAt[key] = Time.time;
                    // When neither hero is oneself, mine is simply h, and known stays false. The
                    // other hero's name is greeted, with a "<3" reply, only for one's own friends.
                    var mine = o.id == _me ? o : h;
                    var other = ReferenceEquals(mine, h) ? o : h;
                    bool known = mine.id == _me ? IsFriend(other.id) : other.id == _me && IsFriend(mine.id);
                    Wave(mine.id,  1.6f, known ? L("Привет, {0}!", other.name) : L("Привет!"));
                    Wave(other.id, 1.6f, known ? "<3" : ":)");
                }
        }

        // Двое на одной стройке — дают пять.
        private void HighFiveBuilders(ServerMsg old, int siteId)
        {
            if (old?.heroes == null) return;
            var builders = new List<int>();
            // Builders are taken from the old message: working heroes whose task equals siteId.
            foreach (var h in old.heroes)
                if (h.anim == "work" && h.task == siteId) builders.Add(h.id);
            if (builders.Count < 2) return;
            // The comparer puts one's own id first, since false.CompareTo(true) is -1. Only the
            // first two builders high-five.
            builders.Sort((x, y) => (y == _me).CompareTo(x == _me));   // свою пару — первой
            _highFives.Add((builders[0], builders[1], Time.time));
            if (builders[0] == _me)                     // момент — только если хлопаю я
            {
                var mate = Array.Find(old.heroes, h => h.id == builders[1]);
                var me = Array.Find(old.heroes, h => h.id == _me);
                if (mate != null && me != null)          // снимок одна рамка по обоим
                {
                    // The frame is centred between the two heroes and spans the distance between
                    // them, in screen pixels.
                    float u = Screen.width / PlotW;
                    float ax = ShownUnits(me), bx = ShownUnits(mate);
                    Moment("five:" + mate.name, L("Дали пять: {0}", mate.name), (ax + bx) / 2f * u,
                        delay: 0.55f, span: Mathf.Abs(ax - bx) * u);
                }
            }
            Wave(builders[0], 1.8f, L("Дай пять!"));
            Wave(builders[1], 1.8f, L("Есть!"));
        }

        private void DrawHighFives(float k, float gy, int px)
        {
            if (_highFives.Count == 0) return;
            int fp = HeroPx(px);
            // The list is walked backwards, so RemoveAt doesn't skip entries.
            for (int i = _highFives.Count - 1; i >= 0; i--)
            {
                var (a, b, at) = _highFives[i];
                float age = Time.time - at;
                if (age > 2f) { _highFives.RemoveAt(i); continue; }
                float ax = -1, bx = -1;
                foreach (var h in _view?.heroes ?? Array.Empty<HeroView>())
                {
                    if (h.id == a) ax = ShownUnits(h) * k;
                    if (h.id == b) bx = ShownUnits(h) * k;
                }
                // If either hero is missing from the view, the entry is skipped but kept until its
                // two seconds run out.
                if (ax < 0 || bx < 0) continue;
                var mid = new Vector2((ax + bx) / 2f, gy - 23 * fp);
                // The specks burst on the single frame where age crosses 0.5 seconds.
                if (Event.current.type == EventType.Repaint && age >= 0.5f && age - Time.deltaTime < 0.5f)
                    Specks(mid, 10, "#ffd23f", 90 * _ui, 0.5f, fp);
                // The "хлоп!" pill shows from 0.5 to 1.3 seconds.
                if (age < 0.5f || age >= 1.3f) continue;
                Pill(L("хлоп!"), mid.x, mid.y - 16 * fp, new Color32(20, 24, 30, 200), _small, TextAnchor.UpperCenter);
            }
        }

        // Новичок появился на участке: щеколда, приветствие, а друг — ещё и момент.
        private void CheckArrivals(ServerMsg old, ServerMsg m)
        {
            // Arrivals count only between two home views of the same plot.
            if (old?.heroes == null || m.heroes == null || !m.home || old.plot != m.plot) return;
            if (Away) return;
            HeroView me = null;
            foreach (var h in m.heroes) if (h.id == _me) me = h;
            foreach (var h in m.heroes)
            {
                // An arrival is a hero present in the new message but absent from the old one.
                if (h.id == _me || Array.Exists(old.heroes, o => o.id == h.id)) continue;
                _arrived[h.id] = Time.time;
                Sfx.Play("door", 0.5f);
                // Спящий хозяин не здоровается.
                if (me != null && me.anim != "sleep") Wave(_me, 2f, L("Привет, {0}!", h.name));
                // The key holds the friend's name, so each friend's first visit is captured only
                // once.
                if (IsFriend(h.id)) // Друг в гостях — момент.
                    Moment("visit:" + h.name, L("В гости пришёл друг: {0}", h.name), h.x * (Screen.width / PlotW), delay: 2.5f);
            }
        }

        // Питомец подбегает к только что пришедшему гостю и показывает сердечки.
        private bool PetGreetGuest(float shown, float k, float gy, ref float target, ref float speed)
        {
            if (_view?.heroes == null || !_view.home) return false;
            foreach (var h in _view.heroes)
            {
                // Only arrivals from the last five seconds draw the pet, and the first match wins.
                if (!_arrived.TryGetValue(h.id, out var at) || Time.time - at > 5f) continue;
                var x = ShownUnits(h);
                // The target sits 2 units on the pet's side of the guest, kept between 1 and 99.
                target = Mathf.Clamp(x + (shown < x ? -2f : 2f), 1, 99f);
                speed = 12f;
                if (Mathf.Abs(shown - target) < 0.5f && at > 0f)      // рядом — сердечки
                {
                    _hearts.Add((new Vector2(x * k, gy - 22 * HeroPx(_px)), Time.time));
                    // Negating the stamp marks the hearts as given. Time.time - at then exceeds
                    // five seconds, so that guest is skipped from then on.
                    _arrived[h.id] = -at;                              // не чаще раза на приход
                }
                return true;
            }
            return false;
        }

        // ---- Сначала дом: после долгого отсутствия или с нового дня — приветствие.
        private static long UnixNow() => System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // Решить при входе по метке последнего визита, нужно ли приветствие.
        private void GreetOnWelcome(bool fresh)
        {
            long prev = 0;
            // A failed parse or read leaves prev at 0.
            try { long.TryParse(PlayerPrefs.GetString(LastSeenKey, "0"), out prev); } catch { }
            // A forced greeting on a non-fresh entry is scheduled without checking the stamp.
            if (_greetForce && !fresh) { _greetPending = true; return; }
            // A fresh entry or a missing stamp means no greeting.
            if (fresh || prev <= 0) return;
            var prevDay = System.DateTimeOffset.FromUnixTimeSeconds(prev).ToLocalTime().Date;
            // A new day counts only after 4:00 local. For example, a last visit at 23:30 and a
            // return at 02:00 greet only if the gap reaches GreetAfterSecs.
            bool otherDay = prevDay != System.DateTime.Now.Date && System.DateTime.Now.Hour >= 4;
            _greetPending = otherDay || UnixNow() - prev >= GreetAfterSecs;
        }

        // Метка последнего визита — раз в минуту, пока есть связь.
        private void NoteLastSeen()
        {
            // The stamp is written at most once a minute, and only while online.
            if (!_online || Time.time - _lastSeenSaved < 60f) return;
            _lastSeenSaved = Time.time;
            try
            {
                PlayerPrefs.SetString(LastSeenKey, UnixNow().ToString());
                PlayerPrefs.Save();
            }
            catch { }
        }

        private void GreetOnView(ServerMsg m)
        {
            // A pending greeting waits for a home view that contains one's own hero. It then
            // records the start time and x position, and resets the stage to -1.
            if (!_greetPending || !m.home || m.heroes == null) return;
            foreach (var h in m.heroes)
                if (h.id == _me)
                {
                    _greetPending = false;
                    _greetStart = Time.time;
                    _greetX = h.x;
                    _greetStage = -1;
                }
        }

        /// <summary>
        /// Greeting stays true for GreetSecs after the start, while the view is home and the player
        /// is not Away.
        /// </summary>
        private bool Greeting => Time.time - _greetStart < GreetSecs && _view is { home: true } && !Away;
    }
}
