/*
 * Draws a resting hero's activity scene, and reclothes heroes by their work tool or by night rest.
 * It derives day and night lighting from the local hour, and runs the look editor's easel,
 * wardrobe, face and hat rows. LocalHour feeds both DayTint and Sun. DayTint feeds Darkness, which
 * brightens Glow and switches on Lit windows. Shadow and Glow draw lazily built static textures,
 * scaled by s_alpha. The editor rows read and write the _draft look and persist changes through
 * SaveLook. OutfitTex briefly swaps an outfit into _draft to render a preview, then swaps it back.
 * HandleArtCatalog fills the colour, style and palette tables from a server message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Gesture acts and acts prefixed "f_" are delegated before the switch. The time base is
        /// offset by 0.7 s per hero id, so heroes with different ids run their animation cycles out
        /// of phase; id 3, for example, gets t = Time.time + 2.1. The result is the body rect from
        /// DrawHeroBody, or from the delegated drawer.
        /// </summary>
        Rect DrawRest(HeroView h, HeroLook lk, float x, float gy, int px, int fp)
        {
            if (IsGesture(h.act)) return DrawGesture(h, lk, x, gy, fp);
            if (h.act != null && h.act.StartsWith("f_")) return DrawForestPose(h, lk, x, gy, fp);
            // Any negative dir faces left, and zero or positive faces right. Props at x - dir * fp
            // sit one unit behind the facing side, and x + dir * n sits in front of it.
            float dir = h.dir < 0 ? -1f : 1f;
            bool left = dir < 0;
            bool blink = Blink(h.id);
            float t = Time.time + h.id * 0.7f;

            switch (h.act)
            {
                case "stump":
                    // For the first second of every 6-second cycle the hands go to the lap, and a
                    // blue drop is drawn below.
                    PropSprite(StumpArt, StumpPal, x - dir * fp, gy, fp);
                    Rect rStump = DrawHeroBody(lk, x, gy, fp, left, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit,
                        Mathf.Repeat(t, 6f) < 1f ? HeroArt.Arm.Lap : HeroArt.Arm.None, HeroArt.Prop.None));
                    // Within that one-second window the drop slides down 6 fp, from gy - 30 fp to
                    // gy - 24 fp.
                    if (Mathf.Repeat(t, 6f) < 1f)
                        Fill(new Rect(x + dir * 6f * fp, gy - 30 * fp + Mathf.Repeat(t, 1f) * 6f * fp, fp, fp * 2), "#8ac8f0");
                    return rStump;
                case "flask":
                    // The hands rest in the lap for 1.6 s of each 4 s cycle and hold the flask for
                    // the rest.
                    HeroArt.Arm fa = Mathf.Repeat(t, 4f) < 1.6f ? HeroArt.Arm.Lap : HeroArt.Arm.Hold;
                    return DrawHeroBody(lk, x, gy, fp, left, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Stand, fa, HeroArt.Prop.Flask));
                case "clouds":
                    PropSprite(LogArt, LogPal, x - dir * fp, gy, fp, left);
                    // The hero points for 1.2 s out of every 5 s.
                    HeroArt.Arm ca = Mathf.Repeat(t, 5f) < 1.2f ? HeroArt.Arm.Point : HeroArt.Arm.None;
                    Rect rCloud = DrawHeroBody(lk, x, gy, fp, left, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit, ca, HeroArt.Prop.None));
                    // DrawTexture only paints during Repaint, so layout and input events skip the
                    // clouds.
                    if (Event.current.type == EventType.Repaint)
                        for (int k = 0; k < 2; k++)
                        {
                            // Each cloud sweeps from -20 to +20 fp around the hero at 3 units per
                            // second, then wraps. The second cloud is offset by half the 40-unit
                            // cycle and sits 6 fp higher; at t = 0 cloud 1 is centred (20 - 20 =
                            // 0).
                            float cx = x + (Mathf.Repeat(t * 3f + k * 20f, 40f) - 20f) * fp;
                            float cy2 = gy - (34 + k * 6) * fp;
                            // Each cloud is a 10×4 base and a 5×4 puff on top, drawn with corner
                            // radius 2 fp at 80 % white.
                            GUI.DrawTexture(new Rect(cx - 5 * fp, cy2 - 2 * fp, 10 * fp, 4 * fp),
                                Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1, 1, 1, 0.8f), 0, fp * 2f);
                            GUI.DrawTexture(new Rect(cx - 2 * fp, cy2 - 4 * fp, 5 * fp, 4 * fp),
                                Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(1, 1, 1, 0.8f), 0, fp * 2f);
                        }
                    return rCloud;
                case "paint":
                    // The easel stands 13 fp in front. The body is raised by one fp for the second
                    // half of every 1.2 s, because GUI y grows downward.
                    float bx = x + dir * 13f * fp;
                    PropSprite(EaselArt, EaselPal, bx, gy, fp, left);
                    return DrawHeroBody(lk, x, gy - (Mathf.Repeat(t, 1.2f) < 0.6f ? 0 : fp), fp, left, 0, blink, 0,
                        HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Hold, HeroArt.Prop.Brush));
                case "lute":
                    float lx = x + dir * 13f * fp;
                    Glow(lx, gy - 4 * fp, 14 * fp, new Color(1, 0.6f, 0.2f, 0.18f));
                    // FloorToInt(t * 6) % 2 alternates the two campfire frames six times per
                    // second.
                    PropSprite(CampfireArt[Mathf.FloorToInt(t * 6) % 2], CampfirePal, lx, gy, fp);
                    PropSprite(StumpArt, StumpPal, x - dir * fp, gy, fp);
                    Rect rLute = DrawHeroBody(lk, x, gy, fp, left, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.Hold, HeroArt.Prop.Lute));
                    // nt runs 0→1 roughly every 1.67 s, and the note rises 12 fp while its alpha
                    // falls from 1 to 0.
                    float nt = Mathf.Repeat(t * 0.6f, 1f);
                    if (Event.current.type == EventType.Repaint)
                    {
                        // GUI.color is saved and restored so the note's fade does not carry into
                        // later drawing.
                        Color gc0 = GUI.color;
                        GUI.color = new Color(1, 1, 1, 1 - nt);
                        GUI.Label(new Rect(x + dir * 6f * fp - 10 * _ui, gy - 34 * fp - nt * 12 * fp, 20f * _ui, 20f * _ui), "♪", _label);
                        GUI.color = gc0;
                    }
                    return rLute;
                case "read":
                    float lx2 = x - dir * 9f * fp;
                    Glow(lx2, gy - 3 * fp, 10 * fp, new Color(1, 0.85f, 0.4f, 0.2f));
                    PropSprite(LanternArt, LanternPal, lx2, gy, fp);
                    PropSprite(StumpArt, StumpPal, x - dir * fp, gy, fp);
                    return DrawHeroBody(lk, x, gy, fp, left, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.Hold, HeroArt.Prop.Book));
                case "grill":
                    // The grill sits 11 fp in front, smoke puffs rise from its top, and the body
                    // bobs one fp every 0.4 s.
                    float gx = x + dir * 11f * fp;
                    PropSprite(GrillArt, GrillPal, gx, gy, fp, left);
                    Puffs(gx, gy - 7 * fp, fp, h.id, 0.55f);
                    return DrawHeroBody(lk, x, gy - (Mathf.Repeat(t, 0.8f) < 0.4f ? 0 : fp), fp, left, 0, blink, 0,
                        HeroArt.Pose(HeroArt.Legs.Stand, HeroArt.Arm.Hold, HeroArt.Prop.Spatula));
                case "hammock":
                    // Horizontal sine sway is scaled by HammockSway(), and the body is lifted one
                    // fp onto the hammock.
                    float sway = Mathf.Sin(t * 1.5f) * fp * HammockSway();
                    return DrawHeroBody(lk, x + sway, gy - fp, fp, left, 0, blink, 0, HeroArt.Pose(HeroArt.Legs.Sit, HeroArt.Arm.None, HeroArt.Prop.None));
                default:
                    // Unknown or null acts draw the plain body with no pose.
                    return DrawHeroBody(lk, x, gy, fp, left, 0, blink);
            }
        }

        // рабочая одежда по инструменту: с киркой — серое и каска, на грядках и в цветах — соломенная шляпа;
        // ночью на отдыхе — тёплая куртка
        HeroLook Outfit(HeroView h, HeroLook lk)
        {
            // A null look passes through as null.
            if (lk == null) return null;
            string sh = lk.shirt, pa = lk.pants, ha = lk.hat;
            bool noHat = string.IsNullOrEmpty(ha);
            // With a pick, the shirt and pants turn grey and a helmet is added only if no hat is
            // worn. Beds and flowers add a straw hat only when hatless. Any other tool, or a
            // gardener already wearing a hat, gets the original object back unchanged.
            if (h.anim == "work")
            {
                var tool = WorkTool(h.task).tool;
                if (tool == HeroArt.Tool.Pick) { sh = "#5e544a"; pa = "#3a342e"; if (noHat) ha = "hat:helmet"; }
                else if ((tool == HeroArt.Tool.Beds || tool == HeroArt.Tool.Flowers) && noHat) ha = "hat:straw";
                else return lk;
            }
            else if ((h.anim == "rest" || h.anim == "idle") && IsNight()) sh = "#8a4038";
            else return lk;
            // A new HeroLook is built so lk itself is never modified. Any HeroLook field not
            // listed here ends up at its default value in the copy.
            return new HeroLook { hair = lk.hair, skin = lk.skin, shirt = sh, pants = pa, shoes = lk.shoes,
                hat = ha, emblem = lk.emblem, body = lk.body, hairstyle = lk.hairstyle,
                glasses = lk.glasses, top = lk.top, pattern = lk.pattern, bottom = lk.bottom,
                eyes = lk.eyes, blush = lk.blush, freckles = lk.freckles, lashes = lk.lashes,
                acc = lk.acc, acc_color = lk.acc_color };
        }

        float LocalHour()
        {
            var now = System.DateTime.Now;
            // A non-negative _hourOverride replaces the clock. Otherwise the hour is fractional;
            // 14:30:00 gives 14.5.
            return _hourOverride >= 0 ? _hourOverride : now.Hour + now.Minute / 60f + now.Second / 3600f;
        }

        // краски дня по местному часу: плавный переход между ключевыми часами
        Color DayTint()
        {
            // Repeat wraps override values past 24. The loop expects DayKeys in ascending t.
            float h = Mathf.Repeat(LocalHour(), 24f);
            // The loop finds the first key at or after h and smooth-steps from the previous key.
            // With keys at 6 and 8 and h = 7, the ratio 0.5 gives the midpoint colour. An h before
            // the first key clamps to that key's colour, and one past the last key returns
            // NightTint.
            for (int k = 1; k < DayKeys.Length; k++)
                if (h <= DayKeys[k].t)
                {
                    float u = Mathf.SmoothStep(0f, 1f, (h - DayKeys[k - 1].t) / (DayKeys[k].t - DayKeys[k - 1].t));
                    return Color.Lerp(DayKeys[k - 1].c, DayKeys[k].c, u);
                }
            return NightTint;
        }

        // насколько сейчас темно: 0 днём / 1 глубокой ночью
        float Darkness()
        {
            // Luminance uses weights 0.3, 0.55 and 0.15. Dividing by NightTint's shortfall maps
            // NightTint to 1 and white to 0. For example, a tint luminance of 0.65 with a night
            // luminance of 0.3 gives 0.35 / 0.7 = 0.5.
            float lum(Color c) => 0.3f * c.r + 0.55f * c.g + 0.15f * c.b;
            return Mathf.Clamp01((1f - lum(DayTint())) / (1f - lum(NightTint)));
        }

        // герои принимают оттенок мира не целиком
        static Color CharacterTint(Color world) { return Color.Lerp(Color.white, world, 0.6f); }

        // солнце по местному часу: сдвиг тени вбок, её вытянутость и плотность; ночью тень постоянная
        (float push, float longer, float regrow) Sun()
        {
            float h = LocalHour();
            // Before 6:00 or from 20:30 on, the shadow has no side push, its base length and alpha
            // 0.1.
            if (h <= 6f || h >= 20.5f) return (0f, 1f, 0.1f);
            // u spans the 14.5-hour day and arc peaks at 1 at 13:15. The push runs from +0.45 at
            // dawn to -0.45 at dusk, and the length stretches from 1 at midday to 2.4 at the day's
            // edges.
            float u = (h - 6f) / 14.5f, arc = Mathf.Sin(u * Mathf.PI);
            // Over the 0.8 h after sunrise and before sunset, the alpha ramps between the night
            // value 0.1 and 0.26, so it never jumps. At 6:24, for example, edge is 0.5 and alpha
            // is 0.18.
            float edge = Mathf.Clamp01(Mathf.Min(h - 6f, 20.5f - h) / 0.8f);
            return ((0.5f - u) * 0.9f, 1f + (1f - arc) * 1.4f, Mathf.Lerp(0.1f, 0.26f, edge));
        }

        static Texture2D ShadowTex()
        {
            // The texture is built once and cached in a static field for every later call.
            if (s_shadowTex != null) return s_shadowTex;
            var t = new Texture2D(24, 6, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            var px = new Color32[144];
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 24; x++)
                {
                    // The normalised ellipse over the 24×6 grid (144 pixels) is cut into hard
                    // alpha bands by r²: 0 outside, then 110, 190 and 255 at the core. Point
                    // filtering keeps the bands crisp.
                    float dx = (x + 0.5f - 12f) / 12f, dy = (y + 0.5f - 3f) / 3f, r = dx * dx + dy * dy;
                    byte a = r > 1f ? (byte)0 : r > 0.7f ? (byte)110 : r > 0.35f ? (byte)190 : (byte)255;
                    px[y * 24 + x] = new Color32(255, 255, 255, a);
                }
            t.SetPixels32(px); t.Apply();
            return s_shadowTex = t;
        }

        // мягкое световое пятно для огней и окон
        static Texture2D GlowTex()
        {
            if (s_glowTex != null) return s_glowTex;
            var t = new Texture2D(64, 64, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            var px = new Color32[64 * 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Alpha is (1 - distance)² from the centre, so the light fades softly toward
                    // the rim. Bilinear filtering smooths it further when stretched.
                    float dx = (x + 0.5f) / 64f * 2 - 1, dy = (y + 0.5f) / 64f * 2 - 1;
                    float f = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    px[y * 64 + x] = new Color32(255, 255, 255, (byte)((f * f) * 255));
                }
            t.SetPixels32(px); t.Apply();
            return s_glowTex = t;
        }

        // тень под героем: солнце сдвигает её вбок и вытягивает, поднятый над землёй герой отбрасывает тень бледнее и уже
        void Shadow(float cx, float gy, float width, float lift = 0f)
        {
            // Only Repaint draws, and a zero or negative width draws nothing.
            if (Event.current.type != EventType.Repaint || width <= 0) return;
            var (push, longer, jump) = Sun();
            // lift is clamped to 0..1, so a fully lifted hero scales the width, thickness, push
            // and alpha to 0.4.
            float v = 1f - Mathf.Clamp01(lift) * 0.6f;
            // The thickness is at least 2 px before scaling. With width 25 at midday the shadow is
            // 25 wide and Round(4) = 4 thick.
            float sw = width * longer * v, th = Mathf.Max(2f, Mathf.Round(width * 0.16f)) * v;
            float left = cx - sw / 2 + push * width * v;
            Color col = new Color(0.08f, 0.06f, 0.14f, jump * v * s_alpha);
            // The rect spans from a quarter thickness above gy to half a thickness below it.
            // Rounding snaps it to whole pixels.
            GUI.DrawTexture(new Rect(Mathf.Round(left), Mathf.Round(gy - th * 0.25f), Mathf.Round(sw), Mathf.Round(th * 0.75f)), ShadowTex(), ScaleMode.StretchToFill, true, 0, col, 0, 0);
        }

        // световое пятно: в темноте ярче
        void Glow(float cx, float cy, float r, Color c)
        {
            if (Event.current.type != EventType.Repaint) return;
            // Glow strength runs from 0.3 by day to 1 at full darkness, times s_alpha, with the
            // alpha boosted 2.2×. A night glow with alpha 0.18 draws at 0.396.
            float f = Mathf.Lerp(0.3f, 1f, Darkness()) * s_alpha;
            GUI.DrawTexture(new Rect(cx - r, cy - r, 2 * r, 2 * r), GlowTex(), ScaleMode.StretchToFill, true, 0,
                new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * f * 2.2f)), 0, 0);
        }

        // окно домика: с наступлением темноты в нём загорается тёплый свет
        Rect Lit(Rect r, int px, float fx, float fy)
        {
            float dark = Darkness();
            // Windows light only once Darkness passes 0.3. k then ramps to full over the next
            // 0.25.
            if (dark > 0.3f && Event.current.type == EventType.Repaint)
            {
                float win = px * 2.2f;
                float cx = r.x + r.width * fx, cy = r.y + r.height * fy;
                float k = Mathf.Clamp01((dark - 0.3f) / 0.25f);
                Glow(cx, cy, win * 4f, new Color(1f, 0.8f, 0.4f, 0.22f * k));
                // The window centre is recorded in _litWindows on every lit repaint.
                _litWindows.Add(new Vector2(cx, cy));
                // s_tint is swapped to white and restored afterwards, so only this fill escapes
                // the world tint.
                Color prev = s_tint; s_tint = Color.white; // окно светится само — без оттенка мира
                // Below full strength, the alpha is appended as two hex digits; k = 0.5 gives 127,
                // so the fill is "#ffd86b7f".
                Fill(new Rect(cx - win / 2, cy - win / 2, win, win), k >= 1 ? "#ffd86b" : "#ffd86b" + ((int)(k * 255)).ToString("x2"));
                s_tint = prev;
            }
            // The rect is returned unchanged, so the call can wrap a rect expression.
            return r;
        }

        static int[] NewBlank(int n)
        {
            // -1 marks an empty cell, matching the Clear button and the any-pixel test on the art
            // draft.
            var a = new int[n];
            for (int i = 0; i < n; i++) a[i] = -1;
            return a;
        }

        // вкладка мольберта: рисунок, название, отправка на мольберт
        void PaintingTab()
        {
            GUILayout.BeginHorizontal();
            CanvasEditor(_artPx, 16, 16, 10 * _ui);
            GUILayout.Space(12 * _ui);
            GUILayout.BeginVertical();
            GUILayout.Label(L("Картина 16×16 · левая кнопка — рисовать, правая — стирать"), _small);
            _brush = Swatches(_brush, 14 * _ui);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(L("Залить всё"), _btn, GUILayout.ExpandWidth(false)))
                for (int i = 0; i < _artPx.Length; i++) _artPx[i] = _brush;
            if (GUILayout.Button(L("Очистить"), _btn, GUILayout.ExpandWidth(false)))
                for (int i = 0; i < _artPx.Length; i++) _artPx[i] = -1;
            // Loading is offered only when the easel has a pixel string.
            if (_myLook?.easel != null && !string.IsNullOrEmpty(_myLook.easel.pixels) && GUILayout.Button(L("Взять с мольберта"), _btn, GUILayout.ExpandWidth(false)))
                LoadEasel();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Название"), _small, GUILayout.ExpandWidth(false));
            // A null title is shown as empty, and input is capped at 24 characters.
            _artTitle = GUILayout.TextField(_artTitle ?? "", 24, _field, GUILayout.Width(180 * _ui));
            bool any = Array.Exists(_artPx, v => v >= 0);
            // &= keeps an already disabled GUI disabled. Sending stays off while every cell is -1,
            // and the state is restored from _guiBase afterwards.
            GUI.enabled &= any;
            if (GUILayout.Button(L("На мольберт"), any ? _btnPrimary : _btn, GUILayout.ExpandWidth(false)))
                Send(Cmd.PaintArt(Pack(_artPx, 16, 16), _artTitle));
            GUI.enabled = _guiBase;
            GUILayout.EndHorizontal();
            GUILayout.Label(L("С мольберта печатаются все новые картины из ремесленной (профессия «художник»). Картина уходит к покупателю вместе с рисунком, а тебе — доля с каждой перепродажи."),
                S("muted-wrap", () => new GUIStyle(_muted) { wordWrap = true }));
            GUILayout.EndVertical();
            GUILayout.Space(8 * _ui);
            GUILayout.BeginVertical(GUILayout.Width(90 * _ui));
            GUILayout.Label(L("На мольберте"), _small);
            // The easel preview is a 72×72 (scaled by _ui) wooden frame with a canvas inset by 4
            // units. Each of its 16 cells is inner.width / 16 wide.
            var r = GUILayoutUtility.GetRect(16 * 4.5f * _ui, 16 * 4.5f * _ui, GUILayout.ExpandWidth(false));
            if (Event.current.type == EventType.Repaint)
            {
                GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, PixelArt.Hex("#8a5a2a"), 0, 0);
                var inner = new Rect(r.x + 4 * _ui, r.y + 4 * _ui, r.width - 8 * _ui, r.height - 8 * _ui);
                GUI.DrawTexture(inner, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, PixelArt.Hex("#f3efe2"), 0, 0);
                if (_myLook?.easel != null) DrawCanvas(_myLook.easel, inner.x, inner.y, inner.width / 16f);
            }
            // The title is shown in guillemets, or the localised "empty" text when missing.
            GUILayout.Label(string.IsNullOrEmpty(_myLook?.easel_title) ? L("пусто") : "«" + _myLook.easel_title + "»", _muted);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        // взять готовую картину с мольберта в черновик
        void LoadEasel()
        {
            var cv = _myLook.easel;
            for (int i = 0; i < _artPx.Length; i++)
            {
                // Each character of the pixel string is one digit into cv.colors. Cells past the
                // string's end read 0.
                int v = i < cv.pixels.Length ? HexDigit(cv.pixels[i]) : 0;
                // Index 0, or an index outside cv.colors, gives an empty cell. Any other colour
                // maps to its index in _colors, and IndexOf yields -1 when the palette lacks it.
                _artPx[i] = v > 0 && v < cv.colors.Length ? Array.IndexOf(_colors, cv.colors[v]) : -1;
            }
            _artTitle = _myLook.easel_title ?? "";
        }

        int ChoiceRow(string label, string[] names, int value)
        {
            // Chips accumulate width and wrap to a new row before exceeding 740 (scaled by _ui).
            float maxW = 740 * _ui, w = 0;
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, _small, GUILayout.Width(80 * _ui));
            for (int i = 0; i < names.Length; i++)
            {
                var chip = i == value ? _chipOn : _chip;
                float cw = chip.CalcSize(new GUIContent(L(names[i]))).x + chip.margin.horizontal;
                // w > 0 ensures the first chip on a row is always placed, even when wider than the
                // limit. Continuation rows are indented by the label width plus its margin, so
                // chips line up.
                if (w > 0 && w + cw > maxW) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); GUILayout.Space(80 * _ui + _small.margin.horizontal); w = 0; }
                w += cw;
                if (GUILayout.Button(L(names[i]), chip, GUILayout.ExpandWidth(false))) value = i;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // Returns the clicked index, or the incoming value when nothing was clicked.
            return value;
        }

        // наряд как он сложился в черновике
        OutfitData CurrentOutfit() => new OutfitData { shirt = _draft.shirt, pants = _draft.pants, shoes = _draft.shoes, top = _draft.top, pattern = _draft.pattern, bottom = _draft.bottom, hat = _draft.hat ?? "", acc = _draft.acc, acc_color = _draft.acc_color };

        // положить наряд в черновик
        static void PutOn(LookData d, OutfitData o) { d.shirt = o.shirt; d.pants = o.pants; d.shoes = o.shoes; d.top = o.top; d.pattern = o.pattern; d.bottom = o.bottom; d.hat = o.hat ?? ""; d.acc = o.acc; d.acc_color = o.acc_color; }

        /// <summary>
        /// A null hat equals "", and acc_color is compared only when an accessory is worn. Two
        /// outfits with acc 0 and different colours count as the same.
        /// </summary>
        static bool SameOutfit(OutfitData a, OutfitData b) =>
            a.shirt == b.shirt && a.pants == b.pants && a.shoes == b.shoes && a.top == b.top &&
            a.pattern == b.pattern && a.bottom == b.bottom && (a.hat ?? "") == (b.hat ?? "") && a.acc == b.acc && (a.acc == 0 || a.acc_color == b.acc_color);

        // превью наряда: черновик ненадолго меняется на этот наряд, рисуем, возвращаем
        Texture2D OutfitTex(OutfitData o)
        {
            // The current outfit is snapshotted, the given one is put on _draft so HeroArt.Style
            // reads its top and pattern, and the snapshot is restored afterwards. Without the
            // restore, every preview would overwrite the draft being edited.
            var keep = CurrentOutfit();
            PutOn(_draft, o);
            var t = HeroArt.Get(Hex(_draft.hair), Hex(_draft.skin), Hex(o.shirt), Hex(o.pants), Hex(o.shoes),
                0, false, 0, 0, HeroArt.Style(_draft), 0, 0, false, acc: Hex(o.acc_color));
            PutOn(_draft, keep);
            return t;
        }

        // гардероб: картинки запомненных нарядов
        void WardrobeRow()
        {
            // The wardrobe list is created on the draft the first time it is needed.
            var ws = _draft.wardrobe ?? (_draft.wardrobe = new List<OutfitData>());
            var cur = CurrentOutfit();
            // Clicks are only recorded during the loop and applied after it, so the list is not
            // changed while it is being drawn.
            int del = -1, wear = -1;
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Гардероб"), _small, GUILayout.Width(80 * _ui));
            // The zoom is a whole factor of at least 1; _ui 1 gives Round(1.5) = 2.
            float zoom = Mathf.Max(1f, Mathf.Round(1.5f * _ui));
            for (int i = 0; i < ws.Count; i++)
            {
                var t = OutfitTex(ws[i]);
                GUILayout.BeginVertical(GUILayout.ExpandWidth(false));
                var r = GUILayoutUtility.GetRect(t.width * zoom + 8 * _ui, t.height * zoom + 6 * _ui, GUILayout.ExpandWidth(false));
                // The chip matching the current draft outfit is highlighted.
                if (GUI.Button(r, GUIContent.none, SameOutfit(ws[i], cur) ? _chipOn : _chip)) wear = i; // надеть
                if (Event.current.type == EventType.Repaint) GUI.DrawTexture(new Rect(r.center.x - t.width * zoom / 2, r.center.y - t.height * zoom / 2, t.width * zoom, t.height * zoom), t);
                if (GUILayout.Button("×", _chip, GUILayout.Width(t.width * zoom + 8 * _ui))) del = i;
                GUILayout.EndVertical();
            }
            bool known = ws.Exists(o => SameOutfit(o, cur));
            // Saving is disabled when the wardrobe holds WardrobeSize outfits or the current
            // outfit is already stored.
            GUI.enabled = _guiBase && ws.Count < WardrobeSize && !known;
            if (GUILayout.Button(L("+ запомнить наряд"), _chip, GUILayout.ExpandWidth(false)))
            { ws.Add(cur); SaveLook(); }
            GUI.enabled = _guiBase;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            if (ws.Count == 0) GUILayout.Label(L("Собери наряд и запомни его — потом надевается одним щелчком, и из окна своего героя"), _muted);
            // Wearing overwrites only the outfit fields of the draft. Both wearing and deleting
            // persist at once through SaveLook.
            if (wear >= 0) { PutOn(_draft, ws[wear]); SaveLook(); }
            if (del >= 0) { ws.RemoveAt(del); SaveLook(); }
        }

        // надеть наряд из гардероба по номеру
        void WearOutfit(int i)
        {
            // This reads the saved look's wardrobe rather than the draft's. A missing list or an
            // out-of-range index does nothing.
            var ws = _myLook?.look?.wardrobe;
            if (ws == null || i < 0 || i >= ws.Count) return;
            ResetDraft();
            PutOn(_draft, ws[i]);
            SaveLook();
        }

        // лицо: румянец, веснушки, ресницы, глаза
        void FaceRows()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Лицо"), _small, GUILayout.Width(80 * _ui));
            // The blush flag is stored negated, so the chip lights while no_blush is false.
            if (GUILayout.Button(L("румянец"), !_draft.no_blush ? _chipOn : _chip, GUILayout.ExpandWidth(false))) _draft.no_blush = !_draft.no_blush;
            if (GUILayout.Button(L("веснушки"), _draft.freckles ? _chipOn : _chip, GUILayout.ExpandWidth(false))) _draft.freckles = !_draft.freckles;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            _draft.lashes = ChoiceRow(L("Ресницы"), LashNames, _draft.lashes);
            _draft.eyes = ChoiceRow(L("Глаза"), EyeNames, _draft.eyes);
        }

        void BodyRow()
        {
            _draft.body = ChoiceRow(L("Фигура"), BodyNames, _draft.body);
        }

        /// <summary>
        /// Returns false when there is no look or no owned list.
        /// </summary>
        bool Owns(string id) => _myLook?.owned != null && Array.IndexOf(_myLook.owned, id) >= 0;

        // шапки, которыми владеет герой: купленные и полученные с сезонного пропуска
        void HatRow()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(L("Шапка"), _small, GUILayout.Width(80 * _ui));
            // An empty string means no hat.
            if (GUILayout.Button(L("без шапки"), string.IsNullOrEmpty(_draft.hat) ? _chipOn : _chip, GUILayout.ExpandWidth(false))) _draft.hat = "";
            int n = 0;
            foreach (var kv in Hats)
            {
                if (!Owns(kv.Key)) continue;
                n++;
                // The fallback name drops the first four characters of the key, so "hat:straw"
                // shows "straw". A matching season shop item replaces it, and the last match wins.
                string nm = kv.Key.Substring(4);
                if (_season?.shop != null) foreach (var it in _season.shop) if (it.id == kv.Key) nm = it.name;
                if (GUILayout.Button(nm, _draft.hat == kv.Key ? _chipOn : _chip, GUILayout.ExpandWidth(false))) _draft.hat = kv.Key;
            }
            // A hint is shown when the hero owns none of the listed hats.
            if (n == 0) GUILayout.Label(L("шапки — в магазине и сезонном пропуске (вкладка «Сезон»)"), _muted, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        void HandleArtCatalog(ServerMsg m)
        {
            // Each table is replaced only when the message carries it, so a partial catalog keeps
            // the earlier values.
            if (m.colors != null) _colors = m.colors;
            if (m.styles != null) _styles = m.styles;
            if (m.palettes != null) _palettes = m.palettes;
        }
    }
}
