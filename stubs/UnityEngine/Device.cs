// Stand-in for the engine's device side (UnityEngine): time, screen, input, prefs, log, application, camera, analytics, attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        internal static void Reset() { time = 0; deltaTime = 0; fixedDeltaTime = 0.02f; } // host
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080; // host sets
        public static int height { get; internal set; } = 1920; // host sets
        public static float dpi { get; internal set; } = 160; // host sets
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        internal static void Reset() { width = 1080; height = 1920; dpi = 160; orientation = ScreenOrientation.Portrait; } // host
    }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None, X, Z, UpArrow, DownArrow, RightArrow, LeftArrow }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static Touch finger;
        static bool down;

        public static Touch[] touches => down ? new[] { finger } : new Touch[0];
        public static int touchCount => down ? 1 : 0;
        public static bool touchSupported { get; internal set; } = true; // host sets
        public static Vector3 mousePosition { get; internal set; } // host sets
        public static DeviceOrientation deviceOrientation { get; internal set; } = DeviceOrientation.Portrait; // host sets
        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static float GetAxis(string axis)
        {
            if (axis == "Horizontal") return Held(KeyCode.RightArrow) - Held(KeyCode.LeftArrow);
            if (axis == "Vertical") return Held(KeyCode.UpArrow) - Held(KeyCode.DownArrow);
            throw new ArgumentException("Input axis " + axis + " is not set up");
        }
        static int Held(KeyCode k) => held.Contains(k) ? 1 : 0;

        internal static void SetKey(KeyCode key, bool isHeld) { if (isHeld) held.Add(key); else held.Remove(key); } // host

        internal static void SetTouch(Vector2 position) // host: a finger goes down
        {
            finger = new Touch { fingerId = 0, position = position, deltaPosition = Vector2.zero, phase = TouchPhase.Began };
            down = true;
        }

        internal static void MoveTouch(Vector2 delta) // host
        {
            if (!down) return;
            finger.position += delta;
            finger.deltaPosition = delta;
            finger.phase = TouchPhase.Moved;
        }

        internal static void ReleaseTouch() // host: the finger lifts
        {
            if (!down) return;
            finger.deltaPosition = Vector2.zero;
            finger.phase = TouchPhase.Ended;
        }

        internal static void EndFrame() // host: called by the frame loop at the end of each frame
        {
            if (!down) return;
            if (finger.phase == TouchPhase.Ended || finger.phase == TouchPhase.Canceled) { down = false; return; }
            finger.phase = TouchPhase.Stationary;
            finger.deltaPosition = Vector2.zero;
        }

        internal static void Reset() // host
        {
            held.Clear(); down = false; finger = default;
            touchSupported = true; mousePosition = Vector3.zero; deviceOrientation = DeviceOrientation.Portrait;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string loadedFrom;

        static string FilePath()
        {
            string p = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
            if (!string.IsNullOrEmpty(p)) return p;
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(dir)) dir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(dir, "game-stand-in", "playerprefs.txt");
        }

        static Dictionary<string, object> Data
        {
            get
            {
                string path = FilePath();
                if (data != null && path == loadedFrom) return data;
                data = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string[] f = line.Split('\t');
                        if (f.Length != 3) continue;
                        string v = Unescape(f[2]);
                        if (f[1] == "i") data[Unescape(f[0])] = int.Parse(v, CultureInfo.InvariantCulture);
                        else data[Unescape(f[0])] = v;
                    }
                return data;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => Data.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetInt(string key, int value) => Data[key] = value;
        public static void SetString(string key, string value) => Data[key] = value ?? "";

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Data)
                sb.Append(Escape(kv.Key)).Append('\t').Append(kv.Value is int ? "i" : "s").Append('\t')
                  .Append(Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))).Append('\n');
            string dir = Path.GetDirectoryName(Path.GetFullPath(loadedFrom));
            Directory.CreateDirectory(dir);
            File.WriteAllText(loadedFrom, sb.ToString());
        }

        public static void DeleteAll() // host / tests
        {
            Data.Clear();
            if (File.Exists(loadedFrom)) File.Delete(loadedFrom);
        }

        internal static void Reload() => data = null; // host: forget memory, as after a restart
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork; // host sets
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);
        internal static void Reset() => internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; // host
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect => (float)Screen.width / Screen.height;

        // Every camera made, in creation order, so that main need not search all objects each call.
        internal static readonly List<Camera> all = new List<Camera>();

        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                foreach (Camera c in all)
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        // Viewport (0..1 across the view, z the distance ahead) to world, through the camera's position and rotation.
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = orthographicSize, w = h * aspect;
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * w, (v.y - 0.5f) * 2 * h, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(l.x / (2 * w) + 0.5f, l.y / (2 * h) + 0.5f, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public readonly float height; public SpaceAttribute() : this(8) { } public SpaceAttribute(float height) { this.height = height; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type type) { this.type = type; } }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string name, IDictionary<string, object> data)
        {
            var parts = new List<string>();
            if (data != null)
                foreach (var kv in data) parts.Add(kv.Key + ": " + Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
            Console.Out.WriteLine("Analytics: " + name + " {" + string.Join(", ", parts) + "}");
        }
    }
}

namespace UnityEngine.Serialization
{
    internal class NamespaceMarker { }
}
