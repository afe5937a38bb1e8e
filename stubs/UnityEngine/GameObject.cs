// Stand-in for the Unity engine (UnityEngine): GameObject, Component, Behaviour, MonoBehaviour and their messages. Not Unity's code; written from what src calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> comps = new List<Component>();
        internal bool activeSelf_ = true, dontDestroy;

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            Register();
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool _) { this.name = name; transform = new Transform { go = this }; comps.Add(transform); }

        internal void Register()
        {
            all.Add(this);
            foreach (var c in comps) if (c is MonoBehaviour mb) MonoBehaviour.registry.Add(mb);
        }

        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && (transform.parent_ == null || transform.parent_.gameObject.activeInHierarchy);
        /// <summary>
        /// An undefined tag simply compares unequal and gives false in this stub, while Unity
        /// reports an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        internal List<GameObject> Subtree()
        {
            var l = new List<GameObject> { this };
            for (int i = 0; i < l.Count; i++) foreach (var c in l[i].transform.children) l.Add(c.gameObject);
            return l;
        }

        public void SetActive(bool value)
        {
            if (activeSelf_ == value || destroyed) return;
            var was = ActiveSet();
            activeSelf_ = value;
            ActiveChanged(was);
        }

        internal HashSet<GameObject> ActiveSet() => new HashSet<GameObject>(Subtree().Where(g => g.activeInHierarchy));

        // Awake/OnEnable or OnDisable for the objects whose activeInHierarchy changed.
        internal void ActiveChanged(HashSet<GameObject> was)
        {
            foreach (var g in Subtree())
            {
                bool now = g.activeInHierarchy;
                if (now && !was.Contains(g)) g.AwakeAll();
                else if (!now && was.Contains(g)) foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray()) mb.Deactivate(true);
            }
        }

        internal void AwakeAll()
        {
            foreach (var c in comps.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && activeInHierarchy) mb.Activate();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour mb)
            {
                MonoBehaviour.registry.Add(mb);
                if (activeInHierarchy) mb.Activate();
            }
            return c;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Subtree().Where(g => includeInactive || ActiveUnder(g)).SelectMany(g => g.comps.OfType<T>()).ToArray();
        // Active from this object down: a prefab (an asset, kept under the host's inactive holder) answers as Unity's assets do.
        bool ActiveUnder(GameObject g) { for (var t = g.transform; ; t = t.parent_) if (!t.gameObject.activeSelf_) return false; else if (t.gameObject == this) return true; }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent_)
                if (t.gameObject.activeInHierarchy) foreach (var c in t.gameObject.comps) if (c is T r) return r;
            return default;
        }

        /// <summary>
        /// A tag that no live, active object carries gives null in this stub, whether or not the
        /// tag is defined; Unity throws a UnityException when the tag is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy && !g.destroyed);

        /// <summary>Calls the method named `message` (0 or 1 parameter, any access) on each enabled MonoBehaviour.</summary>
        internal void Send(string message, object arg)
        {
            foreach (var c in comps.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Messages.Call(mb, message, arg);
        }

        internal void DestroyTree(bool detach)
        {
            var tree = Subtree();
            foreach (var g in tree) foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray()) mb.Deactivate(true);
            foreach (var g in tree)
            {
                foreach (var c in g.comps.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Call(mb, "OnDestroy", null);
                    c.destroyed = true;
                }
                g.destroyed = true;
                all.Remove(g);
            }
            if (detach && transform.parent_ != null) transform.parent_.children.Remove(transform);
        }

        internal void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.Deactivate(true);
                if (mb.awoken) Messages.Call(mb, "OnDestroy", null);
            }
            c.destroyed = true;
            comps.Remove(c);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed && go.activeInHierarchy)
                    if (value) mb.Activate(); else mb.Deactivate(false);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static List<MonoBehaviour> registry = new List<MonoBehaviour>();
        internal bool awoken, started, live;

        internal void Activate()
        {
            if (!awoken) { awoken = true; Messages.Call(this, "Awake", null); }
            if (_enabled && !live && !destroyed && go.activeInHierarchy) { live = true; Messages.Call(this, "OnEnable", null); }
        }

        internal void Deactivate(bool stopCoroutines)
        {
            if (live) { live = false; Messages.Call(this, "OnDisable", null); }
            if (stopCoroutines) StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in Coroutine.running) if (c.owner == this) c.done = true; }
    }

    /// <summary>Finds and calls message methods by name (cached per type).</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
            return cache[(type, name)] = m;
        }

        internal static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name) != null;

        internal static void Call(MonoBehaviour mb, string name, object arg)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
                if (r is IEnumerator e && mb.go.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }
}
