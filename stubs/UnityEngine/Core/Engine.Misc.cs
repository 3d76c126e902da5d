// Stand-in for Unity's Debug, Time, Application, Screen, Cursor, Input (a device the host drives), PlayerPrefs (a file), Resources, QualitySettings, Gizmos, TextAsset and the script attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string level, object message)
        {
            // Every message goes to standard error with a level prefix. The context object taken
            // by the overloads below is ignored, while Unity uses it to point at an object in the
            // editor.
            Console.Error.WriteLine(level + message);
        }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception e) { Write("Exception: ", e); }
    }

    public static class Time
    {
        /// <summary>The fixed length of a frame: runs are repeatable.</summary>
        public const float FrameLength = 1f / 60f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        public static float fixedDeltaTime { get; set; } = FrameLength;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        static float s_LevelLoadTime;

        /// <summary>
        /// Unity measures real time between frames, but here each frame lasts exactly FrameLength,
        /// so after 60 frames time is 1 second at timeScale 1. For the same reason maximumDeltaTime
        /// and captureFramerate have no effect, and realtimeSinceStartup advances only with frames.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            unscaledTime += FrameLength;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
        }
        internal static void LevelLoaded() { s_LevelLoadTime = time; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        static string Dir(string variable, string fallback)
        {
            // Unity sets these folders by platform. Here an environment variable chooses them, or
            // else a folder under the working directory, which is created if it is missing.
            string p = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), fallback);
            Directory.CreateDirectory(p);
            return p.Replace('\\', '/');
        }
        public static string dataPath { get { return Dir("UNITY_DATA_PATH", "Data"); } }
        public static string persistentDataPath { get { return Dir("UNITY_PERSISTENT_DATA_PATH", "PersistentData"); } }
        public static bool isPlaying { get; set; } = true;
        /// <summary>False: this is a player. A host that makes the editor's calls sets it while it does.</summary>
        public static bool isEditor { get; set; }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Set when a script asked to quit; the host ends its loop.</summary>
        public static bool quitRequested { get; internal set; }
        public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
        /// <summary>
        /// This only logs the address, while Unity opens it in a browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        [Obsolete] public static string loadedLevelName { get { return Engine.ActiveSceneName; } }
        [Obsolete] public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(Engine.BuildScenes[index]); }
        [Obsolete] public static void CaptureScreenshot(string filename, int superSize) { ScreenCapture.CaptureScreenshot(filename, superSize); }
    }

    /// <summary>Nothing is rendered: a screenshot is a blank image of the screen's size.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize)
        {
            var tex = new Texture2D(Screen.width * Math.Max(superSize, 1), Screen.height * Math.Max(superSize, 1));
            File.WriteAllBytes(filename, tex.EncodeToPNG());
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions
        {
            get
            {
                // This is a fixed pair of modes, not the display's own list as in Unity.
                return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
            }
        }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96, F1 = 282 }

    /// <summary>The input device stand-in: axes, buttons and keys read what the host holds; nothing is pressed otherwise.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly HashSet<string> s_Held = new HashSet<string>(), s_Down = new HashSet<string>(), s_Up = new HashSet<string>();
        static readonly HashSet<string> s_PrevHeld = new HashSet<string>();

        /// <summary>Host: hold a button, key (KeyCode name) or axis at 1.</summary>
        public static void Hold(string name) { SetAxis(name, 1f); }
        /// <summary>Host: set an axis (a button is held while its value is not 0).</summary>
        public static void SetAxis(string name, float value)
        {
            s_Axes[name] = value;
            if (value != 0f) s_Held.Add(name); else s_Held.Remove(name);
        }
        /// <summary>Host: release a held button, key or axis.</summary>
        public static void Release(string name) { SetAxis(name, 0f); }

        static Input() { Engine.BeforeUpdate += Update; }
        static void Update()
        {
            s_Down.Clear(); s_Up.Clear();
            foreach (string h in s_Held) if (!s_PrevHeld.Contains(h)) s_Down.Add(h);
            foreach (string h in s_PrevHeld) if (!s_Held.Contains(h)) s_Up.Add(h);
            s_PrevHeld.Clear();
            foreach (string h in s_Held) s_PrevHeld.Add(h);
            mouseScrollDelta = new Vector2(0f, GetAxis("Mouse ScrollWheel"));
        }
        /// <summary>Makes sure the device is hooked into the frame loop.</summary>
        public static void Init() { }

        /// <summary>
        /// An axis or button that was never set reads as 0 or false here, while Unity rejects a
        /// name missing from its input settings. GetAxisRaw below returns only the sign, so 0.3
        /// reads as 1, and axes get no smoothing.
        /// </summary>
        public static float GetAxis(string name) { float v; return s_Axes.TryGetValue(name, out v) ? v : 0f; }
        public static float GetAxisRaw(string name) { float v = GetAxis(name); return v > 0 ? 1f : v < 0 ? -1f : 0f; }
        public static bool GetButton(string name) { return s_Held.Contains(name); }
        public static bool GetButtonDown(string name) { return s_Down.Contains(name); }
        public static bool GetButtonUp(string name) { return s_Up.Contains(name); }
        /// <summary>
        /// Keys and buttons share one set, looked up by the KeyCode name, so holding "Space" makes
        /// both GetKey(KeyCode.Space) and GetButton("Space") true. In Unity they are separate.
        /// </summary>
        public static bool GetKey(KeyCode key) { return GetButton(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return GetButtonDown(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return GetButtonUp(key.ToString()); }
        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static void ResetInputAxes() { s_Axes.Clear(); s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_PrevHeld.Clear(); }
    }

    /// <summary>PlayerPrefs kept in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) s_Values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return s_Values;
            }
        }
        /// <summary>
        /// Each change is written to the file at once, while Unity writes on Save or when the game
        /// quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        static string Get(string key) { string v; return Values.TryGetValue(key, out v) ? v : null; }
        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
        /// <summary>Forgets the values read so far, so the file is read again (a new run of the program).</summary>
        public static void Reload() { s_Values = null; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key) ?? defaultValue; }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            float f; return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
        }
    }

    /// <summary>Resources: files under Application.dataPath/Resources; missing art comes back as a blank placeholder.</summary>
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            string dir = Path.Combine(Application.dataPath, "Resources");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .FirstOrDefault(f => Path.ChangeExtension(Path.GetRelativePath(dir, f), null).Replace('\\', '/') == path) : null;
            // Any Object request comes back as a Texture2D, even when the file holds text or no
            // file is there. Unity returns the asset actually at the path.
            if (type == typeof(Object) || type == typeof(Texture) || type == typeof(Texture2D))
            {
                var tex = new Texture2D(2, 2);
                if (file != null) tex.LoadImage(File.ReadAllBytes(file));
                tex.name = Path.GetFileName(path);
                return tex;
            }
            if (type == typeof(TextAsset))
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            if (type == typeof(AudioClip)) return AudioClip.Create(Path.GetFileName(path), 0, 1, 44100, false);
            return null;
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        /// <summary>A .bytes asset: the file's raw bytes.</summary>
        public TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes { get { return m_Bytes; } }
    }

    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }

    public static class QualitySettings
    {
        static int s_Level = 3;
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int GetQualityLevel() { return s_Level; }
        /// <summary>
        /// Only the index is kept here, so the settings below do not change with it as they would
        /// in Unity.
        /// </summary>
        public static void SetQualityLevel(int index) { s_Level = index; }
        public static int vSyncCount { get; set; } = 1;
        public static bool softVegetation { get; set; } = true;
        public static float shadowDistance { get; set; } = 150f;
        public static int shadowCascades { get; set; } = 4;
        public static int maxQueuedFrames { get; set; } = 2;
        public static int masterTextureLimit { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
    }

    /// <summary>Gizmos draw nothing (editor only); the colour and matrix are kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    // ---- attributes ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) { menuItem = itemName; } }
}
