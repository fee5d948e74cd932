/*
 * Draws the street-related IMGUI panels (museum, street founding and invites, the 8×8 street
 * emblem editor and the roadside sign) and builds the rounded, scale-aware theme that every panel
 * draws with. All pixel sizes pass through U(), which multiplies by _ui. BuildTheme must run
 * before any style field or S() lookup is used, and again when the scale changes: it clears the
 * style cache, destroys every texture RoundTex has registered in _themeTex, and rebuilds the
 * styles and the shared GUI.skin scrollbars. Panels turn user actions into Send(Net.Cmd…) calls.
 * Two-click confirmations share the _armed/_armedUntil state through Arm and IsArmed.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace GarriTec
{
    public partial class StripClient
    {
        /// <summary>
        /// Shows the street's exhibits in a scroll view, then a wrapping row of donate chips, one
        /// for each museum-eligible item the player holds.
        /// </summary>
        private void DrawMuseum(Net.StreetView s)
        {
            // museum_bonus is in tenths of a percent: 25 shows "2.5", and 30 shows "3" because the
            // "0.#" format drops a zero fraction.
            GUILayout.Label(
                L("Каждый новый экспонат — +0,5% к добыче улицы (до +5%). Сейчас +{0}%", (s.museum_bonus / 10f).ToString("0.#")),
                _small);
            // Only the vertical scrollbar gets a style; the horizontal bar and background get
            // GUIStyle.none, so the list scrolls vertically only.
            _museumScroll = GUILayout.BeginScrollView(_museumScroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none);
            var mline = S("journal-line", () => new GUIStyle(_muted) { wordWrap = true, margin = new RectOffset(0, U(4), U(1), U(1)) });
            if (s.museum == null || s.museum.Length == 0)
                GUILayout.Label(L("Зал пока пуст — подарите первый экспонат"), mline);
            // The null fallback lets the loop run safely when the server sent no exhibit array,
            // after the empty-hall label above has covered that case.
            foreach (var e in s.museum ?? Array.Empty<Net.ExhibitView>())
                GUILayout.Label(L("{0} ×{1} · от {2}", ItemName(e.item), e.n, e.donor), mline);
            GUILayout.EndScrollView();
            GUILayout.BeginHorizontal();
            // Counts chips already placed so the row can be broken every two chips.
            int shown = 0;
            foreach (var id in MuseumItems)
            {
                if (Have(id) <= 0) continue;
                // Closes the current row and opens a new one before every third, fifth, … chip;
                // five owned items give rows of 2, 2 and 1.
                if (shown > 0 && shown % 2 == 0)
                {
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
                // The key includes the item id, so each item's donate chip keeps its own
                // confirmation state.
                if (Confirm("museum-" + id, L("Подарить: {0}", ItemName(id)), _chip, GUILayout.ExpandWidth(false)))
                    Send(Net.Cmd.MuseumDonate(id));
                shown++;
            }
            // Reached when the player owns none of MuseumItems; it explains which kinds of items
            // qualify.
            if (shown == 0) GUILayout.Label(L("Музей берёт трофеи, кубки, украшения и вещи мастеров"), _muted);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Layout for a player without a street: a founding card and an invitations card, side by
        /// side at equal widths.
        /// </summary>
        private void DrawNoStreet()
        {
            // Half the body width minus margins, e.g. _bodyW 600 at _ui 1 gives floor(584/2) − 8 =
            // 284 per column.
            float colW = Mathf.Floor((_bodyW - U(16)) / 2f) - U(8);
            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));
            GUILayout.BeginVertical(_card, GUILayout.Width(colW), GUILayout.ExpandHeight(true));
            Heading(L("Основать улицу"));
            GUILayout.Label(L("Улица — товарищество соседей: общее название, герб, журнал и проекты. Каждый готовый проект даёт всем жителям +3% к добыче"),
                S("text2-wrap", () => new GUIStyle(_text2) { wordWrap = true }));
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("ул."), _text2, GUILayout.ExpandWidth(false));
            // The text field caps input at 24 characters.
            _streetName = GUILayout.TextField(_streetName, 24, _field, GUILayout.Width(U(180)));
            // Founding needs at least two non-blank characters. The condition is ANDed with
            // _guiBase so an already disabled UI stays disabled.
            GUI.enabled = _guiBase && _streetName.Trim().Length >= 2;
            // The gold primary style is shown only while the button is clickable.
            if (GUILayout.Button(L("Основать"), GUI.enabled ? _btnPrimary : _btn, GUILayout.ExpandWidth(false)))
                Send(Net.Cmd.StreetCreate(_streetName.Trim()));
            // Restores the outer enabled state rather than forcing true.
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.Space(U(8));
            GUILayout.BeginVertical(_card, GUILayout.Width(colW), GUILayout.ExpandHeight(true));
            Heading(L("Приглашения"));
            // Empty invite list gets a hint; the loop below then draws nothing.
            if (_streetInvites.Length == 0)
                GUILayout.Label(L("Пока никто не звал. Приглашение приходит от соседа, который уже живёт на улице"),
                    S("muted-wrap", () => new GUIStyle(_muted) { wordWrap = true }));
            foreach (var s in _streetInvites)
            {
                GUILayout.BeginHorizontal();
                // Rgb returns digits without '#', so the tag adds it.
                GUILayout.Label(L("<b>ул. {0}</b> <color=#{1}>· жителей {2}</color>", s.name, Rgb(Pal.Muted), s.members), _text, GUILayout.ExpandWidth(false));
                GUILayout.FlexibleSpace();
                if (GUILayout.Button(L("Поселиться"), _btnPrimary, GUILayout.ExpandWidth(false))) Send(Net.Cmd.StreetJoin(s.id));
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Rebuilds _streetPx from the server emblem: -1 marks an empty cell, any other value is an
        /// index into the local _colors palette.
        /// </summary>
        private void LoadStreetEmblem()
        {
            // Clears first, so an emblem that is missing or malformed leaves a blank canvas rather
            // than the previous street's pixels.
            for (int i = 0; i < _streetPx.Length; i++) _streetPx[i] = -1;
            var c = _street.emblem;
            // Only 8-wide emblems are accepted; other widths are ignored entirely.
            if (c == null || c.w != 8 || string.IsNullOrEmpty(c.pixels)) return;
            // Reads at most 64 characters, one per cell, row-major; a shorter string leaves the
            // remaining cells empty.
            for (int i = 0; i < c.pixels.Length && i < 64; i++)
            {
                int idx = HexDigit(c.pixels[i]);
                // Index 0 and indices past the emblem's color list stay empty. A color absent from
                // _colors also maps to -1 through IndexOf.
                if (idx > 0 && idx < c.colors.Length) _streetPx[i] = System.Array.IndexOf(_colors, c.colors[idx]);
            }
        }

        /// <summary>
        /// Editor card for the street emblem; edits _streetPx in place and sends it packed on save.
        /// </summary>
        private void DrawStreetEmblemEditor(float w)
        {
            GUILayout.BeginVertical(_card, GUILayout.Width(w), GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            // 8×8 grid with U(17) cells.
            CanvasEditor(_streetPx, 8, 8, U(17));
            GUILayout.Space(U(12));
            GUILayout.BeginVertical();
            Heading(L("Герб улицы 8×8 · левая кнопка — рисовать, правая — стирать"));
            // The chosen swatch index is kept in _brush between frames.
            _brush = Swatches(_brush, U(14), true);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(L("Очистить"), _btn, GUILayout.ExpandWidth(false)))
                for (int i = 0; i < 64; i++) _streetPx[i] = -1;
            // The button is drawn before the null check, so it always appears; short-circuiting
            // makes the click do nothing when the player's house has no emblem.
            if (GUILayout.Button(L("Взять герб моего дома"), _btn, GUILayout.ExpandWidth(false)) && _myLook?.look?.house_emblem != null)
                System.Array.Copy(Unpack(_myLook.look.house_emblem, 8, 8), _streetPx, 64);
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(L("Сохранить герб"), _btnPrimary, GUILayout.ExpandWidth(false)))
            {
                Send(Net.Cmd.StreetEmblem(Pack(_streetPx, 8, 8)));
                // Leaves edit mode immediately after sending, without waiting for a server reply.
                _emblemEdit = false;
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Paints a wooden street sign standing on ground line gy, sized in units of px, with the
        /// emblem, level pips and a hover name tooltip.
        /// </summary>
        private void DrawStreetSign(float gy, int px)
        {
            var s = _view?.sign;
            // Nothing is drawn without a named sign or while Away.
            if (s == null || string.IsNullOrEmpty(s.name) || Away) return;
            float postW = 3 * px, boardW = 12 * px, boardH = 7 * px, postH = 14 * px;
            int hp = HeroPx(px);
            // Centres the post under the board: with px 4 the board spans x 12–60 and the post
            // sits at 34–38, both centred on 36.
            var post = new Rect(postW + boardW / 2f - px / 2f, gy - postH, px, postH);
            // Each part is painted as an outline rect grown by hp on every side, then the fill on
            // top; reversing the order would hide the fill.
            Fill(new Rect(post.x - hp, post.y, post.width + 2 * hp, post.height), "#1f1a24");
            Fill(post, "#6e4630");
            Fill(new Rect(post.x, post.y, hp, post.height), "#8a5a3c");
            // The board's bottom edge sits 2·px below the post top, so the two overlap and the
            // board looks mounted.
            var board = new Rect(postW, gy - postH - boardH + 2 * px, boardW, boardH);
            Fill(new Rect(board.x - hp, board.y - hp, board.width + 2 * hp, board.height + 2 * hp), "#1f1a24");
            Fill(board, "#8a5a3c");
            Fill(new Rect(board.x + px / 2f, board.y + px / 2f, board.width - px, board.height - px), "#b07a4a");
            Fill(new Rect(board.x + px / 2f, board.y + px / 2f, board.width - px, hp), "#c8925e");
            // Horizontal plank lines start 2.2·px below the top and repeat every 1.7·px while they
            // stay at least px above the bottom.
            for (float ly = board.y + 2.2f * px; ly < board.yMax - px; ly += 1.7f * px)
                Fill(new Rect(board.x + px, ly, board.width - 2 * px, hp), "#9a6a3e");
            // Two nail heads, one near each upper corner.
            foreach (var bx in new[] { board.x + px, board.xMax - px - hp })
                Fill(new Rect(bx, board.y + px * 0.8f, hp, hp), "#d8d0c0");
            if (s.emblem != null && s.emblem.w > 0)
                DrawCanvas(s.emblem, board.x + 1.5f * px, board.y + 1.5f * px, px * 0.5f, false);
            // One gold pip per street level, stacked downward along the board's right edge.
            for (int i = 0; i < s.level; i++)
                Fill(new Rect(board.xMax - 2.2f * px, board.y + 1.2f * px + i * 1.3f * px, px, px), "#f0c848");
            // Hover area spans the board plus the post height, from the board top down to slightly
            // below the ground line.
            var hit = new Rect(board.x, board.y, board.width, postH + boardH);
            if (hit.Contains(StripWindow.CursorInWindow()))
                Pill(L("ул. {0}", s.name), board.center.x, board.y - 16 * _ui, new Color32(17, 19, 23, 190), _small, TextAnchor.UpperCenter);
        }


        // Найти десктопный шрифт по списку имён.
        private static Font OsFont(string[] names, int size)
        {
            // Returns null when the OS font lookup throws; BuildTheme then retries on its next run
            // because it only loads while the font is null.
            try { return Font.CreateDynamicFontFromOSFont(names, size); }
            catch (Exception) { return null; }
        }

        // ---- Стиль: скругления, полупрозрачность, пиксельность ------------

        // Размеры интерфейса считаются с учётом масштаба — всё через U().
        private int U(float v)
        {
            // Mathf.RoundToInt rounds halves to even, so with _ui 1, U(2.5) gives 2 and U(3.5)
            // gives 4.
            return Mathf.RoundToInt(v * _ui);
        }

        /// <summary>
        /// Symmetric padding: x for left and right, y for top and bottom, both scaled.
        /// </summary>
        private RectOffset Pad(float x, float y)
        {
            return new RectOffset(U(x), U(x), U(y), U(y));
        }

        // Скруглённая текстура с кромкой: заливка и обводка по расстоянию до скруглённого прямоугольника.
        private Texture2D RoundTex(Color fill, Color border, float radius, float bw = 1f)
        {
            // Radius is at least 2 pixels, and the texture leaves a 2-pixel margin around the
            // circle: radius 6 at _ui 1 gives a 16×16 texture.
            int r = Mathf.Max(2, U(radius));
            int size = r * 2 + 4;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontSave
            };
            float half = size / 2f;
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // dx and dy are per-axis distances outside the inner straight section (half −
                    // r), measured from pixel centres.
                    float dx = Mathf.Abs(x + 0.5f - half) - (half - r);
                    float dy = Mathf.Abs(y + 0.5f - half) - (half - r);
                    // Signed distance to the rounded rectangle, negative inside. At radius 6,
                    // pixel (0,0) gets about +1.78, and pixel (0,7) on the straight left edge gets
                    // −0.5.
                    float dist = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // One-pixel antialiasing: alpha 1 at dist −0.5 or lower, 0 at +0.5 or higher.
                    float alpha = Mathf.Clamp01(0.5f - dist);
                    // The outer bw pixels use the border colour and the fill starts one pixel
                    // further in; with bw 1, edge pixel (0,7) is pure border and (1,7) at dist
                    // −1.5 is pure fill. bw 0 skips the border entirely.
                    var col = bw > 0f ? Color.Lerp(border, fill, Mathf.Clamp01(-dist - bw + 0.5f)) : fill;
                    col.a *= alpha;
                    pixels[y * size + x] = col;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            // Registered so BuildTheme can destroy it on the next rebuild.
            _themeTex.Add(tex);
            return tex;
        }

        /// <summary>
        /// Builds a nine-sliced button-like style from three rounded textures: normal, hover and
        /// pressed.
        /// </summary>
        private GUIStyle Boxy(GUIStyle baseStyle, Color fill, Color line, float radius, Color text, Color hoverFill, Color activeFill)
        {
            // Slice border is the rounded radius plus one pixel, so the corners never stretch:
            // radius 6 gives 7, leaving a 2-pixel centre strip in the 16-pixel texture.
            int b = Mathf.Max(2, U(radius)) + 1;
            var style = new GUIStyle(baseStyle)
            {
                border = new RectOffset(b, b, b, b), font = s_font, fontSize = U(13f), alignment = TextAnchor.MiddleCenter,
                richText = true, wordWrap = false, padding = Pad(10, 5), margin = new RectOffset(U(5), U(5), U(4), U(4)),
                overflow = new RectOffset(0, 0, 0, 0), fixedHeight = 0
            };
            var normal = RoundTex(fill, line, radius);
            var hover = RoundTex(hoverFill, line, radius);
            var active = RoundTex(activeFill, line, radius);
            style.normal = new GUIStyleState { background = normal, textColor = text };
            style.hover = new GUIStyleState { background = hover, textColor = text };
            style.active = new GUIStyleState { background = active, textColor = text };
            // Focus looks the same as normal.
            style.focused = new GUIStyleState { background = normal, textColor = text };
            // The on* states (toggled-on) all reuse the pressed texture, so a selected toggle
            // looks pressed.
            style.onNormal = new GUIStyleState { background = active, textColor = text };
            style.onHover = new GUIStyleState { background = active, textColor = text };
            style.onActive = new GUIStyleState { background = active, textColor = text };
            return style;
        }

        /// <summary>
        /// Plain label style in the given colour, scaled size and optional font; s_font is used
        /// when no font is given.
        /// </summary>
        private GUIStyle TextStyle(Color c, float size, bool bold = false, Font font = null)
        {
            return new GUIStyle(GUI.skin.label)
            {
                font = font ?? s_font, fontSize = U(size), fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                normal = { textColor = c }, alignment = TextAnchor.MiddleLeft, richText = true, wordWrap = false,
                padding = new RectOffset(0, 0, U(2), U(2)), margin = new RectOffset(U(4), U(6), U(3), U(3))
            };
        }

        // Кеш производных стилей по ключу; сбрасывается при пересборке темы.
        private GUIStyle S(string key, Func<GUIStyle> make)
        {
            // make runs only on a cache miss. Keys are global across all call sites, so two sites
            // sharing a key get the first style built.
            if (!_styleCache.TryGetValue(key, out var style))
            {
                style = make();
                _styleCache[key] = style;
            }
            return style;
        }

        // Сбрасываем все готовые стили, чтобы они пересобрались на новом размере.
        private void BuildTheme()
        {
            // Clearing forces every S() style derived from the old base styles to be rebuilt on
            // its next use.
            _styleCache.Clear();
            if (s_font == null) s_font = OsFont(new[] { "Segoe UI", "Tahoma", "Arial", "Microsoft YaHei", "SimSun" }, 13);
            if (s_mono == null) s_mono = OsFont(new[] { "Consolas", "Cascadia Mono", "Courier New", "Microsoft YaHei", "SimSun" }, 13);

            // Destroys all textures made by earlier rebuilds, including those held in _texCache;
            // RoundTexCached detects this through Unity's null check on destroyed objects.
            foreach (var t in _themeTex) if (t != null) Destroy(t);
            _themeTex.Clear();
            // Records the scale these styles were built at.
            _stylesUi = _ui;
            _btn = Boxy(GUI.skin.button, Pal.Btn, Pal.BtnLine, 6, Pal.Text, Pal.BtnHover, Pal.BtnLine);

            _btnPrimary = Boxy(GUI.skin.button, Pal.Gold, Pal.Gold, 6, Pal.GoldText, Pal.GoldHover, Pal.GoldNum);
            _btnPrimary.fontStyle = FontStyle.Bold;

            _btnDanger = Boxy(GUI.skin.button, Pal.DangerBg, Pal.DangerLine, 6, Pal.DangerText, Hex("#4a2626"), Pal.DangerLine);

            // "успех": зелёная кнопка.
            _btnGreen = Boxy(GUI.skin.button, Pal.Green, Pal.Green, 6, Pal.GreenText, Hex("#8fd29f"), Hex("#6ab07b"));

            _iconBtn = Boxy(GUI.skin.button, Pal.Head, Pal.Line, 6, Pal.Text2, Pal.Btn, Pal.BtnLine);
            _iconBtn.padding = Pad(0, 0);
            _iconBtn.fontSize = U(16);

            _chip = Boxy(GUI.skin.button, Pal.Btn, Pal.BtnLine, 14, Pal.Text, Pal.BtnHover, Pal.BtnLine);
            _chip.padding = Pad(10, 4);
            _chip.fontSize = U(12);
            // The selected chip copies padding and size from _chip so toggling does not change its
            // dimensions.
            _chipOn = Boxy(GUI.skin.button, Pal.GoldBg, Pal.GoldLine, 14, Pal.GoldNum, Pal.GoldBg, Pal.GoldBg);
            _chipOn.padding = _chip.padding;
            _chipOn.fontSize = _chip.fontSize;

            // Таб: текст без фона; при наведении и у активного — подложка, активный ещё и жирный.
            _tab = new GUIStyle(GUI.skin.label)
            {
                font = s_font, fontSize = U(13f), alignment = TextAnchor.MiddleCenter, richText = true,
                padding = Pad(16, 9), margin = new RectOffset(0, 0, 0, 0),
                normal = { textColor = Pal.Text2 },
                hover = { textColor = Pal.Text, background = RoundTex(Pal.TabOn, Pal.TabOn, 1, 0) },
                border = new RectOffset(3, 3, 3, 3)
            };
            // The active tab shows the hover background permanently.
            _tabOn = new GUIStyle(_tab) { normal = { textColor = Pal.Text, background = _tab.hover.background }, fontStyle = FontStyle.Bold };

            // Сегмент: активный и неактивные различаются заливкой.
            _seg = Boxy(GUI.skin.button, Pal.TabOn, Pal.TabOn, 6, Pal.Text2, Pal.Btn, Pal.Btn);
            _seg.margin = new RectOffset(0, 0, 0, 0);
            _seg.padding = Pad(12, 5);
            _seg.fontSize = U(12);
            // _segOn shares _seg's margin, padding and size so toggling a segment does not shift
            // the row.
            _segOn = Boxy(GUI.skin.button, Pal.BtnLine, Pal.BtnLine, 6, Pal.Text, Pal.BtnLine, Pal.BtnLine);
            _segOn.margin = _seg.margin;
            _segOn.padding = _seg.padding;
            _segOn.fontSize = _seg.fontSize;

            _field = Boxy(GUI.skin.textField, Pal.Input, Pal.Line, 6, Pal.Text, Pal.Input, Pal.Input);
            _field.alignment = TextAnchor.MiddleLeft;
            _field.padding = Pad(8, 5);
            // The focused field gets its own texture with a gold outline; Boxy's shared focus
            // state would look like normal.
            _field.focused = new GUIStyleState { background = RoundTex(Pal.Input, Pal.GoldLine, 6, 1), textColor = Pal.Text };
            // Rich text is off so typed tags appear literally.
            _field.richText = false;

            _text = TextStyle(Pal.Text, 13f);
            _text2 = TextStyle(Pal.Text2, 13f);
            _muted = TextStyle(Pal.Muted, 12);
            _hint = TextStyle(Pal.Muted, 11);
            _mono = TextStyle(Pal.Text, 13f, false, s_mono);
            _monoGold = TextStyle(Pal.GoldNum, 13f, true, s_mono);
            _heading = TextStyle(Pal.Text2, 11, true);
            _title = TextStyle(Pal.Text, 15f, true);
            _chatLine = TextStyle(Pal.Text, 12);
            _menuLabel = TextStyle(Pal.Text, 13f, true);
            _menuSmall = TextStyle(Pal.Text2, 13f);
            _monoCenter = new GUIStyle(_mono) { alignment = TextAnchor.MiddleCenter };
            _monoGreen = TextStyle(Pal.Green, 13f, true, s_mono);
            _sq = new GUIStyle(_btn)
            {
                padding = Pad(0, 0),
                fixedWidth = U(28), fixedHeight = U(28), fontSize = U(15f)
            };
            // Chat lines are clipped rather than allowed to overflow their rect.
            _chatLine.clipping = TextClipping.Clip;
            // The card texture has radius 8 and a 1-pixel line; its slice border is U(8)+1 to keep
            // the corners intact.
            _card = new GUIStyle(GUI.skin.box)
            {
                normal = { background = RoundTex(Pal.Card, Pal.Line, 8, 1) },
                border = new RectOffset(U(8) + 1, U(8) + 1, U(8) + 1, U(8) + 1),
                padding = Pad(12, 10), margin = new RectOffset(U(4), U(4), U(4), U(4))
            };

            // Скроллбар в тон: тонкий, скруглённый.
            var sk = GUI.skin;
            // These changes modify the shared GUI.skin, so they affect every later IMGUI draw that
            // uses the default skin, not just these styles.
            sk.font = s_font;
            sk.verticalScrollbar.normal.background = RoundTex(Pal.Head, Pal.Head, 3, 0);
            sk.verticalScrollbar.border = new RectOffset(4, 4, 4, 4);
            sk.verticalScrollbar.fixedWidth = U(8);
            sk.verticalScrollbarThumb.normal.background = RoundTex(Pal.BtnLine, Pal.BtnLine, 3, 0);
            sk.verticalScrollbarThumb.border = new RectOffset(4, 4, 4, 4);
            sk.verticalScrollbarThumb.fixedWidth = U(8);
            sk.horizontalScrollbar.normal.background = sk.verticalScrollbar.normal.background;
            sk.horizontalScrollbar.fixedHeight = U(8);
            sk.horizontalScrollbarThumb.normal.background = sk.verticalScrollbarThumb.normal.background;
            sk.horizontalScrollbarThumb.fixedHeight = U(8);
            sk.scrollView.normal.background = null;
            // Default boxes reuse the card look.
            sk.box.normal.background = _card.normal.background;
            sk.box.border = _card.border;
            sk.box.normal.textColor = Pal.Text2;
        }

        private static Color Hex(string s) => PixelArt.Hex(s);
        private static string Rgb(Color c) => ColorUtility.ToHtmlStringRGB(c);

        
        // Заголовок секции: без подложки и без серифов в 11px надо разъединять буквы,
        // иначе слова сливаются в буквенную кашу. Пробел — тонкий.
        private void Heading(string text)
        {
            // Uppercases with the invariant culture, then spaces the letters.
            GUILayout.Label(Spaced(text.ToUpperInvariant()), _heading);
        }

        private static string Spaced(string s)
        {
            // Puts a hair space (U+200A) between every character: "ABC" becomes "A B C" with thin
            // gaps.
            return string.Join("\u200A", s.ToCharArray());
        }

        // Полоска прогресса — значение приходит дробью.
        private void Progress(float value, float width, Color? fill = null)
        {
            // The rect is reserved in every event pass to keep the layout passes consistent; only
            // the drawing is limited to Repaint.
            var rect = GUILayoutUtility.GetRect(width, U(4), GUILayout.Width(width), GUILayout.Height(U(4)));
            if (Event.current.type != EventType.Repaint) return;
            GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Line, 0, U(2));
            // value is clamped to 0..1: 0.25 on a 200-wide bar fills 50.
            var fillRect = new Rect(rect.x, rect.y, rect.width * Mathf.Clamp01(value), rect.height);
            // Fills narrower than half a pixel are skipped. Green is used when no colour is given.
            if (fillRect.width > 0.5f) GUI.DrawTexture(fillRect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, fill ?? Pal.Green, 0, U(2));
        }

        // Сегмент с индикацией активного: возвращается индекс выбора.
        private int Segmented(int current, string[] options)
        {
            // The track texture is cached by key, since RoundTex rebuilds every pixel.
            var track = RoundTexCached("seg-track", Pal.TabOn, Pal.TabOn, 8);
            GUILayout.BeginHorizontal(new GUIStyle { normal = { background = track }, border = new RectOffset(U(8), U(8), U(8), U(8)), padding = Pad(3, 3) }, GUILayout.ExpandWidth(false));
            for (int i = 0; i < options.Length; i++)
                if (GUILayout.Button(options[i], i == current ? _segOn : _seg, GUILayout.ExpandWidth(false))) current = i;
            GUILayout.EndHorizontal();
            return current;
        }

        // RoundTex считает каждый пиксель заново — кешируем по ключу под текущий масштаб.
        private Texture2D RoundTexCached(string key, Color fill, Color line, float radius)
        {
            // A scale change invalidates every entry, since radii are in scaled pixels.
            if (_texCacheUi != _ui) { _texCache.Clear(); _texCacheUi = _ui; }
            // The null check also catches textures destroyed by BuildTheme and regenerates them.
            if (!_texCache.TryGetValue(key, out var tex) || tex == null)
                _texCache[key] = tex = RoundTex(fill, line, radius);
            return tex;
        }

        private int Stepper(int value, int min, int max)
        {
            // Each button moves the value by one only inside [min, max]; a value passed in outside
            // that range is not pulled back.
            if (GUILayout.Button("−", _sq)) if (value > min) value--;
            // The label height matches the square buttons so the row lines up.
            GUILayout.Label(value.ToString(), _monoCenter, GUILayout.Width(U(26)), GUILayout.Height(_sq.fixedHeight));
            if (GUILayout.Button("+", _sq)) if (value < max) value++;
            return value;
        }

        // Монетный жетон: монетка + число. 

        private void CoinPill(long coins)
        {
            // Built once per theme via S().
            var b = S("coin-pill", () => new GUIStyle(_monoGold)
            {
                normal = { background = RoundTexCached("coin", Pal.GoldBg, Hex("#4a3d1f"), 13f), textColor = Pal.GoldNum },
                border = new RectOffset(U(13f), U(13f), U(13f), U(13f)),
                padding = new RectOffset(U(24), U(10), U(3), U(3)), alignment = TextAnchor.MiddleLeft
            });
            // "N0" groups thousands with the culture's separator; commas and no-break spaces are
            // turned into plain spaces, so 1234567 shows as "1 234 567" with a comma or
            // no-break-space culture.
            var content = new GUIContent(coins.ToString("N0").Replace(',', ' ').Replace('\u00A0', ' '));
            var r = GUILayoutUtility.GetRect(content, b, GUILayout.ExpandWidth(false));
            GUI.Label(r, content, b);
            if (Event.current.type == EventType.Repaint)
            {
                float d = U(10);
                // A filled circle: corner radius d/2 on a d×d square, centred vertically and
                // starting U(9) from the left edge.
                GUI.DrawTexture(new Rect(r.x + U(9), r.center.y - d / 2, d, d), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Pal.Gold, 0, d / 2);
            }
        }

        /// <summary>
        /// Filled rounded rectangle, drawn only on Repaint.
        /// </summary>
        private static void Plate(Rect r, Color c, float radius = 0)
        {
            if (Event.current.type != EventType.Repaint) return;
            GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, c, 0, radius);
        }

        private static void Frame(Rect r, Color c, float radius)
        {
            if (Event.current.type != EventType.Repaint) return;
            // Border width 1 draws an outline only, not a fill.
            GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, c, 1, radius);
        }

        // Подтверждение опасного действия без модальных окон: первый клик взводит,
        // второй выполняет; взведение само падает через 3 секунды.
        private bool Arm(string key)
        {
            // The second call with the same key inside the window fires and disarms. Arming a
            // different key replaces the armed one, and an expired key just re-arms.
            if (IsArmed(key)) { _armed = null; return true; }
            _armed = key;
            // Unscaled time keeps the 3-second window running when Time.timeScale is zero.
            _armedUntil = Time.unscaledTime + 3f;
            return false;
        }

        private bool IsArmed(string key)
        {
            return _armed == key && Time.unscaledTime < _armedUntil;
        }
    }
}
