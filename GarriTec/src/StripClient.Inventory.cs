using UnityEngine;
using GarriTec.Net;
using System;
using System.Linq;
using System.Collections.Generic;

namespace GarriTec {
  public partial class StripClient : MonoBehaviour {
    // An item's mark: a spark tinted with a hue taken from the item's name, built once and cached.
    static (string[] rows, Dictionary<char, string> key) LootIcon(string item) {
      if (LootIcons.TryGetValue(item, out var cached)) return cached;
      // The hash may overflow; C# integer arithmetic is unchecked by default, so it wraps instead
      // of throwing. The same name always gives the same hue between runs.
      int hash = 0; foreach (var ch in item) hash = hash * 31 + ch; // a stable hue per thing
      // Masking off the sign bit keeps the modulo in 0..359 even after the hash wrapped negative.
      // That value is then scaled to a 0..1 hue.
      var c = Color.HSVToRGB(((hash & 0x7fffffff) % 360) / 360f, 0.55f, 0.95f);
      var key = new Dictionary<char, string> { {'w', "#" + ColorUtility.ToHtmlStringRGB(c)}, {'W', "#ffffff"} };
      return LootIcons[item] = (SparkRows, key);
    }
    // Your pack as a pill on the HUD: key items and anything at the cap show
    // their icon and count (orange once full), the rest fold into a "+N" tail.
    // Counts leave out what is still flying in.
    Rect DrawInvBar(float cx, float y, string prefix) {
      var items = new List<(string item, string count, bool full)>();
      int more = 0;
      foreach (var it in ItemOrder) {
        long n = Have(it);
        // Wood and stone always get a slot, even at zero or below; every other item shows only
        // while held.
        if (n <= 0 && it != "wood" && it != "stone") continue;
        bool full = _cap > 0 && n >= _cap;
        // Below the cap, only key items get an icon. Everything else only adds to the "+N" tail
        // count.
        if (!full && Array.IndexOf(KeyItems, it) < 0) { more++; continue; }
        // In-flight amounts are held back so the number ticks up when a flyer lands. Clamping at
        // zero covers more in flight than held.
        long avail = Math.Max(0, n - InFlight(it));
        items.Add((it, avail.ToString(), full));
      }
      var nums = S("hud-num", () => new GUIStyle(_small) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft });
      var numsFull = S("hud-num-full", () => new GUIStyle(nums) { normal = { textColor = new Color32(255, 170, 70, 255) } });
      int sc = Mathf.Max(2, Mathf.RoundToInt(2.4f * _ui));
      float rowH = nums.CalcSize(new GUIContent("0")).y + 4 * _ui, gap = 9 * _ui, dot = 3 * _ui, pad = 7 * _ui;
      string suffix = more > 0 ? L("+{0} ещё", more) : null;
      float w = 2 * pad;
      if (prefix != null) w += TextW(prefix) + gap;
      foreach (var it in items) w += PixelArt.Get(LootIcon(it.item).rows, LootIcon(it.item).key).width * sc + dot + nums.CalcSize(new GUIContent(it.count)).x + gap;
      if (suffix != null) w += TextW(suffix);
      else w -= gap;
      // This keeps the bar 2*_ui from both screen edges. The Max stops the upper bound falling
      // below the lower one when the bar is wider than the screen, which would make Clamp
      // misbehave.
      float bx = Mathf.Clamp(cx - w / 2f, 2 * _ui, Mathf.Max(2 * _ui, Screen.width - w - 2 * _ui));
      var rect = new Rect(bx, y, w, rowH);
      if (Event.current.type == EventType.Repaint)
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color32(20, 24, 30, (byte)(150 * s_alpha)), 0, 6 * _ui);
      var svc = GUI.color; GUI.color = new Color(1, 1, 1, svc.a);
      float x = bx + pad;
      if (prefix != null) { GUI.Label(new Rect(x, y, TextW(prefix) + 2, rowH), prefix, nums); x += TextW(prefix) + gap; }
      // This is rebuilt on every pass, so flyers aim only at icons currently shown. Hidden items
      // fall back to the bar's right end.
      _hudItemX.Clear();
      foreach (var it in items) {
        var icon = LootIcon(it.item);
        var tex = PixelArt.Get(icon.rows, icon.key);
        float spw = tex.width * sc;
        float spcx = x + spw / 2f;
        // A half-sine hop lasting 0.25s after a landing: 0 at the start, a peak of 3*_ui at
        // 0.125s, then 0 again.
        float lift = _hudPop.TryGetValue(it.item, out var pt) && Time.time - pt < 0.25f ? Mathf.Sin((Time.time - pt) / 0.25f * Mathf.PI) * 3 * _ui : 0;
        DrawSprite(tex, spcx, y + rowH / 2f + tex.height * sc / 2f - lift, sc);
        _hudItemX[it.item] = spcx;
        float nw = nums.CalcSize(new GUIContent(it.count)).x;
        GUI.Label(new Rect(x + spw + dot, y, nw + 2, rowH), it.count, it.full ? numsFull : nums);
        x += spw + dot + nw + gap;
      }
      if (suffix != null) GUI.Label(new Rect(x, y, TextW(suffix) + 2, rowH), suffix, nums);
      GUI.color = svc;
      _hudRect = new Rect(bx, y, w, rowH);
      return _hudRect;
    }
    // The detail card floats above the bar: every held item with its icon,
    // name and count, in up to four columns, and the storage cap beneath.
    void DrawInvTip(Rect anchor) {
      var items = new List<(Texture2D icon, string name, string count, bool full)>();
      foreach (var it in ItemOrder) {
        long n = Have(it);
        if (n <= 0 && it != "wood" && it != "stone") continue;
        var icon = LootIcon(it);
        items.Add((PixelArt.Get(icon.rows, icon.key), ItemName(it), Math.Max(0, n - InFlight(it)).ToString(), _cap > 0 && n >= _cap));
      }
      if (items.Count == 0) return;
      var nm = S("tip-name", () => new GUIStyle(_small) { alignment = TextAnchor.MiddleLeft, normal = { textColor = new Color32(200, 205, 214, 255) } });
      var nums = S("tip-num", () => new GUIStyle(_small) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight });
      var numsFull = S("tip-num-full", () => new GUIStyle(nums) { normal = { textColor = new Color32(255, 170, 70, 255) } });
      int sc = Mathf.Max(2, Mathf.RoundToInt(2.4f * _ui));
      // Ceiling division: 6 items give colN 4 and rowsN 2; 3 items give one row of 3.
      int colN = Mathf.Min(4, items.Count), rowsN = (items.Count + colN - 1) / colN; // four wide, then it grows down
      float rowH = Mathf.Max(nums.CalcSize(new GUIContent("0")).y, 8 * sc) + 4 * _ui;
      float pad = 10 * _ui, gap = 5 * _ui, colGap = 16 * _ui, nameGap = 8 * _ui;
      var colW = new float[colN];
      float maxIcon = 0;
      foreach (var it in items) maxIcon = Mathf.Max(maxIcon, it.icon.width * sc);
      // Items fill columns round-robin, so each column is as wide as its widest entry.
      for (int i = 0; i < items.Count; i++) { var it = items[i]; float cw = maxIcon + gap + nm.CalcSize(new GUIContent(it.name)).x + nameGap + nums.CalcSize(new GUIContent(it.count)).x; colW[i % colN] = Mathf.Max(colW[i % colN], cw); }
      string note = _cap > 0 ? L("склад {0}", _cap) : null;
      float noteH = note != null ? rowH : 0, w = 2 * pad + (colN - 1) * colGap; foreach (var cw in colW) w += cw;
      float tipH = 2 * pad + rowsN * rowH + noteH;
      float tx = Mathf.Clamp(anchor.center.x - w / 2f, 2 * _ui, Mathf.Max(2 * _ui, Screen.width - w - 2 * _ui));
      var r = new Rect(tx, anchor.y - 6 * _ui - tipH, w, tipH);
      // Sizes and position are worked out on every event, but drawing happens only on Repaint.
      if (Event.current.type != EventType.Repaint) return;
      GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color32(20, 24, 30, 240), 0, 8 * _ui);
      float ry = r.y + pad;
      for (int i = 0; i < items.Count; i++) {
        var it = items[i];
        int col = i % colN, row = i / colN;
        float x = r.x + pad; for (int q = 0; q < col; q++) x += colW[q] + colGap;
        float y = ry + row * rowH;
        DrawSprite(it.icon, x + maxIcon / 2f, y + rowH / 2f + it.icon.height * sc / 2f, sc);
        GUI.Label(new Rect(x + maxIcon + gap, y, colW[col], rowH), it.name, nm);
        // The count shares the full column rect with right alignment, so it sits flush to the
        // column's right edge.
        GUI.Label(new Rect(x, y, colW[col], rowH), it.count, it.full ? numsFull : nums);
      }
      if (note != null) GUI.Label(new Rect(r.x + pad, ry + rowsN * rowH, w - 2 * pad, noteH), note, _muted);
    }
    float TextW(string s) => SplitEmoji(s) == null ? _small.CalcSize(new GUIContent(s)).x : RichWidth(s, _small);
    void DrawFlyers() {
      if (Event.current.type != EventType.Repaint) return;
      float now = Time.time;
      int sc = Mathf.Max(1, Mathf.RoundToInt(HeroPx(_px) * 1.3f));
      // The loop runs backwards so RemoveAt doesn't skip the next flyer.
      for (int i = _flyers.Count - 1; i >= 0; i--) {
        var f = _flyers[i];
        float u = (now - f.start) / f.dur;
        if (u < 0) continue; // not started yet
        // The target is the item's icon, else the bar's right end, else the launch point when no
        // bar was drawn.
        Vector2 end = _hudItemX.TryGetValue(f.item, out var ex) ? new Vector2(ex, _hudRect.center.y) : _hudRect.width > 0 ? new Vector2(_hudRect.xMax - 20f * _ui, _hudRect.center.y) : f.from;
        // With no bar drawn, flyers land at once. This still releases their in-flight counts, so
        // the bar's numbers don't stay short.
        if (u >= 1 || _hudRect.width <= 0) {
          _flyers.RemoveAt(i);
          // The clamp keeps the count from going negative if amounts were already released.
          _inFlight[f.item] = Math.Max(0, InFlight(f.item) - f.n);
          _gains.Add(("+" + f.n, end, now));
          _hudPop[f.item] = now; // the item's own HUD mark jumps on landing
          Specks(end, 3, "#ffe27a", 40f * _ui, 0.35f, 0.9f * sc);
        } else {
          // At u=0.5, smoothstep gives 0.5 and u² gives 0.25, so t=0.375: slower at launch, faster
          // near the end.
          float t = u * u * (3 - 2 * u); t = Mathf.Lerp(t, u * u, 0.5f); // smoothstep, nudged to an ease-in arc
          var ctrl = new Vector2(Mathf.Lerp(f.from.x, end.x, 0.3f) + f.bend * 60 * _ui, Mathf.Min(f.from.y, end.y) - 16 * _ui);
          var pos = (1 - t) * (1 - t) * f.from + 2 * (1 - t) * t * ctrl + t * t * end; // quadratic bezier
          float hop = u < 0.15f ? Mathf.Sin(u / 0.15f * Mathf.PI) * 6 * _ui : 0; // a small hop at launch
          var icon = LootIcon(f.item);
          var tex = PixelArt.Get(icon.rows, icon.key);
          // The scale shrinks from 1 at launch to 0.75 on arrival and never drops below 1.
          int fsc = Mathf.Max(1, Mathf.RoundToInt(sc * Mathf.Lerp(1f, 0.75f, u))); // a touch smaller as it travels
          DrawSprite(tex, pos.x, pos.y - hop + tex.height * fsc / 2f, fsc, f.bend < 0);
        }
      }
      for (int i = _gains.Count - 1; i >= 0; i--) {
        var (text, at, born) = _gains[i];
        float u = now - born;
        // Each badge lives one second; its alpha 1-u² fades slowly at first, then quickly.
        if (u > 1f) { _gains.RemoveAt(i); continue; }
        var oc = GUI.color; GUI.color = new Color(1, 1, 1, oc.a * (1 - u * u));
        Pill(text, at.x, at.y + 10 * _ui + u * 10 * _ui, new Color32(46, 125, 79, 220), _small, TextAnchor.UpperCenter);
        GUI.color = oc;
      }
    }
    void CheckBuilt(ServerMsg old, ServerMsg m) {
      // Only snapshots of the same plot are compared. A plot change would otherwise read as every
      // site finishing.
      if (old?.buildings == null || m.buildings == null || old.plot != m.plot) return;
      foreach (var b in old.buildings) {
        if (!b.site || !b.started || b.progress < 0.8f) continue; // an empty shell's scaffold vanishing isn't a build
        bool gone = !Array.Exists(m.buildings, s => s.id == b.id);
        // A finished building of the same kind appeared that wasn't already a finished building
        // under that id in the old snapshot.
        bool born = Array.Exists(m.buildings, s => !s.site && s.kind == b.kind && !Array.Exists(old.buildings, o => !o.site && o.id == s.id && o.kind == s.kind));
        if (!gone || !born) continue;
        _built.Add((b.slot, Mathf.Max(1, b.width), Time.time));
        HighFiveBuilders(old, b.id);
        // Slot units are turned into screen pixels: SlotW gives plot units, and Screen.width/PlotW
        // gives pixels.
        if (m.home) Moment("built:" + b.kind, L("Построили: {0}", Def(b.kind)?.name ?? b.kind), (b.slot + Mathf.Max(1, b.width) / 2f) * SlotW * (Screen.width / PlotW), 1f, Mathf.Max(1, b.width) * SlotW * (Screen.width / PlotW));
        if (m.home) _celebrateUntil = Time.time + 2.5f; // you laid this one
        if (m.home) Sfx.Play("floor", .6f); // you see it, you hear it
      }
    }
    // "Готово!" + a few waves of confetti over freshly-finished buildings.
    void DrawCelebrations(float k, float gy, int px) {
      if (_built.Count == 0) return;
      if (Event.current.type != EventType.Repaint) return;
      int sc = HeroPx(px);
      string[] colors = { "#e0433a", "#f2d04b", "#3aa0e0", "#6cc070", "#e86aa0", "#ffffff" };
      for (int i = _built.Count - 1; i >= 0; i--) {
        var (slot, w, t0) = _built[i];
        float u = Time.time - t0;
        if (u > 3f) { _built.RemoveAt(i); continue; }
        var cx = new Vector2((slot + w / 2f) * SlotW * k, gy - 28 * sc); // over the roof
        // Each wave fires on exactly one frame: the one where u crosses the wave time. For
        // example, the 0.4s burst happens only on the frame that passes 0.4.
        foreach (float wave in new[] { 0f, 0.4f, 0.9f }) if (u >= wave && u - Time.deltaTime < wave)
          foreach (var c in colors) Specks(cx + new Vector2(UnityEngine.Random.Range(-12f, 12f) * sc, 0), 4, c, 140 * _ui, 1.6f, 1.2f * sc, 110 * _ui);
        // Alpha is 1 until 2s, then falls to 0 at 3s, when the entry is removed.
        var oc = GUI.color; GUI.color = new Color(1, 1, 1, oc.a * Mathf.Clamp01(3 - u)); // the pill fades in its last second
        Pill(L("Готово!"), cx.x, cx.y - 18 * _ui - u * 6 * _ui, new Color32(46, 125, 79, 230), _label, TextAnchor.UpperCenter);
        GUI.color = oc;
      }
    }
    // A building site: stone piles up along the ground as work starts, past 30%
    // the real building rises out of it, the scaffold stands over it and a
    // progress bar runs under the roofline.
    Rect DrawSite(BuildingView b, float cx, float w, float gy, int px) {
      int sc = HeroPx(px);
      float frac = b.started ? Mathf.Clamp01(b.progress) : 0;
      float wP = w * 0.62f;
      if (frac > 0) { // the stone piled up so far
        // The pile reaches full width at 30% progress; at 15% it covers half of wP.
        float hill = wP * Mathf.Clamp01(frac / 0.3f);
        Fill(new Rect(cx - wP / 2, gy - 2 * sc, hill, 2 * sc), "#8a8f98");
        Fill(new Rect(cx - wP / 2, gy - 2 * sc, hill, sc), "#b0b6be");
      }
      // This maps progress 0.3..1 onto 0..1 for the rise; 65% gives 0.5.
      if (frac > 0.3f) DrawRising(b, cx, w, gy, px, (frac - 0.3f) / 0.7f);
      float scale = b.width <= 1 ? 1.3f : 1.8f;
      var rect = DrawSprite(Bld("scaffold", PixelArt.Scaffold, px, scale, null), cx, gy, sc);
      float pw = rect.width;
      float py = gy - 1.5f * px;
      Fill(new Rect(rect.x, py, pw, px), "#3a2a1a");
      if (frac > 0) Fill(new Rect(rect.x, py, pw * frac, px), "#f2d04b");
      return rect;
    }
    // The real building rises out of the ground as u goes from 0 to 1, clipped
    // at the rising line. Sprites don't share one pivot, so the building is
    // drawn twice: once in a layout pass to learn its top, then again clipped
    // to the part that has risen.
    void DrawRising(BuildingView b, float cx, float w, float gy, int px, float u) {
      if (Event.current.type != EventType.Repaint) return;
      // The event type must be put back, or everything drawn after this in the same Repaint would
      // skip drawing.
      var savedType = Event.current.type;
      Event.current.type = EventType.Layout;
      var full = DrawBuildingSprite(b, cx, w, gy, px); // Layout: learn its rect, draw nothing
      Event.current.type = savedType;
      // At u=0.5 with gy=400 and top 300, the clip line sits at 350, so the top half of the
      // building shows.
      float rise = Mathf.Round(gy - (gy - full.y) * Mathf.Clamp01(u)); // the ground line, rising from below
      var keep = GUI.color;
      // Both GUI.color and s_tint are saved and restored, so the grey tint doesn't leak onto later
      // sprites.
      var savedTint = s_tint;
      GUI.color = new Color(keep.r * 0.92f, keep.g * 0.9f, keep.b * 0.88f, keep.a); // half-built: a touch greyer than the real thing
      s_tint = new Color(s_tint.r * 0.92f, s_tint.g * 0.9f, s_tint.b * 0.88f, s_tint.a);
      GUI.BeginClip(new Rect(0, rise, Screen.width, Screen.height - rise));
      // Inside BeginClip the origin moves to the clip's top-left, so gy is shifted by rise to keep
      // the sprite on the same screen spot.
      DrawBuildingSprite(b, cx, w, gy - rise, px); // same draw, shifted into the clip's coordinates
      GUI.EndClip();
      GUI.color = keep;
      s_tint = savedTint;
    }
    static bool IsGhostKind(string k) => k == "ghost" || k == "ghost_blow" || k == "ghost_lady";
    /// <summary>
    /// This is true only when the snapshot lists a "ghost" thing carrying your own id; a null
    /// snapshot or list gives false.
    /// </summary>
    bool MeGhost(ServerMsg s) => s?.things != null && Array.Exists(s.things, t => t.k == "ghost" && t.id == _me);
  }
}
