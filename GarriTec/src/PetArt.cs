/*
 * Builds and caches small pixel-art textures of pets in several poses and animation frames: dogs,
 * cats, and, for any other kind, a hedgehog. Get normalizes the pose and frame and checks the
 * cache. On a miss it draws into a PixelGrid through the painter for the kind (Dog, Cat or Hog),
 * adds an optional accessory at the anchor Neck reports, outlines the result and stores the
 * texture. The painters share Legs for walk cycles, Eye for open or shut eyes, Belly for upturned
 * poses and Light for pale tints. Later draw calls paint over earlier ones, and Shade tests each
 * pixel's current color against the coat, so the order of calls inside each painter decides what
 * shows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    /// <summary>
    /// Colored pixel pets (24x16). Walk, Sit, Lie, Sleep, Belly and Stalk poses, facing right,
    /// drawn from a palette (coat, nose, eye) with fallback colors. Any pet can wear an
    /// accessory: collar, ribbon bow, scarf.
    /// </summary>
    public static class PetArt
    {
        /// <summary>
        /// Grid size in pixels for every pet texture; every coordinate in the painters assumes this
        /// 24x16 grid.
        /// </summary>
        public const int W = 24;
        public const int H = 16;
        /// <summary>
        /// Length of the walk and stalk cycle; PawShift, TailSway and the leg phasing all index by
        /// frame modulo this value.
        /// </summary>
        public const int WalkFrames = 4;

        public enum Pose
        {
            Walk = 0,
            Sit = 1,
            Lie = 2,
            Sleep = 3,
            Belly = 4,
            Stalk = 5,
        }

        /// <summary>
        /// Key is kind, coat, pose, normalized frame, blink and accessory; the palette is not part
        /// of it, so the first palette drawn for a given kind and coat decides the cached texture.
        /// Coat itself is never drawn with and only separates cache entries.
        /// </summary>
        private static readonly Dictionary<(string, int, Pose, int, bool, string), Texture2D> Cache =
            new Dictionary<(string, int, Pose, int, bool, string), Texture2D>();
        /// <summary>
        /// Horizontal paw offset per walk-cycle step (0..3): forward 2 px at step 1, back 2 px at
        /// step 3.
        /// </summary>
        private static readonly int[] PawShift = { 0, 2, 0, -2 };
        /// <summary>
        /// Per-frame tail lean for the cat's walk; Cat scales it by the segment index so the tip
        /// moves most.
        /// </summary>
        private static readonly float[] TailSway = { -0.2f, 0.2f, 0.6f, 0.2f };

        // Accessory kinds: pet:collar, pet:bow, pet:scarf. null or empty = none.
        public static Texture2D Get(string kind, int coat, Dictionary<char, string> pal,
                                    Pose pose, int frame, bool blink, string acc = null)
        {
            // Palette lookup by one-letter role, falling back to the given hex color when the
            // palette lacks that role.
            Color32 C(char k, string fallback) =>
                HeroArt.Hex(pal.TryGetValue(k, out string h) ? h : fallback);
            // A null accessory becomes the empty string so it can sit in the cache key and pass
            // the Length check below.
            acc = acc ?? "";
            if (pose == Pose.Stalk && kind != "cat") pose = Pose.Lie; // only cats hunt
            // Cyclic poses wrap into 0..3 even for negative input, e.g. -1 gives (-1 % 4 + 4) % 4
            // = 3 and 5 gives 1. Every other pose keeps only the low bit, so those poses have
            // exactly two frames (-1 & 1 = 1).
            frame = pose == Pose.Walk || pose == Pose.Stalk ? (frame % WalkFrames + WalkFrames) % WalkFrames : frame & 1;
            var key = (kind, coat, pose, frame, blink, acc);
            // The null check also catches textures Unity has destroyed, since they compare equal
            // to null; those get redrawn and replaced.
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            var g = new PixelGrid(W, H);
            switch (kind)
            {
                case "dog":
                    Dog(g, C('b', "#a0703a"), C('d', "#6e4a24"), C('e', "#111111"), C('n', "#222222"), pose, frame, blink);
                    break;
                case "cat":
                    Cat(g, C('b', "#e0903a"), C('d', "#b0602a"), C('e', "#3aa040"), C('n', "#e07080"), pose, frame, blink);
                    break;
                // Any kind other than "dog" or "cat" lands here, with its own palette roles 's'
                // and 'f'.
                default: // hedgehog
                    Hog(g, C('s', "#6a5040"), C('f', "#e8d0b0"), C('e', "#111111"), C('n', "#222222"), pose, frame, blink);
                    break;
            }
            // Drawn after the body so it sits on top, and before Outline so the outline also wraps
            // the accessory.
            if (acc.Length > 0) Accessory(g, kind, pose, acc);
            g.Outline(HeroArt.Outline);
            var tex = g.ToTexture();
            Cache[key] = tex;
            return tex;
        }

        // Accessory anchor (x, y) in grid pixels for each kind and pose, assuming
        // facing right; upright is true for the sitting pose.
        private static bool Neck(string kind, Pose pose, out int x, out int y, out bool upright)
        {
            // Upright is only true for Sit; it switches the accessory shapes from vertical strips
            // to horizontal bands.
            x = y = 0; upright = pose == Pose.Sit;
            switch (kind)
            {
                case "cat":
                    // Belly and Stalk return early because their neck position doesn't follow the
                    // general walk/lie rule below.
                    if (pose == Pose.Belly) { x = 15; y = 12; return true; }
                    if (pose == Pose.Stalk) { x = 17; y = 10; return true; }
                    if (pose == Pose.Sit) { x = 14; y = 8; }
                    else if (pose == Pose.Sleep) { x = 15; y = 11; }
                    else { x = 15; y = pose == Pose.Lie ? 11 : 7; }
                    return true;
                case "dog":
                    if (pose == Pose.Belly) { x = 15; y = 12; return true; }
                    if (pose == Pose.Sit) { x = 14; y = 7; }
                    else { x = 14; y = pose == Pose.Walk ? 7 : 11; }
                    return true;
            }
            // hedgehog has no neck while curled or lying
            if (pose == Pose.Sleep || pose == Pose.Lie || pose == Pose.Belly) return false;
            if (pose == Pose.Sit) { x = 16; y = 9; return true; }
            x = 16; y = 11; return true;
        }

        // Draws a collar, a ribbon bow or a scarf at the anchor point.
        private static void Accessory(PixelGrid g, string kind, Pose pose, string acc)
        {
            // Unrecognized accessory strings fall through the switch below and draw nothing.
            if (!Neck(kind, pose, out int x, out int y, out bool upright)) return;
            switch (acc)
            {
                case "pet:collar":
                {
                    Color32 c = HeroArt.Hex("#c0302a");
                    // Upright: a 5-wide band from x-2 to x+2 on row y. Otherwise: a 1-wide strip
                    // over rows y-1..y+1. Then a gold tag pixel goes just under it.
                    if (upright) g.Rect(x - 2, y, 5, 1, c); else g.Rect(x, y - 1, 1, 3, c);
                    g.Set(upright ? x : x - 1, y + (upright ? 1 : 2), HeroArt.Hex("#f2d04b"));
                    break;
                }
                case "pet:bow":
                {
                    Color32 c = HeroArt.Hex("#e070a0"), d = HeroArt.Hex("#a83a70");
                    // Two 3-tall loops one column either side of the anchor, with a darker knot
                    // pixel in the middle.
                    g.Rect(x - 1, y - 1, 1, 3, c); g.Rect(x + 1, y - 1, 1, 3, c);
                    g.Set(x, y, d);
                    break;
                }
                case "pet:scarf":
                {
                    Color32 c = HeroArt.Hex("#3a7ac8"), tail = HeroArt.Hex("#f3efe2");
                    // Upright: a 2-row band with a loose end hanging down at x-2 (rows y+2..y+4)
                    // and a pale tip pixel. Lying: a 2x3 wrap with the end trailing at x-2.
                    if (upright) { g.Rect(x - 2, y, 5, 2, c); g.Rect(x - 2, y + 2, 1, 3, c); g.Set(x - 2, y + 3, tail); }
                    else { g.Rect(x - 1, y - 1, 2, 3, c); g.Rect(x - 2, y + 1, 1, 3, c); g.Set(x - 2, y + 2, tail); }
                    // The pale pixel at the anchor itself marks the knot in both orientations.
                    g.Set(x, y, tail);
                    break;
                }
            }
        }

        /// <summary>
        /// Pales a coat color by blending it 40% toward a warm cream; used for bellies and muzzles.
        /// </summary>
        private static Color32 Light(Color32 c) => HeroArt.Lerp(c, new Color32(255, 244, 225, 255), 0.4f);

        // Legs: pairs alternate fore/hind; the mover lifts 1px
        private static void Legs(PixelGrid g, int[] xs, int top, int len, Color32 near, Color32 far, int frame)
        {
            for (int i = 0; i < xs.Length; i++)
            {
                // Even-indexed legs use the near color and odd ones the far color, giving a
                // two-tone depth cue.
                bool nearFoot = i % 2 == 0;
                // outer legs step together; the inner pair is half a cycle apart
                int cycle = (frame + (i == 0 || i == xs.Length - 1 ? 0 : 2)) % WalkFrames;
                int lift = cycle == 0 ? 1 : 0;
                // Each leg is 2 px wide and starts at top minus the lift, so only the step-0 legs
                // rise.
                g.Rect(xs[i] + PawShift[cycle], top - lift, 2, len, nearFoot ? near : far);
            }
        }

        // A blink squeezes the eye shut; white dot when open
        private static void Eye(PixelGrid g, int x, int y, Color32 eye, bool closed)
        {
            // A shut eye is a 2-px line one row lower in the outline color; the open eye pixels
            // are never drawn in that case.
            if (closed) { g.Rect(x, y + 1, 2, 1, HeroArt.Outline); return; }
            g.Rect(x, y, 1, 2, eye);
            g.Set(x + 1, y, new Color32(255, 255, 255, 255));
        }

        // A lying pose flipped so the pet shows its light belly to the sky:
        // soft tummy pad, darker underside, legs in the air.
        private static void Belly(PixelGrid g, Color32 b, Color32 d, int[] legs, int frame)
        {
            Color32 belly = Light(b);
            // The body ellipse comes first so Shade below can find coat-colored pixels to darken
            // on rows 14 and down.
            g.Ellipse(11.5f, 12.8f, 6.8f, 2.8f, b);
            g.Shade((x, y, c) => HeroArt.Same(c, b) && y >= 14, d);
            g.Ellipse(11.5f, 11.2f, 4.6f, 1.3f, belly); // soft belly pad
            for (int i = 0; i < legs.Length; i++)       // paws in the air
            {
                // Paws alternate between 4 and 3 px tall, and the frame parity swaps them. At
                // frame 0, paw 0 spans rows 6..9 and paw 1 spans rows 7..9.
                int lift = (i + frame) % 2 == 0 ? 4 : 3;
                Color32 c = i % 2 == 0 ? b : d;
                g.Rect(legs[i], 10 - lift, 2, lift, c);
                // The top pixel of each raised leg is repainted pale as a paw pad.
                g.Rect(legs[i], 10 - lift, 2, 1, belly);
            }
        }

        // Stalk: body low and long, head punched forward; two feet inch forward a step.
        private static void CatStalk(PixelGrid g, Color32 b, Color32 d, Color32 e, Color32 n, int frame)
        {
            Color32 belly = Light(b), pink = HeroArt.Hex("#f2a0a0");
            // The tail is drawn before the body so the body ellipse covers its base. Segments run
            // left from x=5, drop one row after the third, take the dark color for the last two,
            // and the tip rises 2 px on odd frames.
            for (int i = 0; i < 7; i++) // ringed tail, its tip flicks up
            {
                int ty = 11 + (i > 2 ? 1 : 0);
                if (i == 6 && frame % 2 == 1) ty -= 2;
                g.Rect(5 - i, ty, 1, 1, i > 4 ? d : b);
            }
            int[] legs = { 7, 9, 14, 16 };
            for (int i = 0; i < legs.Length; i++)
            {
                // Same phasing as Legs, but feet creep only ±1 px instead of PawShift's ±2, and
                // the legs are fixed at 2 px tall on row 13.
                int cycle = (frame + (i == 0 || i == legs.Length - 1 ? 0 : 2)) % WalkFrames;
                int lift = cycle == 0 ? 1 : 0;
                int fwd = cycle == 1 ? 1 : cycle == 3 ? -1 : 0; // two feet creep forward
                g.Rect(legs[i] + fwd, 13 - lift, 2, 2, i % 2 == 0 ? b : d);
            }
            g.Ellipse(11.5f, 11.4f, 7.4f, 2.5f, b);   // low half-loop body
            g.Ellipse(15f, 10f, 2.4f, 1.8f, b);       // shoulders
            g.Ellipse(12f, 12.6f, 4.2f, 0.9f, belly);
            // Dark stripe dots along the back at x = 7, 10 and 13.
            for (int i = 7; i < 14; i += 3) g.Set(i, 9, d);
            g.Ellipse(19.8f, 11.2f, 3.6f, 2.9f, b);   // head thrust out and down
            // Ear pixels sit above the forward head; pink inner-ear pixels go beside each coat
            // pixel.
            g.Set(17, 8, b); g.Set(18, 8, pink); g.Set(16, 9, b); // ears laid flat, forward
            g.Set(21, 8, b); g.Set(22, 8, pink);
            g.Rect(19, 10, 1, 2, e); g.Set(20, 10, new Color32(255, 255, 255, 255));
            g.Rect(21, 10, 1, 2, e); g.Set(22, 10, new Color32(255, 255, 255, 255));
            g.Set(23, 12, n);
        }

        private static void Cat(PixelGrid g, Color32 b, Color32 d, Color32 e, Color32 n, Pose pose, int frame, bool blink)
        {
            // Stalk has its own painter; it is reached only for cats because Get turns Stalk into
            // Lie for other kinds.
            if (pose == Pose.Stalk) { CatStalk(g, b, d, e, n, frame); return; }
            if (pose == Pose.Belly)
            {
                // tail flicks along the floor while the pet naps belly-up
                if (frame == 0) { g.Set(4, 14, d); g.Set(3, 14, d); g.Set(2, 13, d); g.Set(1, 12, d); }
                else { g.Set(4, 14, d); g.Set(3, 15, d); g.Set(2, 15, d); g.Set(1, 14, d); }
                Belly(g, b, d, new[] { 7, 9, 13, 15 }, frame);
                Color32 pink = HeroArt.Hex("#f2a0a0");
                g.Ellipse(18.5f, 12f, 3.8f, 3.1f, b);
                g.Set(16, 15, b); g.Set(16, 14, pink); // perky ears
                g.Set(21, 15, b); g.Set(21, 14, pink);
                Eye(g, 17, 11, e, true);
                Eye(g, 20, 11, e, true);
                g.Set(19, 9, n);
                return;
            }
            Color32 belly = Light(b), pinkE = HeroArt.Hex("#f2a0a0");
            if (pose == Pose.Sleep)
            {
                // Frame 1 makes the ellipse 0.5 taller and lifts its center 0.25, a breathing
                // swell.
                float curl = frame == 1 ? 0.5f : 0;
                g.Ellipse(10.5f, 11.2f - curl * 0.5f, 6.5f, 4.3f + curl, b);
                g.Shade((x, y, c) => HeroArt.Same(c, b) && y >= 13, d);
                for (int i = 6; i < 13; i += 3) g.Set(i, 9, d);
                // The dark ellipse drawn first, then a slightly smaller coat ellipse offset right,
                // leaves a dark rim around the curled head.
                g.Ellipse(18f, 11.5f, 3.4f, 2.8f, d); // curled head resting on the body
                g.Ellipse(18.3f, 11.3f, 3f, 2.4f, b);
                g.Set(16, 8, b); g.Set(16, 9, b); g.Set(17, 9, pinkE); // ears flat in sleep
                g.Set(20, 8, b); g.Set(20, 9, b); g.Set(19, 9, pinkE);
                Eye(g, 17, 10, e, true);
                g.Set(21, 12, n);
                // Tail along the bottom row, dark from x=13 to the tip at x=15.
                for (int i = 4; i < 16; i++) g.Set(i, 15, i > 12 ? d : b); // tail wrapped along rump
                g.Set(3, 14, b);
                g.Set(16, 14, d);
                g.Rect(15, 13, 3, 1, belly);
                return;
            }
            if (pose == Pose.Sit)
            {
                g.Rect(5, 14, 7, 1, d); // curled tail resting along the floor
                // Frame 1 lifts the tail tip two pixels above the floor line.
                if (frame == 1) { g.Set(4, 13, d); g.Set(3, 12, d); g.Set(3, 11, d); }
                else g.Set(4, 13, d);
                g.Ellipse(12f, 11f, 4.6f, 4.6f, b); // round sitting body
                g.Ellipse(13f, 12f, 2.6f, 3f, belly);
                // Darkens the back half of the body (x ≤ 9) for shading, after the belly so the
                // pale belly stays untouched.
                g.Shade((x, y, c) => HeroArt.Same(c, b) && x <= 9, d);
                g.Rect(13, 13, 2, 2, b); g.Rect(15, 13, 2, 2, b); // paws glued under chest
                g.Ellipse(14.5f, 5.5f, 3.9f, 3.5f, b); // head
                g.Set(12, 1, b); g.Set(12, 2, pinkE); g.Set(13, 2, b);  // pointed ears
                // Frame 1 tilts the right ear outward by one pixel, an ear twitch.
                if (frame == 1) { g.Set(18, 2, b); g.Set(17, 2, pinkE); g.Set(16, 2, b); }
                else { g.Set(17, 1, b); g.Set(17, 2, pinkE); g.Set(16, 2, b); }
                Eye(g, 13, 5, e, blink);
                Eye(g, 16, 5, e, blink);
                g.Set(18, 7, n);
                return;
            }
            bool lie = pose == Pose.Lie;
            // Only walking bobs: on odd frames the body and head drop 1 px. Lie never bobs.
            int bob = !lie && frame % 2 == 1 ? 1 : 0;
            int top = (lie ? 12 : 10) + bob;
            for (int i = 0; i < 7; i++)
            {
                // Lying tail: segments go left from x=4, drop a row after the fourth, and on frame
                // 1 the tip (i=6) rises 2 px.
                if (lie) g.Rect(4 - i, 13 + (i > 3 ? 1 : 0) - (frame == 1 && i == 6 ? 2 : 0), 1, 1, i > 4 ? d : b);
                else
                {
                    // raised tail sways with the walk cycle
                    float sway = 5f - i * 0.35f + TailSway[frame % WalkFrames] * i * 0.3f;
                    g.Rect(Mathf.FloorToInt(sway), top - 1 - i, 2, 1, i > 4 ? d : b);
                }
            }
            // Legs start at top+2 with length 3-bob, so their bottom row is 14 whether or not the
            // body bobs (top is 10 or 11).
            if (!lie) Legs(g, new[] { 7, 9, 14, 16 }, top + 2, 3 - bob, b, d, frame);
            g.Ellipse(11.5f, top + 0.5f, 7f, lie ? 2.8f : 3.4f, b);
            g.Ellipse(12f, top + 2f, 4f, 1.4f, belly); // belly
            for (int i = 8; i < 15; i += 3) g.Set(i, top - 2, d); // stripes
            // Walking head center is row 6 or 7 with the bob. Lying uses 10.5, which
            // Mathf.RoundToInt rounds half to even, giving 10, so the lying eyes sit on row 9.
            float headY = lie ? 10.5f : 6f + bob;
            g.Ellipse(18.5f, headY, 3.9f, 3.5f, b);
            // pointed ears — lying ones tuck low against the head
            int eyeRow = Mathf.RoundToInt(headY) - 1;
            int earY = Mathf.RoundToInt(headY - 4);
            g.Set(16, earY, b); g.Set(16, earY + 1, pinkE);
            g.Set(17, earY + 1, b);
            // The right ear flips outward on frame 1 when lying and on odd frames when walking.
            if (lie ? frame == 1 : frame == 1 || frame == 3)
            {
                g.Set(22, earY + 1, b); g.Set(21, earY + 1, pinkE); g.Set(20, earY + 1, b);
            }
            else
            {
                g.Set(21, earY, b); g.Set(21, earY + 1, pinkE); g.Set(20, earY + 1, b);
            }
            Eye(g, 17, eyeRow, e, blink);
            Eye(g, 20, eyeRow, e, blink);
            // Nose sits at the snout tip, two rows below the eyes.
            g.Set(22, eyeRow + 2, n);
        }

        private static void Dog(PixelGrid g, Color32 b, Color32 d, Color32 e, Color32 n, Pose pose, int frame, bool blink)
        {
            Color32 belly = Light(b);
            if (pose == Pose.Belly)
            {
                // tail sweeps the floor as the pet rolls onto its back
                if (frame == 0) { g.Set(3, 13, d); g.Set(2, 12, d); g.Set(1, 11, d); }
                else { g.Set(3, 14, d); g.Set(2, 14, d); g.Set(1, 14, d); }
                Belly(g, b, d, new[] { 6, 8, 14, 16 }, frame);
                g.Ellipse(18f, 12f, 3.8f, 3.1f, b);              // head rolled back
                g.Rect(15, 13, 2, 3, d);                         // floppy ear draped down
                g.Rect(19, 8, 3, 2, belly);                      // muzzle points up
                g.Set(21, 8, n);
                // Frame 0 shows a 2-px tongue on rows 6..7; frame 1 shows 1 px on row 7.
                g.Rect(20, frame == 0 ? 6 : 7, 1, frame == 0 ? 2 : 1, HeroArt.Hex("#f07080")); // tongue blep
                Eye(g, 18, 11, e, true);
                return;
            }
            // Sleep follows the Lie drawing path and forces the eye shut below.
            bool sleep = pose == Pose.Sleep, lie = pose == Pose.Lie || sleep;
            if (pose == Pose.Sit)
            {
                if (frame == 1) { g.Rect(5, 13, 3, 2, d); g.Rect(3, 11, 2, 2, d); }
                else g.Rect(4, 13, 4, 2, d); // bushy tail sweeping the floor
                g.Ellipse(11.5f, 10.5f, 4.8f, 5f, b);
                g.Shade((x, y, c) => HeroArt.Same(c, b) && x <= 9, d);
                g.Rect(12, 12, 2, 3, b); g.Rect(15, 12, 2, 3, b); // front legs straight down
                g.Ellipse(14.5f, 4.8f, 3.7f, 3.4f, b); // head
                g.Rect(17, 5, 4, 2, belly); // muzzle tucked below the brow
                g.Set(20, 5, n);
                // Frame 1 raises the ear by one row and shortens it, keeping its lower end on row
                // 6.
                g.Rect(11, frame == 1 ? 2 : 3, 2, frame == 1 ? 4 : 5, d); // floppy ear hanging down
                Eye(g, 15, 3, e, blink);
                return;
            }
            int bob = !lie && frame % 2 == 1 ? 1 : 0;
            // Walk body top is row 9 or 10 with the bob; lying drops it to 12.
            int top = (lie ? 12 : 9) + bob;
            if (!lie)
            {
                // Wag offsets cycle 0,1,2,1. At frame 2 the tail pixels land at (4,top),
                // (2,top-1), (1,top-2) and (0,top-3).
                int wag = new[] { 0, 1, 2, 1 }[frame % 4]; // happy walking wag
                g.Set(4, top, d); g.Set(3 - wag / 2, top - 1, d); g.Set(3 - wag, top - 2, d); g.Set(2 - wag, top - 3, d);
            }
            else
            {
                g.Rect(2, 13, 4, 1, d); // tail lying along the floor
                // Frame 1 removes the tail's leftmost floor pixel and lifts the tip one row.
                if (frame == 1) { g.Clear(2, 13); g.Set(1, 12, d); g.Set(2, 12, d); }
            }
            // Legs start at top+3 with length 4-bob, so the feet end on row 15 for both bob
            // states.
            if (!lie) Legs(g, new[] { 6, 8, 14, 16 }, top + 3, 4 - bob, b, d, frame);
            g.Ellipse(11f, top + 0.5f, 7f, lie ? 2.8f : 3.4f, b);
            // Darkens the coat from three rows below the top, covering the legs drawn above as
            // well as the lower body.
            g.Shade((x, y, c) => HeroArt.Same(c, b) && y >= top + 3, d);
            float headY = lie ? 10.5f : 5.5f + bob;
            g.Ellipse(18f, headY, 3.8f, 3.4f, b);
            int eyeRow = Mathf.RoundToInt(headY) - 1;
            g.Rect(20, eyeRow + 2, 4, 2, belly); // muzzle drops below the head
            g.Set(23, eyeRow + 2, n);
            // Ear flop follows the same frame rule as the cat's ear twitch: frame 1 when lying,
            // odd frames when walking.
            bool flop = lie ? frame == 1 : frame == 1 || frame == 3;
            g.Rect(15, eyeRow - 2, 2, flop ? 4 : 5, d);
            if (flop && !lie) g.Set(17, eyeRow - 2, d);
            Eye(g, 18, eyeRow, e, sleep || blink);
        }

        private static void Hog(PixelGrid g, Color32 s, Color32 f, Color32 e, Color32 n, Pose pose, int frame, bool blink)
        {
            // Quill shade is the spine color darkened to 70%; belly stripes use the light tint of
            // the same color.
            Color32 sd = HeroArt.Mul(s, 0.7f), belly = Light(s);
            if (pose == Pose.Sleep)
            {
                // tight curl: a darker, mostly quills ball while dreaming
                float r = frame == 1 ? 0.4f : 0;
                g.Ellipse(12f, 11f - r, 6.5f + r, 4.6f + r, s);
                // Each quill dot goes one row above the ellipse's top edge at column x, from y =
                // cy - ry·sqrt(1 - ((x-12)/rx)²). At x=12, frame 0: 11 - 4.6 = 6.4, rounds to 6,
                // dot at row 5.
                for (int x = 6; x <= 18; x += 2) g.Set(x, Mathf.RoundToInt(11f - r - (4.6f + r) *
                    Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((x - 12) / (6.5f + r), 2f)))) - 1, sd);
                // Speckles coat pixels on every third diagonal ((x+y) % 3 == 0) with the light
                // tint.
                g.Shade((x, y, c) => HeroArt.Same(c, s) && (x + y) % 3 == 0, belly); // soft belly stripes
                g.Rect(15, 13, 3, 2, f); // snout tucked against the curl
                g.Set(17, 13, n);
                return;
            }
            if (pose == Pose.Belly)
            {
                g.Ellipse(11.5f, 12.5f, 7f, 3f, s);
                for (int x = 6; x <= 17; x += 2) g.Set(x, 15, sd); // quill silhouette underneath
                g.Ellipse(11.5f, 11f, 5.5f, 1.8f, f); // soft pale underside
                int[] legs = { 7, 9, 14, 16 };
                for (int i = 0; i < legs.Length; i++)
                    g.Rect(legs[i], (i + frame) % 2 == 0 ? 7 : 8, 2, (i + frame) % 2 == 0 ? 3 : 2, f); // wiggling paws
                g.Ellipse(19f, 12f, 3f, 2.4f, f); // snout up at the sky
                g.Set(21, 10, n);
                Eye(g, 18, 12, e, true);
                return;
            }
            if (pose == Pose.Lie)
            {
                g.Ellipse(11f, 12.5f, 7.5f, 3f, s); // flatter body, quills laid back
                for (int x = 5; x <= 17; x += 2)
                {
                    // Top edge of the body at column x. At x=5: (5-11)/7.5 = -0.8, sqrt(1 - 0.64)
                    // = 0.6, and 12.5 - 1.8 = 10.7 rounds to 11, so a quill dot goes at (4, 10).
                    int qTop = Mathf.RoundToInt(12.5f - 3f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((x - 11f) / 7.5f, 2f))));
                    g.Set(x - 1, qTop - 1, sd); // quills along the top
                }
                g.Shade((x, y, c) => HeroArt.Same(c, s) && (x + y) % 3 == 0, belly);
                g.Ellipse(18.5f, 13.2f, 3.4f, 2f, f); // snout laid along the floor
                g.Rect(21, 14, 2, 1, f);
                g.Set(23, 14, n);
                Eye(g, 18, 12, e, blink);
                return;
            }
            if (pose == Pose.Sit)
            {
                // Dimmed foot drawn first so the body ellipse overlaps its top.
                g.Rect(7, 14, 3, 2, HeroArt.Mul(f, 0.8f));
                g.Ellipse(11f, 10.5f, 6.2f, 4.8f, s);
                for (int x = 5; x <= 16; x += 2)
                {
                    int qTop = Mathf.RoundToInt(10.5f - 4.8f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((x - 11f) / 6.2f, 2f))));
                    // Each quill column gets a coat pixel just above the edge and a dark tip one
                    // up and one left, so quills slant backward.
                    g.Set(x, qTop - 1, s); g.Set(x - 1, qTop - 2, sd); // quills showing from the top
                }
                g.Shade((x, y, c) => HeroArt.Same(c, s) && (x + y) % 3 == 0, belly);
                g.Ellipse(15.5f, 11.5f, 2.6f, 3.4f, f);
                g.Ellipse(18f, 8.5f, 3.2f, 2.6f, f); // head held up
                g.Rect(20, 8, 2, 1, f);
                g.Set(22, 8, n);
                g.Rect(17, 12, 2, 1, HeroArt.Mul(f, 0.85f));
                g.Rect(17, 14, 2, 2, f);
                Eye(g, 18, 7, e, blink);
                return;
            }
            // walk
            Legs(g, new[] { 8, 10, 15, 17 }, 14, 2, f, HeroArt.Mul(f, 0.8f), frame);
            g.Ellipse(11.5f, 11f, 7.5f, 4.4f, s);
            for (int x = 5; x <= 18; x += 2)
            {
                int qTop = Mathf.RoundToInt(11f - 4.4f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((x - 11.5f) / 7.5f, 2f))));
                g.Set(x, qTop - 1, s); g.Set(x - 1, qTop - 2, sd); // quills
            }
            g.Shade((x, y, c) => HeroArt.Same(c, s) && (x + y) % 3 == 0, belly); // soft belly stripes
            g.Ellipse(18.5f, 12f, 3.4f, 2.6f, f); // snout
            g.Rect(21, 12, 2, 1, f);
            g.Set(23, 12, n);
            Eye(g, 18, 10, e, blink);
        }
    }
}
