/*
 * Renders the player's plot strip and its building UI. It draws butterflies, sparks at lit
 * windows, finished buildings, annexes and construction sites; merges catalog and inventory
 * messages from the server into local lookups; and runs the pick-a-slot placement mode and the
 * build panel. DrawBuildings records each drawn rectangle with its building id in _buildingRects
 * during repaint, and DrawBuildingLabels later reads those for hover tests and plates.
 * DrawPlacement rebuilds _slotRects every draw, and PlacementClick reads them. _placeKind and
 * _moveId hold the placement state that StartPlacing and StopPlacing set and clear.
 */
using System;
using System.Collections.Generic;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>Две бабочки порхают над участком.</summary>
        void Butterflies(float W, float gy, int fp)
        {
            // Each butterfly drifts slowly across the middle 90% of the plot (0.5 ± 0.45 of W) and
            // adds a faster horizontal wobble of up to 10 UI units.
            float now = Time.time;
            for (int b = 0; b < 2; b++)
            {
                float x = W * (0.5f + 0.45f * Mathf.Sin(now * 0.045f + b * 2.4f)) + Mathf.Sin(now * 1.3f + b) * 10f * _ui;
                // Height above the ground line gy is 16 ± 7 ± 3 plot pixels, so each butterfly
                // stays between 6 and 26 fp above the ground.
                float y = gy - (16f + 7f * Mathf.Sin(now * 0.8f + b * 1.7f) + 3f * Mathf.Sin(now * 3.1f + b)) * fp;
                // The wing frame alternates 11 times a second, and the offset of 3 frames gives
                // the two butterflies opposite frames.
                int frame = (Mathf.FloorToInt(now * 11f + b * 3)) % 2;
                // The cosine is the derivative of the slow sine that drives x, so it goes negative
                // exactly while the butterfly moves left, and the sprite is then flipped to face
                // its direction of travel.
                DrawSprite(PixelArt.Get(BugFramesStrip[frame], ButterflyPals[b]), x, y, Mathf.Max(1f, fp * 1.2f), Mathf.Cos(now * 0.045f + b * 2.4f) < 0f);
            }
        }
        /// <summary>У каждого горящего окна мерцают тёплые искры, медленно опускаясь вдоль него.</summary>
        void WindowSnow(int fp)
        {
            float now = Time.time;
            foreach (Vector2 o in _litWindows)
            for (int s = 0; s < 6; s++)
            {
                // The seed mixes the spark index with the window's rounded x, so windows with
                // different x get different spark patterns.
                int seed = s + Mathf.RoundToInt(o.x);
                float speed = 0.25f + Hash01(seed) * 0.15f;
                // Mathf.Repeat wraps the phase into [0,1), and each spark falls through one cycle
                // at its own speed of 0.25 + 0.15·Hash01(seed) cycles per second.
                float phase = Mathf.Repeat(now * speed + Hash01(seed + 11), 1f);
                float sway = (Hash01(seed + 23) - 0.5f) * 14f * fp + Mathf.Sin(now * 1.5f + seed) * 2f * fp;
                float bx = o.x + sway;
                // Screen y grows downward, so as the phase runs from 0 to 1 the spark moves from 8
                // fp above the window to 8 fp below it.
                float by = o.y - 8 * fp + phase * 16f * fp;
                // sin(phase·π) is 0 at both ends of the fall and 1 midway, so each spark fades in
                // and out; the second factor flickers it between 0.2 and 1.
                float glow = Mathf.Sin(phase * Mathf.PI) * (0.6f + 0.4f * Mathf.Sin(now * 7f + seed));
                GUI.DrawTexture(new Rect(Mathf.Round(bx), Mathf.Round(by), fp, fp), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(1f, 0.95f, 0.78f, glow * s_alpha), 0f, 0f);
            }
        }
        /// <summary>
        /// Uses the server's slot count when it is positive, otherwise 10, and clamps the result to
        /// 10..14; for example 20 gives 14 and 0 gives 10.
        /// </summary>
        int Slots => Mathf.Clamp(_view != null && _view.slots > 0 ? _view.slots : 10, 10, 14);
        float SlotW => PlotW / Slots;
        /// <summary>
        /// Placement mode is on while a kind to build is chosen or a building id to move is set;
        /// StopPlacing clears both.
        /// </summary>
        bool Placing => _placeKind != null || _moveId >= 0;
        string ItemName(string id) => _itemNames.TryGetValue(id, out var name) ? name : id;
        long Have(string id) => _inv.TryGetValue(id, out var n) ? n : 0L;
        /// <summary>
        /// Returns null for an unknown kind. HandleCatalog never stores a null array, so Array.Find
        /// here gets an array once a catalog has arrived.
        /// </summary>
        DefView Def(string kind) => Array.Find(_defs, d => d.kind == kind);
        BuildingView FindBuilding(int id) => _view?.buildings != null ? Array.Find(_view.buildings, b => b.id == id) : null;
        /// <summary>
        /// A null or empty cost reads as free; otherwise it reads like "name ×3, name ×2".
        /// </summary>
        string CostText(ItemStack[] cost)
        {
            if (cost == null || cost.Length == 0) return L("бесплатно");
            var parts = new List<string>();
            foreach (var s in cost) parts.Add(ItemName(s.item) + " ×" + s.n.ToString());
            return string.Join(", ", parts);
        }
        void HandleCatalog(ServerMsg m)
        {
            // Missing arrays become empty ones, so the lookups and loops over them never meet
            // null.
            _defs = m.defs ?? Array.Empty<DefView>();
            _recipes = m.recipes ?? Array.Empty<RecipeView>();
            // Names are merged into the dictionary, not replaced: entries from earlier catalogs
            // stay, and a repeated item takes the newer name.
            foreach (var n in m.item_names ?? Array.Empty<Net.ItemName>()) _itemNames[n.item] = n.name;
            _prices = m.prices ?? Array.Empty<PriceView>();
        }
        void HandleInv(ServerMsg m)
        {
            // The old counts are copied before clearing so LootArrived can compare them with the
            // new inventory.
            var before = new Dictionary<string, long>(_inv);
            _inv.Clear();
            foreach (var s in m.items ?? Array.Empty<ItemStack>()) _inv[s.item] = s.n;
            LootArrived(before);
            _cap = m.cap;
        }
        bool IsNight()
        {
            float h = LocalHour();
            // Night is any local hour before 6:00 or from 20:30 onward.
            return h < 6f || h >= 20.5f;
        }
        // ===== постройки =====
        void DrawBuildings(float k, float gy, int px, bool repaint)
        {
            if (_view?.buildings == null) return;
            // пристройки встают у правого края готового жилища
            float homeRight = -1f;
            // Each finished home overwrites homeRight, so annexes attach 0.2 slot inside the right
            // edge of the last one in the list; with no finished home it stays -1 and annexes use
            // their own slot.
            foreach (var b in _view.buildings)
                if (!b.site && Def(b.kind)?.home == true) homeRight = (b.slot + b.width - 0.2f) * SlotW * k;
            // сначала пристройки, потом готовые постройки, поверх них — леса
            for (int pass = 0; pass < 3; pass++)
            foreach (var b in _view.buildings)
            {
                bool annex = b.width == 0;
                // Pass 0 keeps only annexes (width 0), pass 1 keeps finished non-annex buildings,
                // and pass 2 keeps non-annex sites. Later passes draw over earlier ones, so
                // scaffolding sits on top.
                if (pass == 0 ? !annex : annex || b.site != (pass == 2)) continue;
                // A building is centred on its slot span; for example slot 3 with width 2 centres
                // at 4·SlotW·k.
                float cx = annex && homeRight >= 0f ? homeRight : (b.slot + b.width / 2f) * SlotW * k;
                // An annex is sized as one slot wide.
                float w = Mathf.Max(1, b.width) * SlotW * k;
                if (!annex) Shadow(cx, gy, w * (b.site ? 0.6f : 0.75f), 0f);
                Rect r = b.site ? DrawSite(b, cx, w, gy, px) : DrawBuildingSprite(b, cx, w, gy, px);
                if (!b.site) BuildingLife(b, r, px);
                if (!b.site && Def(b.kind)?.home == true) DrawTrophyShelf(r, gy, px);
                // Hit rectangles are recorded only on repaint so that each frame's layout is
                // stored once; labels and clicks read them later.
                if (repaint) _buildingRects.Add((r, b.id));
            }
        }
        Rect DrawBuildingSprite(BuildingView b, float cx, float w, float gy, int px)
        {
            HouseView house = _view?.house;
            string theme = house?.theme ?? "meadow";
            switch (b.kind)
            {
                case "tent":
                {
                    Rect r = Lit(DrawSprite(Bld("tent", PixelArt.Tent, px, 1.5f, house?.roof ?? "#c9a35a", 0), cx, gy, HeroPx(px), false), px, 0.5f, 0.75f);
                    DrawFlag(r.xMax + px, gy, px);
                    return r;
                }
                case "manor":
                {
                    // A style index from the server is clamped into the range of known house
                    // styles.
                    int style = Mathf.Clamp(house != null ? house.style : 0, 0, PixelArt.HouseStyles.Length - 1);
                    // Without house data a fixed default palette is used.
                    var pal = house == null ? PixelArt.HousePal("#2f6fc4", "#eadcbc", "#7a4b2a", "#7a4b2a") : PixelArt.HousePal(house.roof, house.wall, house.trim, house.door);
                    int hp = HeroPx(px);
                    // A manor is two house sprites: a 1.4-scale mirrored wing shifted left by
                    // 0.2·w and a 2.3-scale main block shifted right by 0.08·w.
                    Rect wing = Lit(DrawSprite(HouseTex(style, pal, px, 1.4f), cx - w * 0.2f, gy, hp, true), px, 0.28f, 0.62f);
                    Rect main = Lit(DrawSprite(HouseTex(style, pal, px, 2.3f), cx + w * 0.08f, gy, hp, false), px, 0.28f, 0.62f);
                    float s = px * 2.3f;
                    // The emblem is drawn at half the main block's pixel size, 2s left of its
                    // centre and 2.2s below its top.
                    DrawCanvas(house?.emblem, main.center.x - 4f * s * 0.5f, main.y + 2.2f * s, s * 0.5f, false);
                    DrawFlag(main.xMax + px, gy, px);
                    // The union makes hover and label placement cover both parts.
                    return Union(wing, main);
                }
                case "hut":
                case "house":
                {
                    // A house is drawn at scale 2 and a hut at 1.5, sharing the manor's style and
                    // palette rules.
                    float scale = b.kind == "house" ? 2f : 1.5f;
                    int style = Mathf.Clamp(house != null ? house.style : 0, 0, PixelArt.HouseStyles.Length - 1);
                    var pal = house == null ? PixelArt.HousePal("#2f6fc4", "#eadcbc", "#7a4b2a", "#7a4b2a") : PixelArt.HousePal(house.roof, house.wall, house.trim, house.door);
                    Rect r = Lit(DrawSprite(HouseTex(style, pal, px, scale), cx, gy, HeroPx(px), false), px, 0.28f, 0.62f);
                    float s = px * scale;
                    DrawCanvas(house?.emblem, r.center.x - 4f * s * 0.5f, r.y + 2.2f * s, s * 0.5f, false);
                    DrawFlag(r.xMax + px, gy, px);
                    return r;
                }
                case "grove":
                    return DrawGrove(b, theme, cx, w, gy, px);
                case "quarry":
                {
                    var pal = PixelArt.RockPalFor(theme);
                    int v = Variant(b, 97);
                    // One stable variant per plot slot picks the rock shape and tone; for v = 60,
                    // v/20 = 3 and 3 % 3 = 0, so the front rock takes shape (shape + 3) mod
                    // RockKinds.
                    int shape = v % WorldArt.RockKinds;
                    int tone = v / 5 % 4;
                    int other = v / 20 % 3 == 0 ? (shape + 3) % WorldArt.RockKinds : shape;
                    Rect back = DrawSprite(WorldArt.Rock(pal, 1, shape, tone), cx - w * 0.18f, gy, HeroPx(px), false);
                    Rect front = DrawSprite(WorldArt.Rock(pal, 0, other, tone), cx + w * 0.2f, gy, HeroPx(px), true);
                    return Union(back, front);
                }
                case "workshop":
                    return Lit(DrawSprite(Bld("workshop", PixelArt.Workshop, px, 1.5f), cx, gy, HeroPx(px), false), px, 0.2f, 0.55f);
                case "warehouse":
                    return DrawSprite(Bld("warehouse", PixelArt.Warehouse, px, 1.2f), cx, gy, HeroPx(px), false);
                case "beds":
                    // The sway phase is offset by building id so neighbouring beds do not move in
                    // step; the salts 31 and 53 give beds and flowers independent variants.
                    return DrawBreathing(Bld("beds", PixelArt.Beds, px, 1.5f, null, Variant(b, 31)), cx, gy, HeroPx(px), false, Mathf.Sin(Time.time * 1.4f + b.id) * 0.025f);
                case "flowers":
                    return DrawBreathing(Bld("flowers", PixelArt.Flowers, px, 1.5f, null, Variant(b, 53)), cx, gy, HeroPx(px), false, Mathf.Sin(Time.time * 1.7f + b.id) * 0.035f);
                case "stall":
                    return DrawSprite(Bld("stall", PixelArt.Stall, px, 1.5f), cx, gy, HeroPx(px), false);
                case "mine":
                    return DrawSprite(Bld("mine", PixelArt.Mine, px, 1.5f), cx, gy, HeroPx(px), false);
                case "pen":
                    return DrawSprite(Bld("pen", PixelArt.Pen, px, 1.5f), cx, gy, HeroPx(px), false);
                case "atelier":
                    return Lit(DrawSprite(Bld("atelier", PixelArt.Atelier, px, 1.5f), cx, gy, HeroPx(px), false), px, 0.25f, 0.7f);
                default:
                    // Unknown kinds draw nothing but still return a w-wide, 10 px high rectangle
                    // above the ground, so they keep a hover and label area.
                    return new Rect(cx - w / 2f, gy - 10 * px, w, 10 * px);
            }
        }
        /// <summary>
        /// The texture is sized in hero pixels so that DrawSprite at HeroPx(px) shows the pattern
        /// at scale·px on screen; for example, a 10-column pattern with scale 1.5, px 4 and HeroPx
        /// 2 gives 30 texels.
        /// </summary>
        static Texture2D Bld(string kind, string[] pattern, int px, float scale = 1.5f, string tint = null, int variant = 0)
        {
            int hp = HeroPx(px);
            return BuildingArt.Get(kind, Mathf.RoundToInt(pattern[0].Length * scale * px / hp), Mathf.RoundToInt(pattern.Length * scale * px / hp), tint, variant);
        }
        /// <summary>
        /// The variant depends only on plot, slot and salt, so a building looks the same every
        /// frame and changes only when moved to another slot.
        /// </summary>
        int Variant(BuildingView b, int salt) => (int)(Hash01(((_view?.plot ?? 0) * 64 + b.slot) * 131 + salt) * 1000f);
        static Texture2D HouseTex(int style, Dictionary<char, string> pal, int px, float scale)
        {
            int hp = HeroPx(px);
            // House textures start from a 14×12 base and are scaled the same way as Bld.
            return WorldArt.House(style, pal, Mathf.RoundToInt(14f * scale * px / hp), Mathf.RoundToInt(12f * scale * px / hp));
        }
        static Rect Union(Rect a, Rect b) =>
            Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin), Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));
        void DrawBuildingLabels()
        {
            // No labels are drawn in film mode.
            if (_film) return;
            Vector2 mouse = StripWindow.CursorInWindow();
            foreach (var (rect, id) in _buildingRects)
            {
                // Rectangles store only ids, so each building is looked up again and skipped if it
                // is no longer in the view.
                BuildingView b = FindBuilding(id);
                if (b == null) continue;
                bool hover = rect.Contains(mouse);
                string text = BuildingLabel(b, hover);
                if (text == null) continue;
                Color bg = b.site ? PlateWood : new Color(PlateDark.r, PlateDark.g, PlateDark.b, hover ? 0.9f : 0.6f);
                float minY = TopRowBottom();
                // The plate sits 3 UI units above the building but is pushed down so it never
                // rises above the bottom of the top row.
                Rect plate = this.Plate(text, rect.center.x, Mathf.Max(rect.y - PlateH - 3f * _ui, minY), false, bg, _small, TextAnchor.UpperCenter);
                if (hover && !Placing)
                {
                    bool home = !b.site && Def(b.kind)?.home == true;
                    string hint = b.kind == "stall" ? L("клик — лавка") : home ? L("ЛКМ — войти · ПКМ — действия") : L("ЛКМ — работать здесь · ПКМ — действия");
                    float hy = plate.y - PlateH - 2f * _ui;
                    // If the hint would cross that limit, it goes below the plate instead of above
                    // it.
                    this.Plate(hint, rect.center.x, hy < minY ? plate.yMax + 2f * _ui : hy, false, PlateDark, _small, TextAnchor.UpperCenter);
                }
            }
        }
        /// <summary>
        /// A null result means no label is shown for this building.
        /// </summary>
        string BuildingLabel(BuildingView b, bool hover)
        {
            DefView def = Def(b.kind);
            string name = def != null ? def.name : b.kind;
            if (b.site)
            {
                // A started site shows its progress as a percentage; progress 0.37 reads 37%.
                if (b.started) return string.Format("{0}: {1}%", name, Mathf.RoundToInt(b.progress * 100f));
                if (hover || string.IsNullOrEmpty(b.need)) return L("{0}: нужно {1}", name, b.need);
                // A collapsed label shows only the count of '+'-joined missing items.
                // Hovering, or an empty need, shows the full text instead.
                return L("{0} · не хватает {1}", name, b.need.Split('+').Length);
            }
            // A workshop or atelier without a recipe always shows a prompt: short when idle, with
            // the name on hover.
            if ((b.kind == "workshop" || b.kind == "atelier") && string.IsNullOrEmpty(b.recipe))
                return hover ? L("{0}: выбери рецепт", name) : L("рецепт?");
            if (b.kind == "stall")
            {
                int lots = _view?.shop?.Length ?? 0;
                // An empty stall is labelled only on hover.
                if (lots <= 0) return hover ? L("Лавка: пусто") : null;
                return L("лавка · {0} лот.", lots);
            }
            // On hover, buffered output shows the item and amount, with a "full" suffix once the
            // buffer reaches cap.
            if (hover && b.buffer > 0L)
                return string.Format("{0} {1}", b.@out, b.buffer) + (b.buffer >= b.cap ? L(" · полно") : "");
            return hover ? name : null;
        }
        // ===== выбор места =====
        void StartPlacing(string kind, int moveId)
        {
            _placeKind = kind;
            _moveId = moveId;
            // The menu closes so the player can click the plot.
            SetMenu(false);
        }
        void StopPlacing()
        {
            _placeKind = null;
            _moveId = -1;
        }
        /// <summary>
        /// `??` binds tighter than `?:`, so each branch falls back to width 1 on its own when the
        /// building or definition is not found.
        /// </summary>
        int PlacingWidth() => _moveId >= 0 ? FindBuilding(_moveId)?.width ?? 1 : Def(_placeKind)?.width ?? 1;
        bool[] BusySlots()
        {
            var busy = new bool[Slots];
            foreach (var b in _view?.buildings ?? Array.Empty<BuildingView>())
            {
                if (b.id == _moveId) continue; // переносимая постройка своё место освобождает
                // An unfinished home does not block slots.
                if (b.site && Def(b.kind)?.home == true) continue;
                // The loop stops at Slots, so a building reaching past the plot cannot index out
                // of range; width-0 annexes mark nothing.
                for (int s = b.slot; s < b.slot + b.width && s < Slots; s++) busy[s] = true;
            }
            return busy;
        }
        void DrawPlacement(float W, float top, float gy, float k)
        {
            // Slot rectangles are rebuilt every draw, so PlacementClick sees only what was last
            // shown.
            _slotRects.Clear();
            string what = _moveId < 0 ? Def(_placeKind)?.name ?? _placeKind : Def(FindBuilding(_moveId)?.kind)?.name ?? L("постройку");
            // Off the player's own plot no slots are offered, so a left click does nothing except
            // stay consumed.
            if (_view == null || !_view.home)
            {
                Pill(L("Строить можно только на своём участке · Esc — отмена"), W / 2f, top - 22f * _ui, new Color32(179, 38, 30, 230), _small, TextAnchor.UpperCenter);
                return;
            }
            int width = PlacingWidth();
            bool[] busy = BusySlots();
            Vector2 mouse = StripWindow.CursorInWindow();
            // Start slots run while the span still fits; for 10 slots and width 3 they are 0..7.
            for (int s = 0; s + width <= Slots; s++)
            {
                bool free = true;
                for (int j = s; j < s + width; j++) free &= !busy[j];
                if (!free) continue;
                // Each candidate spans its slots with a 2 UI inset per side, from 44 UI below the
                // top down to the ground.
                var r = new Rect(s * SlotW * k + 2f * _ui, top + 44f * _ui, width * SlotW * k - 4f * _ui, gy - top - 44f * _ui);
                bool hover = r.Contains(mouse);
                GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, hover ? new Color(1f, 0.85f, 0.3f, 0.45f) : new Color(1f, 1f, 1f, 0.18f), 0f, 6f * _ui);
                // The start slot is stored as the target for Build or Move.
                _slotRects.Add((r, s));
            }
            string hint = _slotRects.Count == 0
                ? L("Для «{0}» нет места: нужно {1} свободных слота подряд · Esc — отмена", what, width)
                : L("Выбери место: {0} · Esc или правый клик — отмена", what);
            Pill(hint, W / 2f, top - 22f * _ui, new Color32(120, 84, 40, 235), _small, TextAnchor.UpperCenter);
        }
        /// <summary>Пока выбирается место, клик уходит только сюда: правый — отмена, левый по свободному слоту — стройка или перенос.</summary>
        bool PlacementClick(Event e)
        {
            if (!Placing) return false;
            if (e.button == 1)
            {
                StopPlacing();
                return true;
            }
            foreach (var (rect, slot) in _slotRects)
            {
                if (!rect.Contains(e.mousePosition)) continue;
                // A move sends the building id and a new build sends the kind, both with the
                // clicked start slot; placement then ends.
                Send(_moveId >= 0 ? Cmd.Move(_moveId, slot) : Cmd.Build(_placeKind, slot));
                StopPlacing();
                return true;
            }
            // A left click outside every slot is still consumed, and placement stays active.
            return true;
        }
        void OpenPanel(Panel panel, int id = 0)
        {
            _panel = panel;
            _panelId = id;
            // The menu is opened only if it was closed.
            if (!_menuOpen) SetMenu(true);
        }
        void DrawBuildPanel()
        {
            if (!PanelHeader(L("Стройка · склад: {0} каждой вещи", _cap))) return;
            // в обучении закрытые постройки не показываются, только их число
            var shown = new List<DefView>();
            int hidden = 0;
            // Home kinds are kept out of the grid; only the next home upgrade is offered below it.
            foreach (var d in _defs) if (!d.home)
            {
                if (Learning && !string.IsNullOrEmpty(d.locked)) hidden++;
                else shown.Add(d);
            }
            // Buildings are laid out two per row.
            for (int i = 0; i < shown.Count; i += 2)
            {
                GUILayout.BeginHorizontal();
                for (int k = i; k < i + 2 && k < shown.Count; k++) BuildCell(shown[k]);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            string home = HomeKind();
            DefView nextDef;
            // The next home comes from NextHome keyed by the current finished home, and appears
            // only if the catalog defines it.
            if (home != null && NextHome.TryGetValue(home, out var next) && (nextDef = Def(next)) != null)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(L("Жилище:"), _small, GUILayout.ExpandWidth(false));
                BuildCell(nextDef);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            if (hidden > 0) // чтобы игрок знал, что впереди есть ещё постройки
                GUILayout.Label(L("Ещё построек: {0} — откроются по мере роста", hidden), _muted);
            if (_view != null && _view.home && _view.expand != null && _view.expand.Length > 0)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(L("Участок: {0} слотов", Slots), _small, GUILayout.ExpandWidth(false));
                // Plot expansion is disabled while the home is a tent or hut, and the cost text is
                // then replaced by a "need a House" note.
                bool canExpand = home != "tent" && home != "hut";
                GUI.enabled = _guiBase && canExpand;
                if (Confirm("expand-plot", L("Расширить на слот"), _btn, GUILayout.ExpandWidth(false)))
                    Send(Cmd.ExpandPlot());
                // GUI.enabled is reset to _guiBase so later controls are not left disabled.
                GUI.enabled = _guiBase;
                GUILayout.Label(canExpand ? CostText(_view.expand) : L("нужен Дом"), _small, GUILayout.ExpandWidth(false));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            // The footer shows the tooltip of whatever cell is hovered, or a general hint when
            // there is none.
            GUILayout.Label(string.IsNullOrEmpty(GUI.tooltip)
                ? L("Наведи на постройку, чтобы узнать, что она даёт. Материалы сдаются на леса — их могут принести и друзья")
                : GUI.tooltip, _small);
        }
        void BuildCell(DefView d)
        {
            // закрытая постройка видна, но неактивна; в подсказке — что нужно, чтобы её открыть
            bool locked = !string.IsNullOrEmpty(d.locked);
            // Width 0 reads as an annex to the home and width 1 as one slot; other widths print
            // the count.
            string size = d.width == 0 ? L("пристройка к дому") : d.width == 1 ? L("1 слот") : L("{0} слота", d.width);
            GUI.enabled = _guiBase && !locked;
            if (GUILayout.Button(new GUIContent(d.name + " · " + size, locked ? d.locked : d.info), _btn, GUILayout.Width(170 * _ui)))
            {
                // Homes and annexes have no slot choice, so they are sent with slot 0 and the menu
                // closes.
                if (d.home || d.width == 0)
                {
                    Send(Cmd.Build(d.kind, 0));
                    SetMenu(false);
                }
                else
                {
                    StartPlacing(d.kind, -1); // место игрок выбирает кликом по свободным слотам
                }
            }
            GUI.enabled = _guiBase;
            // Build time is shown in whole minutes, rounded; 100 seconds shows as 2.
            int mins = Mathf.RoundToInt(d.build_secs / 60f);
            GUILayout.Label(new GUIContent(L("{0} · {1} мин", CostText(d.cost), mins), locked ? d.locked : d.info), _small, GUILayout.Width(230 * _ui));
        }
        /// <summary>Вид готового жилища на своём участке или null.</summary>
        string HomeKind()
        {
            // Returns null whenever the view is absent, not the player's own plot, or has no
            // buildings.
            if (_view == null || !_view.home || _view.buildings == null) return null;
            foreach (var b in _view.buildings)
            {
                if (b.site) continue; // недостроенное жилище ещё не считается
                if (Def(b.kind)?.home == true) return b.kind;
            }
            return null;
        }
    }
}
