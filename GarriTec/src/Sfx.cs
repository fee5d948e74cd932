using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    // Every clip is synthesised in code instead of shipped as audio files, so the whole
    // sound set lives in this one script. The notes are deliberately plain: short
    // envelopes and slides.
    public static class Sfx
    {
        /// <summary>
        /// Every clip is mono at this rate, so a length in seconds times 22050 gives its sample
        /// count: 0.1 s is 2205 samples.
        /// </summary>
        const int Rate = 22050;

        static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();
        static readonly Dictionary<string, float> LastPlayed = new Dictionary<string, float>();
        public static float Volume = 0.6f;
        static AudioSource s_source;

        public static void Init(GameObject host)
        {
            // Init runs its body only once; later calls return here before another AudioSource is
            // added or the clips are rebuilt.
            if (s_source != null) return;
            // Unity logs an error when an AudioClip is created while there is no listener
            // in the scene, so one is added when none exists.
            if (UnityEngine.Object.FindAnyObjectByType<AudioListener>() == null)
                host.AddComponent<AudioListener>();
            s_source = host.AddComponent<AudioSource>();
            s_source.playOnAwake = false;
            s_source.spatialBlend = 0f;     // 2D
            Add("dig",    Noise(0.07f, 0.35f, smooth: 0.25f, decay: 30f));
            Add("gem",    Seq(0.40f, (1320, 0.06f), (1760, 0.14f)));
            Add("clink",  Tone(2200, 2200, 0.05f, 0.2f, Wave.Triangle, 40f));
            Add("land",   Mix(Tone(120, 45, 0.18f, 0.7f, Wave.Sine, 14f), Noise(0.12f, 0.3f, 0.15f, 25f)));
            Add("push",   Mix(Noise(0.14f, 0.25f, 0.08f, 12f), Tone(80, 70, 0.14f, 0.3f, Wave.Square, 10f)));
            Add("boom",   Mix(Noise(0.55f, 0.7f, 0.12f, 6f), Tone(70, 35f, 0.5f, 0.6f, Wave.Sine, 5f))); // blast
            Add("crush",  Tone(440f, 110f, 0.35f, 0.35f, Wave.Square, 6f));        // squeezed flat
            Add("down",   Tone(520f, 130f, 0.4f, 0.3f, Wave.Square, 5f));          // falling down
            Add("sting",  Trill(880f, 1175f, 0.18f, 0.3f));                        // spotted!
            Add("revive", Tone(330f, 880f, 0.3f, 0.35f, Wave.Triangle, 4f));       // back on your feet
            Add("exit",   Seq(0.35f, (523, 0.08f), (659, 0.08f), (784, 0.08f), (1046, 0.2f)));
            Add("win",    Seq(0.45f, (523, 0.1f), (659, 0.1f), (784, 0.1f), (1046, 0.1f), (1318, 0.35f)));
            Add("lose",   Seq(0.35f, (392, 0.15f), (330, 0.15f), (262, 0.15f), (196, 0.4f)));
            Add("fuse",   Noise(0.10f, 0.15f, 0.60f, 20f));
            Add("crate",  Mix(Noise(0.10f, 0.35f, 0.2f, 25f), Tone(300f, 200f, 0.06f, 0.2f, Wave.Square, 30f)));
            Add("hit",    Tone(110f, 90f, 0.14f, 0.45f, Wave.Square, 10f));        // a non-lethal knock
            Add("pickup", Tone(988f, 1318f, 0.1f, 0.3f, Wave.Triangle, 12f));
            Add("berry",  Tone(1480f, 1760f, 0.04f, 0.14f, Wave.Triangle, 30f));
            Add("pumpkin",Seq(0.35f, (392, 0.07f), (523, 0.07f), (659, 0.07f), (523, 0.07f), (784, 0.16f)));
            Add("shoo",   Tone(700f, 200f, 0.25f, 0.3f, Wave.Triangle, 6f));
            Add("scare",  Mix(Noise(0.10f, 0.25f, 0.2f, 20f), Tone(260f, 220f, 0.12f, 0.25f, Wave.Square, 12f)));
            Add("grow",   Tone(660f, 990f, 0.18f, 0.25f, Wave.Sine, 8f));
            Add("pop",    Mix(Tone(600f, 1200f, 0.08f, 0.3f, Wave.Sine, 18f), Noise(0.06f, 0.15f, 0.30f, 30f)));
            Add("door",   Seq(0.35f, (440, 0.08f), (660, 0.08f), (880, 0.18f)));
            Add("floor",  Seq(0.40f, (523, 0.09f), (784, 0.09f), (1046, 0.22f)));
            Add("take",   Tone(520f, 700f, 0.05f, 0.2f, Wave.Triangle, 30f));      // item picked up
            Add("put",    Tone(600f, 420f, 0.05f, 0.2f, Wave.Triangle, 30f));      // item put down
            Add("chopped",Mix(Noise(0.05f, 0.25f, 0.2f, 40f), Tone(900f, 900f, 0.04f, 0.2f, Wave.Square, 40f)));
            Add("plop",   Tone(300f, 160f, 0.12f, 0.3f, Wave.Sine, 12f));
            Add("cooked", Seq(0.3f, (784, 0.07f), (1046, 0.12f)));
            Add("burnt",  Mix(Noise(0.4f, 0.3f, 0.1f, 5f), Tone(200f, 120f, 0.3f, 0.25f, Wave.Square, 6f)));
            Add("serve",  Seq(0.35f, (659, 0.07f), (784, 0.07f), (1046, 0.16f)));
            Add("no",     Tone(220f, 180f, 0.12f, 0.3f, Wave.Square, 14f));
            Add("trash",  Noise(0.12f, 0.3f, 0.25f, 18f));
            Add("late",   Seq(0.3f, (330, 0.1f), (262, 0.18f)));
            Add("order",  Tone(1318f, 1318f, 0.08f, 0.2f, Wave.Triangle, 20f));
            Add("light",  Tone(880f, 1320f, 0.1f, 0.22f, Wave.Sine, 10f));
            Add("flash",  Mix(Noise(0.08f, 0.3f, 0.2f, 25f), Tone(1200f, 1800f, 0.1f, 0.25f, Wave.Triangle, 14f)));
            Add("stun",   Tone(500f, 900f, 0.18f, 0.2f, Wave.Sine, 6f));
            Add("blow",   Noise(0.3f, 0.25f, 0.1f, 4f));
            Add("boo",    Tone(300f, 120f, 0.4f, 0.35f, Wave.Triangle, 3f));
        }

        // Play may be called many times a second; a clip is skipped if one of its kind
        // already fired inside this window.
        static float MinGap(string k) =>
            k == "dig" || k == "clink" || k == "berry" ? 0.06f :
            k == "land"                               ? 0.05f : 0.03f;

        public static void Play(string kind, float gain = 1f)
        {
            // Unknown names, a zero or negative volume and a call before Init are all ignored
            // silently rather than raising.
            if (s_source == null || Volume <= 0f || !Clips.TryGetValue(kind, out AudioClip c)) return;
            float now = Time.unscaledTime;
            // Unscaled time keeps the gap check working while the game is paused or slowed through
            // timeScale.
            if (LastPlayed.TryGetValue(kind, out float t) && now - t < MinGap(kind)) return;
            LastPlayed[kind] = now;
            // One shared source with PlayOneShot lets clips overlap; the gain multiplies the
            // global Volume, so 0.6 by 0.5 plays at 0.3.
            s_source.PlayOneShot(c, Volume * gain);
        }

        static void Add(string name, float[] data)
        {
            // Passing false for stream makes the whole buffer stay in memory, which is what lets
            // SetData fill it right after.
            AudioClip c = AudioClip.Create("sfx-" + name, data.Length, 1, Rate, false);
            c.SetData(data, 0);
            Clips[name] = c;
        }

        enum Wave { Sine, Square, Triangle }

        static float Osc(Wave w, float phase)
        {
            // Only the fractional part of the phase is kept, so a phase that counts up for the
            // whole clip still maps into one cycle.
            float p = phase - Mathf.Floor(phase);
            switch (w)
            {
                case Wave.Square:   return p < 0.5f ? 1f : -1f;
                // Maps p from 0 to 1 onto a triangle that starts at +1, drops to -1 at the middle
                // and climbs back to +1.
                case Wave.Triangle: return 4f * Mathf.Abs(p - 0.5f) - 1f;
                default:            return Mathf.Sin(p * 2f * Mathf.PI);
            }
        }

        // An oscillator gliding from f0 to f1, with a short fade in (no click) and an
        // exponential fade out. Frequency drives phase per-sample, so the glide keeps its
        // own pitch.
        static float[] Tone(float f0, float f1, float len, float vol, Wave w, float decay)
        {
            int n = Mathf.CeilToInt(len * Rate);
            var d = new float[n];
            float phase = 0f;
            for (int i = 0; i < n; i++)
            {
                // u runs from 0 toward 1 across the clip and drives the glide and the envelope; u
                // times len is the elapsed time in seconds.
                float u = i / (float)n;
                phase += Mathf.Lerp(f0, f1, u) / Rate;
                // The fade in is linear over about 88 samples, roughly 4 ms at this rate; a decay
                // of 6 on a 0.5 s tone ends near exp(-3), about 5% of full level.
                float env = Mathf.Exp(-decay * u * len) * Mathf.Min(1f, i / 88.200005f);
                d[i] = Osc(w, phase) * env * vol;
            }
            return d;
        }

        // White noise through a one-pole lowpass — `smooth` closer to 0 leaves it airy, higher
        // makes it a thud.
        static float[] Noise(float len, float vol, float smooth, float decay)
        {
            int n = Mathf.CeilToInt(len * Rate);
            var d = new float[n];
            // The seed is the sample count, so equal lengths always give the same noise and a
            // rebuild sounds identical.
            var rng = new System.Random(n);
            float y = 0f;
            for (int i = 0; i < n; i++)
            {
                float u = i / (float)n;
                float x = (float)(rng.NextDouble() * 2 - 1);
                // A one-pole lowpass: smooth 1 passes the raw noise, 0.1 moves only a tenth of the
                // way to each new sample.
                y += (x - y) * smooth;
                // The factor 2 makes up for the level lost in the lowpass, and Mix clamps anything
                // that ends up too loud.
                d[i] = y * Mathf.Exp(-decay * u * len) * vol * 2f;
            }
            return d;
        }

        // Notes in a row — score the win, descend on the loss.
        static float[] Seq(float vol, params (float hz, float len)[] notes)
        {
            var all = new List<float>();
            // Each note carries its own fade in and decay, so the notes in a row stay separate
            // instead of blending together.
            foreach (var (hz, len) in notes) all.AddRange(Tone(hz, hz, len, vol, Wave.Triangle, 6f));
            return all.ToArray();
        }

        // A whistle: two pitches switched fast and faded out.
        static float[] Trill(float a, float b, float len, float vol)
        {
            int n = Mathf.CeilToInt(len * Rate);
            var d = new float[n];
            float phase = 0f;
            for (int i = 0; i < n; i++)
            {
                float u = i / (float)n;
                // The pitch flips twelve times over the clip whatever its length; for 0.18 s that
                // is every 15 ms.
                float f = (int)(u * 12) % 2 == 0 ? a : b;
                phase += f / Rate;
                d[i] = Osc(Wave.Square, phase) * vol * (1f - u);
            }
            return d;
        }

        static float[] Mix(float[] a, float[] b)
        {
            var d = new float[Math.Max(a.Length, b.Length)];
            for (int i = 0; i < d.Length; i++)
                d[i] = Mathf.Clamp((i < a.Length ? a[i] : 0) + (i < b.Length ? b[i] : 0), -1f, 1f);
            return d;
        }
    }
}
