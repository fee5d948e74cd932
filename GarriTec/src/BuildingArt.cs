using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    // Richer building sprites for the public farm. Unlike HeroArt's 12px figures these are drawn
    // at their real on-screen size, so they can carry actual detail: planked walls, a roof,
    // a window, a door.
    //
    // All pixel work goes through PixelGrid; nothing here knows about PNG files.
    public static class BuildingArt
    {
        static readonly Dictionary<string, Texture2D> Cache = new();

        static readonly Color32 White = new Color32(255, 255, 255, 255);

        public const int BedVariants = 12;

        /// Square building texture. `kind` picks the drawing; `tint` overrides the base colour
        /// where that's meaningful (tents). `variant` picks a field bed's soil and crop rows
        /// and the allotment's flower bed, so a second allotment grows something other than
        /// a copy of the first's.
        public static Texture2D Get(string kind, int w, int h, string tint = null, int variant = 0)
        {
            // The key combines every argument that changes the pixels. Two calls that differ only
            // in tint or variant get separate textures.
            string key = kind + w + "x" + h + tint + "v" + variant;
            // A destroyed Texture2D compares equal to null in Unity, so an entry whose texture has
            // been destroyed is redrawn rather than handed back.
            if (Cache.TryGetValue(key, out Texture2D cached) && cached != null) return cached;

            var g = new PixelGrid(w, h);
            switch (kind)
            {
                case "workshop": Workshop(g, w, h); break;
                case "warehouse": Warehouse(g, w, h); break;
                case "beds": Beds(g, w, h, variant); break;
                case "flowers": Flowers(g, w, h, variant); break;
                case "stall": Stall(g, w, h); break;
                case "mine": Mine(g, w, h); break;
                case "pen": Pen(g, w, h); break;
                case "atelier": Atelier(g, w, h); break;
                // Only the tent reads tint. For every other kind the tint only goes into the cache
                // key. With no tint the tent falls back to a fixed canvas colour.
                case "tent": Tent(g, w, h, H(tint ?? "#c9a35a")); break;
                case "scaffold": Scaffold(g, w, h); break;
                case "chest": Chest(g, w, h); break;
                case "fence": Fence(g, w, h); break;
                case "bench": Bench(g, w, h); break;
                case "lantern": Lantern(g, w, h); break;
                case "well": Well(g, w, h); break;
                case "scarecrow": Scarecrow(g, w, h); break;
                // The "planter" kind always draws flower variant 0, whatever variant is passed in.
                case "planter": Flowers(g, w, h, 0); break;
                case "pond": Pond(g, w, h); break;
            }
            // The pond's water is ground, so it gets no rim.
            if (kind != "pond") g.Rim(0.35f);
            // The outline runs after the rim so it wraps the finished silhouette, including the
            // rim-lightened edge.
            g.Outline(HeroArt.Outline);

            // The cache is dropped whole once it holds more than 256 textures, so every sprite
            // after that is redrawn once and then cached again. Nothing is evicted one entry at a
            // time.
            if (Cache.Count > 256) Cache.Clear();
            return Cache[key] = g.ToTexture();
        }

        static Color32 H(string s) => HeroArt.Hex(s);
        static Color32 Dark(Color32 c, float k = 0.75f) => HeroArt.Mul(c, k);
        static Color32 Light(Color32 c, float t = 0.25f) => HeroArt.Lerp(c, White, t);

        // --- shapes the buildings share -------------------------------------------------

        /// Horizontal planks with a darker seam — walls and the stall's counter.
        static void Planks(PixelGrid g, int x, int y, int w, int h, Color32 c)
        {
            g.Rect(x, y, w, h, c);
            // Seams fall every 4 px, starting 3 px in, so a plank never begins with a seam.
            for (int px = x + 3; px < x + w; px += 4) g.Rect(px, y, 1, h, Dark(c, 0.78f));
            g.Rect(x, y, w, 1, Light(c, 0.2f)); // catch: top edge only
        }

        /// Gable roof — an isoceles triangle apex..eave over `w` px, inset each side by `inset`,
        /// shingled in alternating courses.
        static void Gable(PixelGrid g, int w, int apex, int eave, Color32 c, int inset = 0)
        {
            for (int y = apex; y <= eave; y++)
            {
                // At the apex half is 1, a 2 px tip. At the eave it reaches w / 2 - inset + 1. The
                // +1 keeps every course at least two pixels wide, even when apex equals eave.
                int half = (int)((y - apex) / (float)Mathf.Max(1, eave - apex) * (w / 2f - inset)) + 1;
                // The shingle colour switches every three rows, counted from y = 0 rather than
                // from the apex.
                g.Rect(w / 2 - half, y, half * 2, 1, (y / 3) % 2 == 0 ? c : Dark(c, 0.88f));
            }
            // Eave shadow: roof and wall meeting is where a building reads as solid.
            g.Rect(inset, eave, w - inset * 2, 1, Dark(c, 0.7f));
        }

        static void Window(PixelGrid g, int x, int y, int s, Color32 frame)
        {
            Color32 pane = H("#8fd3ff");
            // The frame is drawn one pixel beyond the pane on every side. It has to come first so
            // the pane covers its middle.
            g.Rect(x - 1, y - 1, s + 2, s + 2, frame);
            g.Rect(x, y, s, s, pane);
            g.Rect(x, y, s, s / 2, Light(pane, 0.35f)); // reflection in the lit top half
            g.Rect(x + s / 2, y, 1, s, frame);          // mullions
            g.Set(x + 1, y + 1, White);
        }

        // --- the buildings ---------------------------------------------------------------

        static void Workshop(PixelGrid g, int w, int h)
        {
            Color32 wall = H("#9a6a3f");
            int wallTop = (int)(h * 0.38f);
            Planks(g, 2, wallTop, w - 4, h - wallTop, wall);

            // Roof: a slope widening toward the eave, shingled in alternating courses.
            for (int y = 1; y <= wallTop; y++)
                g.Rect(0, y, (int)(w * (0.55f + 0.45f * y / wallTop)), 1, y / 2 % 2 == 0 ? H("#6e5a4a") : H("#5e4c3e"));

            // Wide door with a step and jambs.
            int doorW = w * 3 / 5, doorX = w / 5, doorTop = wallTop + 3;
            // The door is drawn after the planks, so it covers their seams.
            g.Rect(doorX, doorTop, doorW, h - doorTop, H("#3a2a1e"));
            g.Rect(doorX + 1, h - 6, doorW - 2, 2, H("#b58a5a"));  // step
            g.Rect(doorX + 2, h - 4, 1, 4, H("#7a5230"));          // jamb
            g.Rect(doorX + doorW - 3, h - 4, 1, 4, H("#7a5230"));

            // Signboard: forge tongs + anvil, picked so the forge reads at a glance.
            int sx = w / 5, sy = doorTop;
            g.Rect(sx + doorW / 2, sy + 2, 5, 3, H("#9aa3ad"));       // anvil top
            g.Rect(sx + doorW / 2 + 1, sy + 5, 3, 3, H("#6b6b75"));   // post
            for (int i = 0; i < 5; i++)                               // tongs, crossed
                g.Set(sx + 3 + i, sy + 3 + (i % 2), H("#c3cad2"));
            // A small plate on the wall.
            g.Rect(w - 8, wallTop + 3, 5, 4, H("#d8b27a"));
            g.Set(w - 6, wallTop + 4, H("#5a3a22"));
        }

        static void Warehouse(PixelGrid g, int w, int h)
        {
            Color32 wall = H("#a8443a");
            int wallTop = (int)(h * 0.4f);
            Planks(g, 2, wallTop, w - 4, h - wallTop, wall);
            Gable(g, w, 1, wallTop, H("#5a4a44"));

            // Grain door with an X brace and a light above it.
            int doorW = w / 3, doorX = w / 2 - doorW / 2, doorTop = wallTop + 4;
            g.Rect(doorX, doorTop, doorW, h - doorTop, H("#8a3a30"));
            g.Rect(doorX, doorTop, doorW, 1, White);
            g.Rect(doorX, doorTop, 1, h - doorTop, White);
            g.Rect(doorX + doorW - 1, doorTop, 1, h - doorTop, White);
            // The two diagonals step down (h - doorTop) / doorW rows per column. Together they
            // cross to make the X brace across the whole door.
            for (int i = 0; i < doorW; i++)
            {
                g.Set(doorX + i, doorTop + i * (h - doorTop) / doorW, White);
                g.Set(doorX + doorW - 1 - i, doorTop + i * (h - doorTop) / doorW, White);
            }
            g.Ellipse(w / 2f, wallTop - 3, 2.5f, 2.5f, H("#ffd27a"));
        }

        /// Field layouts: three crop rows from the variant's crop set, over one of three soils.
        /// Reading a farm's 2nd or 3rd allotment off the village, the different crops say that
        /// another family farms there now.
        static void Beds(PixelGrid g, int w, int h, int variant = 0)
        {
            // --- the square's ground: the soil tone (warm earth / pale gravel / slate flint)
            // follows the variant, so only the soil underneath changes ---
            int soilKind = variant / CropSets.Length % 2 == 0 ? variant % 3 : (variant + 1) % 3;
            Color32 soil = soilKind == 2 ? H("#9aa3ad") : soilKind == 1 ? H("#c8a070") : H("#a8683a");
            Color32 soilEdge = H("#5a3a33");
            // Raised soil within the plot and a darker edgeline framing it.
            int soilH = Mathf.Min(5, Mathf.Max(3, h / 3));
            int top = h - soilH;
            g.Rect(0, top, w, soilH, soil);
            g.Rect(0, top, w, 1, Light(soil, 0.25f));     // grows toward the sky
            g.Rect(0, h - 1, w, 1, Dark(soil, 0.7f));
            if (soilKind == 2) // flinty slate: shards, not a granular grain
                for (int x = 0; x < w; x += 4) { g.Rect(x, top + 1, 1, soilH / 2, Dark(soil, 0.8f)); g.Rect(x + 2, top + 1 + (soilH / 2), 1, soilH / 2 - 1, Dark(soil, 0.8f)); }

            else
                for (int x = 5; x < w - 1; x += 6) g.Rect(x, top + 1, 1, soilH - 2, Dark(soil, 0.82f));

            // The edgeline sits one pixel above the soil band. The crops draw upward from top, so
            // they overlap this line rather than the soil.
            g.Rect(1, top - 1, w - 2, 1, soilEdge);
            for (int x = 2; x < w - 2; x += 3) g.Set(x, top - 1, Light(soilEdge, 0.18f));

            // Three rows, each growing its crop from the variant's set.
            Crop[] rowCrops = CropSets[(variant % CropSets.Length + CropSets.Length) % CropSets.Length];
            // The plot is split into thirds. The outer rows stop 2 px from the sprite edge and the
            // inner boundaries keep a 2 px gap between rows. With w = 30 the rows span 2..9,
            // 11..19 and 21..28.
            int rowW = w / 3;
            for (int row = 0; row < 3; row++)
            {
                // x1 is exclusive in every crop loop below, so each row's plants stay short of the
                // next row's first column.
                int x0 = row == 0 ? 2 : row * rowW + 1;
                int x1 = row == 2 ? w - 2 : (row + 1) * rowW - 1;
                CropRow(g, rowCrops[row], x0, x1, top);
            }
        }

        enum Crop { Carrot, Pumpkin, Flax, Cabbage, Tomato, Sunflower, Strawberry, Beet }
        static readonly Crop[][] CropSets = { new[] { Crop.Carrot, Crop.Pumpkin, Crop.Flax }, new[] { Crop.Cabbage, Crop.Tomato, Crop.Carrot }, new[] { Crop.Sunflower, Crop.Strawberry, Crop.Cabbage }, new[] { Crop.Tomato, Crop.Beet, Crop.Pumpkin }, new[] { Crop.Strawberry, Crop.Carrot, Crop.Sunflower }, new[] { Crop.Beet, Crop.Flax, Crop.Tomato } };

        static void CropRow(PixelGrid g, Crop crop, int x0, int x1, int top)
        {
            Color32 stem = H("#2f7a4a"), sprout = H("#5aa84f");
            switch (crop)
            {
                case Crop.Carrot: // a sprout then a buried orange nose
                    for (int x = x0; x < x1 - 1; x += 3)
                    {
                        g.Set(x, top - 2, H("#e0782e")); g.Rect(x, top - 5, 1, 3, stem);
                        g.Set(x - 1, top - 4, sprout); g.Set(x + 1, top - 5, sprout); g.Set(x, top - 6, sprout);
                    }

                    break;
                case Crop.Pumpkin: // ground-creepers
                    for (int x = x0 + 2; x < x1 - 1; x += 5)
                    {
                        g.Ellipse(x + 0.5f, top - 2.5f, 2.4f, 1.9f, H("#e0782e"));
                        g.Set(x - 1, top - 3, H("#f5b84a")); g.Set(x + 1, top - 2, H("#b8482c"));
                        g.Set(x, top - 5, stem); g.Set(x + 1, top - 5, sprout);
                    }

                    break;
                case Crop.Flax: // fair-height blue spikes
                    for (int x = x0; x < x1; x += 2)
                    {
                        // Flax height is 4, 5 or 6 px, depending on the column, so neighbouring
                        // spikes differ without any randomness.
                        int ht = 4 + (x * 7) % 3;
                        g.Rect(x, top - 1 - ht, 1, ht, stem);
                        g.Set(x, top - 2 - ht, x / 2 % 2 == 0 ? H("#6a9ae0") : H("#9ec0f0"));
                    }

                    break;
                case Crop.Cabbage: // big round heads
                    for (int x = x0 + 2; x < x1 - 1; x += 5)
                    {
                        g.Ellipse(x + 0.5f, top - 2.2f, 2.6f, 1.8f, H("#4f9a55"));
                        g.Ellipse(x + 0.2f, top - 2.6f, 1.6f, 1.3f, H("#b8e08a"));
                        g.Set(x - 1, top - 3, H("#e0f4c0"));
                    }

                    break;
                case Crop.Tomato: // a caned vine, red fruit hanging by it
                    for (int x = x0 + 1; x < x1 - 1; x += 4)
                    {
                        g.Rect(x, top - 8, 1, 7, H("#b08a52"));
                        g.Ellipse(x + 0.5f, top - 4.5f, 1.8f, 3f, stem);
                        g.Set(x + 1, top - 6, sprout);
                        g.Set(x - 1, top - 4, H("#d8433a")); g.Set(x + 1, top - 3, H("#e8573a")); g.Set(x, top - 6, H("#d8433a"));
                    }

                    break;
                case Crop.Sunflower: // the one truly tall crop
                    for (int x = x0 + 2; x < x1 - 1; x += 5)
                    {
                        // Sunflower stems are 8 to 10 px, tall enough that the head clears the
                        // other two rows in the same plot.
                        int ht = 8 + (x * 7) % 3;
                        g.Rect(x, top - 1 - ht, 1, ht, stem);
                        g.Set(x - 1, top - 4, sprout); g.Set(x + 1, top - 6, sprout);
                        int hy = top - 2 - ht;
                        g.Rect(x - 1, hy - 2, 3, 5, H("#f2c230")); g.Rect(x - 2, hy - 1, 5, 3, H("#f2c230"));
                        g.Set(x - 2, hy - 1, H("#f5d860"));
                        g.Rect(x - 1, hy - 1, 3, 3, H("#6a4428"));
                        g.Set(x - 1, hy - 1, H("#8a5a38"));
                    }

                    break;
                case Crop.Strawberry: // a low leaf rosette with the odd berry showing
                    for (int x = x0; x < x1 - 1; x += 3)
                    {
                        g.Rect(x, top - 3, 2, 2, stem); g.Set(x + 1, top - 3, sprout);
                        g.Set(x + (x / 3 % 2), top - 2, H("#e0304a"));
                        if (x / 3 % 3 == 0) g.Set(x, top - 4, H("#fff4e0")); // a flower first
                    }

                    break;
                case Crop.Beet: // a round dark root head, only the leaves showing
                    for (int x = x0 + 1; x < x1 - 1; x += 3)
                    {
                        g.Set(x, top - 2, H("#8a2848")); g.Set(x + 1, top - 2, H("#6a1a38")); // buried top
                        g.Rect(x, top - 5, 1, 3, H("#a83050"));
                        g.Set(x - 1, top - 5, stem); g.Set(x + 1, top - 6, sprout); g.Set(x, top - 6, stem);
                    }

                    break;
            }
        }
        // Not a producer — a planter, drawn the same way as the beds above.

        static readonly string[][] FlowerColors = { new[] { "#e36a8f", "#f2d04b", "#b98ae0", "#ff8a5a", "#f3efe2" },
            new[] { "#d8433a", "#f3efe2", "#d8433a", "#e36a8f" }, new[] { "#6a9ae0", "#b98ae0", "#f3efe2", "#9ec0f0" },
            new[] { "#f2d04b", "#ff8a5a", "#f5b84a", "#e8573a" }, new[] { "#e36a8f", "#f8c0d8", "#f3efe2", "#c05090" } };

        static void Flowers(PixelGrid g, int w, int h, int variant = 0)
        {
            Color32 stake = variant % 2 == 0 ? H("#9a7448") : H("#9aa3ad");
            g.Rect(0, h - 4, w, 4, stake);
            g.Rect(1, h - 3, w - 2, 2, H("#5a3a24")); // edging over gravel
            // Each variant picks its own palette and flower shape, so a second allotment's
            // bed doesn't copy the first's.
            string[] palette = FlowerColors[(variant % FlowerColors.Length + FlowerColors.Length) % FlowerColors.Length];
            // The shape changes at a different rate from the palette: variant 5 reuses palette 0
            // but with twist (1 + 5) % 3 = 0. A negative variant can give a negative twist, which
            // falls through to the plain bloom.
            int twist = (variant / FlowerColors.Length + variant) % 3; // 0 = just colours, 1 = knotted, 2 = topiary
            Color32 blade = H("#3f9a4a");
            for (int x = 2, i = 0; x < w - 2; x += 3, i++)
            {
                // Stem height: 4..7 px for the plain and knotted flowers, 5..8 for the shaped trees.
                int ht = 4 + (i * 7) % 4 + (twist == 2 ? 1 : 0);
                g.Rect(x, h - 3 - ht, 1, ht, blade);
                Color32 petal = H(palette[i % palette.Length]);
                if (twist == 1) // a wider bloom, with a leaf on the stem
                {
                    g.Rect(x - 1, h - 5 - ht, 3, 2, petal);
                    g.Set(x, h - 6 - ht, petal); g.Set(x - 1, h - 6 - ht, Light(petal, 0.3f)); g.Set(x + 1, h - 6 - ht, Dark(petal, 0.8f));
                    g.Set(x + 1, h - 2 - ht / 2, H("#5aa84f"));
                }
                else if (twist == 2) // a little shaped tree
                {
                    for (int k = 0; k < 4; k++) g.Set(x, h - 4 - ht - k, k % 2 == 0 ? petal : Light(petal, 0.3f));
                    g.Set(x - 1, h - 4 - ht, petal); g.Set(x + 1, h - 5 - ht, Dark(petal, 0.85f));
                }

                else
                {
                    g.Set(x, h - 4 - ht, petal); g.Set(x - 1, h - 3 - ht, petal); g.Set(x + 1, h - 3 - ht, petal); g.Set(x, h - 2 - ht, Light(petal, 0.3f));
                }
            }
        }

        /// The market stall: a red-and-white striped awning over a counter with a row of veg.
        static void Stall(PixelGrid g, int w, int h)
        {
            int awningBottom = (int)(h * 0.35f);
            for (int y = 2; y < awningBottom; y++)
                for (int x = 1; x < w - 1; x++)
                    g.Set(x, y, (x / 3) % 2 == 0 ? H("#d8433a") : H("#f3efe2"));
            for (int x = 1; x < w - 1; x += 3)
                g.Ellipse(x + 1, awningBottom, 1.6f, 1.2f, (x / 3) % 2 == 0 ? H("#d8433a") : H("#f3efe2"));
            // Poles.
            g.Rect(2, awningBottom, 2, h - awningBottom, H("#7a5230"));
            g.Rect(w - 4, awningBottom, 2, h - awningBottom, H("#7a5230"));
            // Counter and a row of root veg on it.
            int counterY = h - 7;
            Planks(g, 1, counterY, w - 2, 7, H("#b08a5a"));
            Color32[] bunch = { H("#e8732a"), H("#f08a24"), H("#6fd36b"), H("#e36a8f") };
            for (int x = 4, i = 0; x < w - 5; x += 4, i++)
                g.Ellipse(x + 1.5f, counterY - 1.2f, 1.8f, 1.4f, bunch[i % bunch.Length]);
        }

        /// A rocky outcrop of piled masses with a timbered adit, and a cart of ore beside it.
        static void Mine(PixelGrid g, int w, int h)
        {
            Color32 dark = H("#3e3f52"), mid = H("#636a7e"), liteBase = H("#95a0ab"), facet = H("#c9d0d3");
            // Each mass: dark recess, mid body, lit base, one facet glancing off the upper reach.
            var shelf = new (float cx, float cy, float s)[] {
            (0.3f, 0.62f, 0.3f), (0.7f, 0.6f, 0.32f), (0.5f, 0.35f, 0.36f), (0.18f, 0.85f, 0.2f), (0.85f, 0.85f, 0.18f) };
            // Each pass draws all five masses before the next tone starts. This way a lighter tone
            // on one mass is never buried under the dark recess of a mass drawn later.
            foreach (var (cx, cy, s) in shelf) g.Ellipse(w * cx, h * cy, w * s, h * s * 1.1f, dark); // recess shadow under the shelf
            foreach (var (cx, cy, s) in shelf) g.Ellipse(w * cx - w * s * 0.1f, h * cy - h * s * 0.15f, w * s * 0.85f, h * s * 0.9f, mid);
            foreach (var (cx, cy, s) in shelf) g.Ellipse(w * cx - w * s * 0.3f, h * cy - h * s * 0.35f, w * s * 0.5f, h * s * 0.5f, liteBase);
            foreach (var (cx, cy, s) in shelf) g.Ellipse(w * cx - w * s * 0.45f, h * cy - h * s * 0.55f, w * s * 0.2f, h * s * 0.2f, facet);
            // A moss fringe along the top of the rock.
            for (int x = 0; x < w; x++)
            {
                int topY = -1;
                for (int y = 0; y < h; y++) if (g.At(x, y).a > 0) { topY = y; break; }
                // Moss grows only on the middle half of the width, and on about four columns in
                // every seven there.
                if (topY >= 0 && x > w * 0.25f && x < w * 0.75f && (x * 5) % 7 < 4) g.Set(x, topY, H("#5aa84f"));
            }
            // The adit: a dark doorway in a timber frame with a lamp, and a dirt path out front.
            int doorW = Mathf.Max(6, w / 3), doorX = w / 2 - doorW / 2, doorTop = (int)(h * 0.42f);
            g.Rect(doorX, doorTop, doorW, h - doorTop, H("#1e1a1e"));
            g.Rect(doorX + 1, doorTop + 1, doorW - 2, 2, H("#2a1d2e"));
            Color32 wood = H("#7a4a2e");
            g.Rect(doorX - 2, doorTop, 2, h - doorTop, wood); g.Rect(doorX + doorW, doorTop, 2, h - doorTop, Dark(wood, 0.8f));
            g.Rect(doorX - 3, doorTop - 2, doorW + 6, 2, wood); g.Rect(doorX - 3, doorTop - 2, doorW + 6, 1, H("#a8683a"));
            g.Set(doorX + doorW / 2, doorTop, H("#4a2f2a")); g.Rect(doorX + doorW / 2 - 1, doorTop + 1, 2, 2, H("#ffcf6a"));
            g.Rect(doorX - 5, h - 2, doorW + 12, 1, liteBase); // a little dirt path out front
            for (int bx = doorX - 4; bx < doorX + doorW + 7; bx += 3) g.Set(bx, h - 1, wood);

            // The ore cart is placed just right of the adit's right-hand post. It is 7 px wide, so
            // a narrow sprite clips it.
            int cartX = doorX + doorW + 2;
            g.Rect(cartX, h - 7, 7, 4, mid); g.Rect(cartX, h - 7, 7, 1, liteBase); g.Set(cartX + 1, h - 8, H("#f5b84a")); g.Set(cartX + 3, h - 8, H("#c2503f")); g.Set(cartX + 5, h - 8, H("#f5b84a")); g.Set(cartX + 2, h - 9, H("#e0782e"));
            g.Set(cartX + 1, h - 3, H("#2a1d2e")); g.Set(cartX + 5, h - 3, H("#2a1d2e"));
        }
        // Not a producer — a pen with a sleeping beast.

        static void Pen(PixelGrid g, int w, int h)
        {
            Color32 post = H("#8a6a44");
            // The beast, shaded on its far side.
            g.Ellipse(w * 0.7f, h - 5, w * 0.18f, h * 0.35f, H("#e0c060"));
            // This runs while only the beast has been drawn, so the right-side recolour reaches
            // the beast and not the posts and rails drawn after it.
            g.Shade((x, y, c) => x > w * 0.75f, H("#c8a040"));
            for (int x = 1; x < w; x += 6) { g.Rect(x, h - 10, 2, 10, post); g.Set(x, h - 11, post); }
            g.Rect(0, h - 8, w, 2, Light(post, 0.15f));
            g.Rect(0, h - 4, w, 2, Light(post, 0.15f));
        }

        static void Atelier(PixelGrid g, int w, int h)
        {
            Color32 wall = H("#e8dcc8");
            int wallTop = (int)(h * 0.42f);
            g.Rect(3, wallTop, w - 6, h - wallTop, wall);
            // The shade runs before the roof and window are drawn, so only the wall's right side
            // darkens.
            g.Shade((x, y, c) => x > w * 0.8f, Dark(wall, 0.85f));
            Gable(g, w, 1, wallTop, H("#7a5aa8"), 1);
            // The window is at least 6 px, or half the wall height if that is more.
            int winS = Mathf.Max(6, (h - wallTop) / 2);
            Window(g, 6, wallTop + 3, winS, H("#5e3d20"));
            // Chimney.
            g.Rect(w - 12, h - (h - wallTop) * 2 / 3, 6, (h - wallTop) * 2 / 3, H("#6b4426"));
            // Banner over the door.
            g.Ellipse(w / 2f, wallTop - 4, 3f, 2f, H("#f3efe2"));
            g.Set(w / 2 - 1, wallTop - 4, H("#e3433a"));
            g.Set(w / 2 + 1, wallTop - 5, H("#3f9a4a"));
            g.Set(w / 2, wallTop - 3, H("#2f6fc4"));
        }

        static void Tent(PixelGrid g, int w, int h, Color32 canvas)
        {
            Color32 lit = Light(canvas, 0.12f), shade = Dark(canvas, 0.8f);
            int apex = 3; // tent goes to the floor
            for (int y = apex; y < h; y++)
            {
                // Each row fills half to the left in the lit tone and half to the right in the
                // shade tone. The width grows from 2 px just under the apex to about the full
                // width at the floor.
                int half = (int)((y - apex + 1) / (float)(h - apex) * (w / 2f - 1)) + 1;
                g.Rect(w / 2 - half, y, half, 1, lit);
                g.Rect(w / 2, y, half, 1, shade);
            }
            // Slope shading: a dark stroke every 4px along the canvas is what sells it as canvas.
            for (int x = 3; x < w - 2; x += 4)
                for (int y = apex; y < h; y++)
                    if (g.At(x, y).a > 0 && (y + x) % 2 == 0) g.Set(x, y, HeroArt.Same(g.At(x, y), lit) ? canvas : Dark(canvas, 0.72f));

            // Shadow along the foot of the canvas.
            g.Rect(1, h - 1, w - 2, 1, Dark(canvas, 0.65f));
            // Door: a cut into the front angle.
            int doorTop = (int)(h * 0.42f);
            Color32 dark = H("#2a1d2e");
            for (int y = doorTop; y < h - 1; y++)
            {
                // The door widens to about a third of the tent at the foot. Rows stop at h - 2 so
                // the foot shadow stays whole.
                int halfD = (int)((y - doorTop + 1) / (float)(h - doorTop) * (w / 6f)) + 1;
                g.Rect(w / 2 - halfD + 1, y, halfD * 2 - 1, 1, dark);
                g.Set(w / 2 - halfD, y, Dark(canvas, 0.6f));
                if (y > doorTop + 1) g.Set(w / 2 - halfD - 1, y, Light(canvas, 0.25f));
            }
            // Flag + guy lines.
            Color32 rope = H("#7a4a2e");
            // The pole rises from the top row to one row past the apex, so it joins the canvas.
            g.Rect(w / 2, 0, 1, apex + 1, rope);
            g.Rect(w / 2 + 1, 0, 3, 1, H("#c2503f"));
            g.Rect(w / 2 + 1, 1, 2, 1, H("#c2503f"));
            g.Set(0, h - 1, rope); g.Set(w - 1, h - 1, rope);
        }

        // --- small props, same rule as the buildings: PixelGrid in, pixels out.

        static void Scaffold(PixelGrid g, int w, int h)
        {
            // Posts: slim timber uprights and cross-members.
            Color32 post = H("#9a7448");
            // Post spacing is at least 6 px. An extra post is always put at the right edge, so the
            // frame closes even when the spacing does not land there.
            for (int x = 1; x < w; x += Mathf.Max(6, w / 4)) g.Rect(x, 0, 2, h, post);
            g.Rect(w - 3, 0, 2, h, post);
            for (int y = 3; y < h; y += Mathf.Max(6, h / 3)) g.Rect(0, y, w, 2, Light(post, 0.2f));
            // Dark diagonal brace, so the timber reads as a made thing.
            for (int i = 0; i < Mathf.Min(w, h); i++) g.Set(i * w / Mathf.Min(w, h), h - 1 - i * h / Mathf.Min(w, h), Dark(post, 0.8f));

        }

        static void Fence(PixelGrid g, int w, int h)
        {
            Color32 wood = H("#b08a5a");
            for (int x = 0; x < w; x += 5)
            {
                g.Rect(x, 2, 3, h - 2, wood);
                g.Set(x + 1, 1, wood);
                g.Rect(x + 2, 2, 1, h - 2, Dark(wood, 0.8f));
            }

            g.Rect(0, h / 3, w, 2, Light(wood, 0.1f));
            g.Rect(0, h * 2 / 3, w, 2, Light(wood, 0.1f));
        }

        static void Bench(PixelGrid g, int w, int h)
        {
            Color32 wood = H("#a8733d");
            // Backrest slats, a seat with a dark front edge, and legs reaching the ground.
            g.Rect(1, 0, w - 2, 2, wood); g.Rect(1, 3, w - 2, 2, wood); // backrest slats
            g.Rect(0, h / 2, w, 2, Light(wood, 0.15f));
            g.Rect(0, h / 2 + 2, w, 1, Dark(wood, 0.75f));
            g.Rect(1, 0, 2, h, Dark(wood, 0.8f)); g.Rect(w - 3, 0, 2, h, Dark(wood, 0.8f)); // uprights and legs
            g.Rect(3, h / 2, 1, h - (h / 2), H("#34343e")); g.Rect(w - 4, h / 2, 1, h - (h / 2), H("#34343e")); // iron supports under the seat
        }

        static void Lantern(PixelGrid g, int w, int h)
        {
            int cx = w / 2;
            int boxW = Mathf.Max(5, w - 2);
            // The post starts two rows below the box. The box is boxW px square from y = 2, so the
            // post hangs from its underside.
            g.Rect(cx - 1, boxW + 2, 2, h - boxW - 2, H("#34343e"));
            g.Rect(cx - 2, h - 2, 4, 2, H("#34343e")); // grounding foot, wider than the post
            g.Rect(cx - boxW / 2, 2, boxW, boxW, H("#34343e"));
            g.Rect(cx - boxW / 2 + 1, 3, boxW - 2, boxW - 2, H("#ffd75e"));
            g.Rect(cx - boxW / 2 + 1, 3, boxW - 2, (boxW - 2) / 2, H("#fff3b0"));
            g.Rect(cx - boxW / 2 - 1, 1, boxW + 2, 1, H("#24242c")); // top rim
            g.Set(cx, 0, H("#24242c"));                             // finial
        }

        static void Well(PixelGrid g, int w, int h)
        {
            Color32 stone = H("#8a8f98");
            int wallTop = h / 2;
            // Thatched cap over the hole in alternating straw courses, so it reads as a cap
            // and not a stone lump.
            for (int y = 0; y < h / 4; y++) g.Rect(w / 2 - (int)((float)y/(h/4)*w/2)-1, y, (int)((float)y/(h/4)*w/2)*2+2, 1, y % 2 == 0 ? H("#a8733d") : H("#8a5d34"));
            g.Rect(2, h / 4, 2, wallTop - h / 4, H("#7a4b2a"));
            g.Rect(w - 4, h / 4, 2, wallTop - h / 4, H("#7a4b2a"));
            g.Rect(3, h / 4 + 2, w - 6, 1, H("#5a3a22"));
            g.Rect(w / 2, h / 4 + 3, 1, 3, H("#5a3a22"));
            g.Rect(w / 2 - 1, h / 4 + 6, 3, 2, H("#9aa3ad"));
            // Rim course: the mortared sill the water line sits over.
            g.Rect(0, wallTop, w, h - wallTop, stone);
            // Each mortar band staggers its joints by 2 px on alternate courses, so the stones
            // read as bonded.
            for (int y = wallTop; y < h; y += 3) { g.Rect(0, y, w, 1, Dark(stone, 0.72f)); for (int x = (y / 3 % 2) * 2; x < w; x += 4) g.Set(x, y + 1, Dark(stone, 0.72f)); }
            g.Rect(1, wallTop, w - 2, 1, H("#4a90d9")); // water just showing over the rim
        }

        static void Scarecrow(PixelGrid g, int w, int h)
        {
            int cx = w / 2;
            g.Rect(cx - 1, h / 3, 2, h - h / 3, H("#7a4b2a"));        // pole, reaching the ground
            g.Rect(0, h / 3 + 2, w, 2, H("#a8733d"));                 // crossbar
            g.Rect(cx - 3, h / 3, 7, h / 3, H("#c0392b"));           // body/shirt
            g.Rect(cx, h / 3 + 3, 2, 2, H("#4a90d9"));               // belt
            g.Set(0, h / 3 + 1, H("#e0b35a")); g.Set(w - 1, h / 3 + 1, H("#e0b35a")); // arms
            g.Set(0, h / 3 + 4, H("#e0b35a")); g.Set(w - 1, h / 3 + 4, H("#e0b35a"));
            g.Ellipse(cx + 0.5f, h / 3f - 3f, 3f, 3f, H("#e8d5a8")); // head
            g.Set(cx - 1, h / 3 - 4, H("#2b2f36")); g.Set(cx + 2, h / 3 - 4, H("#2b2f36")); // eyes
            g.Rect(cx - 4, h / 3 - 6, 9, 1, H("#e0b35a"));           // straw hat brim
            g.Rect(cx - 2, h / 3 - 8, 5, 2, H("#e0b35a"));           // hat top
        }

        static void Pond(PixelGrid g, int w, int h)
        {
            float cy = h * 0.58f;
            float rx = w / 2f, ry = h * 0.42f;
            g.Ellipse(w / 2f, cy, rx, ry, H("#5aa84f"));            // sod rim
            g.Ellipse(w / 2f, cy, rx - 1f, ry - 1f, H("#95a0ab"));  // stone coping
            g.Shade((x, y, c) => x > w * 0.55f, H("#636a7e"));      // shade the right half
            // The water is inset inside the coping and drawn after the shade. That keeps the water
            // one even colour across both halves.
            g.Ellipse(w / 2f, cy + 0.3f, rx - 2.5f, ry - 1.6f, H("#4a90d9")); // water
            // A deeper pool toward the far side: a readable depth line.
            g.Ellipse(w / 2f + 1f, cy + 0.6f, rx * 0.55f, ry * 0.45f, H("#3a70b8"));
            // Grass tufts along the top edge.
            for (int x = 0; x < w; x += 3)
                for (int y = 0; y < h; y++) if (g.At(x, y).a > 0) { g.Set(x, y, H("#5aa84f")); break; }
            g.Rect(w / 4, (int)cy - 1, 3, 1, H("#bfe2ff")); // ripple marks
            g.Rect(w / 2 + 3, (int)cy + 1, 2, 1, H("#8fc8f0"));
            // A lily pad with a flower on it — the pond's reason to be its own thing.
            g.Ellipse(w * 0.68f, cy - 0.5f, 2.3f, 1.2f, H("#2f7a4a"));
            g.Set((int)(w * 0.68f), (int)cy - 1, H("#e27a9a"));
            // Cattails at the left bank.
            for (int i = 0; i < 3; i++)
            {
                int bx = 1 + i * 2, top = (int)(h * 0.55f) - i;
                // Stems step 1 px shorter from left to right, and the seed head covers the top two
                // pixels of each stem.
                g.Rect(bx, (int)cy - top + 2, 1, top, H("#2f7a4a"));
                g.Rect(bx, (int)cy - top + 2, 1, 2, H("#7a4a2e")); // seed head at the top of the stem
            }
        }
        static void Chest(PixelGrid g, int w, int h)
        {
            Color32 wood = H("#a0703a");
            g.Rect(0, h / 3, w, h - h / 3, wood);                  // body
            // The predicate keeps only the upper half of the ellipse, so the lid domes above the
            // body instead of bulging into it.
            g.Ellipse(w / 2f, h / 3f, w / 2f, h / 3f, Light(wood, 0.1f), (x, y) => y <= h / 3); // domed lid
            g.Rect(0, h / 3, w, 1, H("#ffd23f"));                  // gold band
            g.Rect(w / 2 - 1, h / 3, 2, 3, H("#ffd23f"));          // clasp
            // The shade is limited to below the lid line, so only the body's right side darkens.
            g.Shade((x, y, c) => x > w * 0.7f && y > h / 3, Dark(wood, 0.82f));
        }
    }
}
