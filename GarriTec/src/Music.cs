/*
 * Synthesizes a looping street track of about 50 seconds and plays it through one AudioSource.
 * Init adds the source and starts a background thread that runs Compose. Update is called each
 * frame. Once the volatile s_ready flag is set, it turns the samples into an AudioClip on the main
 * thread and then fades the volume toward the setting. Compose layers chord pads, a bass line and
 * a random-walk bell motif with echo, then scales the peak to 0.8. Voice and Pluck mix into the
 * buffer with index wrap-around. Notes that run past the end continue at the start, so the loop
 * has no seam.
 */
using System;
using System.Threading;
using UnityEngine;

namespace GarriTec
{
    /// <summary>
    /// Музыка улицы: мелодию сочиняет сама программа. Весь трек считается один раз
    /// в потоке, в нём нет ни кусочка записанного звука — только то, что сыграно
    /// здесь: подушка из аккордов, бас и мотив из шагового блужданья по ступеням.
    /// </summary>
    public static class Music
    {
        /// <summary>
        /// Sample rate in Hz for both synthesis and the AudioClip.
        /// </summary>
        private const int Rate = 22050;
        private const float Bpm = 76f;
        private const int Bars = 16;
        private static AudioSource s_source;
        private static float[] s_samples;
        /// <summary>
        /// Written by the worker thread after s_samples is assigned, and read by Update on the main
        /// thread.
        /// </summary>
        private static volatile bool s_ready;
        private static float s_volume;

        public static void Init(GameObject host, float volume)
        {
            // A second Init is ignored, so at most one source and one compose thread exist.
            if (s_source != null) return;
            s_source = host.AddComponent<AudioSource>();
            s_source.playOnAwake = false;
            s_source.loop = true;
            s_source.spatialBlend = 0f;
            s_source.volume = 0f;   // fades in to the setting
            s_volume = volume;
            // If Compose throws, s_ready stays false. Update then never gets a clip and returns
            // early on every call.
            new Thread(() => { try { s_samples = Compose(); s_ready = true; } catch (System.Exception e) { Debug.LogWarning("music: " + e.Message); } }) { IsBackground = true }.Start();
        }

        public static void Update(float volume)
        {
            if (s_source == null) return;
            s_volume = volume;
            // The clip is built here on the main thread, not in the worker, because it is a Unity
            // object.
            if (s_ready && s_source.clip == null)
            {
                var clip = AudioClip.Create("street", s_samples.Length, 1, Rate, false);
                clip.SetData(s_samples, 0);
                s_source.clip = clip;
                // Frees the large buffer. The non-null clip keeps this block from running again.
                s_samples = null;
            }
            if (s_source.clip == null) return;
            // The volume moves 0.5 per second, so a fade from 0 to 1 takes 2 seconds.
            s_source.volume = Mathf.MoveTowards(s_source.volume, s_volume, Time.unscaledDeltaTime * 0.5f);
            // Pausing waits until the fade has reached 0, so the fade-out is heard.
            if (s_volume > 0f && !s_source.isPlaying) s_source.Play();
            else if (s_volume <= 0f && s_source.volume <= 0f && s_source.isPlaying) s_source.Pause();
        }

        private static float Freq(int midi)
        {
            // Converts a MIDI note to Hz: 69 gives 440 Hz, 60 gives about 261.6 Hz.
            return 440f * Mathf.Pow(2f, (midi - 69) / 12f);
        }

        private static float[] Compose()
        {
            float beat = 60f / Bpm;                 // 0,789 с
            float lenSec = beat * 4f * Bars;        // ~50 с: обнимающий трек
            // 60/76 × 4 × 16 ≈ 50.53 s, which is about 1.11 million samples at 22050 Hz.
            int total = (int)(lenSec * Rate);
            float[] pad = new float[total];
            float[] bell = new float[total];
            // A fixed seed makes the random motif identical on every run.
            var rand = new System.Random(20260930);

            // The chords are cycled one per bar. bassRoots is indexed in parallel with them by c.
            int[][] chords = { new[] { 60, 64, 67, 71 }, new[] { 57, 60, 64, 67 }, new[] { 53, 57, 60, 64 }, new[] { 55, 59, 62, 69 } };
            int[] bassRoots = { 36, 33, 29, 31 };
            int[] scale = { 72, 74, 76, 79, 81, 84, 86, 88 }; // до мажор, верхний этаж
            // The motif starts on scale[2], note 76.
            int wi = 2;

            for (int bar = 0; bar < Bars; bar++)
            {
                int c = bar % 4;
                int t0 = (int)(bar * beat * 4 * Rate);
                int[] chord = chords[c];
                // подушка: четыре струны долгой летящей нотой
                for (int k = 0; k < chord.Length; k++)
                    Voice(pad, t0, beat * 4f * 1.6f, Freq(chord[k]), 0.035f, 0.9f, 1.2f, true);
                // бас: корень, потом квинта корня
                Voice(pad, t0, beat * 1.8f, Freq(bassRoots[c]), 0.11f, 0.02f, 0.9f, false);
                // The bass plays its root plus 7 semitones on beat 3, starting 2 beats into the
                // bar.
                Voice(pad, t0 + (int)(beat * 2f * Rate), beat * 1.6f, Freq(bassRoots[c] + 7), 0.07f, 0.02f, 0.8f, false);
                // мотив: восемь половинок доли, мягкой шагающей рукой по ступеням
                if (bar % 8 < 6)
                {
                    for (int h = 0; h < 8; h++)
                    {
                        // Even half-beats play with about a 55% chance and odd ones with about
                        // 18%.
                        bool weak = h % 2 == 0;
                        if (rand.NextDouble() > (weak ? 0.55 : 0.18)) continue;
                        // Next(-2, 3) steps between -2 and +2, and the clamp keeps the index
                        // within 0..7.
                        wi = Mathf.Clamp(wi + rand.Next(-2, 3), 0, scale.Length - 1);
                        Pluck(bell, t0 + (int)(h * beat / 2f * Rate), Freq(scale[wi]), 0.09f);
                    }
                }
            }

            // лёгкое эхо на колокольчик
            int delay = (int)(beat / 2f * Rate * 1.5f);
            for (int i = 0; i < total; i++)
                pad[i] += bell[i] + 0.35f * bell[(i - delay + total) % total] + 0.12f * bell[(i - 2 * delay + 2 * total) % total];
            // нормировка
            float m = 0f;
            foreach (float v in pad) m = Mathf.Max(m, Mathf.Abs(v));
            // An all-silent buffer is left unscaled, which avoids dividing by zero.
            if (m > 0f) for (int i = 0; i < total; i++) pad[i] *= 0.8f / m;
            return pad;
        }

        private static void Voice(float[] buf, int start, float secs, float f, float amp, float attack, float release, bool pad)
        {
            int n = buf.Length, samples = (int)(secs * Rate);
            for (int k = 0; k < samples; k++)
            {
                float t = k / (float)Rate;
                // The envelope rises linearly over attack (at least 5 ms) and then decays
                // exponentially with time constant release.
                float env = Mathf.Clamp01(t / Mathf.Max(0.005f, attack)) * Mathf.Exp(-t / release);
                // Pad voices add two sines 0.3% apart, so they beat slowly against each other.
                // Other voices add 30% of the octave.
                float wave = pad
                    ? (float)(Math.Sin(2 * Math.PI * f * t) + Math.Sin(2 * Math.PI * f * 1.003 * t)) * 0.5f
                    : (float)(Math.Sin(2 * Math.PI * f * t) + 0.3 * Math.Sin(4 * Math.PI * f * t));
                // Wraps with % n, so tails past the buffer end land at its start.
                buf[(start + k) % n] += wave * env * amp;
            }
        }

        private static void Pluck(float[] buf, int start, float f, float amp)
        {
            int n = buf.Length;
            // Each pluck spans 1.2 s, by which point e^(-4.5t) has decayed to about 0.45%.
            int samples = (int)(1.2f * Rate);
            for (int k = 0; k < samples; k++)
            {
                float t = k / (float)Rate;
                double ph = (f * t) % 1.0;
                // Phase 0→0.5 maps to -1→1 and 0.5→1 maps back to -1, giving a triangle wave.
                float tri = (float)(ph < 0.5 ? 4 * ph - 1 : 3 - 4 * ph);
                float env = Mathf.Clamp01(t / 0.004f) * Mathf.Exp(-t * 4.5f);
                buf[(start + k) % n] += (tri * 0.6f + 0.4f * (float)Math.Sin(4 * Math.PI * f * t)) * env * amp;
            }
        }
    }
}
