// A plain stand-in for the Unity engine: the scene, the loop that sends the scripts their messages,
// time, input, assets, level loading and the console. Engine is the host's side: the example and
// the tests load levels, register assets, hold keys and step time through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// One step here runs exactly one FixedUpdate and one Update over the same 0.02 s, unlike
        /// Unity, where frames vary in length and a frame can run zero or several FixedUpdates.
        /// </summary>
        public const float StepSeconds = 0.02f;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static int step;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int yieldedAt;
            public float wake;
            public bool afterFixedStep;
        }

        // The host's side.
        public static void SetLevel(int index, Action build) { levels[index] = build; }
        /// <summary>An asset leaves the scene: it gets no messages, Find misses it and a level load keeps it.</summary>
        public static void AddAsset(string path, Object asset)
        {
            if (asset is GameObject g)
            {
                g.transform.SetParent(null);
                foreach (var d in Tree(g)) { d.inScene = false; scene.Remove(d); }
            }
            assets[path] = asset;
        }
        public static void SetKey(KeyCode key, bool held) { if (held) Input.held.Add(key); else Input.held.Remove(key); }
        public static void SetAxis(string axis, float value) { Input.axes[axis] = value; }
        public static void ReleaseAll() { Input.held.Clear(); Input.axes.Clear(); }
        public static void Run(float seconds) { for (int i = (int)Math.Round(seconds / StepSeconds); i > 0; i--) Step(); }

        /// <summary>
        /// One step: Start where due, FixedUpdate, WaitForFixedUpdate coroutines, physics, Update,
        /// the other coroutines and due Invokes, then the destroys.
        /// </summary>
        public static void Step()
        {
            step++;
            // Time.time already reads 0.02 in the first step, unlike Unity, where it is 0 in the
            // first frame.
            Time.time = step * StepSeconds;
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var b in behaviours.Where(b => !b.started && Runs(b))) { b.started = true; b.Send("Start"); }
            foreach (var b in behaviours.Where(b => b.started)) if (Runs(b)) b.Send("FixedUpdate");
            // Coroutines waiting on WaitForFixedUpdate resume before the physics step here, unlike
            // Unity, which resumes them after its internal physics update.
            foreach (var r in routines.ToList()) if (r.afterFixedStep) Resume(r);
            Physics.Step();
            foreach (var b in behaviours.Where(b => b.started)) if (Runs(b)) b.Send("Update");
            foreach (var r in routines.ToList())
                if (!r.afterFixedStep && r.yieldedAt < step && Time.time >= r.wake - 1e-4f) Resume(r);
            foreach (var i in invokes.ToList())
                if (Time.time >= i.due - 1e-4f) { invokes.Remove(i); i.owner.Send(i.method); }
            Input.wasHeld = new HashSet<KeyCode>(Input.held);
            DestroyPending();
        }

        static bool Runs(MonoBehaviour b) => !b.Dead && b.enabled && b.gameObject.activeInHierarchy && b.gameObject.inScene;

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) => Resume(new Routine { owner = owner, body = body });

        /// <summary>Runs a coroutine to its next yield; it ends with its owner.</summary>
        static void Resume(Routine r)
        {
            routines.Remove(r);
            if (r.owner.Dead) return;
            try { if (!r.body.MoveNext()) return; }
            catch (Exception e) { Console.Error.WriteLine(e); return; }
            r.yieldedAt = step;
            r.afterFixedStep = r.body.Current is WaitForFixedUpdate;
            r.wake = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            routines.Add(r);
        }

        static void DestroyPending()
        {
            foreach (var o in toDestroy.ToList())
            {
                if (o is GameObject g)
                {
                    g.transform.parent?.children.Remove(g.transform);
                    foreach (var d in Tree(g)) d.destroyed = true;
                }
                else if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
            }
            toDestroy.Clear();
            scene.RemoveAll(g => g.Dead);
            routines.RemoveAll(r => r.owner.Dead);
            invokes.RemoveAll(i => i.owner.Dead);
        }

        internal static void LoadLevel(int index)
        {
            foreach (var g in scene) g.destroyed = true;
            scene.Clear();
            levels[index]();
        }

        internal static void AddToScene(GameObject g) { g.inScene = true; scene.Add(g); }

        internal static IEnumerable<GameObject> Tree(GameObject g) =>
            new[] { g }.Concat(g.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));

        /// <summary>Awake (once) and OnEnable for the scripts that have just become active.</summary>
        internal static void Activate(GameObject g)
        {
            if (!g.inScene) return;
            foreach (var d in Tree(g).Where(d => d.activeInHierarchy).ToList())
                foreach (var m in d.components.OfType<MonoBehaviour>().ToList()) m.Wake();
        }

        /// <summary>
        /// Copies the hierarchy: new components with the original's serialized fields, references
        /// inside the copy pointing at the copies. The copy lands at the scene's root, awake.
        /// </summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var copies = new List<GameObject>();
            GameObject Copy(GameObject g, Transform parent)
            {
                var c = new GameObject(parent == null ? g.name + "(Clone)" : g.name, false) { activeSelf = g.activeSelf };
                copies.Add(c);
                map[g] = c;
                map[g.transform] = c.transform;
                var t = c.transform;
                t.localPosition = g.transform.localPosition;
                t.localRotation = g.transform.localRotation;
                t.localScale = g.transform.localScale;
                if (parent != null) { t.parentTransform = parent; parent.children.Add(t); }
                foreach (var from in g.components.Where(x => !(x is Transform) && x != null))
                {
                    var to = (Component)Activator.CreateInstance(from.GetType(), true);
                    c.Attach(to);
                    map[from] = to;
                    pairs.Add((from, to));
                }
                foreach (var child in g.transform.children) Copy(child.gameObject, t);
                return c;
            }
            var root = Copy(original, null);
            root.transform.localPosition = original.transform.position;
            root.transform.localRotation = original.transform.rotation;
            root.transform.localScale = original.transform.lossyScale;
            // Public fields are copied for every type, and private ones only for types in this
            // stub's own assembly, whatever their attributes; Unity instead copies public and
            // SerializeField fields of serializable types.
            foreach (var (from, to) in pairs)
                for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || type.Assembly == typeof(Engine).Assembly))
                            f.SetValue(to, Remap(f.GetValue(from), map));
            foreach (var c in copies) AddToScene(c);
            if (root.activeSelf) Activate(root);
            return root;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            // A Material gets a new copy, and only arrays and generic lists are rebuilt. Any other
            // reference, such as a dictionary, stays shared between original and copy, unlike
            // Unity, which does not serialize dictionaries.
            switch (value)
            {
                case Material m: return new Material(m);
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) array.SetValue(Remap(a.GetValue(i), map), i);
                    return array;
                case IList l when l.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var x in l) list.Add(Remap(x, map));
                    return list;
                default: return value;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public enum KeyCode { Space, I }

    /// <summary>What the host holds; Down and Up are true in the one step in which a key changed.</summary>
    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), wasHeld = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !wasHeld.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && wasHeld.Contains(key);
        /// <summary>
        /// An axis the host has not set reads 0 here, unlike Unity, which throws for an axis name
        /// not set up in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Engine.assets.TryGetValue(path, out var a) ? a as T : null;
    }

    /// <summary>
    /// LoadLevel here destroys the scene and rebuilds it before returning, while Unity completes a
    /// level load in the next frame.
    /// </summary>
    public static class Application
    {
        /// <summary>Destroys every scene object and runs the builder the host set for that level.</summary>
        public static void LoadLevel(int index) => Engine.LoadLevel(index);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }
}
