// Stand-in for UnityEngine textures, sprites, renderers, materials, audio, mixers, animators and curves (no real media).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        readonly Color[] pixels;
        public int width { get; }
        public int height { get; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        int Index(int x, int y) => (y % height + height) % height * width + (x % width + width) % width;
        public void SetPixel(int x, int y, Color c) => pixels[Index(x, y)] = c;
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Mix(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), b = Mix(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Mix(a, b, ty);
        }
        static Color Mix(Color p, Color q, float t) =>
            new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Bounds bounds { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
            var centre = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0);
            return new Sprite { texture = texture, rect = rect, bounds = new Bounds(centre, size) };
        }
    }

    public abstract class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        internal abstract Bounds LocalBounds();
        public bool isVisible
        {
            get
            {
                // Visibility is worked out here against the main camera's orthographic view
                // rectangle; Unity reports whether any camera, the scene view included, rendered
                // the object.
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Camera cam = Camera.main;
                if (cam == null) return false;
                Bounds b = LocalBounds();
                Vector3 s = transform.lossyScale, p = transform.position;
                Quaternion q = transform.rotation;
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                for (int i = 0; i < 4; i++)
                {
                    var local = new Vector3((b.center.x + b.size.x * ((i & 1) - 0.5f)) * s.x, (b.center.y + b.size.y * ((i >> 1) - 0.5f)) * s.y, 0);
                    Vector3 w = p + q * local;
                    x0 = Math.Min(x0, w.x); x1 = Math.Max(x1, w.x); y0 = Math.Min(y0, w.y); y1 = Math.Max(y1, w.y);
                }
                Vector3 c = cam.transform.position;
                float h = cam.orthographicSize, hw = h * cam.aspect;
                return x1 >= c.x - hw && x0 <= c.x + hw && y1 >= c.y - h && y0 <= c.y + h;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        // a sprite-less renderer (frames driven by an Animator here) counts as a point at its position
        internal override Bounds LocalBounds() => sprite == null ? new Bounds(Vector3.zero, Vector3.zero) : sprite.bounds;
    }

    public class MeshRenderer : Renderer
    {
        Material mat;
        public Material material { get => mat ??= new Material(); set => mat = value; }
        /// <summary>
        /// Every mesh counts as a 1 by 1 square around its origin here; Unity uses the bounds of
        /// the mesh itself.
        /// </summary>
        internal override Bounds LocalBounds() => new Bounds(Vector3.zero, new Vector3(1, 1, 0));
        internal override void AfterClone() { base.AfterClone(); if (mat is not null) mat = mat.Copy(); }
    }

    public class Material : Object
    {
        Dictionary<string, Vector2> offsets = new(), scales = new();
        Dictionary<string, float> floats = new();
        internal Material Copy()
        {
            var m = (Material)MemberwiseClone();
            m.offsets = new(offsets); m.scales = new(scales); m.floats = new(floats);
            return m;
        }
        public void SetTextureOffset(string name, Vector2 v) => offsets[name] = v;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 v) => scales[name] = v;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var v) ? v : Vector2.one;
        public void SetFloat(string name, float v) => floats[name] = v;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;
        /// <summary>
        /// The stream flag is ignored and the clip holds no sample data.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> playingNow = new();
        AudioClip _clip;
        double pos; // position in samples
        bool playing;
        float _volume = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float volume { get => _volume; set => _volume = Math.Clamp(value, 0f, 1f); }
        public AudioClip clip { get => _clip; set { Stop(); _clip = value; } }
        public bool isPlaying => playing && enabled && gameObject.activeInHierarchy;
        public float time
        {
            get => _clip is null ? 0f : (float)(pos / _clip.frequency);
            set { if (_clip is not null) pos = Math.Clamp(value, 0f, _clip.length) * (double)_clip.frequency; }
        }
        public int timeSamples
        {
            get => (int)pos;
            set { if (_clip is not null) pos = Math.Clamp(value, 0, _clip.samples); }
        }
        public void Play()
        {
            if (_clip is null) return;
            playing = true;
            if (!playingNow.Contains(this)) playingNow.Add(this);
        }
        public void Stop() { playing = false; pos = 0; playingNow.Remove(this); }
        internal override void AfterClone() { base.AfterClone(); playing = false; }
        // host: the core calls this once per frame
        internal static void Tick(float dt)
        {
            foreach (AudioSource s in playingNow.ToArray())
            {
                if (s == null || s._clip is null) { playingNow.Remove(s); continue; }
                if (!s.enabled || !s.gameObject.activeInHierarchy) { s.Stop(); continue; }
                double n = s._clip.samples;
                // Only the play position advances, by elapsed time times pitch times frequency; no
                // sound is produced, unlike Unity.
                s.pos += (double)dt * s.pitch * s._clip.frequency;
                if (s.pos >= 0 && s.pos < n) continue;
                if (s.loop && n > 0) s.pos = (s.pos % n + n) % n;
                else s.Stop();
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class Animator : Behaviour
    {
        HashSet<string> triggers = new();
        Dictionary<string, bool> bools = new();
        Dictionary<string, float> floats = new();
        Dictionary<string, int> ints = new();
        /// <summary>
        /// Any parameter name is accepted here and a trigger stays set until ResetTrigger or
        /// Rebind, as no state machine consumes it; Unity warns about unknown parameters and clears
        /// a trigger when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        internal bool IsTriggerSet(string name) => triggers.Contains(name); // host
        public void SetBool(string name, bool v) => bools[name] = v;
        public void SetFloat(string name, float v) => floats[name] = v;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetInteger(string name, int v) => ints[name] = v;
        public int GetInteger(string name) => ints.TryGetValue(name, out var v) ? v : 0;
        public void Rebind() { triggers.Clear(); bools.Clear(); floats.Clear(); ints.Clear(); }
        internal override void AfterClone() { base.AfterClone(); triggers = new(triggers); bools = new(bools); floats = new(floats); ints = new(ints); }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])(keys ?? Array.Empty<Keyframe>()).Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t < keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    // Values between keys are straight-line interpolations here; Unity evaluates
                    // curves as Hermite splines using each key's tangents.
                    return a.value + (b.value - a.value) * (t - a.time) / (b.time - a.time);
                }
            return keys[^1].value;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new();
        internal void Expose(string name, float value) => exposed[name] = value; // host
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; } // host sets it
        internal AudioMixerGroup(AudioMixer mixer) { audioMixer = mixer; } // host
    }
}
