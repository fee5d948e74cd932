/*
 * Draws the crafting side of the client's immediate-mode GUI and keeps the focus-timer and forest
 * state that comes from the server. It covers the recipe grid, growth and brewing boosters,
 * profession cards, master shop lots, emoji-aware text, the focus strip button and forest clicks.
 * The Draw methods read fields filled from server data (_recipes, _profs, _masters, _forest and
 * others) and turn clicks into Send(Cmd...) calls instead of changing that state locally.
 * HandleFocusMsg and HandleForestMsg return false for any message type that is not theirs;
 * otherwise they overwrite the shared fields. SplitEmoji cuts text into parts that DrawRich and
 * RichWidth measure with the same per-part widths, so a measured width matches the drawn one.
 * After each gated control, GUI.enabled is set back to _guiBase so a disabled state does not carry
 * over to later controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarriTec.Net;
using UnityEngine;
using Random = System.Random;


namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// For an "atelier", a profession tab filters the recipe list, but the building's current
        /// recipe stays listed even under another tab so it can still be seen and stopped.
        /// </summary>
        private void DrawRecipeGrid(BuildingView b)
        {
            var recipes = new List<RecipeView>();
            var labeled = b.kind == "atelier";
            if (labeled)
            {
                // The tab defaults to the main profession, or to "smith" when no main profession
                // is set, and it stays sticky across frames.
                if (string.IsNullOrEmpty(_recipeProf)) _recipeProf = string.IsNullOrEmpty(_profMain) ? "smith" : _profMain;
                // Keys are copied into a list so IndexOf can map the selection to a tab. The names
                // array runs parallel to the keys, in the dictionary's enumeration order.
                var keys = new List<string>(ProfNames.Keys);
                var names = new string[keys.Count];
                for (var i = 0; i < keys.Count; i++) names[i] = L(ProfNames[keys[i]]);
                GUILayout.BeginHorizontal();
                // An unknown _recipeProf gives IndexOf -1, which is clamped to 0, and the next
                // line then overwrites _recipeProf with that first key.
                var pick = Segmented(Mathf.Max(0, keys.IndexOf(_recipeProf)), names);
                _recipeProf = keys[pick];
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            // A recipe must belong to this building kind. Under the atelier filter it must also
            // match the tab, or be the recipe the building is running.
            foreach (var r in _recipes)
                if (r.station == b.kind && (!labeled || r.prof == _recipeProf || r.id == b.recipe)) recipes.Add(r);
            // Recipes are laid out as many per row as the body holds, with room for «Стоп» on the first.
            var perRow = Mathf.Max(1, Mathf.FloorToInt((_bodyW - U(80)) / U(254)));
            // Rows step by perRow. Only the first row (i == 0) gets the «Стоп» button after its
            // recipes.
            for (var i = 0; i < recipes.Count; i += perRow)
            {
                GUILayout.BeginHorizontal();
                for (var j = i; j < i + perRow && j < recipes.Count; j++)
                {
                    var r = recipes[j];
                    // A recipe without a season is always in season. A seasonal one needs a
                    // matching _season id, so with _season null every seasonal recipe counts as
                    // out of season.
                    var inSeason = string.IsNullOrEmpty(r.season) || r.season == _season?.id;
                    // Unlocking needs both the profession level and the season. A recipe with no
                    // profession skips the level check.
                    var unlocked = (string.IsNullOrEmpty(r.prof) || ProfLevel(r.prof) >= r.level) && inSeason;
                    // A trade missing from ProfNames is shown by its id.
                    var profName = !string.IsNullOrEmpty(r.prof) && ProfNames.TryGetValue(r.prof, out var named) ? named : r.prof;
                    // The out-of-season suffix takes priority over the level suffix. An unlocked,
                    // in-season recipe gets no suffix.
                    var lock_ = !inSeason ? L(" (не сезон)") : unlocked ? "" : $" ({L(profName)} {r.level})";
                    // Locked recipes still show, but greyed out. GUI.enabled is restored right
                    // after the button.
                    GUI.enabled = _guiBase && unlocked;
                    var tip = string.IsNullOrEmpty(r.prof)
                        ? L("Доступно всем")
                        : L("{0}, уровень {1}. Партия {2} с", L(profName), r.level, Mathf.RoundToInt(r.secs));
                    // A leading "● " marks the recipe the building currently runs. Buttons have a
                    // fixed width of 250·_ui so the row math stays consistent.
                    if (GUILayout.Button(new GUIContent((b.recipe == r.id ? "● " : "") + RecipeText(r) + lock_, tip), _btn, GUILayout.Width(250 * _ui)))
                        Send(Cmd.Recipe(b.id, r.id));
                    GUI.enabled = _guiBase;
                }
                // The «Стоп» button is marked when the building has no recipe. It sends a null
                // recipe id.
                if (i == 0 && GUILayout.Button(string.IsNullOrEmpty(b.recipe) ? L("● Стоп") : L("Стоп"), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.Recipe(b.id, null));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
        }
        /// <summary>
        /// Only the owner gets these buttons. A non-site farm kind counts as growing; a started
        /// site counts as brewing. The row is skipped entirely when neither applies.
        /// </summary>
        private void DrawCraftActions(BuildingView b, bool own)
        {
            if (!own) return;
            var growing = !b.site && (b.kind == "grove" || b.kind == "beds" || b.kind == "flowers" || b.kind == "pen");
            var brewing = b.site && b.started;
            if (!growing && !brewing) return;
            GUILayout.BeginHorizontal();
            if (growing)
            {
                // Plain fertilizer always shows, disabled at zero. The strong fertilizer and
                // plenty buttons below appear only while the player holds some.
                GUI.enabled = _guiBase && Have("fertilizer") > 0;
                if (GUILayout.Button(L("Удобрить (удобрение: {0})", Have("fertilizer")), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.Fertilize(b.id, "fertilizer"));
                GUI.enabled = _guiBase;
                if (Have("strongfertilizer") > 0 && GUILayout.Button(L("Сильное: 12 ч (есть {0})", Have("strongfertilizer")), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.Fertilize(b.id, "strongfertilizer"));
                if (Have("plentypotion") > 0 && GUILayout.Button(new GUIContent(L("Изобилие (есть {0})", Have("plentypotion")), L("Все фермы участка разом выдают по 4 часа работы")), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.UsePlenty());
                // With fertilizer active, the label shows the remaining hours to one decimal;
                // otherwise it shows a hint.
                GUILayout.Label(b.fert > 0 ? L("удобрено ещё {0:0.#} ч — работает ×1,5", b.fert) : L("удобрение: ×1,5 на 4 часа, делает алхимик"), _small, GUILayout.ExpandWidth(false));
            }
            if (brewing)
            {
                // Potions follow the same pattern as fertilizer: the basic one stays visible but
                // disabled, and the great one appears only when owned.
                GUI.enabled = _guiBase && Have("potion") > 0;
                if (GUILayout.Button(L("Зелье роста: −2 ч (есть {0})", Have("potion")), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.UsePotion(b.id, "potion"));
                GUI.enabled = _guiBase;
                if (Have("greatpotion") > 0 && GUILayout.Button(L("Большое: −6 ч (есть {0})", Have("greatpotion")), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.UsePotion(b.id, "greatpotion"));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        /// <summary>
        /// changeIn is the server's cooldown at _profsAt minus real seconds elapsed since then,
        /// floored at 0. For example, 3700 s received and 100 s passed gives 3600 s.
        /// </summary>
        private void DrawProfsPanel()
        {
            var changeIn = System.Math.Max(0, _profChangeIn - (long)(Time.realtimeSinceStartup - _profsAt));
            // The body width minus outer and inner spacing is split into three equal cells,
            // floored to whole units.
            var cellW = Mathf.Floor((_bodyW - 2f * U(8f) - 6f * U(4f) - U(2f)) / 3f);
            for (var i = 0; i < _profs.Length; i += 3)
            {
                GUILayout.BeginHorizontal();
                for (var j = i; j < i + 3 && j < _profs.Length; j++)
                {
                    // Spacing goes only between cells, not before the first one.
                    if (j > i) GUILayout.Space(U(8f));
                    ProfCell(_profs[j], changeIn <= 0, cellW);
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.Label(new GUIContent(L("Накормить героя"), L("Основная профессия растёт до 10 уровня, вторая до 5, остальные — уровень 1. Опыт — за партии в ремесленной")), _text2, GUILayout.ExpandWidth(false));
            // Stew and pie always show, disabled at zero. The other three foods appear only while
            // owned.
            foreach (var (id, tip) in new[] { ("stew", L("Похлёбка ×1,15 · 2 ч")), ("pie", L("Пирог ×1,25 · 4 ч")), ("roast", L("Жаркое ×1,3 · 6 ч")), ("cake", L("Торт ×1,35 · 8 ч")), ("feast", L("Пир ×1,4 · 12 ч")) })
            {
                if (id != "stew" && id != "pie" && Have(id) <= 0) continue;
                GUI.enabled = _guiBase && Have(id) > 0;
                if (GUILayout.Button(L("{0} <color=#{1}>есть {2}</color>", tip, Rgb(Pal.Muted), Have(id)), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.Feed(id));
                GUI.enabled = _guiBase;
            }
            GUILayout.FlexibleSpace();
            // The cooldown is split into hours and minutes: for example, 5430 s gives 1 h
            // (5430/3600) and 30 min (1830/60).
            GUILayout.Label(changeIn > 0 ? L("сменить можно через {0} ч {1} мин", changeIn / 3600, changeIn % 3600 / 60) : L("основная — до 10 ур., вторая — до 5, чужие рецепты — вдвое медленнее"), _muted, GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
        }
        /// <summary>
        /// Main and second professions get gold and green styling. The two buttons send ChooseProfs
        /// with the full main/second pair, never just one of them.
        /// </summary>
        private void ProfCell(ProfView p, bool canChange, float w)
        {
            var main = p.id == _profMain;
            var second = p.id == _profSecond;
            GUILayout.BeginVertical(_card, GUILayout.Width(w));
            GUILayout.BeginHorizontal();
            GUILayout.Label("<b>" + p.name + "</b>", _text, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.Label(L("ур. {0}/{1}", p.level, p.cap), main ? _monoGold : second ? _monoGreen : _mono, GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
            // A card counts as full at the cap or when no XP is needed. This also keeps the
            // division below away from xp + next == 0.
            var full = p.level >= p.cap || p.next <= 0;
            // Progress is xp / (xp + next): for example, xp 30 and next 70 gives 0.3 of the bar.
            Progress(full ? 1f : (float)p.xp / (p.xp + p.next), w - U(30f), main ? Pal.Gold : Pal.Green);
            GUILayout.Space(U(4f));
            GUILayout.BeginHorizontal();
            GUILayout.Label(full ? L("предел уровня") : L("опыт {0} · ещё {1}", p.xp, p.next), _muted, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            // Choosing a main profession is allowed once the cooldown ends, or at any time while
            // none is set. It goes through Confirm keyed by "prof-" + id.
            GUI.enabled = _guiBase && (canChange || string.IsNullOrEmpty(_profMain));
            if (Confirm("prof-" + p.id, L("осн."), main ? _btnPrimary : _seg, GUILayout.ExpandWidth(false)) && !main)
                Send(Cmd.ChooseProfs(p.id, _profSecond == p.id ? null : _profSecond));
            // The second button needs a main profession and cannot target it. It is cooldown-free
            // only while no second profession is set.
            GUI.enabled = _guiBase && (canChange || string.IsNullOrEmpty(_profSecond)) && !main && !string.IsNullOrEmpty(_profMain);
            if (GUILayout.Button(L("втор."), second ? _btnGreen : _seg, GUILayout.ExpandWidth(false)) && !second)
                Send(Cmd.ChooseProfs(_profMain, p.id));
            GUI.enabled = _guiBase;
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }
        /// <summary>
        /// Shows the viewed plot's master lots, using _view.plot as the seller id passed to
        /// DrawMasterRows. Nothing is drawn when there are no lots.
        /// </summary>
        private void DrawMasterLots()
        {
            var m = _view?.master;
            if (m == null || m.Length == 0) return;
            GUILayout.Label(L("Мастер {0}: вдвое дороже, но всегда в наличии (лимит на день)", _view.owner), _small);
            DrawMasterRows(_view.plot, m);
        }
        private void DrawMastersCard()
        {
            // The masters list is asked for again at most once per 30 s of game time, since
            // this runs every GUI frame.
            if (Time.time - _mastersAt > 30f) { _mastersAt = Time.time; Send(Cmd.Masters()); }
            // Nothing is drawn until a non-empty masters list has arrived.
            if (_masters.Length == 0) return;
            GUILayout.BeginVertical(_card);
            Heading(L("Мастера · вдвое дороже рынка, понемногу в день"));
            foreach (var shop in _masters)
            {
                // Shops without lots are skipped, so their heading is not shown either.
                if (shop.lots == null || shop.lots.Length == 0) continue;
                GUILayout.Label(L("{0} — {1}", shop.name, shop.prof), _text2);
                DrawMasterRows(shop.bot, shop.lots);
            }
            GUILayout.EndVertical();
        }
        /// <summary>
        /// Each lot offers buys of 1 and 5. For example, at price 12 with 3 left and 50 coins, "1"
        /// is enabled (12 ≤ 50) but "5" is not (5 &gt; 3). The long n keeps price·n in long
        /// arithmetic.
        /// </summary>
        private void DrawMasterRows(int bot, MasterLot[] lots)
        {
            foreach (var lot in lots)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(L("{0} · {1} монет · осталось {2}", ItemName(lot.item), lot.price, lot.left), _small, GUILayout.Width(250 * _ui));
                foreach (var n in new long[] { 1, 5 })
                {
                    GUI.enabled = _guiBase && n <= lot.left && Have("coin") >= lot.price * n;
                    if (GUILayout.Button(L("Купить {0} за {1}", n, lot.price * n), _btn, GUILayout.ExpandWidth(false)))
                        Send(Cmd.BuyMaster(bot, lot.item, n));
                    GUI.enabled = _guiBase;
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
        }
        /// <summary>
        /// Returns a 9-row, 9-column character grid for PixelArt. The inner rows are 'o' + a 7-char
        /// part + 'o', so eyes, m1, m2, r4 and r2 must each be 7 chars. The characters are keys of
        /// the colour map in EmojiTex.
        /// </summary>
        private static string[] Face(string eyes, string m1, string m2, string r4 = "yyyyyyy", string r2 = "yyyyyyy")
        {
            return new[] { "..ooooo..", ".oyyyyyo.", "o" + r2 + "o", "o" + eyes + "o", "o" + r4 + "o", "o" + m1 + "o", "o" + m2 + "o", ".oyyyyyo.", "..ooooo.." };
        }
        /// <summary>
        /// Works in two passes: the first sums the part widths to centre the line in r, and the
        /// second draws from that left edge. Each emoji takes h plus 2·_ui and is inset by _ui.
        /// </summary>
        private void DrawRich(Rect r, List<(string text, int emoji)> parts, GUIStyle style)
        {
            var tight = Tight(style);
            var width = 0f;
            var h = EmojiSize(style);
            foreach (var (text, emoji) in parts)
                width += emoji >= 0 ? h + 2f * _ui : tight.CalcSize(new GUIContent(text)).x;
            var x = r.center.x - width / 2f;
            foreach (var (text, emoji) in parts)
            {
                if (emoji >= 0)
                {
                    // Y is rounded to a whole pixel, with the emoji vertically centred.
                    GUI.DrawTexture(new Rect(x + _ui, Mathf.Round(r.center.y - h / 2f), h, h), EmojiTex(emoji));
                    x += h + 2f * _ui;
                }
                else
                {
                    var w = tight.CalcSize(new GUIContent(text)).x;
                    // The label rect is one unit wider than the measured width, but x advances
                    // only by the measured width.
                    GUI.Label(new Rect(x, r.y, w + 1f, r.height), text, tight);
                    x += w;
                }
            }
        }
        /// <summary>
        /// Reserves a square, draws an empty button carrying only the tooltip, then the texture
        /// inset by 18% per side. For example, size 40 gives pad 7 and a 26-wide image. Returns the
        /// click.
        /// </summary>
        private bool EmojiButton(int i, float size, string tip)
        {
            var r = GUILayoutUtility.GetRect(size, size, GUILayout.Width(size), GUILayout.Height(size));
            var hit = GUI.Button(r, new GUIContent("", tip), _btn);
            var pad = Mathf.Round(size * 0.18f);
            GUI.DrawTexture(new Rect(r.x + pad, r.y + pad, r.width - 2f * pad, r.height - 2f * pad), EmojiTex(i), ScaleMode.ScaleToFit);
            return hit;
        }
        private void EmojiToggle(float height)
        {
            // Emoji 0 serves as the picker's toggle icon.
            if (EmojiButton(0, height, L("Смайлы"))) _emojiOpen = !_emojiOpen;
        }
        private void EmojiRow(float size, Action<string> pick)
        {
            // Each button's tooltip is its code, and a click passes the code to pick.
            for (var i = 0; i < Emojis.Length; i++)
                if (EmojiButton(i, size, Emojis[i].code)) pick(Emojis[i].code);
        }
        private void InsertEmoji(string code)
        {
            // Trailing whitespace is trimmed, then the code is appended with single spaces around
            // it, so SplitEmoji's whitespace-boundary rule will match it. For example, "hi  " with
            // code C becomes "hi C ".
            var t = _chatText.TrimEnd();
            _chatText = (t.Length > 0 ? t + " " : "") + code + " ";
            _emojiOpen = false;
            _focusChat = true;
        }
        private static List<(string text, int emoji)> SplitEmoji(string text)
        {
            // Returns null when no emoji is found, so callers use plain-text paths. The IndexOfAny
            // check skips the scan when none of the EmojiStarts characters occur.
            if (string.IsNullOrEmpty(text) || text.IndexOfAny(EmojiStarts) < 0) return null;
            List<(string, int)> parts = null;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // A code matches only at the start of the text or right after whitespace.
                if (i > 0 && !char.IsWhiteSpace(text[i - 1])) continue;
                int which = -1;
                for (var e = 0; e < Emojis.Length; e++)
                {
                    var code = Emojis[e].code;
                    if (string.CompareOrdinal(text, i, code, 0, code.Length) != 0) continue;
                    var end = i + code.Length;
                    // A code must be followed by the end of the text, whitespace, or one of . , !
                    // ?
                    if (end < text.Length && !char.IsWhiteSpace(text[end]) && ".,!?".IndexOf(text[end]) < 0) continue;
                    // The longest matching code wins, so a code that is a prefix of another cannot
                    // take its match.
                    if (which < 0 || code.Length > Emojis[which].code.Length) which = e;
                }
                if (which < 0) continue;
                parts = parts ?? new List<(string, int)>();
                // Text before the emoji becomes a part with index -1.
                if (i > start) parts.Add((text.Substring(start, i - start), -1));
                parts.Add((null, which));
                start = i + Emojis[which].code.Length;
                // Setting i this way lets the loop's i++ land just after the code. The following
                // position then fails the preceding-whitespace check, so back-to-back codes need a
                // space between them.
                i = start - 1;
            }
            if (parts == null) return null;
            // Leftover text after the last emoji becomes a final text part.
            if (start < text.Length) parts.Add((text.Substring(start), -1));
            return parts;
        }
        private static Texture2D EmojiTex(int i)
        {
            var e = Emojis[i];
            // The colour map is built per call. Only 'y' varies, taking the emoji's body colour.
            var key = new Dictionary<char, string>
            {
                { 'o', "#5a3a10" }, { 'y', e.body }, { 'k', "#2a1a08" }, { 'w', "#ffffff" }, { 'r', "#e0433a" }, { 'b', "#4aa0e0" },
            };
            return PixelArt.Get(e.px, key);
        }
        /// <summary>
        /// Returns a copy of the style, cached per source style, with left alignment, no wrapping
        /// and no horizontal padding, so text and emoji parts sit flush. Vertical padding is kept.
        /// </summary>
        private GUIStyle Tight(GUIStyle style)
        {
            if (_tightStyles.TryGetValue(style, out var tight)) return tight;
            tight = new GUIStyle(style) { alignment = TextAnchor.MiddleLeft, wordWrap = false, padding = new RectOffset(0, 0, style.padding.top, style.padding.bottom) };
            _tightStyles[style] = tight;
            return tight;
        }
        /// <summary>
        /// The emoji side is 115% of the larger of line height and font size, rounded. For example,
        /// lineHeight 16 and fontSize 14 give 18.4, which rounds to 18.
        /// </summary>
        private float EmojiSize(GUIStyle style) => Mathf.Round(Mathf.Max(style.lineHeight, style.fontSize) * 1.15f);
        private float RichWidth(string text, GUIStyle style)
        {
            var parts = SplitEmoji(text);
            // Text without emoji is measured by the style as is.
            if (parts == null) return style.CalcSize(new GUIContent(text)).x;
            var tight = Tight(style);
            // With emoji, the outer style's horizontal padding is added to the same per-part
            // widths DrawRich uses.
            float w = style.padding.left + style.padding.right;
            foreach (var (t, e) in parts) w += e >= 0 ? EmojiSize(style) + 2f * _ui : tight.CalcSize(new GUIContent(t)).x;
            return w;
        }
        private bool HandleFocusMsg(ServerMsg m)
        {
            if (m.t != "focus") return false;
            // Computed before the fields are overwritten. It is true only when an active work
            // phase switches to a break.
            var wasWork = _focusActive && !_focusBreak && m.on_break;
            _focusActive = m.active;
            _focusBreak = m.on_break;
            // The server's remaining seconds are converted to a deadline on the local realtime
            // clock.
            _focusEndsAt = Time.realtimeSinceStartup + m.secs_left;
            _focusToday = m.today;
            _focusMax = m.max;
            // The flash and notice fire once, on the work-to-break transition only.
            if (wasWork)
            {
                StripWindow.Flash();
                Notify(L("Фокус закончен — пять минут перерыва"));
            }
            return true;
        }
        private void DrawInspireButton(BuildingView b)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Вдохновение: {0}", Have("inspiration")), _small, GUILayout.ExpandWidth(false));
            // Inspiring needs at least one inspiration and a recipe set on the building.
            GUI.enabled = _guiBase && Have("inspiration") > 0 && !string.IsNullOrEmpty(b.recipe);
            if (GUILayout.Button(new GUIContent(L("Вдохновенная партия"), L("Следующие 10 вещей выйдут вдвойне. Вдохновение даёт «Фокус»")), _btn, GUILayout.ExpandWidth(false)))
                Send(Cmd.Inspire(b.id));
            GUI.enabled = _guiBase;
            if (b.inspired > 0) GUILayout.Label(L("ещё {0} вещей выйдут вдвойне", b.inspired), _small, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        private static string Clock(float afterSecs)
        {
            // Rounds up and clamps negatives to 0, then formats as m:ss. For example, 61.2 gives
            // 62, shown as "1:02"; -3 gives "0:00".
            var s = Mathf.Max(0, Mathf.CeilToInt(afterSecs));
            return $"{s / 60}:{s % 60:00}";
        }
        private Rect DrawFocusStripButton(float x, float y)
        {
            // left can go negative after the deadline; Clock clamps it.
            var left = _focusEndsAt - Time.realtimeSinceStartup;
            // When hidden, returns a zero-size rect at x − 6·_ui, so a caller placing the next
            // button at xMax + 6·_ui lands back on x.
            if (!_focusActive && !IsOpen("focus")) return new Rect(x - 6f * _ui, y, 0, 0);
            if (!_focusActive)
                return Button(L("Фокус {0}/{1}", _focusToday, _focusMax), x, y, new Color32(92, 70, 140, 230), () => Send(Cmd.FocusStart()));
            if (_focusBreak)
                return Button(L("Перерыв {0} · ещё фокус", Clock(left)), x, y, new Color32(46, 125, 79, 230), () => Send(Cmd.FocusStart()));
            return Button(L("Фокус {0} · стоп", Clock(left)), x, y, new Color32(92, 70, 140, 240), () => Send(Cmd.FocusStop()));
        }
        private void DrawFocusDesk(float x, float gy, int px, float dir)
        {
            // f mirrors the board to the right or left of the desk depending on the sign of dir.
            // Every size is a multiple of px measured upward from gy.
            var f = dir >= 0 ? 1 : -1;
            Fill(new Rect(x - px * 3, gy - px * 3, px * 6, px), "#7a5230"); // столешница
            Fill(new Rect(x - px * 2.5f, gy - px * 2, px, px * 2), "#5a3a22"); // ноги
            Fill(new Rect(x + px * 1.5f, gy - px * 2, px, px * 2), "#5a3a22");
            var boardX = x + f * px * 6;
            Fill(new Rect(boardX - px * 4, gy - px * 7, px * 8, px), "#8a5a3c"); // доска: рама
            Fill(new Rect(boardX - px * 3.5f, gy - px * 6, px, px * 6), "#5a3a22");
            Fill(new Rect(boardX + px * 2.5f, gy - px * 6, px, px * 6), "#5a3a22");
            Fill(new Rect(boardX - px * 2.5f, gy - px * 8, px * 3, px), "#f3efe2"); // лист с заказом
            Fill(new Rect(boardX - px * 2.5f, gy - px * 8.4f, px * 3, px * 0.4f), "#b4436c"); // печать
            Fill(new Rect(boardX + px * 1.5f, gy - px * 10, px * 0.6f, px * 2), "#555b66");
            Fill(new Rect(boardX + px * 0.8f, gy - px * 11, px * 2, px), "#f2d04b");
            // The night overlay is filled last so it sits over the board.
            if (IsNight()) Fill(new Rect(boardX - px * 1, gy - px * 10.5f, px * 5, px * 3), "#ffd86b33");
        }
        /// <summary>
        /// A non-zero _forestId means the player is in a forest instance. Hall then lists forest
        /// members instead of square members.
        /// </summary>
        private bool InForest => _forestId != 0;
        private bool Away => InSquare || InForest;
        private SquareMember[] Hall => InForest ? _forest : _square;
        private bool HandleForestMsg(ServerMsg m)
        {
            if (m.t != "forest") return false;
            // The old id is kept so entering and leaving can be detected below.
            var wasIn = _forestId;
            _forestId = m.instance;
            var members = m.members ?? Array.Empty<SquareMember>();
            foreach (var mem in members)
                if (mem.spot == "leaves" && mem.since < 1.5f)
                {
                    if (_leafJumps.TryGetValue(mem.id, out var j) && Time.time - j.From <= 2f) continue;
                    _leafJumps[mem.id] = (Time.time - mem.since, false);
                }
            var skewers = m.skewers ?? Array.Empty<SkewerView>();
            // This runs before _skewers is replaced. A skewer that disappears fully cooked with
            // burn under 0.85 triggers a 4-second feast effect and a sound.
            foreach (var old in _skewers)
                if (!Array.Exists(skewers, s => s.sid == old.sid) && old.cook >= 1 && old.burn < 0.85f)
                {
                    _feastUntil = Time.time + 4f;
                    Sfx.Play("order", 0.6f);
                }
            _forest = members;
            _skewers = skewers;
            _skewersAt = Time.time;
            // Leaving the forest without being on the square closes the people panels.
            if (wasIn != 0 && !InForest && !InSquare && (_panel == Panel.People || _panel == Panel.Person))
                SetMenu(false);
            // On entering, the per-forest rect and display caches are cleared.
            if (wasIn == 0 && InForest)
            {
                _forestRects.Clear();
                _forestShown.Clear();
                _forestGoing.Clear();
            }
            return true;
        }
        private Rect DrawForestStripButtons(float x, float y, Rect prev)
        {
            var forestBackground = new Color32(150, 80, 30, 230);
            if (InForest)
            {
                var leave = Button(L("Уйти из леса"), x, y, forestBackground, () => Send(Cmd.ForestLeave()));
                // The member-count button sits right of the leave button and resets the people
                // list to its first page.
                return Button(L("Кто здесь · {0}", _forest.Length), leave.xMax + 6 * _ui, y, forestBackground, () =>
                {
                    _peoplePage = 0;
                    OpenPanel(Panel.People, 0);
                });
            }
            // Outside the forest the enter button shows only in autumn, off the square, with
            // "square" open. Otherwise prev is returned so the layout continues from the previous
            // button.
            if (InSquare || _season?.id != "autumn" || !IsOpen("square")) return prev;
            return Button(L("Осенний лес"), x, y, forestBackground, () => Send(Cmd.ForestEnter()));
        }
        private bool ForestClick(Vector2 p)
        {
            if (!InForest) return false;
            // Clicks are checked in order: beast scare first, then heroes under the point (which
            // leave the click unhandled here), then the spot rects.
            if (ScareBeast(p)) return true;
            if (HeroesAt(p).Count > 0) return false;
            foreach (var (r, spot) in _forestRects)
                if (r.Contains(p))
                {
                    // The "leaves" spot sends a jump; any other spot sends its id.
                    if (spot == "leaves") Send(Cmd.ForestJump());
                    else Send(Cmd.ForestSpot(spot));
                    return true;
                }
            return false;
        }
    }
}
