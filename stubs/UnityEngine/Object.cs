// Stand-in for the engine's object model, life cycle, frame loop, coroutines and scene loading (UnityEngine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Game objects are kept in Engine's list, and the host drives them with Engine.Step, which
    /// runs Start, FixedUpdate with Physics2D.Simulate, Update, the host's input callback, audio,
    /// coroutines, queued destroys and then any pending scene load, in that order. Life-cycle
    /// messages are found by reflection on each script's type and cached, and an exception in a
    /// script is logged once while the frame goes on. Instantiate copies a hierarchy field by field
    /// and points references to cloned objects at their copies.
    /// </summary>
    public enum Space { World, Self }

    public class Object
    {
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        internal virtual void AfterClone() { }

        static bool Alive(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !Alive(a), bNull = !Alive(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        /// <summary>
        /// Unity's ToString adds the type in parentheses after the name, while here it is the name
        /// alone.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object o)
        {
            if (Alive(o)) Engine.destroyQueue.Add(o);
        }

        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            Transform t = go.transform;
            while (!(t.parent is null)) t = t.parent;
            t.gameObject.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in Engine.Components(type)) return c;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Component>(Engine.Components(type));
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        // Clones the whole hierarchy; references into it point at the copies, others are shared.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Engine.CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (Object o in map.Values)
                if (o is Component c && !(c is Transform)) Engine.Remap(c, map);
            foreach (Object o in map.Values)
                if (o is Component c) c.AfterClone();
            if (!(parent is null)) copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy) Engine.WakeTree(copy);
            return (T)map[original];
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep;
        public int layer;
        public string tag = "Untagged";

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = (Transform)Attach(new Transform());
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            c.transform = transform ?? (Transform)c;
            components.Add(c);
            return c;
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy && !Engine.building) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>
        /// Only an exact name is matched here, while Unity also walks a path containing '/' from a
        /// root.
        /// </summary>
        public static GameObject Find(string name)
        {
            for (int i = 0; i < Engine.objects.Count; i++)
            {
                GameObject go = Engine.objects[i];
                if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get; internal set; }
        internal bool awoken, started;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                if (awoken && !destroyed && gameObject.activeInHierarchy)
                    Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unity refuses to start a coroutine on an inactive object and logs an error, while this
        /// one starts whatever the owner's state.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine co)
        {
            if (!(co is null)) co.done = true;
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Only direct children with that exact name are searched, while Unity also accepts a
        /// '/'-separated path.
        /// </summary>
        public Transform Find(string name) => children.Find(c => c.name == name);

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>
        /// Scales are multiplied per axis, ignoring rotation between levels, while Unity derives
        /// lossyScale from the world matrix, so a rotated parent with non-uniform scale gives a
        /// different value there.
        /// </summary>
        public Vector3 lossyScale => _parent is null ? localScale : Mul(_parent.lossyScale, localScale);

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Mul(localScale, p);
            return _parent is null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = _parent is null ? p : _parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRotation) * (local - localPosition), localScale);
        }

        public void Translate(Vector3 delta, Space space)
        {
            if (space == Space.World) position += delta;
            else localPosition += localRotation * delta;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = newParent is null ? scale : Div(scale, newParent.lossyScale);
            }
            // No OnTransformParentChanged or OnTransformChildrenChanged message is sent here,
            // though Unity sends them on a parent change.
            Engine.ActivationChanged(gameObject, was);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitWhile : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object wait;
        internal int frame;
        internal bool yieldedAtEnd, done;
        float since;

        internal void Advance()
        {
            frame = Engine.frame;
            yieldedAtEnd = Engine.endOfFrame;
            since = Time.time;
            try
            {
                // A WaitWhile whose condition is already false does not wait: the routine goes on at once.
                do done = !routine.MoveNext();
                while (!done && (wait = routine.Current) is WaitWhile ww && !ww.predicate());
            }
            catch (Exception e)
            {
                done = true;
                Engine.Report(e);
            }
        }

        internal bool Ready(bool atEnd)
        {
            if (wait is WaitForEndOfFrame) return atEnd && (frame < Engine.frame || !yieldedAtEnd);
            if (atEnd) return false;
            if (wait is Coroutine inner) return inner.done;
            if (frame >= Engine.frame) return false;
            if (wait is WaitForSeconds w) return Time.time >= since + w.seconds;
            if (wait is WaitWhile ww) return !ww.predicate();
            return true;
        }
    }

    // The host's side of the engine: objects, frames, messages and scenes. Used by the host only.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool building, endOfFrame;
        internal static int frame;
        internal static string pendingScene;
        static float fixedClock;
        static readonly HashSet<string> reported = new HashSet<string>();
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // host: a scene the game can load by name.
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // host: forget every object and all engine state, as at a fresh start.
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            reported.Clear();
            pendingScene = null;
            frame = 0;
            fixedClock = 0;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.Reset();
            Physics2D.Reset();
            AudioListener.volume = 1f;
            PathologicalGames.PoolManager.Pools.Reset();
            UM_GameServiceManager.Reset();
        }

        internal static IEnumerable<Component> Components(Type type)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                if (!go.activeInHierarchy) continue;
                for (int j = 0; j < go.components.Count; j++)
                    if (!go.components[j].destroyed && type.IsInstanceOfType(go.components[j])) yield return go.components[j];
            }
        }

        static MethodInfo Method(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == message && m.GetParameters().Length <= 1) { found = m; break; }
            return methods[(type, message)] = found;
        }

        internal static void Call(Component c, string message, object arg = null)
        {
            if (!(c is MonoBehaviour mb)) return;
            MethodInfo m = Method(c.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        // As the engine does, an exception in a script is logged and the frame goes on; a repeat of
        // the same exception is logged once, as the engine's console collapses it.
        internal static void Report(Exception e)
        {
            // Keyed by the throwing method and offset, so a repeat does not format its stack trace again.
            System.Diagnostics.StackFrame top = new System.Diagnostics.StackTrace(e, false).GetFrame(0);
            if (!reported.Add(e.GetType() + e.Message + top?.GetMethod() + top?.GetILOffset())) return;
            string[] lines = e.ToString().Split('\n');
            Debug.LogError(lines[0].Trim() + (lines.Length > 1 ? " " + lines[1].Trim() : ""));
        }

        // Sends a message to every script on this one object.
        internal static void Send(GameObject go, string message, object arg = null)
        {
            foreach (Component c in go.components.ToArray())
                if (!c.destroyed) Call(c, message, arg);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled))
                Call(c, "OnEnable");
        }

        static List<GameObject> Subtree(GameObject root, bool activeOnly = false)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform.children)
                    if (!activeOnly || child.gameObject.active) list.Add(child.gameObject);
            return list;
        }

        internal static void WakeTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root, true))
                foreach (Component c in go.components.ToArray())
                    if (go.activeInHierarchy) Wake(c);
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            if (building || was == go.activeInHierarchy) return;
            if (!was)
            {
                WakeTree(go);
                return;
            }
            foreach (GameObject g in Subtree(go, true))
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c.awoken && c is Behaviour b && b.enabled) Call(c, "OnDisable");
                    StopCoroutines(c);
                }
            }
        }

        static void StopCoroutines(Component owner)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)owner) co.done = true;
        }

        // A component's end: OnDisable if it was live, OnDestroy if it woke, and its coroutines stop.
        static void End(Component c, bool active)
        {
            if (active && c.awoken && c is Behaviour b && b.enabled) Call(c, "OnDisable");
            if (c.awoken) Call(c, "OnDestroy");
            StopCoroutines(c);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                List<GameObject> tree = Subtree(go);
                bool active = go.activeInHierarchy;
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray()) End(c, active && g.activeInHierarchy);
                go.transform.parent?.children.Remove(go.transform);
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                    objects.Remove(g);
                }
            }
            else if (o is Component c)
            {
                End(c, c.gameObject.activeInHierarchy);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { active = source.active, layer = source.layer, tag = source.tag };
            map[source] = copy;
            Transform t = copy.transform, st = source.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            map[st] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                // The shallow copy carries over every field, private ones included, and shares
                // with the original any array, list or other reference that Remap does not
                // replace. Unity's Instantiate copies only serialized fields, gives the clone its
                // own copies of serialized collections, and leaves other fields at their initial
                // values.
                var clone = (Component)memberwiseClone.Invoke(c, null);
                clone.awoken = clone.started = false;
                map[c] = copy.Attach(clone);
            }
            foreach (Transform child in st.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(t, false);
            }
            return copy;
        }

        internal static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type type = c.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
                    else if (value is Object[] array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var copy = (Object[])array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (!(copy[i] is null) && map.TryGetValue(copy[i], out mapped)) copy[i] = mapped;
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType
                             && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                            copy.Add(item is Object io && map.TryGetValue(io, out mapped) ? mapped : item);
                        f.SetValue(c, copy);
                    }
                }
        }

        static List<MonoBehaviour> Running()
        {
            var list = new List<MonoBehaviour>();
            foreach (Component c in Components(typeof(MonoBehaviour)))
                if (((MonoBehaviour)c).enabled) list.Add((MonoBehaviour)c);
            return list;
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        static void Started(MonoBehaviour mb)
        {
            if (mb.started || !mb.awoken) return;
            mb.started = true;
            Call(mb, "Start");
        }

        // host: runs one frame of dt seconds; input (a tap) is handled after the scripts' Updates, as the
        // engine's event system does.
        public static void Step(float dt, Action input = null)
        {
            frame++;
            endOfFrame = false;
            Time.deltaTime = dt;
            Time.time += dt;
            foreach (MonoBehaviour mb in Running())
                if (Live(mb)) Started(mb);
            // The number of fixed steps in one frame has no cap here, while Unity limits the time
            // caught up per frame with Time.maximumDeltaTime.
            for (fixedClock += dt; fixedClock >= Time.fixedDeltaTime - 1e-5f; fixedClock -= Time.fixedDeltaTime)
            {
                foreach (MonoBehaviour mb in Running())
                    if (Live(mb) && mb.started) Call(mb, "FixedUpdate");
                Physics2D.Simulate();
            }
            foreach (MonoBehaviour mb in Running())
            {
                if (!Live(mb)) continue;
                Started(mb);
                // No LateUpdate message is sent after the Updates, unlike Unity.
                if (Live(mb)) Call(mb, "Update");
            }
            input?.Invoke();
            AudioSource.Tick(dt);
            RunCoroutines(false);
            endOfFrame = true;
            RunCoroutines(true);
            endOfFrame = false;
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
            if (pendingScene != null) LoadNow();
            Input.EndFrame();
        }

        static void RunCoroutines(bool atEnd)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.Ready(atEnd)) co.Advance();
            coroutines.RemoveAll(co => co.done);
        }

        static void LoadNow()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent is null && !go.keep) DestroyNow(go);
            int first = objects.Count;
            building = true;
            // A name that was never registered throws KeyNotFoundException out of Step after the
            // old scene's objects are already destroyed. Unity instead logs an error for an
            // unknown scene and the current scene stays.
            try { scenes[name](); }
            finally { building = false; }
            foreach (GameObject go in objects.GetRange(first, objects.Count - first))
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (!c.awoken && go.activeInHierarchy) Wake(c);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        // The load happens at the end of the frame: the old scene's objects go, the new one is built.
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
