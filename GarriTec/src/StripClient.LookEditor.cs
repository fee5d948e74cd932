/*
 * Keeps an editable copy of the player's look and sends it back to the server. HandleMyLook stores
 * each server look and, unless unsaved edits exist, rebuilds `_draft` through ResetDraft, which
 * also unpacks the emblem, flag and house-emblem canvases into flat arrays of color ids.
 * DrawLookPanel's tabs edit `_draft` fields and those arrays in place. LookDirty and SaveLook pack
 * the arrays back into compact hex-digit canvases, either to compare with the server look or to
 * send it. The rest draws server-given canvases through a shared texture cache, draws the house
 * flag, and animates loot flying in when inventory counts rise.
 */
using System.Collections.Generic;
using GarriTec.Net;
using UnityEngine;
using static GarriTec.Loc;

namespace GarriTec {
public partial class StripClient : MonoBehaviour {
    // --- Looks and decorating ---

    void HandleMyLook(ServerMsg m) {
        // The body always follows the server; the rest of the draft is left as edited.
        if (_draft != null && m.look != null) {
            // Example: the draft's hairstyle is 0 and the server's is 3, so the draft takes 3; a
            // draft hairstyle of 2 is kept.
            if (m.look.body_set && !_draft.body_set) {
                // First body choice of the session: follow the character's hair unless one was already asked for.
                if (m.look.hairstyle != _draft.hairstyle && _draft.hairstyle == 0) _draft.hairstyle = m.look.hairstyle;
            }
            _draft.body = m.look.body;
            _draft.body_set = m.look.body_set;
        }
        // This is measured against the previous server look, because `_myLook` is replaced only on
        // the next line.
        bool dirty = _draft != null && LookDirty();
        _myLook = m;
        // A negative time makes LookDirtyCached recompute on its next call instead of reusing a
        // stale result.
        _dirtyAt = -1;
        if (!dirty) ResetDraft();           // the server wins, unless real changes are in progress
        // The pending hat is applied only once Owns accepts it; until then it stays in `_autoHat`
        // for a later look message.
        if (_autoHat != null && Owns(_autoHat) && _draft != null) {
            _draft.hat = _autoHat; _autoHat = null; SaveLook();   // the hat that was waiting to be owned
        }
    }

    void ResetDraft() {
        if (_myLook?.look == null) return;
        // The JSON round trip builds a separate object, so editing the draft leaves `_myLook.look`
        // unchanged.
        _draft = JsonUtility.FromJson<LookData>(JsonUtility.ToJson(_myLook.look));
        // These sizes must match the Pack calls in LookDirty and SaveLook and the CanvasTab calls:
        // 5×5, 12×8 and 8×8.
        _emblemPx = Unpack(_draft.emblem, 5, 5);
        _flagPx = Unpack(_draft.flag, 12, 8);
        _houseEmblemPx = Unpack(_draft.house_emblem, 8, 8);
    }

    /// <summary>
    /// Each pixel char is a hex digit indexing the palette, whose entries are color ids. Digit 0,
    /// non-hex chars (-1) and digits past the palette give -1, meaning empty, as does every cell
    /// when the canvas or its pixels are missing. Example: pixels "0120" with palette {0,7,9} gives
    /// {-1,7,9,-1}.
    /// </summary>
    static int[] Unpack(CanvasData c, int w, int h) {
        var px = new int[w * h];
        for (int i = 0; i < px.Length; i++) {
            int d = c != null && c.pixels != null && i < c.pixels.Length ? HexDigit(c.pixels[i]) : 0;
            px[i] = d > 0 && d < c.palette.Length ? c.palette[d] : -1;
        }
        return px;
    }

    /// <summary>
    /// Palette slot 0 is reserved for empty, and each new color id takes the next slot in order of
    /// first appearance. Example: {-1,7,7,9} gives palette {0,7,9} and pixels "0112".
    /// </summary>
    static CanvasData Pack(int[] px, int w, int h) {
        var palette = new List<int> { 0 };
        var chars = new char[px.Length];
        bool any = false;
        for (int i = 0; i < px.Length; i++) {
            if (px[i] < 0) { chars[i] = '0'; continue; }
            any = true;
            // The search starts at 1, so color id 0 is not mistaken for the reserved empty slot.
            int d = palette.IndexOf(px[i], 1);
            if (d < 0) {
                // With 15 colors already stored, a pixel of a new sixteenth color is written as
                // empty.
                if (palette.Count >= 16) { chars[i] = '0'; continue; }   // hex index 15 is the ceiling
                palette.Add(px[i]);
                d = palette.Count - 1;
            }
            chars[i] = System.Convert.ToString(d, 16)[0];
        }
        if (!any) return new CanvasData();             // a fully empty canvas travels as none at all
        return new CanvasData { w = w, h = h, palette = palette.ToArray(), pixels = new string(chars) };
    }

    // Colors past the base ones are open only once a palette holding them is unlocked.
    bool ColorOpen(int id) {
        // A higher id counts as open if it falls in some palette's range first..first+count-1 and
        // that palette's id is in the server's unlocked list; e.g. first 16, count 8 covers ids 16
        // to 23.
        if (id < 16) return true;          // base colors, obtainable without anything
        foreach (var p in _palettes) {
            if (id < p.first || id >= p.first + p.count) continue;
            if (_myLook?.unlocked != null && System.Array.IndexOf(_myLook.unlocked, p.id) >= 0) return true;
        }
        return false;
    }

    /// <summary>
    /// Out-of-range ids show as magenta.
    /// </summary>
    Color ColorOf(int id) => id < 0 || id >= _colors.Length ? Color.magenta : (Color)PixelArt.Hex(_colors[id]);

    void DrawLookPanel() {
        if (_draft == null) { PanelHeader(L("Внешность")); GUILayout.Label(L("Загружаю…"), _small); return; }
        GUILayout.BeginHorizontal();
        _lookTab = (LookTab)Segmented((int)_lookTab, System.Array.ConvertAll(LookTabNames, L));
        GUILayout.FlexibleSpace();
        // LookDirty serializes the whole look, and OnGUI runs several times per frame, so the
        // cached answer is used.
        bool dirty = LookDirtyCached();
        if (dirty) GUILayout.Label(L("есть несохранённые изменения"), _muted, GUILayout.ExpandWidth(false));
        // Cancel and Save are clickable only with unsaved changes; GUI.enabled is restored to
        // `_guiBase` afterwards.
        GUI.enabled = _guiBase && dirty;
        if (GUILayout.Button(L("Отменить"), _btn, GUILayout.ExpandWidth(false))) ResetDraft();
        if (GUILayout.Button(L("Сохранить"), dirty ? _btnPrimary : _btn, GUILayout.ExpandWidth(false))) SaveLook();
        GUI.enabled = _guiBase;
        GUILayout.EndHorizontal();

        switch (_lookTab) {
            case LookTab.Hero:
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical();
                _draft.hair = ZoneRow(L("Волосы"), _draft.hair);
                _draft.skin = ZoneRow(L("Кожа"), _draft.skin);
                BodyRow();
                _draft.hairstyle = ChoiceRow(L("Причёска"), HairNames, _draft.hairstyle);
                FaceRows();
                _draft.glasses = ChoiceRow(L("Очки"), GlassesNames, _draft.glasses);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                HeroPreview();
                GUILayout.EndHorizontal();
                break;
            case LookTab.Clothes:
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical();
                _draft.shirt = ZoneRow(L("Верх"), _draft.shirt);
                _draft.pants = ZoneRow(L("Низ"), _draft.pants);
                _draft.shoes = ZoneRow(L("Обувь"), _draft.shoes);
                _draft.top = ChoiceRow(L("Фасон"), TopNames, _draft.top);
                _draft.pattern = ChoiceRow(L("Узор"), PatternNames, _draft.pattern);
                // For top styles 4 and 5 the bottom choice is hidden, and `_draft.bottom` keeps
                // its previous value.
                if (_draft.top != 4 && _draft.top != 5) _draft.bottom = ChoiceRow(L("Штаны"), BottomNames, _draft.bottom);
                HatRow();
                _draft.acc = ChoiceRow(L("Аксессуар"), AccNames, _draft.acc);
                // The accessory color can be edited only while an accessory is chosen.
                if (_draft.acc != 0) _draft.acc_color = ZoneRow(L("Цвет"), _draft.acc_color);
                WardrobeRow();
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                HeroPreview();
                GUILayout.EndHorizontal();
                break;
            case LookTab.Emblem:
                CanvasTab(_emblemPx, 5, 5, 24, L("Эмблема на рубашке героя, 5×5"));
                break;
            case LookTab.House:
                GUILayout.BeginHorizontal();
                GUILayout.Label(L("Стиль:"), _small, GUILayout.Width(70 * _ui));
                for (int i = 0; i < _styles.Length; i++)
                    if (GUILayout.Button(_draft.style == i ? "● " + _styles[i] : _styles[i], _btn, GUILayout.ExpandWidth(false))) _draft.style = i;
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical();
                _draft.roof = ZoneRow(L("Крыша"), _draft.roof);
                _draft.wall = ZoneRow(L("Стены"), _draft.wall);
                _draft.trim = ZoneRow(L("Наличники"), _draft.trim);
                _draft.door = ZoneRow(L("Дверь"), _draft.door);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                HousePreview();
                GUILayout.EndHorizontal();
                break;
            case LookTab.HouseEmblem:
                CanvasTab(_houseEmblemPx, 8, 8, 15, L("Герб на фронтоне дома, 8×8"));
                break;
            case LookTab.Flag:
                CanvasTab(_flagPx, 12, 8, 15, L("Флаг у дома, 12×8"));
                break;
            case LookTab.Plot:
                PlotTab();
                break;
            case LookTab.Painting:
                PaintingTab();
                break;
        }
    }

    /// <summary>
    /// Recomputes at most once per 0.2 s of unscaled time, or at once after HandleMyLook sets
    /// `_dirtyAt` to -1.
    /// </summary>
    bool LookDirtyCached() {
        if (_dirtyAt < 0 || Time.unscaledTime - _dirtyAt > 0.2f) {
            _dirtyCached = LookDirty();
            _dirtyAt = Time.unscaledTime;
        }
        return _dirtyCached;
    }

    bool LookDirty() {
        // With no server look to compare against, any draft counts as changed.
        if (_myLook?.look == null) return true;
        // The canvases are packed into a copy, so the comparison never alters `_draft`; any
        // difference in the serialized JSON counts as a change.
        var a = JsonUtility.FromJson<LookData>(JsonUtility.ToJson(_draft));
        a.emblem = Pack(_emblemPx, 5, 5);
        a.flag = Pack(_flagPx, 12, 8);
        a.house_emblem = Pack(_houseEmblemPx, 8, 8);
        return JsonUtility.ToJson(a) != JsonUtility.ToJson(_myLook.look);
    }

    void SaveLook() {
        // The packed canvases are stored in the draft itself; the look stays dirty until a new
        // look message replaces `_myLook`.
        _draft.emblem = Pack(_emblemPx, 5, 5);
        _draft.flag = Pack(_flagPx, 12, 8);
        _draft.house_emblem = Pack(_houseEmblemPx, 8, 8);
        Send(Cmd.SetLook(_draft));
    }

    int ZoneRow(string label, int value) {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, _small, GUILayout.Width(70 * _ui));
        value = Swatches(value, 18 * _ui, false);
        GUILayout.EndHorizontal();
        return value;
    }

    int Swatches(int value, float size, bool twoRows = true) {
        // With two rows, each row holds half the colors, rounded up; e.g. 25 colors give 13 on the
        // first row and 12 on the second.
        int n = _colors.Length, perRow = twoRows ? (n + 1) / 2 : n, rows = twoRows ? 2 : 1;
        float gap = 4 * _ui;
        Rect r = GUILayoutUtility.GetRect(perRow * (size + gap), rows * (size + gap), GUILayout.ExpandWidth(false));
        Event e = Event.current;
        for (int i = 0; i < n; i++) {
            // `i % perRow` gives the column and `i / perRow` the row.
            Rect rc = new Rect(r.x + i % perRow * (size + gap), r.y + i / perRow * (size + gap), size, size);
            bool open = ColorOpen(i);
            var col = ColorOf(i);
            if (!open) col.a = FadedAlpha;            // locked colors stay visible, faded
            // The selected swatch sits on a white rectangle 2 ui larger on every side.
            if (i == value) GUI.DrawTexture(new Rect(rc.x - 2 * _ui, rc.y - 2 * _ui, rc.width + 4 * _ui, rc.height + 4 * _ui), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Color.white, 0, 3 * _ui);
            GUI.DrawTexture(rc, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, col, 0, 2 * _ui);
            // Only a left-button press on an open color changes the value; Use() stops the same
            // press from reaching other controls.
            if (open && e.type == EventType.MouseDown && e.button == 0 && rc.Contains(e.mousePosition)) { value = i; e.Use(); }
        }
        return value;
    }

    void CanvasTab(int[] px, int w, int h, float cellUi, string title) {
        GUILayout.BeginHorizontal();
        CanvasEditor(px, w, h, cellUi * _ui);
        GUILayout.Space(12 * _ui);
        GUILayout.BeginVertical();
        GUILayout.Label(L("{0} · левая кнопка — рисовать, правая — стирать", title), _small);
        _brush = Swatches(_brush, 14 * _ui, true);
        GUILayout.BeginHorizontal();
        // Fill and Clear overwrite the shared array in place, so the change shows at once in the
        // preview and the dirty check.
        if (GUILayout.Button(L("Залить всё"), _btn, GUILayout.ExpandWidth(false))) for (int i = 0; i < px.Length; i++) px[i] = _brush;
        if (GUILayout.Button(L("Очистить"), _btn, GUILayout.ExpandWidth(false))) for (int i = 0; i < px.Length; i++) px[i] = -1;
        GUILayout.EndHorizontal();
        GUILayout.Label(L("Рисунки видят друзья. Не больше 15 цветов на полотне"), _small);
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// A press or drag with any button paints the cell under the cursor: button 1 erases to -1,
    /// others paint `_brush`. Cells are drawn 1 pixel smaller than their pitch, which leaves a grid
    /// line.
    /// </summary>
    void CanvasEditor(int[] px, int w, int h, float cell) {
        Rect r = GUILayoutUtility.GetRect(w * cell, h * cell, GUILayout.ExpandWidth(false), GUILayout.ExpandHeight(false));
        Event e = Event.current;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) {
                Rect rc = new Rect(r.x + x * cell, r.y + y * cell, cell - 1, cell - 1);
                int c = px[y * w + x];
                // Empty cells alternate between two grays by the parity of x+y.
                var col = c >= 0 ? ColorOf(c) : ((x + y) % 2 == 0 ? new Color(.35f, .38f, .42f) : new Color(.28f, .3f, .34f));
                GUI.DrawTexture(rc, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, col, 0, 0); // checkered empty cells
                if ((e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && rc.Contains(e.mousePosition)) {
                    px[y * w + x] = e.button == 1 ? -1 : _brush;
                    e.Use();
                }
            }
    }

    void HeroPreview() {
        var tex = HeroArt.Get(Hex(_draft.hair), Hex(_draft.skin), Hex(_draft.shirt), Hex(_draft.pants), Hex(_draft.shoes),
            0, Blink(1), 0, 0, HeroArt.Style(_draft), 0, 0, false, Hex(_draft.acc_color));
        // The hero scale is a whole number of at least 2, and `pad` leaves room above the sprite
        // for the hat.
        float p = Mathf.Max(2, Mathf.Round(3 * _ui)), pad = 10 * p;
        Rect r = GUILayoutUtility.GetRect(tex.width * p, tex.height * p + pad, GUILayout.ExpandWidth(false));
        // The rect is reserved in every event so the layout stays stable, but drawing happens only
        // on Repaint.
        if (Event.current.type != EventType.Repaint) return;
        r = new Rect(r.x, r.y + pad, tex.width * p, tex.height * p);
        GUI.DrawTexture(r, tex);
        // The emblem offset in hero pixels places it on the shirt of the hero sprite.
        DrawCanvasPixels(_emblemPx, 5, 5, r.x + HeroArt.EmblemCol * p, r.y + HeroArt.EmblemRow * p, p);
        DrawHat(_draft.hat, r, p, false, 0, false);
    }

    // The real house sprite, the same one drawn in the world.
    void HousePreview() {
        // Clamping keeps an out-of-range style index on a real house sprite.
        int si = Mathf.Clamp(_draft.style, 0, PixelArt.HouseStyles.Length - 1);
        float p = 7 * _ui, pp = Mathf.Max(2, Mathf.Round(2.5f * _ui));
        // The texture is built at 14p/pp by 12p/pp and drawn at pp scale, about 14p by 12p on
        // screen. Example with `_ui` 1: p 7, pp 2, texture 49×42, drawn 98×84.
        var tex = WorldArt.House(si, PixelArt.HousePal(Hex(_draft.roof), Hex(_draft.wall), Hex(_draft.trim), Hex(_draft.door)),
            Mathf.RoundToInt(14 * p / pp), Mathf.RoundToInt(12 * p / pp));
        Rect r = GUILayoutUtility.GetRect(tex.width * pp, tex.height * pp, GUILayout.ExpandWidth(false));
        if (Event.current.type != EventType.Repaint) return;
        GUI.DrawTexture(r, tex);
        // Eight cells of p/2 span 4p, so starting 2p left of the center centers the emblem.
        DrawCanvasPixels(_houseEmblemPx, 8, 8, r.center.x - 4 * p * 0.5f, r.y + 2.2f * p, p * 0.5f);
    }

    void DrawCanvasPixels(int[] px, int w, int h, float x0, float y0, float p) {
        for (int i = 0; i < px.Length; i++)
            if (px[i] >= 0) GUI.DrawTexture(new Rect(x0 + i % w * p, y0 + i / w * p, p, p), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, ColorOf(px[i]), 0, 0);
    }

    /// <summary>
    /// Out-of-range ids fall back to magenta, matching ColorOf.
    /// </summary>
    string Hex(int id) => id < 0 || id >= _colors.Length ? "#ff00ff" : _colors[id];

    void PlotTab() {
        GUILayout.BeginHorizontal();
        GUILayout.Label(L("Тема участка:"), _small, GUILayout.Width(110 * _ui));
        for (int i = 0; i < ThemeIds.Length; i++) {
            // The first three themes are always open; later ones need ownership of "theme:" plus
            // their id.
            bool open = i < 3 || Owns("theme:" + ThemeIds[i]);
            GUI.enabled = _guiBase && open;
            if (GUILayout.Button(new GUIContent((_draft.theme == ThemeIds[i] ? "● " : "") + L(ThemeNames[i]) + (open ? "" : L(" (закрыта)")),
                open ? "" : L("Тема из магазина или сезонного пропуска")), _draft.theme == ThemeIds[i] ? _chipOn : _btn, GUILayout.ExpandWidth(false))) _draft.theme = ThemeIds[i];
            GUI.enabled = _guiBase;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label(L("Рисунки видят:"), _small, GUILayout.Width(110 * _ui));
        if (GUILayout.Button(_draft.@public ? L("все") : L("только друзья"), _btn, GUILayout.ExpandWidth(false))) _draft.@public = !_draft.@public;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label(L("Палитры:"), _small, GUILayout.Width(110 * _ui));
        foreach (var p in _palettes) {
            bool has = _myLook?.unlocked != null && System.Array.IndexOf(_myLook.unlocked, p.id) >= 0;
            // Enabled only while the palette is locked and the dye count covers its price; the
            // unlock shows up in a later look message.
            GUI.enabled = _guiBase && !has && Have("dye") >= p.dye;
            if (GUILayout.Button(has ? L("«{0}» открыта", p.name) : L("Открыть «{0}» — краска ×{1}", p.name, p.dye), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.UnlockPalette(p.id));
            GUI.enabled = _guiBase;
        }
        GUILayout.Label(L("краски: {0}", Have("dye")), _small, GUILayout.ExpandWidth(false));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Label(L("Краску делает мастерская из цветов клумбы (рецепт «краска»)"), _small);
        YardSection();
        if (_myLook != null && (_myLook.hidden || _myLook.reports > 0))
            GUILayout.Label(_myLook.hidden ? L("Твои рисунки скрыты после трёх жалоб — нарисуй новые, и их снова увидят") : L("Жалоб на рисунки: {0} из 3", _myLook.reports), _small);
    }

    static void DrawCanvas(CanvasView c, float x0, float y0, float p, bool flip = false) {
        // Nothing is drawn for a missing or empty canvas or outside Repaint; the texture is tinted
        // by `s_tint` with alpha `s_alpha`.
        if (c == null || c.w <= 0 || c.h <= 0 || string.IsNullOrEmpty(c.pixels) || Event.current.type != EventType.Repaint) return;
        var tex = CanvasTexture(c, flip);
        if (tex == null) return;
        var t = new Color(s_tint.r, s_tint.g, s_tint.b, s_alpha);
        GUI.DrawTexture(new Rect(x0, y0, c.w * p, c.h * p), tex, ScaleMode.StretchToFill, true, 0, t, 0, 0);
    }

    static Texture2D CanvasTexture(CanvasView c, bool flip) {
        // The key combines a hash of the pixel string, a hash of the color strings, `w*1000+h` and
        // the mirror flag.
        var pal = c.colors ?? new string[0];
        int hash = 17;
        foreach (var s in pal) hash = hash * 31 + (s != null ? s.GetHashCode() : 0);
        var key = (c.pixels.GetHashCode(), hash, c.w * 1000 + c.h, flip);
        // A destroyed Unity object tests false, so a destroyed cached texture is rebuilt.
        if (s_canvasCache.TryGetValue(key, out var cached) && cached) return cached;
        // At 256 entries every cached texture is destroyed and the cache starts over.
        if (s_canvasCache.Count >= 256) {
            foreach (var t in s_canvasCache.Values) if (t) Destroy(t);
            s_canvasCache.Clear();
        }
        var tex = cached = new Texture2D(c.w, c.h, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        var pixels = new Color32[c.w * c.h];
        for (int i = 0; i < c.pixels.Length && i < pixels.Length; i++) {
            int ci = HexDigit(c.pixels[i]);
            // Digit 0, non-hex chars and digits past the palette stay transparent, since Color32
            // defaults to all zero.
            if (ci <= 0 || ci >= pal.Length) continue;
            int x = i % c.w, y = i / c.w;
            if (flip) x = c.w - 1 - x;
            // Texture rows run bottom-up, so canvas row y goes to texture row h-1-y; `flip`
            // mirrors columns.
            pixels[(c.h - 1 - y) * c.w + x] = PixelArt.Hex(pal[ci]);
        }
        tex.SetPixels32(pixels);
        // Uploads without mipmaps and marks the texture non-readable, so its CPU copy can be
        // dropped.
        tex.Apply(false, true);
        s_canvasCache[key] = tex;
        return tex;
    }

    /// <summary>
    /// Returns -1 for any non-hex char, which callers treat as empty.
    /// </summary>
    static int HexDigit(char ch) => ch >= '0' && ch <= '9' ? ch - '0' : ch >= 'a' && ch <= 'f' ? ch - 'a' + 10 : ch >= 'A' && ch <= 'F' ? ch - 'A' + 10 : -1;
    // The house flag: a pole with a knob on top that carries the waving canvas.
    void DrawFlag(float x, float gy, int px) {
        // The pole is 20 px tall and stands on `gy`, with the knob above it. Each part is drawn as
        // a dark rectangle grown by `op`, then the fill, then a highlight strip, and the cloth
        // hangs from the pole's top right edge.
        var f = _view?.house?.flag;
        if (f == null || f.w <= 0) return;
        float cell = px * 0.9f, cloth = 20 * px, op = HeroPx(px);
        Fill(new Rect(x - op, gy - cloth, px * 0.8f + 2 * op, cloth), "#1f1a24");
        Fill(new Rect(x, gy - cloth, px * 0.8f, cloth), "#7a5230");
        Fill(new Rect(x, gy - cloth, op, cloth), "#a4743e");
        Fill(new Rect(x - px * 0.3f - op, gy - cloth - px - op, px * 1.4f + 2 * op, px + 2 * op), "#1f1a24");
        Fill(new Rect(x - px * 0.3f, gy - cloth - px, px * 1.4f, px), "#f2d04b");
        Fill(new Rect(x - px * 0.3f, gy - cloth - px, op, op), "#fff3b0");
        DrawWavingFlag(f, x + px * 0.8f, gy - cloth, cell);
    }

    /// <summary>
    /// Items never sent in flight count as 0.
    /// </summary>
    long InFlight(string id) => _inFlight.TryGetValue(id, out var v) ? v : 0;

    void LootArrived(Dictionary<string, long> before) {
        // Animates only at home with no menus open, no raid, calm mode off, and a non-empty
        // snapshot to compare against.
        if (s_calm || before.Count == 0 || _view == null || !_view.home || Away || _houseOpen || _menuOpen || InRaid) return;
        foreach (var kv in _inv) {
            long prev = before.TryGetValue(kv.Key, out var v) ? v : 0;
            long d = kv.Value - prev;
            if (d <= 0 || !LootSource(kv.Key, out var at)) continue;
            // The rise is split into 1 to 5 pieces. Example: a rise of 7 gives 5 pieces of 7/5 =
            // 1, and the first also takes 7%5 = 2, so 3,1,1,1,1.
            int n = (int)Mathf.Clamp(d, 1, 5);                 // loose pieces, with the small remainder on the first
            for (int i = 0; i < n; i++)
                _flyers.Add(new Flyer {
                    item = kv.Key, n = d / n + (i == 0 ? d % n : 0),
                    from = at + new Vector2(Random.Range(-8f, 8f) * _ui, Random.Range(-4f, 4f) * _ui),
                    start = Time.time + i * 0.09f, dur = 0.8f + Random.value * 0.2f, bend = Random.Range(-1f, 1f)
                });
            // The whole rise is added to the item's in-flight total once its flyers are queued.
            _inFlight[kv.Key] = InFlight(kv.Key) + d;
        }
    }

    // A hero beside the right building when one is on screen, else the building itself, else my own hero.
    bool LootSource(string item, out Vector2 at) {
        // The first building matching the item's kinds in LootFrom that is not a site is used.
        // Another hero whose label x lies within 12 ui of that building wins; otherwise the point
        // is 35% down the building.
        at = default;
        if (LootFrom.TryGetValue(item, out var kinds)) {
            foreach (var (r, bi) in _buildingRects) {
                var b = FindBuilding(bi);
                if (b != null && !b.site && System.Array.IndexOf(kinds, b.kind) >= 0) {
                    foreach (var label in _heroLabels)
                        if (label.Key != _me && label.Value.Item3 > r.x - 12 * _ui && label.Value.Item3 < r.xMax + 12 * _ui) {
                            at = new Vector2(label.Value.Item3, label.Value.Item4 + 6 * _ui);
                            return true;
                        }
                    at = new Vector2(r.center.x, r.y + r.height * 0.35f);
                    return true;
                }
            }
        }
        // When no building matches, my own hero's label is used; without it the result is false
        // and no flyers are made.
        if (_heroLabels.TryGetValue(_me, out var mine)) {
            at = new Vector2(mine.Item3, mine.Item4 + 6 * _ui);    // a hat, a shoe, a sketch: on the hero
            return true;
        }
        return false;
    }
}
}
