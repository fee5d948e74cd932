// Stand-in for the Unity engine (not Unity's code): Application, Screen, Time, Debug, PlayerPrefs,
// QualitySettings, Camera, audio sources and listener (silent: they only keep their state), and the
// attributes the scripts put on methods. The player (stubs/Player) drives the public hooks:
// Time.NextFrame, Screen.SetSize, Application.isFocused and Application.quitRequested.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Belarusian = 3,
        Chinese = 6,
        English = 10,
        German = 15,
        Portuguese = 28,
        Russian = 30,
        Ukrainian = 38,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
    }

    public static class Application
    {
        /// The OS user-interface language; English for any language not listed in SystemLanguage.
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "ru": return SystemLanguage.Russian;
                    case "be": return SystemLanguage.Belarusian;
                    case "uk": return SystemLanguage.Ukrainian;
                    case "de": return SystemLanguage.German;
                    case "pt": return SystemLanguage.Portuguese;
                    case "zh":
                        string n = c.Name;
                        return n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO")
                            ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    default: return SystemLanguage.English;
                }
            }
        }

        /// Whether the window has the focus; the player sets it.
        public static bool isFocused { get; set; } = true;

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static string companyName => "GarriTec";
        public static string productName => "GarriTec";

        /// &lt;exe folder&gt;/GarriTec_Data
        public static string dataPath =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'), "GarriTec_Data");

        /// $HOME/.config/unity3d/&lt;company&gt;/&lt;product&gt;, created when first asked for.
        public static string persistentDataPath
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string path = Path.Combine(home, ".config", "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// Set by Quit; the player reads it and ends the run after the frame.
        public static bool quitRequested;

        public static void Quit() { quitRequested = true; }
    }

    public struct Resolution
    {
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// The monitor's resolution.
        public static Resolution currentResolution { get; } = new Resolution { height = 1080 };

        /// Called by the player when the window gets its size.
        public static void SetSize(int w, int h) { width = w; height = h; }
    }

    public static class Time
    {
        // As in the engine, one frame adds at most a third of a second to the scaled time.
        const float MaximumDeltaTime = 1f / 3f;

        static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        /// Called by the player at the start of every frame: the times become those of this frame's
        /// start and frameCount goes up by one (the first frame is 1).
        public static void NextFrame()
        {
            float now = realtimeSinceStartup;
            unscaledDeltaTime = frameCount == 0 ? 0f : now - unscaledTime;
            unscaledTime = now;
            deltaTime = Math.Min(unscaledDeltaTime, MaximumDeltaTime);
            time += deltaTime;
            frameCount++;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Console.Error.WriteLine(message?.ToString() ?? "Null");
    }

    /// Typed key/value settings, kept in memory and written to prefs.json under
    /// Application.persistentDataPath by Save.
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object s_lock = new object();
        static Store s_store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Store Prefs
        {
            get
            {
                if (s_store != null) return s_store;
                Store loaded = null;
                try
                {
                    if (File.Exists(FilePath)) loaded = JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath));
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                    Debug.LogWarning("PlayerPrefs: " + e.Message);
                }
                s_store = loaded ?? new Store();
                s_store.ints = s_store.ints ?? new Dictionary<string, int>();
                s_store.floats = s_store.floats ?? new Dictionary<string, float>();
                s_store.strings = s_store.strings ?? new Dictionary<string, string>();
                return s_store;
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_lock) return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_lock) return Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_lock) return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        // A key holds one type at a time: setting it drops a value of another type.
        public static void SetInt(string key, int value)
        {
            lock (s_lock) { Store p = Prefs; p.floats.Remove(key); p.strings.Remove(key); p.ints[key] = value; }
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_lock) { Store p = Prefs; p.ints.Remove(key); p.strings.Remove(key); p.floats[key] = value; }
        }

        public static void SetString(string key, string value)
        {
            lock (s_lock) { Store p = Prefs; p.ints.Remove(key); p.floats.Remove(key); p.strings[key] = value ?? ""; }
        }

        public static void Save()
        {
            lock (s_lock)
            {
                try
                {
                    string path = FilePath, tmp = path + ".tmp";
                    File.WriteAllText(tmp, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
                    if (File.Exists(path)) File.Replace(tmp, path, null);
                    else File.Move(tmp, path);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // The engine does not throw from Save either.
                    Debug.LogWarning("PlayerPrefs: " + e.Message);
                }
            }
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CameraClearFlags { SolidColor = 2 }

    public class Camera : Behaviour
    {
        static Camera s_main;

        /// The one camera there is.
        public static Camera main => s_main ?? (s_main = new Camera());

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public int cullingMask { get; set; } = -1;
    }

    /// Keeps its state only; no sound is played.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;

        public void Play() { isPlaying = clip != null; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    /// A component; its settings are static, as in the engine.
    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}

namespace AOT
{
    /// Marks a static method handed to native code as a callback.
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
