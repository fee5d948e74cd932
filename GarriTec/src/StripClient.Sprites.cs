/*
 * Draws a wandering stray animal, the player's pet card with its style choices, pixel-font plates
 * and paired hero gesture animations, and handles dragging or tapping your own hero. The stray's
 * walk state (_strayId, _strayX, _strayTo, _strayWait, _strayDir) persists between frames and
 * advances only on Repaint passes. HandleHeroDrag, UpdateHeroDrag and EndHeroDrag share _dragArm,
 * _dragging and _dragStart; whichever path sees the release first ends the drag, and later calls
 * return early. DrawGesture pairs a hero with a nearby partner doing the same act, times the
 * animation from a start time shared by the pair, and calls OnGestureStart when that time is set
 * or reset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec {

// strays, pets, the shared plate and hero gestures
public partial class StripClient {
    void DrawStray(EventView ev, float k, float gy, float px) {
        // etext is split on '|' into the animal kind, used to pick the art, and a note that fills
        // the caption.
        var parts = (ev.etext ?? "").Split('|');
        var kind = parts.Length > 0 ? parts[0] : "cat";
        var note = parts.Length > 1 ? parts[1] : "";
        // A new event id resets the walk so the stray starts at its event spot instead of keeping
        // the previous stray's position and target.
        if (_strayId != ev.eid) { _strayId = ev.eid; _strayX = _strayTo = ev.ex; _strayWait = 1f; } // pauses before the next errand
        var cur = StripWindow.CursorInWindow();
        // The cursor test compares in pixels: plot units times k against the cursor x, within
        // 60*_ui, and only when the cursor is lower than 30 px above the ground line.
        bool averted = Mathf.Abs(cur.x - _strayX * k) < 60f * _ui && cur.y > gy - 30f * px; // it stands still while the cursor is near
        bool walk = false;
        // wanders around its spot: pause, pick a new target nearby, walk there
        if (Event.current.type == EventType.Repaint && !averted) {
            // The walk advances once per frame, on Repaint: the wait counts down; once within 0.1
            // units of the target a new target within ±25 units of the event spot (clamped to
            // 4..96) and a 1.5–4 s wait are chosen; otherwise it moves 4 units/s, so 50 to 70
            // takes 5 s. Other event types only derive walk from this state without moving.
            float dt = Time.deltaTime;
            if (_strayWait > 0f) _strayWait -= dt;
            else if (Mathf.Abs(_strayTo - _strayX) < 0.1f) { _strayTo = Mathf.Clamp(ev.ex + UnityEngine.Random.Range(-25f, 25f), 4f, 96f); _strayWait = UnityEngine.Random.Range(1.5f, 4f); }
            else { _strayDir = Mathf.Sign(_strayTo - _strayX); _strayX = Mathf.MoveTowards(_strayX, _strayTo, 4f * dt); walk = true; }
        } else walk = !averted && _strayWait <= 0f && Mathf.Abs(_strayTo - _strayX) >= 0.1f;
        float sx = _strayX * k;
        // Walking cycles four frames at 14 per second; standing blinks for 0.15 s of every 3 s;
        // hop is |sin| up to half a pixel; the tail twitch uses only the positive half of the sine
        // and shows only while standing with eyes open.
        var walkF = walk ? Mathf.FloorToInt(Time.time * 14f) % 4 : 0;
        bool blink = !walk && Mathf.Repeat(Time.time, 3f) < 0.15f;
        float hop = walk ? Mathf.Abs(Mathf.Sin(Time.time * 12f)) * px * 0.5f : 0f;
        float tail = !walk && !blink ? Mathf.Max(0f, Mathf.Sin(Time.time * 9f)) * px * 0.3f : 0f;
        // Only the second item of this lookup is used, as the variant passed to PetArt.Get.
        var sprite = PetSprite(kind, 0, false, walkF & 1, PetPose.Walk);
        Shadow(sx, gy, 15 * HeroPx(px), hop / (6f * px));
        // The sprite is mirrored when the last step went left.
        DrawSprite(PetArt.Get(kind, 0, sprite.Item2, PetArt.Pose.Walk, walkF, blink), sx, gy - hop + tail, HeroPx(px), _strayDir < 0f);
        // on your own plot you can take it in; elsewhere it only says it looks for a home
        if (_view != null && _view.home) Button(L("Покормить: {0} останется у тебя", note), sx, gy - 16f * px, new Color32(170, 100, 60, 240), () => Send(Cmd.EventTake(ev.eid)), TextAnchor.UpperCenter);
        else Pill(L("{0} ищет дом", note), sx, gy - 16f * px, new Color32(20, 24, 30, 200), _small, TextAnchor.UpperCenter);
    }
    void DrawPetCard() {
        if (_myPet == null) return;
        GUILayout.Space(U(8)); GUILayout.BeginHorizontal();
        GUILayout.Label(L("{0} · привязанность {1}/5 · {2} ({3})", _myPet.pname, _myPet.plevel, MoodWord(_myPet.pmood), _myPet.pmood), _small);
        GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
        // Patting and feeding appear only while the pet is home, i.e. paway_min is zero or less.
        if (_myPet.paway_min <= 0) {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(L("Погладить"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.PetPat(_me));
            GUILayout.Label(L("Покормить:"), _small, GUILayout.ExpandWidth(false));
            int shown = 0;
            // Foods are offered in this fixed order, skipping any not in stock. After every third
            // button the row is closed and a new one opened, so five foods give rows of 3 and 2.
            foreach (var item in new[] { "pettreat", "meat", "fish", "carrot", "pumpkin", "stew", "pie" }) {
                if (Have(item) <= 0) continue;
                if (shown > 0 && shown % 3 == 0) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
                if (GUILayout.Button($"{ItemName(item)} ({Have(item)})", _btn, GUILayout.ExpandWidth(false))) Send(Cmd.PetFeed(item));
                shown++;
            }
            if (shown == 0) GUILayout.Label(L("нечем — мясо, рыба, морковь, тыква, рагу, пирог"), _muted);
            GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
        }
        GUILayout.BeginHorizontal();
        if (_myPet.paway_min > 0) GUILayout.Label(L("В походе — вернётся через {0} мин", _myPet.paway_min), _small);
        else { GUILayout.Label(L("В поход:"), _small, GUILayout.ExpandWidth(false)); foreach (var hrs in new[] { 2, 4, 8 }) if (GUILayout.Button(L("{0} ч", hrs), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.PetTrip(hrs)); }
        GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        // The draft starts as the current name when null and then persists across frames; the
        // field takes at most 16 characters.
        _petNameDraft = GUILayout.TextField(_petNameDraft ?? _myPet.pname, 16, _field, GUILayout.Width(U(160)));
        // Renaming is enabled only for a non-empty name that differs from the current one.
        // GUI.enabled is restored to _guiBase right after the button so later controls are
        // unaffected.
        GUI.enabled = _guiBase && !string.IsNullOrEmpty(_petNameDraft) && _petNameDraft != _myPet.pname;
        if (GUILayout.Button(L("Назвать"), _btn, GUILayout.ExpandWidth(false))) Send(Cmd.PetName(_petNameDraft));
        GUI.enabled = _guiBase;
        GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
        DrawPetStyle();
        // Any kind other than "dog" or "cat" gets the hedgehog hint.
        GUILayout.Label(_myPet.pkind == "dog" ? L("Довольный пёс гоняет енотов и помогает в гостях") : _myPet.pkind == "cat" ? L("Довольный кот раз в 4 часа приносит находку с участка") : L("Довольный ёжик находит больше сезонного"), _muted);
    }
    /// <summary>Attire the pet wears, bought in the Season shop and picked here on the pet card.</summary>
    bool OwnsCosmetic(string id) {
        // Linear search of the season shop; with no shop or an id not listed the cosmetic counts
        // as not owned. CosmeticName likewise falls back to the raw id.
        if (_season?.shop != null) foreach (var it in _season.shop) if (it.id == id) return it.owned;
        return false;
    }
    string CosmeticName(string id) {
        if (_season?.shop != null) foreach (var it in _season.shop) if (it.id == id) return it.name;
        return id;
    }
    /// <summary>Pet appearance: a coat and something on the neck. The first coats are free, paid coats and accessories
    /// show once bought in the Season shop. Choosing one sends the new style.</summary>
    void DrawPetStyle() {
        GUILayout.BeginHorizontal();
        GUILayout.Label(L("Окрас:"), _small, GUILayout.ExpandWidth(false));
        // Indices 0–2 are the free coats, labelled 1–3; index 3 onward maps to PaidCoats[i-3].
        // Unowned paid coats are skipped but keep their index, so coat numbers stay stable: owning
        // only the second paid coat shows chips 1, 2, 3 and that coat as index 4.
        for (int i = 0; i < 3 + PaidCoats.Length; i++) {
            bool paid = i >= 3;
            if (paid && !OwnsCosmetic(PaidCoats[i - 3])) continue;
            string label = paid ? CosmeticName(PaidCoats[i - 3]) : (i + 1).ToString();
            // Toggle returns its new state; sending only when it is on and differs from the
            // current coat avoids resending every frame. The current accessory is kept, with null
            // sent as "".
            if (GUILayout.Toggle(_myPet.pcoat == i, label, _chip, GUILayout.ExpandWidth(false)) && _myPet.pcoat != i) Send(Cmd.PetStyle(i, _myPet.pacc ?? ""));
        }
        GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label(L("На шее:"), _small, GUILayout.ExpandWidth(false));
        string neck = _myPet.pacc ?? "";
        // The "nothing" chip clears the neck slot and keeps the coat.
        if (GUILayout.Toggle(neck == "", L("ничего"), _chip, GUILayout.ExpandWidth(false)) && neck != "") Send(Cmd.PetStyle(_myPet.pcoat, ""));
        int owned = 0;
        foreach (var id in PetAccessories) {
            if (!OwnsCosmetic(id)) continue;
            owned++;
            if (GUILayout.Toggle(neck == id, CosmeticName(id), _chip, GUILayout.ExpandWidth(false)) && neck != id) Send(Cmd.PetStyle(_myPet.pcoat, id));
        }
        if (owned == 0) GUILayout.Label(L("ошейники, бантики и окрасы — в магазине «Сезон»"), _muted);
        GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
    }
    bool OwnHeroAt(Vector2 p) {
        // True only when p lies in a rect registered for the player's own hero.
        foreach (var (r, pid) in _heroRects) if (pid == _me && r.Contains(p)) return true;
        return false;
    }
    bool HandleHeroDrag(Event e) {
        if (!_dragArm) return false;
        // past a small threshold the press turns into a drag
        if (e.type == EventType.MouseDrag) {
            // A press counts as a drag once the mouse moves more than 6*_ui pixels from
            // _dragStart; each drag event is consumed while armed.
            if (!_dragging && (e.mousePosition - _dragStart).magnitude > 6f * _ui) _dragging = true;
            e.Use(); return true;
        }
        // the release may arrive as MouseUp or only as a raw MouseUp
        if (e.type == EventType.MouseUp || e.rawType == EventType.MouseUp) {
            EndHeroDrag(e.mousePosition);
            e.Use(); return true;
        }
        return false;
    }
    void UpdateHeroDrag() {
        if (!_dragArm) return;
        var cur = StripWindow.CursorInWindow();
        // Polled every frame, so the press can become a drag even when no drag event arrives.
        if (!_dragging && (cur - _dragStart).magnitude > 6f * _ui) _dragging = true;
        // in the native window the button state is polled, which also catches a drop outside the window
        if (StripWindow.IsNative && !StripWindow.LeftButtonDown()) EndHeroDrag(cur);
    }
    void EndHeroDrag(Vector2 p) {
        if (!_dragArm) return;
        // Both flags are cleared before routing, so a second end call (event plus poll) returns at
        // the guard.
        bool dragged = _dragging;
        _dragArm = _dragging = false;
        if (dragged) Squash(_me);
        if (!dragged) {
            // a tap, not a drag: a heart floats up and the hero cheers
            _hearts.Add((new Vector2(p.x, p.y - 30f * _ui), Time.time));
            Send(Cmd.Cheer());
            return;
        }
        if (InForest) { ForestDrop(p); return; }
        // k is pixels per plot unit and x the drop in plot units, clamped to 1..99: with a 1000 px
        // screen and a PlotW of 100, a drop at 500 px gives x = 50.
        float k = Screen.width / PlotW;
        float x = Mathf.Clamp(p.x / k, 1f, 99f);
        var myHome = _view != null && _view.home;
        foreach (var (r, buildingId) in _buildingRects) {
            if (!r.Contains(p)) continue;
            var building = FindBuilding(buildingId);
            // Dropping on a finished home building opens the house and returns, so no HeroDrop is
            // sent.
            if (building != null && !building.site && (Def(building.kind)?.home ?? false) && _view != null) { OpenHouse(_view.plot); return; }
        }
        // On your own plot the first chest whose centre is within its width of the drop is opened;
        // the drop still continues.
        foreach (var (r, chestId) in _chestRects) if (myHome && Mathf.Abs(r.center.x - p.x) < r.width) { Send(Cmd.OpenChest(chestId)); break; }
        if (myHome && _view?.@event is { ekind: "stray" } ev) {
            // A stray within 40*_ui pixels of the drop is taken; the hero is still dropped.
            if (Mathf.Abs(_strayX * k - p.x) < 40f * _ui) Send(Cmd.EventTake(ev.eid));
        }
        // The shown position and trail jump to the drop at once, and _dropX holds that target for
        // 1.5 s.
        _shownX[_me] = x; TrailReset(_me, x);
        _dropX = x; _dropUntil = Time.time + 1.5f;
        Send(Cmd.HeroDrop(x));
    }
    // Pixel plates: stepped rectangles with crisp pixel-font text; text the pixel font can't draw falls back to a pill.
    int PlateP { get { return HeroPx(_px); } }
    float PlateH { get { return 12 * PlateP; } }
    /// <summary>
    /// Pixel-font width plus 6 font pixels of padding (3 per side) times PlateP; otherwise the
    /// rich-text width plus 12*_ui, matching the pill fallback.
    /// </summary>
    float PlateW(string text, GUIStyle fallback) { return PixelFont.CanDraw(text) ? (PixelFont.Width(text) + 6) * PlateP : RichWidth(text, fallback) + 12f * _ui; }
    /// <summary>Draws a plate centred on cx with its top edge at y; returns the plate rect for hit tests. bubble adds the little tail pointing down at the speaker.</summary>
    Rect Plate(string text, float cx, float y, bool bubble, Color bg, GUIStyle fallback, TextAnchor anchor = TextAnchor.UpperCenter) {
        if (!PixelFont.CanDraw(text)) return Pill(text, cx, y, bg, fallback, anchor);
        int p = PlateP;
        float w = (PixelFont.Width(text) + 6) * p, h = PlateH;
        // UpperLeft treats cx as the left edge, UpperRight as the right edge, anything else
        // centres on it.
        float x = anchor == TextAnchor.UpperLeft ? cx : anchor == TextAnchor.UpperRight ? cx - w : cx - w / 2f;
        // Keeps a 2*_ui margin from both screen edges; the Max pins a plate wider than the screen
        // to the left margin. Rounding keeps the pixel art on whole pixels.
        x = Mathf.Round(Mathf.Clamp(x, 2f * _ui, Mathf.Max(2f * _ui, Screen.width - w - 2f * _ui)));
        y = Mathf.Round(y);
        var r = new Rect(x, y, w, h);
        if (Event.current.type != EventType.Repaint) return r; // outside repaint only the rect is needed
        Color edge = Alpha(PlateEdge), fill = Alpha(bg);
        // The two crossed edge rects form a rectangle with one-pixel corners cut off, and the fill
        // inset by p leaves a one-pixel border.
        Box(new Rect(x + p, y, w - 2f * p, h), edge);
        Box(new Rect(x, y + p, w, h - 2f * p), edge);
        Box(new Rect(x + p, y + p, w - 2f * p, h - 2f * p), fill);
        if (bubble) {
            // The tail tip follows cx, kept 3 pixels inside the plate ends and snapped to
            // multiples of p; the rows below step down from 4 to 2 to 1 pixels wide, edge with
            // fill inside.
            float tip = Mathf.Round(Mathf.Clamp(cx, x + 3f * p, x + w - 3f * p) / p) * p;
            Box(new Rect(tip - 2f * p, y + h - p, 4f * p, p), edge);
            Box(new Rect(tip - p, y + h - p, 2f * p, p), fill);
            Box(new Rect(tip - p, y + h, 2f * p, p), edge);
            Box(new Rect(tip - p, y + h, p, p), fill);
            Box(new Rect(tip - p, y + h + p, p, p), edge);
        }
        var tex = PixelFont.Texture(text);
        var saved = GUI.color;
        // Bubbles and hovered plates get dark ink, others light; the alpha comes from the current
        // GUI.color.
        Color ink = bubble || bg == PlateHover ? PlateEdge : PlateLight;
        GUI.color = new Color(ink.r, ink.g, ink.b, saved.a);
        // The text texture is scaled p screen pixels per texel and inset 3 pixels from the left, 2
        // from the top.
        GUI.DrawTexture(new Rect(x + 3f * p, y + p * 2f, tex.width * p, tex.height * p), tex);
        GUI.color = saved;
        return r;
    }
    /// <summary>A clickable plate: its rect is registered for hit tests during repaint.</summary>
    Rect PlateButton(string text, float x, float y, Color bg, Action act, TextAnchor anchor) {
        var r = Plate(text, x, y, false, bg, _small, anchor);
        // The rect and action are registered only during Repaint, so each frame adds the button
        // once.
        if (Event.current.type == EventType.Repaint) _buttons.Add((r, act));
        return r;
    }
    /// <summary>
    /// Scales a colour's alpha by the shared s_alpha.
    /// </summary>
    static Color Alpha(Color c) { return new Color(c.r, c.g, c.b, c.a * s_alpha); }
    static void Box(Rect r, Color c) { GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, c, 0f, 0f); }
    static bool IsGesture(string act) {
        return act == "five" || act == "hug" || act == "sit" || act == "dance" || act == "photo";
    }
    /// <summary>The nearest other resting hero doing the same gesture, if close enough to join in.</summary>
    HeroView GesturePartner(HeroView h) {
        HeroView best = null;
        foreach (var o in _view?.heroes ?? Array.Empty<HeroView>()) {
            if (o.id == h.id || o.anim != "rest" || o.act != h.act) continue;
            if (best == null || Mathf.Abs(ShownUnits(o) - ShownUnits(h)) < Mathf.Abs(ShownUnits(best) - ShownUnits(h))) best = o;
        }
        // Among resting heroes with the same act, the nearest by shown position wins; a partner 4
        // units or more away is rejected, and the negated test also rejects a NaN distance.
        if (best == null || !(Mathf.Abs(ShownUnits(best) - ShownUnits(h)) < 4f)) return null;
        return best;
    }
    bool MyHeroHere() {
        // True only when your hero is in the view and not asleep.
        foreach (var h in _view?.heroes ?? Array.Empty<HeroView>()) if (h.id == _me) return h.anim != "sleep";
        return false;
    }
    void GestureButtons(HeroView h) {
        if (!MyHeroHere() || h.anim == "sleep" || Away) return; // only next to your own awake hero
        // The id is copied so each button's lambda targets this hero.
        var id = h.id;
        GUILayout.Label(L("Вместе:"), _small);
        var gestures = new List<(string, GUIStyle, Action)> {
            (L("Дай пять"), _btn, () => Send(Cmd.Gesture(id, "five"))),
            (L("Обнять"), _btn, () => Send(Cmd.Gesture(id, "hug"))),
            (L("Сесть рядом"), _btn, () => Send(Cmd.Gesture(id, "sit"))),
            (L("Потанцевать"), _btn, () => Send(Cmd.Gesture(id, "dance"))),
            (L("Сфотографироваться"), _btnPrimary, () => Send(Cmd.Gesture(id, "photo"))),
        };
        Flow(gestures, _popRect.width - U(40f));
    }
    static float Ease(float u) { // ease-in-out so the reach accelerates away and comes to settle in
        if (u <= 0f) return 0f;
        if (u >= 1f) return 1f;
        // Smoothstep 3u²−2u³: u = 0.25 gives 0.156, u = 0.5 gives 0.5, with zero slope at both
        // ends.
        return u * u * (3f - 2f * u);
    }
    float TowardMate(float x, HeroView mate, float wantFig, int fp, float amt) {
        if (mate == null || amt <= 0f) return 0f;
        float mx = ShownUnits(mate) * PxPerUnit, gap = Mathf.Abs(mx - x);
        // Example: a gap of 100 px, wantFig 12 and fp 2 give (100−24)/2 = 38, under the 45 px cap,
        // times amt. A gap smaller than the wanted spacing gives a negative value, moving the hero
        // away.
        return Mathf.Sign(mx - x) * Mathf.Clamp((gap - wantFig * fp) / 2f, -gap * 0.45f, gap * 0.45f) * amt; // half the gap, 45 percent at most
    }
    Rect DrawGesture(HeroView h, HeroLook lk, float x, float gy, int fp) {
        bool facing = h.dir < 0f, blink = Blink(h.id);
        var mate = GesturePartner(h);
        float start = -1f;
        if (mate != null) {
            // The key orders the two ids so both heroes read one start time; after 40 s it resets,
            // which also fires OnGestureStart again.
            var key = (Mathf.Min(h.id, mate.id), Mathf.Max(h.id, mate.id), h.act);
            if (!_gestureStart.TryGetValue(key, out start) || Time.time - start > 40f) { _gestureStart[key] = start = Time.time; OnGestureStart(h, mate); }
        }
        // e is seconds since the pair's start, zero without a partner; ph offsets each hero's
        // clock by 0.37 s per id so loops don't sync.
        float e = start < 0f ? 0f : Time.time - start, ph = Time.time + h.id * 0.37f;
        bool lead = mate == null || h.id < mate.id; // one side owns the flourish, the other does the mirrored half
        // Effects anchor midway between the pair, 30 fp above the ground.
        var heart = mate == null ? new Vector2(x, gy - 30 * fp) : new Vector2((x + ShownUnits(mate) * PxPerUnit) / 2f, gy - 30 * fp);
        switch (h.act) {
            case "five": {
                    // wind up, lean in for the slap, hold, then ease back while the hand bounces up again and again
                    float bodyA = e < 0.3f ? 0f : e < 0.48f ? Ease((e - 0.3f) / 0.18f) : e < 1f ? 1f : 1f - Ease((e - 1f) / 0.35f); // 1 = full lean-in
                    // The lean targets a 12-fp spacing from the mate, scaled by bodyA.
                    float ry = TowardMate(x, mate, 12f, fp, bodyA);
                    var arm = HeroArt.Arm.Five; float rgy = gy;
                    // The wind-up arm shows for the first 0.3 s and dips one fp after 0.1 s. After
                    // 1 s, t loops 0..2 every half second: the first half raises the hand and
                    // bounces it up to 3 fp, the second rests it.
                    if (e < 0.3f) { arm = HeroArt.Arm.Windup; if (e > 0.1f) rgy += fp; }
                    else if (e >= 1f) { float t = Mathf.Repeat((e - 1f) * 4f, 2f); arm = t < 1f ? HeroArt.Arm.Five : HeroArt.Arm.Rest; if (t < 1f) rgy -= Mathf.Sin(t * Mathf.PI) * 3f * fp; }
                    return DrawHeroBody(lk, x + ry, rgy, fp, facing, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Stand, arm)); }
            case "hug": {
                    // step toward each other, embrace and rock gently; eyes close once settled
                    float mine = Ease(e / 0.45f), myStep = TowardMate(x, mate, 8f, fp, mine);
                    var arm = e < 0.2f ? HeroArt.Arm.Rest : HeroArt.Arm.Embrace;
                    float rocking = e > 0.45f ? Mathf.Sin(Time.time * 2.2f) * fp * 1.2f : 0f;
                    bool both = e > 0.6f;
                    // Only the leading hero spawns hearts, so the pair makes one; the Repeat check
                    // is true on about one frame per 0.6 s wrap.
                    if (lead && e > 0.5f && Event.current.type == EventType.Repaint && Mathf.Repeat(Time.time, 0.6f) < Time.deltaTime) _hearts.Add((new Vector2(heart.x + rocking, heart.y + 4 * fp), Time.time));
                    return DrawHeroBody(lk, x + myStep + rocking, gy, fp, facing, 0, both || blink, 0, HeroArt.Pose(HeroArt.Legs.Stand, arm)); }
            case "sit": {
                    // The lean lasts 1 s of every 5, phased per hero.
                    bool leaning = Mathf.Repeat(ph, 5f) < 1f; // now and then turn to the neighbour, then settle back
                    var arm = leaning ? HeroArt.Arm.Five : HeroArt.Arm.Rest;
                    if (lead && Event.current.type == EventType.Repaint && Mathf.Repeat(Time.time, 4f) < Time.deltaTime) _hearts.Add((new Vector2(heart.x, gy - 22 * fp), Time.time));
                    return DrawHeroBody(lk, x, gy, fp, facing, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit, arm)); }
            case "dance": {
                    // tt counts 0.4 s beats; beatF is the fraction through the beat and beatI the
                    // beat 0..7.
                    const int beats = 8; float tt = Time.time / 0.4f, beatF = tt - Mathf.Floor(tt); int beatI = Mathf.FloorToInt(tt) % beats; // 8 beats of 0.4 s
                    var arms = DanceArms[beatI]; bool cross = beatI % 2 == 0;
                    // Even beats hop; beats 4, 5 and the second half of 6 face the other way.
                    bool turn = beatI == 4 || beatI == 5 || (beatI == 6 && beatF > 0.5f);
                    float hop = cross ? Mathf.Sin(beatF * Mathf.PI) * 3f * fp : 0f, sway = Mathf.Sin(tt * Mathf.PI) * fp;
                    // The note rises 14 fp and fades out every 1.25 s, wobbling sideways.
                    if (lead && Event.current.type == EventType.Repaint) { float a = Mathf.Repeat(Time.time * 0.8f, 1f); var saved = GUI.color; GUI.color = new Color(1f, 1f, 1f, 1f - a); GUI.Label(new Rect(heart.x - 10f * _ui + Mathf.Sin(a * 6f) * 6f * fp, heart.y - 6 * fp - a * 14f * fp, 20f * _ui, 20f * _ui), "♪", _label); GUI.color = saved; }
                    return DrawHeroBody(lk, x + sway, hop > 0f ? gy - hop : gy, fp, turn ? !facing : facing, DanceLegs[beatI], blink, 0, HeroArt.Pose(HeroArt.Legs.Stand, arms)); }
            case "photo": {
                    if (mate == null) return DrawHeroBody(lk, x, gy, fp, facing, 0, blink, 0, 0);
                    // Eyes are kept open from 1.2 to 1.8 s so the flash catches them open.
                    var rect = DrawHeroBody(lk, x, gy, fp, false, 0, !(e > 1.2f && e < 1.8f) && blink, 0, -1); // eyes open for the shot
                    if (lead && Event.current.type == EventType.Repaint) {
                        // A full-screen flash from 1.5 to 1.9 s fades from 0.75 alpha to zero.
                        if (e > 1.5f && e < 1.9f) GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(1f, 1f, 1f, 0.75f * (1f - (e - 1.5f) / 0.4f)), 0f, 0f);
                        // The caption shows 1.5–2.6 s; before that a countdown, CeilToInt(1.5 −
                        // e): e = 0.2 shows 2, e = 0.7 shows 1.
                        if (e > 1.5f && e < 2.6f) Pill(L("щёлк!"), heart.x, heart.y - 12 * fp, new Color32(20, 24, 30, 210), _small, TextAnchor.UpperCenter);
                        else if (e < 1.5f) Pill(Mathf.CeilToInt(1.5f - e).ToString(), heart.x, heart.y - 12 * fp, new Color32(20, 24, 30, 210), _small, TextAnchor.UpperCenter);
                    }
                    return rect; }
            default:
                return DrawHeroBody(lk, x, gy, fp, facing, 0, blink, 0, 0);
        }
    }
    // runs once when a pair starts a gesture: a high five clinks, a photo that includes you becomes a moment
    void OnGestureStart(HeroView a, HeroView b) {
        // Records the high-five pair with its time and plays the clink at 0.4 volume.
        if (a.act == "five") { _highFives.Add((a.id, b.id, Time.time)); Sfx.Play("clink", 0.4f); }
        // The moment id adds the partner id and current ticks to stay distinct; it is centred
        // between the pair with the gap as its width.
        if (a.act == "photo" && (a.id == _me || b.id == _me))
            Moment("photo:" + (a.id == _me ? b : a).id + ":" + DateTime.Now.Ticks, L("Фото с {0}", (a.id == _me ? b : a).name),
                (ShownUnits(a) + ShownUnits(b)) / 2f * PxPerUnit, 2f, Mathf.Abs(ShownUnits(a) - ShownUnits(b)) * PxPerUnit);
    }
}
}
