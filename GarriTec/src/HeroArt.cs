using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    // 22×36 walk cycle: 8 frames 45° apart, head centre 11.5 (pivot 0.5,0.5).
    // Frown at side vs slight smile front; chubby shading; near arm
    // overlays when not still; far arm under body when idle so only one
    // sleeve renders at any moment.
    public static class HeroArt
    {
        /// <summary>
        /// Outfit knobs as named fields so sprite caches don't grow O(combinatorial)
        /// when we add new ones.
        /// </summary>
        public enum Acc
        {
            None = 0,
            Bow = 1,
            Flower = 2,
            Scarf = 3,
            Beads = 4,
            Bag = 5,
            Backpack = 6,
        }

        /// <summary>
        /// Pose stores the arm in its tens digit, so values must stay within 0..9.
        /// </summary>
        public enum Arm
        {
            None = 0,
            Wave = 1,
            Drink = 2,
            Hold = 3,
            Five = 4,
            Windup = 5,
            Hug = 6,
            Relax = 7,
            Lap = 8,
            Point = 9,
            Rest = None,
            Embrace = Hug,
        }

        /// <summary>
        /// Pack keeps two bits for the bottom, so values 0..3 fit.
        /// </summary>
        public enum Bottom
        {
            Pants = 0,
            Skirt = 1,
            Shorts = 2,
        }

        /// <summary>
        /// Seated worlds draw a different registration on inhabitants — sprites
        /// keep the body's last gait frame, so a stride in the lap is a leg clipping
        /// through the chair. Frame-local, not setpiece truth: only the overworld
        /// knows who is sitting.
        /// </summary>
        public enum Legs
        {
            Stand = 0,
            Sit = 1,
        }

        public struct Outfit
        {
            public int glasses;
            public int hair;
            public Acc acc; // accessory (bows on braided hairstyles)
            public Top top;
            public Bottom bottom;
            public int pattern;
            public int eyes; // pupil palette (EyeColors)
            public bool blush;
            public bool freckles;
            public bool lashes; // thick eyelashes (reads as female, either body)
        }

        /// <summary>
        /// Pose = legs|arm|prop digits; 0 keeps the old row. One shared <see cref="Arm"/> so the
        /// figure never carries two gestures that fight at the shoulder.
        /// </summary>
        public enum Prop
        {
            None = 0,
            Flask = 1,
            Lute = 2,
            Book = 3,
            Brush = 4,
            Spatula = 5,
            Skewer = 6,
            SkewerUp = 7,
            Fan = 8,
            Basket = 9,
        }

        /// <summary>
        /// Work numbers are tool*3 + phase, so appending a tool shifts no existing work number.
        /// Inserting one in the middle would shift them all.
        /// </summary>
        public enum Tool
        {
            Axe = 0,
            Pick = 1,
            Beds = 2,
            Flowers = 3,
            Bucket = 4,
            Hammer = 5,
            Mushroom = 6,
        }

        /// <summary>
        /// Pack keeps three bits for the top, so values 0..7 fit.
        /// </summary>
        public enum Top
        {
            Shirt = 0,
            Tee = 1,
            Sweater = 2,
            Hoodie = 3,
            Dress = 4,
            Sundress = 5,
            Overalls = 6,
        }

        public const int W = 22, H = 36;
        public const int EmblemCol = 7, EmblemRow = 18;

        // Front pose: to the left of the breast line, on the bone (body stops
        // at x=16). Back and profile carry the emblem on the back.
        public const int EmblemColFront = 8;

        /// <summary>
        /// -1 is the only pose that selects the front-facing build. LegsOf, ArmOf and PropOf treat
        /// any pose at or below 0 as standing, with no gesture and no prop.
        /// </summary>
        public const int FrontPose = -1;
        /// <summary>
        /// Patterned draws cases 1..4, so Patterns counts 0..4. Accs counts the Acc values 0..6.
        /// </summary>
        public const int Patterns = 5, Accs = 7;

        const string DefaultAcc = "#c24a3a";

        public const float HeadCenter = 11.5f;
        public const int HairLine = 8;
        public const int WalkFrames = 8;
        /// <summary>
        /// Frames 2 and 6 are the full-stride extremes (±2), so Bob lifts the figure by 1 on those
        /// frames. FarArm swings the far arm only at these frames.
        /// </summary>
        static readonly int[] Stride = { 0, 1, 2, 1, 0, -1, -2, -1 };
        readonly static int[] Swing = { 0, 1, 2, 1, 0, -1, -2, -1 };
        readonly static Color32 Warm = new Color32(255, 236, 200, 255);

        /// <summary>iris colour by index (EyeColors).</summary>
        public readonly static string[] EyeColors = { "#2a1d2e", "#6a3a1a", "#3a78c8", "#3a8a4a", "#707888" };

        /// <summary>
        /// This is set by Build and read by Patterned on every Put in the same call. It is
        /// per-thread so parallel builds don't pick up each other's pattern. BuildFront relies on
        /// Build having set it first.
        /// </summary>
        [ThreadStatic]
        static int s_pattern;

        internal readonly static Color32 Outline = Hex("#1f1a24");
        readonly static (int, int)[] FrecklesProfile = { (11, 9), (13, 9), (12, 10) };
        /// <summary>
        /// This table is indexed by (int)Acc. Backpack (6) is empty here because Build draws it
        /// behind the torso from AccProfileBack. None (0) is empty too.
        /// </summary>
        readonly static (int x, int y, string)[][] AccProfile =
        {
            Array.Empty<(int, int, string)>(),
            new[] {
                (1, 1, "Aa"),
                (4, 1, "aA"),
                (1, 2, "AAZAA"),
                (1, 3, "ZA"),
                (4, 3, "AZ"),
            },
            new[] {
                (3, 1, "aA"),
                (2, 2, "AyyA"),
                (3, 3, "AZ"),
            },
            new[] {
                (5, 13, "AaAaAaA"),
                (4, 14, "ZAZAZAZA"),
                (3, 15, "AZ"),
                (3, 16, "Z"),
                (2, 17, "Z"),
            },
            new[] {
                (10, 14, "A"),
                (10, 15, "W"),
                (7, 16, "AWA"),
                (6, 15, "W"),
            },
            new[] {
                (10, 14, "Z"),
                (9, 15, "Z"),
                (8, 16, "Z"),
                (7, 17, "Z"),
                (6, 18, "Z"),
                (2, 19, "ZZZZ"),
                (2, 20, "AAyA"),
                (2, 21, "AAAA"),
                (2, 22, "ZZZZ"),
            },
            Array.Empty<(int, int, string)>(),
        };

        /// <summary>
        /// This is the scarf used while walking (stride != 0). Its tail streams behind to x = -1,
        /// which still lands inside the grid because Put adds 3.
        /// </summary>
        readonly static (int x, int y, string)[] ScarfFlying =
        {
            (5, 13, "AaAaAaA"), (4, 14, "ZAZAZAZA"), (2, 14, "AZ"),
            (0, 15, "AZA"), (-1, 16, "Z"),
        };

        readonly static (int x, int y, string)[] AccProfileBack =
        {
            (1, 15, "ZAA"),
            (0, 16, "aAAA"), (0, 17, "aAAA"), (0, 18, "ZZZA"),
            (0, 19, "AyAA"), (0, 20, "AAAA"), (1, 21, "ZZZ"),
        };

        /// <summary>
        /// This table is indexed by (int)Acc and covers every value, Backpack included. BuildFront
        /// draws all of them in front of the torso.
        /// </summary>
        readonly static (int, int, string)[][] AccFront =
        {
            Array.Empty<(int, int, string)>(),
            new[] {
                (10, -1, "Aa"), (13, -1, "aA"), (10, 0, "AAZAA"),
                (10, 1, "ZA"), (13, 1, "AZ")
            },
            new[] {
                (11, 1, "aA"), (10, 2, "AyyA"), (11, 3, "AZ")
            },
            new[] {
                (4, 13, "AaAaAaAa"), (3, 14, "ZAZAZAZAZA"),
                (9, 15, "AA"), (9, 16, "aA"), (9, 17, "ZZ")
            },
            new[] {
                (4, 14, "A"), (5, 15, "W"), (6, 16, "AWAWA"),
                (10, 15, "W"), (11, 14, "A")
            },
            new[] {
                (4, 14, "Z"), (5, 15, "Z"), (6, 16, "Z"), (7, 17, "Z"),
                (8, 18, "Z"), (9, 19, "ZZZZ"), (9, 20, "AyAA"),
                (9, 21, "AAAA")
            },
            new[] {
                (4, 14, "Z"), (4, 15, "Z"), (4, 16, "Z"), (4, 17, "Z"),
                (11, 14, "Z"), (11, 15, "Z"), (11, 16, "Z"), (11, 17, "Z")
            },
        };
        readonly static (int, int)[] FrecklesFront = { (3, 9), (5, 9), (10, 9), (12, 9) };
        readonly static (int, int, string)[] Hood =
        {
            (3, 11, "D"),
            (2, 12, "DC"),
            (2, 13, "DCc"),
            (3, 14, "DC"),
        };

        /// <summary>
        /// The key holds the rows array by reference, so only the shared HeroSprites bases can ever
        /// hit. Walk rows are rebuilt each call and are never stored.
        /// </summary>
        readonly static Dictionary<(string[], int, int, bool), string[]> BottomCache
            = new Dictionary<(string[], int, int, bool), string[]>();

        // Sleeve veils are memoised per (segments × top).
        readonly static Dictionary<((int, int, string)[], Top, bool),
            (int, int, string)[]> SleeveCache
            = new Dictionary<((int, int, string)[], Top, bool),
                (int, int, string)[]>();

        readonly static Dictionary<Top, string[]> TorsoCache = new Dictionary<Top, string[]>();
        readonly static Dictionary<Top, string[]> TorsoFrontCache = new Dictionary<Top, string[]>();

        readonly static Dictionary<string, (int, int, string)[]> GestureNear =
            new Dictionary<string, (int, int, string)[]>
            {
                // sleeve follows the arm; blouse stops at the shoulder
                ["five"] = new[] { (7, 15, "cCD"), (9, 14, "cCD"), (12, 13, "cCD"), (15, 11, "SS"), (15, 12, "sS"), (15, 10, "S.S") },
                ["windup"] = new[] { (7, 15, "cCD"), (5, 14, "cCD"), (3, 13, "cC"), (1, 12, "cC"), (0, 10, "SS"), (0, 11, "sS"), (0, 9, "S.S") },

                // reach toward the hug spot; sleeve to the wrist
                ["hug"] = new[] { (7, 15, "cCD"), (8, 16, "cCD"), (10, 16, "cCC"),(13, 15, "SS"),(13, 16, "sS") },

                // spade pushing into the earth: sleeve along the shaft,
                // skin at the blade end
                ["reach1"] = new[] { (7, 15, "cCD"), (8, 16, "cCD"), (9, 17, "cCD"), (10, 18, "cCD"), (11, 19, "SS"), (11, 20, "sS") },

                // brim above the head: sleeve up the forearm, hand under it —
                // the one place the high arm reads as reaching down, not as a wave
                ["mushroom2"] = new[] { (7, 15, "cCD"), (8, 15, "CCD"), (10, 14, "cCD"), (12, 13, "SS"), (12, 14, "sS"),(13, 11, "W"), (13, 12, "W"), (12, 10, "rrr"),(11, 9, "rrWrr") },
            };
        readonly static (int, int, string)[][] ForestProps = new[]
        {
            // toadstool held in the high (near) hand
            new[] { (14,17,"g"), (15,16,"LlWL"), (15,17,"lLWl"), (15,18,"g..g") },

            // staff end in the low hand, lifting 1 px per frame
            new[] { (13,16,"g"), (13,15,"g"), (12,14,"LlL"), (12,13,"lLl"),(12,12,"WWW"), (12,11,"LlL"), (13,10,"g") },

            // cradled brim riding the shirt
            new[] { (11,12,"llll"), (11,13,"lLLl"), (11,14,"llll"),(13,15,"l"), (13,16,"l") },

            // child clinging to the far hug arm (riser), eyes up
            new[] { (10,19,"L..L"), (9,20,"lrWr.l"), (9,21,"llllll"),(9,22,"lLlLll"), (10,23,"llll") },
        };
        readonly static (int, int, string)[] FarHug = { (11, 14, "DD"), (13, 14, "DD"), (15, 14, "ss") };
        /// <summary>
        /// The key nests a second tuple because a ValueTuple carries only seven fields before it
        /// needs a nested Rest. Every input that changes the drawn pixels must appear in this key,
        /// or two looks would share one texture.
        /// </summary>
        static readonly Dictionary<(string hair, string skin, string shirt, string pants, string shoes, int frame, bool blink, (int work, int pose, int style, int sway, int breath, string acc) rest),
            Texture2D> Cache
            = new Dictionary<(string, string, string, string, string, int, bool, (int, int, int, int, int, string)),
                Texture2D>();

        public static bool Front(int pose)
        {
            return pose == FrontPose;
        }

        /// <summary>
        /// Bit layout: glasses 0-1, hair 2-5, bottom 6-7, top 8-10, pattern 11-13, eyes 14-16,
        /// no-blush 17, freckles 18, lashes 19, acc 20-22. Out-of-range fields are masked rather
        /// than rejected. For example, hair 17 is stored as 1.
        /// </summary>
        public static int Pack(Outfit o)
        {
            var s = o.glasses & 3;
            s |= (o.hair & 15) << 2; s |= ((int)o.bottom & 3) << 6;
            s |= ((int)o.top & 7) << 8; s |= (o.pattern & 7) << 11;
            // The blush bit is inverted so that style 0 unpacks with blush on. Unpack must invert
            // the same way.
            s |= (o.eyes & 7) << 14; s |= (o.blush ? 0 : 1) << 17;
            s |= (o.freckles ? 1 : 0) << 18;
            s |= (o.lashes ? 1 : 0) << 19; s |= ((int)o.acc & 7) << 20;
            return s;
        }

        /// <summary>
        /// Unpack(0) gives the default look: no glasses, hair 0, pants, shirt, no pattern, eye
        /// colour 0, blush on, no freckles, no lashes, no accessory.
        /// </summary>
        public static Outfit Unpack(int s)
        {
            return new Outfit
            {
                glasses = s & 3,
                hair = (s >> 2) & 15,
                bottom = (Bottom)((s >> 6) & 3),
                top = (Top)((s >> 8) & 7),
                pattern = (s >> 11) & 7,
                eyes = (s >> 14) & 7,
                blush = ((s >> 17) & 1) == 0,
                freckles = ((s >> 18) & 1) == 1,
                lashes = ((s >> 19) & 1) == 1,
                acc = ((s >> 20) & 7) < Accs ? (Acc)((s >> 20) & 7) : Acc.None,
            };
        }

        /// <summary>
        /// Body 1 gets a skirt and lashes; any other body gets pants. The top stays Shirt (0) and
        /// the accessory stays None.
        /// </summary>
        public static int Style(int body, int hairstyle, int glasses)
        {
            return Pack(new Outfit
            {
                glasses = glasses,
                hair = hairstyle,
                bottom = body == 1 ? Bottom.Skirt : Bottom.Pants,
                blush = true,
                lashes = body == 1,
            });
        }

        /// <summary>
        /// A null look maps to style 0, which is the default outfit with blush.
        /// </summary>
        public static int Style(GarriTec.Net.HeroLook lk)
        {
            return lk == null
                ? 0
                : Pack(new Outfit
                {
                    glasses = lk.glasses,
                    hair = lk.hairstyle,
                    top = (Top)lk.top,
                    pattern = lk.pattern,
                    eyes = lk.eyes,
                    bottom = (Bottom)lk.bottom,
                    blush = lk.blush,
                    freckles = lk.freckles,
                    lashes = lk.lashes,
                    acc = (Acc)lk.acc,
                });
        }

        /// <summary>
        /// Look as the whole one-line wire will carry it: 0 still means "derive
        /// the defaults from body" (Pack's silhouette rules) so nobody else pays
        /// for clothes the author never sewed.
        /// </summary>
        public static int Style(GarriTec.Net.LookData d)
        {
            // Wire fields use 0 to mean "derive from body". A stored bottom is offset by one, so
            // bottom 2 on the wire becomes Skirt (1). Lashes are 0 for derive, 1 for on and
            // anything else for off.
            return Pack(new Outfit
            {
                glasses = d.glasses,
                hair = d.hairstyle,
                top = (Top)d.top,
                pattern = d.pattern,
                eyes = d.eyes,
                bottom = d.bottom == 0 ? (d.body == 1 ? Bottom.Skirt : Bottom.Pants) : (Bottom)(d.bottom - 1),
                blush = !d.no_blush,
                freckles = d.freckles,
                lashes = d.lashes == 0 ? d.body == 1 : d.lashes == 1,
                acc = (Acc)d.acc,
            });
        }

        /// <summary>
        /// Pose splits into legs (gait / sitting) | arm (gesture) | prop; poses 0
        /// (live avatars) and 1 (standing, nothing to hold) keep the flat row so
        /// anything stored before the split still names its frame.
        /// </summary>
        public static int Pose(Legs legs, Arm arm, Prop prop = Prop.None)
        {
            // The leading 1 keeps poses 0 and 1 meaning "plain standing". Example: Pose(Sit, Hold,
            // Book) = 1 + 100 + 30 + 3 = 134. LegsOf, ArmOf and PropOf subtract the 1 again before
            // splitting the digits.
            return 1 + ((int)legs * 100 + (int)arm * 10 + (int)prop);
        }

        static Legs LegsOf(int pose)
        {
            // For pose 134: (134 - 1) / 100 = 1, which is Sit.
            return pose <= 0 ? Legs.Stand : (Legs)((pose - 1) / 100);
        }

        static Arm ArmOf(int pose)
        {
            // For pose 134: 133 / 10 % 10 = 3, which is Hold.
            return pose <= 0 ? Arm.None : (Arm)((pose - 1) / 10 % 10);
        }

        static Prop PropOf(int pose)
        {
            // For pose 134: 133 % 10 = 3, which is Book.
            return pose <= 0 ? Prop.None : (Prop)((pose - 1) % 10);
        }

        /// <summary>
        /// Pixels the inhabitant rests below standing. Sitting lands because EVERY
        /// frame drops, not as a jump per frame — a 5 px step under a still gait
        /// reads as the chair moving, and under a walk cycle as rubber.
        /// </summary>
        public static int PoseDrop(int pose)
        {
            return LegsOf(pose) == Legs.Sit ? 5 : 0;
        }

        /// <summary>
        /// Pixels between the body edge of the feet and the floor, after any sink.
        /// Seats need 0 of it (seated on the seat in rows 26-27) — and crouching's 3 px
        /// would die if this stayed a constant 2.
        /// </summary>
        public static int FootGap(int work, int pose)
        {
            // Crouching drops 3 and sitting drops 5, so both clamp the gap to 0. Standing upright
            // leaves 2.
            return Mathf.Max(0, 2 - WorkDrop(work) - PoseDrop(pose));
        }

        /// <summary>
        /// Vertical bob from the walk frame (stride changes each frame so
        /// sign by stride diff: feet up at mid-stride).
        /// </summary>
        public static int Bob(int frame)
        {
            // The double modulo wraps negative frames, so frame -1 reads Stride[7].
            return Mathf.Abs(Stride[((frame % 8) + 8) % 8]) == 2 ? 1 : 0;
        }

        // Tools whose action stoops; the in-place phase loop drops the whole
        // body WorkDrop pixels when one is active, so the bob and base Lift
        // stack on top of that position instead of on standing height.
        static bool Crouches(HeroArt.Tool t)
        {
            return t == HeroArt.Tool.Beds || t == HeroArt.Tool.Flowers || t == HeroArt.Tool.Mushroom;
        }

        /// <summary>
        /// Work frames are tool*3 + phase with phase 0 = idle, 1 = windup, 2 = the
        /// swing — the same prep → strike → recover arc Combat plays.
        /// </summary>
        public static int Work(HeroArt.Tool tool, int phase)
        {
            // Phase is 1..3 as Build uses it. ToolOf and Lean decode with (work - 1) / 3 and (work
            // - 1) % 3 + 1. Example: Work(Pick, 1) = 4 decodes to Pick, phase 1, and Work(Axe, 3)
            // = 3 decodes to Axe, phase 3.
            return ((int)tool * 3) + phase;
        }

        /// <summary>
        /// Despite the name this drives the shared windup → strike → recover arc for
        /// every activity, bird catch included. Real clips won't run faster than
        /// their animation, so the caller breaks here instead of looping.
        /// </summary>
        public static int SwingPhase(float u)
        {
            // Mapping: u below 0.36 gives phase 1, u from 0.36 up to 0.5 gives 3, u from 0.5 up to
            // 0.8 gives 2, and u from 0.8 on gives 3. Phase 2 is the only phase that gets a Smear.
            if (u < 0.36f)
                return 1;
            if (u < 0.5f)
                return 3;
            if (u < 0.8f)
                return 2;
            return 3;
        }

        static HeroArt.Tool ToolOf(int work)
        {
            return work <= 0 ? HeroArt.Tool.Axe : (HeroArt.Tool)((work - 1) / 3);
        }

        /// <summary>
        /// Pixels to shift a finished frame so the figure is never over empty
        /// space: reaching for what it is about to touch, leaning into the
        /// strike — mid-air would read as a miss even when the action
        /// succeeds. Applied as a whole-sprite shift.
        /// </summary>
       public static Vector2Int Lean(int work)
        {
            if (work <= 0)
                return Vector2Int.zero;
            var tool = ToolOf(work);
            // This decodes to 1..3, the same as Build's ph. Phase 3 falls to the zero-lean default
            // below.
            var ph = ((work - 1) % 3) + 1;
            switch (tool)
            {
                case HeroArt.Tool.Axe:
                case HeroArt.Tool.Pick:
                case HeroArt.Tool.Hammer:
                    // bodies face camera-left, so reach is -x
                    switch (ph)
                    {
                        case 2:
                            return new Vector2Int(0, 1);
                        case 1:
                            return new Vector2Int(-1, -1);
                        default:
                            return Vector2Int.zero;
                    }

                case HeroArt.Tool.Beds:
                case HeroArt.Tool.Flowers:
                case HeroArt.Tool.Mushroom:
                    switch (ph)
                    {
                        case 2:
                            return new Vector2Int(0, -1);
                        case 1:
                            return new Vector2Int(1, 1);
                        default:
                            return Vector2Int.zero;
                    }

                case HeroArt.Tool.Bucket:
                    return ph == 2 ? new Vector2Int(0, 1) : Vector2Int.zero;
                default:
                    return Vector2Int.zero;
            }
        }

        /// <summary>
        /// How far the body sinks in the stooping actions (beds, flowers,
        /// mushrooms). 0 for everything upright.
        /// </summary>
        public static int WorkDrop(int work)
        {
            // The 3 here must match the crouch leg rows. FootGap also subtracts it from the 2 px
            // floor gap.
            return work <= 0 || !Crouches(ToolOf(work)) ? 0 : 3;
        }

        public static Texture2D Get(GarriTec.Net.HeroLook lk, int frame, bool blink, int work = 0, int pose = 0, int sway = 0, int breath = 0, bool armOnly = false)
        {
            // A look with no shirt colour falls back to fixed default colours and style 0.
            if (lk == null || string.IsNullOrEmpty(lk.shirt))
                return Get("#5a3a22", "#f1c7a1", "#2f6fc4", "#39404c", "#5a3a22", frame, blink, work, pose, 0, sway, breath, armOnly, null);
            return Get(lk.hair, lk.skin, lk.shirt, lk.pants, lk.shoes, frame, blink, work, pose,
                Style(lk), sway, breath, armOnly, lk.acc_color);
        }

        public static Texture2D Get(string shirt, string hair, int frame, bool blink)
        {
            return Get(hair, "#f1c7a1", shirt, "#39404c", "#5a3a22", frame, blink);
        }

        public static Texture2D Get(string hair, string skin, string shirt, string pants, string shoes, int frame, bool blink, int work = 0, int pose = 0, int style = 0, int sway = 0, int breath = 0, bool armOnly = false, string acc = null)
        {
            // When there is no accessory, or no colour for it, the colour collapses to DefaultAcc,
            // so those looks share one cache key.
            acc = Unpack(style).acc == Acc.None || string.IsNullOrEmpty(acc) ? DefaultAcc : acc;
            // Breath applies only to the idle standing frame (frame 0, no work) and is limited to
            // 0..1.
            breath = frame == 0 && work == 0 ? Mathf.Clamp(breath, 0, 1) : 0;
            // This normalises negative frames too: -1 becomes 7.
            frame = ((frame % WalkFrames) + WalkFrames) % WalkFrames;
            sway = Mathf.Clamp(sway, -1, 1);
            var h = Unpack(style).hair;
            // A hair index outside HairFlowFrom, or a flow start of 99 or more, means nothing
            // flows, so sway is forced to 0 and the cache key stays shared.
            if (h >= HeroSprites.HairFlowFrom.Length || HeroSprites.HairFlowFrom[h] >= 99)
                sway = 0; // only long flowing styles move
            // Bit 30 lies above the 23 bits Pack uses, so arm-only and full textures never share
            // an entry.
            var key = (hair, skin, shirt, pants, shoes, frame, blink, (work, pose, style | (armOnly ? 1 << 30 : 0), sway, breath, acc));
            if (Cache.TryGetValue(key, out var hit) && hit != null)
                return hit;
            // The cache is cleared wholesale once it passes 1536 entries. Textures are dropped,
            // not destroyed, and any caller still holding one keeps it.
            if (Cache.Count > 1536)
                Cache.Clear();
            hit = Build(Hex(hair), Hex(skin), Hex(shirt), Hex(pants), Hex(shoes), frame, blink, work, pose, style, sway, breath, armOnly, Hex(acc));
            Cache[key] = hit;
            return hit;
        }

        static Texture2D Build(Color32 hair, Color32 skin, Color32 shirt, Color32 pants, Color32 shoes, int frame, bool blink, int work, int pose = 0, int style = 0, int sway = 0, int breath = 0, bool armOnly = false, Color32 acc = default)
        {
            var o = Unpack(style);
            var hairstyle = Mathf.Clamp(o.hair, 0, HeroSprites.Hair.Length - 1);
            var glasses = o.glasses;
            // This must be set before any Put in this call, including BuildFront's.
            s_pattern = o.pattern;
            if (Front(pose))
            {
                // The front view has no separate near arm, so an arm-only request returns an empty
                // frame.
                if (armOnly)
                    return new PixelGrid(W, H).ToTexture();
                return BuildFront(Palette(hair, skin, shirt, pants, shoes, o.eyes, acc), blink, o, breath);
            }

            var legs = LegsOf(pose);
            // A work action owns the near arm, so any pose gesture is ignored while working.
            var arm = work > 0 ? HeroArt.Arm.None : ArmOf(pose);
            var pal = Palette(hair, skin, shirt, pants, shoes, o.eyes, acc);
            var stride = Stride[frame];
            var tool = ToolOf(work);
            var ph = work > 0 ? ((work - 1) % 3) + 1 : 0;
            var crouch = work > 0 && Crouches(tool);
            var g = new PixelGrid(W, H);
            var skirt = o.top == Top.Dress || o.top == Top.Sundress || o.bottom == Bottom.Skirt;
            var baseRows = legs == HeroArt.Legs.Sit ? (skirt ? HeroSprites.SkirtSit : HeroSprites.LegsSit) : crouch ? HeroSprites.LegsCrouch : skirt ? SkirtWalk(frame) : LegsWalk(frame);
            var knee = legs == HeroArt.Legs.Sit ? 6 : crouch ? 5 : 3;
            // Legs and skirt go into g and are never shifted. The upper body goes into upper and
            // is pasted with lean and drop, so the feet stay planted while the torso bobs or sinks.
            Rows(g, Bottoms(baseRows, o, skirt && !crouch, knee), 0, 21, pal);
            var upper = new PixelGrid(W, H);
            var near = NearArm(tool, ph, arm, stride);
            // Draw order inside upper runs back to front: far arm, backpack, torso, hood, any near
            // arm that sits behind the head, then face, hair, glasses, accessory, prop and the
            // near arm in front. Each Put overwrites, so a later layer covers an earlier one.
            Segs(upper, Sleeves(FarSegs(FarArm(work, arm, stride)), o.top, true), pal);
            if (o.acc == Acc.Backpack)
                Segs(upper, AccProfileBack, pal);
            Rows(upper, TorsoOf(o.top), 0, 14, pal);
            if (o.top == Top.Hoodie)
                Segs(upper, Hood, pal);
            var nearSegs = Sleeves(NearSegs(near), o.top, false);
            var nearBehind = HeroSprites.BehindHead.Contains(near);
            if (nearBehind)
                Segs(upper, nearSegs, pal);
            for (var y = 0; y < HeroSprites.Face.Length; y++)
            {
                var row = HeroSprites.Face[y];
                for (var x = 0; x < row.Length; x++)
                {
                    var ch = row[x];
                    // Row 7 is the eye row. A blink repaints its iris pixels as skin.
                    if (blink && ch == 'E' && y == 7)
                        ch = 'S';
                    if (ch == 'R' && !o.blush)
                        ch = 'S';
                    // Face and hair rows are authored 2 px wider, so they are drawn 2 px to the
                    // left.
                    Put(upper, x - 2, y, ch, pal);
                }
            }

            if (o.freckles)
                foreach (var (fx, fy) in FrecklesProfile)
                    Put(upper, fx, fy, 'F', pal);
            // While walking, flowing hair always trails 1 px, whatever sway was passed in.
            var hairShift = stride != 0 ? 1 : sway;
            var rows0 = HeroSprites.Hair[hairstyle];
            var from = HeroSprites.HairFlowFrom[hairstyle];
            for (var y = 0; y < rows0.Length; y++)
            {
                // Only rows from the flow start down are shifted. The scalp stays fixed to the
                // head.
                var dx = y >= from ? -hairShift : 0;
                for (var x = 0; x < rows0[y].Length; x++)
                {
                    Put(upper, x - 2 + dx, y, rows0[y][x], pal);
                }
            }

            if (o.lashes)
                Put(upper, 12, 6, 'K', pal);
            if (glasses == 1)
            {
                foreach (var (lx, ly) in new[] { (11, 6), (10, 7), (12, 7), (10, 8), (12, 8), (11, 9), (8, 7), (9, 7) })
                    Put(upper, lx, ly, 'K', pal);
                Put(upper, 11, 7, 'W', pal);
            }
            else if (glasses == 2)
            {
                // shades: the brows show above, the tint covers the eyes
                for (var sx = 9; sx < 14; sx++)
                {
                    Put(upper, sx, 7, 'K', pal);
                    if (sx >= 10)
                        Put(upper, sx, 8, 'K', pal);
                }

                Put(upper, 11, 7, 'W', pal);
            }

            // A Backpack was already drawn behind the torso, so it is skipped here.
            if (o.acc is not (Acc.None or Acc.Backpack))
                Segs(upper, o.acc == Acc.Scarf && stride != 0 ? ScarfFlying : AccProfile[(int)o.acc], pal);
            if (arm == HeroArt.Arm.Hold)
            {
                var prop = PropSegs(PropOf(pose));
                if (prop != null)
                    Segs(upper, prop, pal);
            }

            if (!nearBehind)
                Segs(upper, nearSegs, pal);
            var lean = Lean(work);
            // Example: a sitting idle frame on frame 2 drops 1 (bob) + 0 + 5 + 0 = 6 px.
            var drop = Bob(frame) + WorkDrop(work) + PoseDrop(pose) + breath;
            if (armOnly)
            {
                var buf = new PixelGrid(W, H);
                if (!nearBehind)
                {
                    var arms = new PixelGrid(W, H);
                    if (arm == HeroArt.Arm.Hold) // prop rides the near hand
                    {
                        var prop = PropSegs(PropOf(pose));
                        if (prop != null)
                            Segs(arms, prop, pal);
                    }

                    Segs(arms, nearSegs, pal);
                    buf.Paste(arms, lean.x, lean.y + drop);
                    // The outline runs after the paste so it traces the shifted pixels.
                    buf.OutlineColored(Hex("#2a1d2e"));
                }

                return buf.ToTexture();
            }

            g.Paste(upper, lean.x, lean.y + drop);
            g.OutlineColored(Hex("#2a1d2e"));
            // mid-strike smear rides the blade, over the outline
            if (ph == 2)
                Smear(g, tool, lean.y + drop);
            return g.ToTexture();
        }

        static Texture2D BuildFront(Dictionary<char, Color32> pal, bool blink, Outfit o, int breath)
        {
            var hairstyle = o.hair;
            var glasses = o.glasses;
            var g = new PixelGrid(W, H);
            var skirt = o.top == Top.Dress || o.top == Top.Sundress || o.bottom == Bottom.Skirt;
            Rows(g, Bottoms(skirt ? HeroSprites.SkirtFront : HeroSprites.LegsFront, o, skirt, 3), 0, 21, pal);
            var fg = new PixelGrid(W, H);
            Rows(fg, TorsoFrontOf(o.top), 0, 14, pal);
            for (var y = 0; y < HeroSprites.FaceFront.Length; y++)
            {
                var row = HeroSprites.FaceFront[y];
                for (var x = 0; x < row.Length; x++)
                {
                    var ch = row[x];
                    if (blink && ch == 'E' && y == 7)
                        ch = 'S';
                    if (ch == 'R' && !o.blush)
                        ch = 'S';
                    Put(fg, x, y, ch, pal);
                }
            }

            if (o.freckles)
                foreach (var (fx, fy) in FrecklesFront)
                    Put(fg, fx, fy, 'F', pal);
            // front hair is centred and never sways
            Rows(fg, HeroSprites.HairFront[Mathf.Clamp(hairstyle, 0, HeroSprites.HairFront.Length - 1)], 0, 0, pal);
            if (o.lashes)
            {
                Put(fg, 4, 6, 'K', pal);
                Put(fg, 11, 6, 'K', pal);
            }

            if (glasses == 1)
            {
                // ring inside lash line (7,7)-(8,7), glint out
                foreach (var cx in new[] { 5, 10 })
                {
                    // This draws a ring around each eye centre at x 5 and 10: pixels on both sides
                    // on rows 7 and 8, plus one above and one below. The centre then gets a white
                    // glint.
                    foreach (var (dx, dy) in new (int, int)[] { (-1, 0), (1, 0), (-1, 1), (1, 1), (0, -1), (0, 2) })

                        Put(fg, cx + dx, 7 + dy, 'K', pal);
                    Put(fg, cx, 7, 'W', pal);
                }

                // These two pixels are the bridge between the lenses.
                Put(fg, 7, 7, 'K', pal);
                Put(fg, 8, 7, 'K', pal);
            }
            else if (glasses == 2)
            {
                for (var sx = 3; sx < 13; sx++)
                {
                    Put(fg, sx, 7, 'K', pal);
                    // Columns 7 and 8 are left open on row 8 so the shades read as two lenses
                    // under one bar.
                    if (sx != 7 && sx != 8)
                        Put(fg, sx, 8, 'K', pal);
                }

                Put(fg, 4, 7, 'W', pal);
                Put(fg, 9, 7, 'W', pal);
            }

            if (o.acc != Acc.None)
                Segs(fg, AccFront[(int)o.acc], pal);
            // Only the upper layer moves by breath. The legs in g keep their place.
            g.Paste(fg, 0, breath); // inhale only: nose & shoulders hold still
            g.OutlineColored(Hex("#2a1d2e"));
            return g.ToTexture();
        }

        static Dictionary<char, Color32> Palette(Color32 hair, Color32 skin, Color32 shirt, Color32 pants, Color32 shoes, int eyes = 0, Color32 acc = default)
        {
            // A transparent acc (default(Color32)) falls back to DefaultAcc.
            if (acc.a == 0)
                acc = Hex(DefaultAcc);
            var p = new Dictionary<char, Color32>
            {
                ['H'] = hair,
                ['h'] = Lerp(hair, Warm, 0.35f),
                ['J'] = Mul(hair, 0.7f),
                ['S'] = skin,
                ['s'] = Mul(skin, 0.84f),
                ['E'] = Hex(EyeColors[Mathf.Clamp(eyes, 0, EyeColors.Length - 1)]),
                ['M'] = Mul(skin, 0.62f),
                ['R'] = Lerp(skin, Hex("#e0605a"), 0.35f),
                ['F'] = Lerp(skin, Hex("#8a4a30"), 0.45f),
                ['C'] = shirt,
                ['c'] = Lerp(shirt, Warm, 0.25f),
                ['D'] = Mul(shirt, 0.72f),
                ['P'] = pants,
                ['p'] = Lerp(pants, Warm, 0.18f),
                ['Q'] = Mul(pants, 0.72f),
                ['B'] = shoes,
                ['N'] = Mul(shoes, 0.7f),
                ['A'] = acc,
                ['a'] = Lerp(acc, Warm, 0.35f),
                ['Z'] = Mul(acc, 0.68f),
            };
            // Fixed entries are applied last, so they override any computed key with the same
            // letter.
            foreach (var kv in HeroSprites.Fixed)
                p[kv.Key] = Hex(kv.Value);
            return p;
        }

        static char Patterned(char ch, int x, int y)
        {
            // pattern moves only the shirt field; icons sit where they sit
            if (s_pattern == 0 || ch is not 'C' and not 'c')
                return ch;
            switch (s_pattern)
            {
                case 1:
                    return (y & 1) != 0 ? ch : 'D'; // stripes
                case 2:
                    return (x % 3 != 0 && y % 3 != 0) ? ch : 'D'; // polka
                case 3:
                    return (y & 1) != 0 || (x + y) % 4 != 0 ? ch : 'W'; // weave
                case 4:
                    // The flower test runs first, so where both residues could match, 'f' wins
                    // over 'y'.
                    return (x * 7 + y * 5) % 11 == 0 ? 'f'                  // little flowers
                        : (x * 7 + y * 5) % 11 == 1 && (y & 1) == 0 ? 'y' : ch;
                default:
                    return ch;
            }
        }

        static void Put(PixelGrid g, int x, int y, char ch, Dictionary<char, Color32> pal)
        {
            ch = Patterned(ch, x, y);
            // '.' and ' ' are transparent, and a letter missing from the palette draws nothing.
            if (ch == '.' || ch == ' ' || !pal.TryGetValue(ch, out var c))
                return;
            // The 3 px left and 4 px top margin lets art reach x = -3 and y = -4. That room holds
            // the flying scarf tail and the front bow at y = -1.
            g.Set(HeroSprites.OX + x, HeroSprites.OY + y, c);
        }

        static void Rows(PixelGrid g, string[] rows, int x0, int y0, Dictionary<char, Color32> pal)
        {
            for (var y = 0; y < rows.Length; y++)
            {
                var row = rows[y];
                for (var x = 0; x < row.Length; x++)
                {
                    Put(g, x0 + x, y0 + y, row[x], pal);
                }
            }
        }

        static void Segs(PixelGrid g, (int x, int y, string r)[] segs, Dictionary<char, Color32> pal)
        {
            foreach (var (x, y, r) in segs)
            {
                for (var i = 0; i < r.Length; i++)
                {
                    Put(g, x + i, y, r[i], pal);
                }
            }
        }

        static char ToSkin(char c)
        {
            return c is 'C' or 'c' ? 'S' : c == 'D' ? 's' : c;
        }

        static char ToPants(char c)
        {
            return c switch
            {
                'C' => 'P',
                'D' => 'Q',
                'c' => 'p',
                _ => c
            };
        }

        static bool IsShirt(char c)
        {
            return c is 'C' or 'D' or 'c';
        }

        // — recolour tables for the clothing options —

        static string[] Bottoms(string[] rows, Outfit o, bool skirt, int knee)
        {
            var dress = o.top == Top.Dress || o.top == Top.Sundress;
            var shorts = !skirt && !dress && o.bottom == Bottom.Shorts;
            if (!dress && !shorts)
                return rows;
            // 1 marks the dress recolour and 2 marks the shorts recolour, so the same base can
            // hold both entries.
            var key = (rows, dress ? 1 : 2, knee, skirt);
            if (BottomCache.TryGetValue(key, out var cached))
                return cached;
            var res = new string[rows.Length];
            for (var y = 0; y < rows.Length; y++)
            {
                var row = rows[y].ToCharArray();
                for (var x = 0; x < row.Length; x++)
                {
                    var ch = row[x];
                    if (dress && skirt)
                        row[x] = ch == 'p' ? 'c' : ch == 'Q' ? 'D' : ch == 'P' ? 'C' : ch;
                    else if (shorts && y >= knee)
                        row[x] = ch is 'p' or 'P' ? 'S' : ch == 'Q' ? 's' : ch;
                }

                res[y] = new string(row);
            }

            if (BottomCache.Count < 256)
            {
                // Only cache known bases; keeps the dictionary from accumulating
                // every one-off trimmed slice.
                if (ReferenceEquals(rows, HeroSprites.SkirtFront) || ReferenceEquals(rows, HeroSprites.LegsFront)
                    || ReferenceEquals(rows, HeroSprites.SkirtSit) || ReferenceEquals(rows, HeroSprites.LegsSit)
                    || ReferenceEquals(rows, HeroSprites.LegsCrouch))
                    BottomCache[key] = res;
            }

            return res;
        }

        static (int x, int y, string r)[] Sleeves((int x, int y, string r)[] segs, Top top, bool far)
        {
            // Shirt and Overalls keep full sleeves, so the original segments come back unchanged.
            if (top is not (Top.Shirt or Top.Overalls) && segs.Length > 0)
            {
                var key = (segs, top, far);
                if (SleeveCache.TryGetValue(key, out var cached))
                    return cached;
                // This is a shallow clone. Each tuple is a value, and each row string is replaced
                // below, so the shared table is never changed.
                var res = ((int x, int y, string r)[])segs.Clone();
                // The far arm turns to skin from its second segment and the near arm from its
                // third. The shoulder segments before that stay shirt.
                var skinFrom = far ? 1 : 2;
                var topmost = -1;
                for (var i = 0; i < res.Length; i++)
                {
                    if (res[i].r.IndexOfAny(new[] { 'C', 'c', 'D' }) >= 0)
                        topmost = i;
                }

                for (var i = 0; i < res.Length; i++)
                {
                    var row = res[i].r.ToCharArray();
                    for (var k = 0; k < row.Length; k++)
                    {
                        if (!IsShirt(row[k]))
                            continue;
                        if (top is Top.Tee or Top.Dress or Top.Sundress)
                        {
                            // A Sundress bares the whole arm, while Tee and Dress bare it only
                            // past the shoulder segments.
                            if (top == Top.Sundress || i >= skinFrom)
                                row[k] = ToSkin(row[k]);
                            continue;
                        }

                        // The last segment that holds shirt pixels becomes a dark cuff on Sweater
                        // and Hoodie.
                        if (top is Top.Sweater or Top.Hoodie && i == topmost)
                            row[k] = 'D';
                    }

                    res[i] = (res[i].x, res[i].y, new string(row));
                }

                SleeveCache[key] = res;
                return res;
            }

            return segs;
        }

        static string[] TorsoOf(Top top)
        {
            if (TorsoCache.TryGetValue(top, out var c))
                return c;
            var rows = new char[HeroSprites.Torso.Length][];
            void SetCell(int x, int y, char ch)
            {
                if (y < 0 || y >= rows.Length || x < 0 || x >= rows[y].Length)
                    return;
                if (rows[y][x] == '.')
                    return; // never invent fabric where the frame has none
                rows[y][x] = ch;
            }

            for (var y = 0; y < rows.Length; y++)
            {
                rows[y] = HeroSprites.Torso[y].ToCharArray();
            }

            switch (top)
            {
                case Top.Sweater: // rib trim at the neckline
                    for (var x = 0; x < 16; x++)
                        if (IsShirt(rows[0][x]))
                            rows[0][x] = 'D';
                    break;

                case Top.Hoodie: // drawstrings + pocket seam
                    SetCell(6, 4, 'D');
                    SetCell(9, 4, 'D');
                    for (var x = 6; x <= 9; x++)
                        SetCell(x, 5, 'D');
                    SetCell(10, 1, 'W');
                    SetCell(10, 2, 'W');
                    break;

                case Top.Sundress: // halter over the chest, straps down the back
                    for (var x = 0; x < 16; x++)
                        if (IsShirt(rows[0][x]) && x != 8)
                            rows[0][x] = 'S';
                    break;

                case Top.Overalls: // bib over a thin shirt, straps right of the spine
                    // From row 3 down, the shirt recolours to pants colours for the bib. Rows 0-2
                    // stay shirt, apart from the strap in column 8.
                    for (var y = 3; y < rows.Length; y++) // ends at the hip line
                    for (var x = 0; x < 16; x++)
                        rows[y][x] = ToPants(rows[y][x]);
                    for (var y = 0; y < 3; y++)
                        SetCell(8, y, 'P'); // strap to the right of the spine
                    SetCell(7, 4, 'Q');
                    SetCell(8, 4, 'Q');
                    break;
            }

            var res = new string[rows.Length];
            for (var y = 0; y < rows.Length; y++)
                res[y] = new string(rows[y]);
            return TorsoCache[top] = res;
        }

        static string[] TorsoFrontOf(Top top)
        {
            if (TorsoFrontCache.TryGetValue(top, out var cached))
                return cached;
            var rows = new char[HeroSprites.TorsoFront.Length][];
            for (var y = 0; y < rows.Length; y++)
                rows[y] = HeroSprites.TorsoFront[y].ToCharArray();

            for (var y = 0; y < rows.Length; y++)
            {
                for (var x = 0; x < rows[y].Length; x++)
                {
                    var c = rows[y][x];
                    if (!IsShirt(c))
                        continue;
                    // Columns 0-3 and 12 and up are the sleeves in the front torso. Tee and Dress
                    // bare them from row 2, and Sweater and Hoodie get a dark cuff on row 5.
                    if (IsSleeveEdge(x))
                    {
                        // Sleeve ends — dress/tee gives bare skin like Sleeves().
                        if (top == Top.Sundress || top is Top.Tee or Top.Dress && y >= 2)
                            rows[y][x] = ToSkin(c);
                        else if (top is Top.Sweater or Top.Hoodie && y == 5)
                            rows[y][x] = 'D';
                        continue;
                    }

                    if (top == Top.Sweater && y == 0)
                        rows[y][x] = 'D';
                    // hem rib
                    if (top == Top.Hoodie && y == 0) // hood collar
                        rows[y][x] = 'D';
                    if (top == Top.Hoodie && y == 4) // pocket flap
                    {
                        if (x == 5 || x == 10)
                            rows[y][x] = 'D';
                    }

                    if (top == Top.Sundress && y == 0 && x != 5 && x != 10) // shoulder straps
                        rows[y][x] = 'S';
                    if (top == Top.Overalls && y >= 3)
                        rows[y][x] = ToPants(c);
                    // bib over shirt
                    if (top == Top.Overalls && y < 3 && (x == 5 || x == 10)) // bib straps
                        rows[y][x] = 'P';
                }
            }

            if (top == Top.Hoodie)
            {
                rows[1][7] = 'W'; // pocket zip pull
                rows[1][8] = 'W';
            }

            var res = new string[rows.Length];
            for (var y = 0; y < rows.Length; y++)
                res[y] = new string(rows[y]);
            return TorsoFrontCache[top] = res;
        }

        static string NearArm(HeroArt.Tool tool, int phase, HeroArt.Arm arm, int stride)
        {
            if (phase > 0)
            {
                switch (tool)
                {
                    case HeroArt.Tool.Axe: return "axe" + phase;
                    case HeroArt.Tool.Pick: return "pick" + phase;
                    case HeroArt.Tool.Hammer: return "hammer" + phase;
                    case HeroArt.Tool.Bucket: return "bucket" + phase;
                    case HeroArt.Tool.Beds:
                        // Beds and Flowers share the trowel windup (phase 1) and follow-through
                        // (phase 3). They differ only at the strike, phase 2.
                        return phase == 3 ? "trowel3" : phase == 1 ? "trowel1" : "sprout2";
                    case HeroArt.Tool.Flowers:
                        return phase == 3 ? "trowel3" : phase == 1 ? "trowel1" : "flower2";
                    case HeroArt.Tool.Mushroom:
                        return phase == 3 ? "hold" : phase == 1 ? "reach1" : "mushroom2";
                }
            }

            switch (arm)
            {
                case HeroArt.Arm.Wave: return "wave";
                case HeroArt.Arm.Drink: return "drink";
                case HeroArt.Arm.Hold: return "hold";
                case HeroArt.Arm.Five: return "five";
                case HeroArt.Arm.Windup: return "windup";
                case HeroArt.Arm.Hug: return "hug";
                case HeroArt.Arm.Lap: return "hold";
                case HeroArt.Arm.Point: return "wave";
            }

            // Stride 2 swings the near arm back and stride -2 swings it forward, opposite to the
            // legs.
            return stride == 2 ? "back2" : stride == 1 ? "back1" : stride == 0 ? "hang" : stride == -1 ? "fwd1" : "fwd2";
        }

        static string FarArm(int work, HeroArt.Arm arm, int stride)
        {
            // hug is symmetric: two arms around the prop don't swing
            if (work == 0 && arm == HeroArt.Arm.Hug)
                return "hug";
            // Any work or gesture keeps the far arm hidden. On a plain walk it shows only at full
            // stride, so at most one sleeve is visible at a time.
            return work > 0 || arm != HeroArt.Arm.None ? "none" : stride >= 2 ? "fwd" : stride <= -2 ? "back" : "none";
        }

        static (int x, int y, string r)[] PropSegs(HeroArt.Prop p)
        {
            var i = (int)p;
            if (i <= 0)
                return null;
            // Values below HeroSprites.Props.Length come from that table. Values at or past it
            // index ForestProps counting from 6, so Skewer (6) reads ForestProps[0].
            if (i < HeroSprites.Props.Length)
                return HeroSprites.Props[i];
            i -= 6;
            return i < 0 || i >= ForestProps.Length ? null : ForestProps[i];
        }

        static (int x, int y, string r)[] NearSegs(string near)
        {
            return GestureNear.TryGetValue(near, out var g) ? g : HeroSprites.Near[near];
        }

        static (int x, int y, string r)[] FarSegs(string far)
        {
            return far == "hug" ? FarHug : HeroSprites.Far[far];
        }

        static char[][] Blank(int w, int h)
        {
            var rows = new char[h][];
            for (var y = 0; y < h; y++)
            {
                rows[y] = new char[w];
                for (var x = 0; x < w; x++)
                rows[y][x] = '.';
            }

            return rows;
        }

        static string[] ToRows(char[][] rows)
        {
            var r = new string[rows.Length];
            for (var y = 0; y < rows.Length; y++)
                r[y] = new string(rows[y]);
            return r;
        }

        /// <summary>
        /// Authored contact frames: back leg extends with the stride; the
        /// front foot steps forward off the body and plants.
        /// </summary>
        static string[] LegsWalk(int frame)
        {
            var stride = Stride[frame];
            var rows = Blank(16, 8);
            void Set(int x, int r, char ch)
            {
                if (x >= 0 && x < 16 && r >= 0 && r < 8)
                    rows[r][x] = ch;
            }

            for (var i = 0; i < 6; i++)
                Set(5 + i, 0, "pPPPPQ"[i]);
            for (var i = 0; i < 6; i++)
            {
                Set(5 + i, 1, "pPPPPQ"[i]);
            }

            // The near foot lifts on frames 1 and 7 and the far foot on frames 3 and 5. On frames
            // 0, 2, 4 and 6 both feet are on the ground.
            var near = (frame is 1 or 7 ? 1 : 0);
            var far = (frame is 3 or 5 ? 1 : 0);
            // Stride ±2 gives a foot offset of ±3 (2 × 1.5 = 3). Stride ±1 gives ±2, because 1.5
            // rounds to the even number 2.
            var move = Mathf.RoundToInt(stride * 1.5f);
            // (x, dir, lift, knee, foot): air drops alternate, standing fills
            var legs = new (int x, int dir, int lift, string knee, string foot)[]
            {
                (5, -move, far, "PQQ", "NNNN"),
                (8, move, near, "pPQ", "NBBB"),
            };
            foreach (var (x, dir, lift, knee, foot) in legs)
            {
                // A lifted leg is one row shorter, and its shin pushes 1 px forward from row 3
                // down.
                for (var y = 2; y < 6 - lift; y++)
                {
                    var t = (y - 1) / 4f;
                    var dx = Mathf.RoundToInt(dir * t) + (lift > 0 && y >= 3 ? 1 : 0);
                    for (var i = 0; i < knee.Length; i++)
                        Set(x + dx + i, y, knee[i]);
                }

                var bx = x + dir + lift;
                for (var i = 0; i < foot.Length; i++)
                {
                    Set(bx + i, 6 - lift, foot[i]);
                    Set(bx + i, 7 - lift, foot[i]);
                }

                // This extends the sole 1 px forward, so the shoe is one pixel longer at the sole
                // than at the top.
                Set(bx + foot.Length, 7 - lift, foot[foot.Length - 1]);
            }

            return ToRows(rows);
        }

        static string[] SkirtWalk(int frame)
        {
            var stride = Stride[frame];
            // The hem swings against the stride, 1 px.
            var off = stride > 0 ? -1 : stride < 0 ? 1 : 0;
            var rows = Blank(16, 8);
            void Set(int x, int r, char ch)
            {
                if (x >= 0 && x < 16 && r >= 0 && r < 8)
                    rows[r][x] = ch;
            }

            for (var i = 0; i < 6; i++)
                Set(5 + i, 0, "pPPPPQ"[i]); // hip line
            for (var i = 0; i < 8; i++)
                Set(4 + i, 1, "pPPPPPPQ"[i]);
            for (var i = 0; i < 10; i++)
            {
                Set(3 + off + i, 2, "pPPPPPPPPQ"[i]);
                Set(3 + off + i, 3, 'Q');
            }

            var move = Mathf.RoundToInt(stride * 1.5f);
            // skirt: no degree-1 bend, no degree-4
            foreach (var (x, dir, knee, foot) in new[] { (5, -move, "ss", "NNN"), (8, move, "SS", "NBB") })
            {
                for (var y = 4; y <= 5; y++)
                {
                    for (var i = 0; i < knee.Length; i++)
                        Set(x + 1 + Mathf.RoundToInt(dir * (y - 3) / 3f) + i, y, knee[i]);
                }

                var bx = x + dir;
                for (var i = 0; i < foot.Length; i++)
                {
                    Set(bx + 1 + i, 6, foot[i]);
                    Set(bx + 1 + i, 7, foot[i]);
                }
            }

            return ToRows(rows);
        }

        /// <summary>
        /// Near-hand leftover-colour smear over the finished frame. Overdraws
        /// only empty pixels — the image keeps its outline — and fakes the
        /// blur by ramping opacity down along the arc behind the blade.
        /// </summary>
        static void Smear(PixelGrid g, HeroArt.Tool tool, int y0)
        {
            if (tool != HeroArt.Tool.Axe && tool != HeroArt.Tool.Pick && tool != HeroArt.Tool.Hammer)
                return;
            // The arc's radius is the tool's reach. The hammer runs 6.5 px across and 8 px high,
            // the axe and pick 8 by 11.
            var reach = tool == HeroArt.Tool.Hammer ? 6.5f : 8f; // hammer is short
            var top = tool == HeroArt.Tool.Hammer ? 8f : 11f;
            var chestX = 13f; // body surface
            var chestY = 14f + y0;
            for (var band = 0; band < 2; band++)
            {
                // The sweep runs from -80° to 55° in 3° steps. u goes 0→1 along it, so alpha ramps
                // from 50 to 180 toward the end of the swing.
                for (float deg = -80; deg <= 55; deg += 3)
                {
                    var u = (deg + 80) / 135f;
                    var a = deg * Mathf.Deg2Rad;
                    // x is clamped to 21, the last column, so the sweep can't leave the 22-wide
                    // frame on the right.
                    var x = Mathf.Min(21, Mathf.RoundToInt(chestX + (reach - band) * Mathf.Cos(a)));
                    var yy = Mathf.RoundToInt(chestY + (top - band) * Mathf.Sin(a));
                    // The inner band is one pixel closer to the chest and drawn at 45% of that
                    // alpha.
                    var al = (byte)((50f + 130f * u) * (band == 0 ? 1f : 0.45f));
                    // Only fully transparent pixels are painted, so the body and its outline
                    // always stay on top.
                    if (g.At(x, yy).a == 0)
                        g.Set(x, yy, new Color32(255, 250, 235, al));
                }
            }
        }

        internal static bool Same(Color32 a, Color32 b)
        {
            return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        }

        internal static Color32 Mul(Color32 c, float k)
        {
            // Alpha is forced to 255, so shaded palette colours are always opaque.
            return new Color32((byte)(c.r * k), (byte)(c.g * k), (byte)(c.b * k), 255);
        }

        // — pixel images —

        internal static Color32 Lerp(Color32 a, Color32 b, float t)
        {
            return Color32.Lerp(a, b, t);
        }

        internal static Color32 Hex(string h)
        {
            // An empty or unparsable colour gives mid-grey rather than throwing.
            return !string.IsNullOrEmpty(h) && ColorUtility.TryParseHtmlString(h, out var c)
                ? (Color32)c
                : new Color32(128, 128, 128, 255);
        }

        internal static bool IsSleeveEdge(int x)
        {
            return x <= 3 || x >= 12;
        }
    }
}
