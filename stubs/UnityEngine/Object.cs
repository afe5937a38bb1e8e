// Stand-in for the Unity engine (UnityEngine): Object, ScriptableObject, Instantiate and Destroy. Not Unity's code; written from what src calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;
        string _name = "";

        public string name
        {
            get => this is Component c ? c.gameObject._name : _name;
            set { if (this is Component c) c.gameObject._name = value; else _name = value; }
        }

        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && IsNull(this);
        public override int GetHashCode() => id;

        // ---- Instantiate ----
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)original.MemberwiseClone();
                copy.id = ++nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(GameObject src, GameObject dst)>();
            var root = CloneTree(srcGo, null, map, pairs);
            root._name = srcGo._name + "(Clone)";
            foreach (var (s, d) in pairs)
                for (int i = 0; i < s.comps.Count; i++)
                    if (!(s.comps[i] is Transform)) CopyFields(s.comps[i], d.comps[i], map);
            var t = root.transform;
            var st = srcGo.transform;
            if (parent != null && !worldStays && pos == null) { t.SetParent(parent, false); }
            else
            {
                t.localPosition = st.position; t.localRotation = st.rotation; t.localScale = st.lossyScale;
                if (parent != null) t.SetParent(parent, true);
            }
            if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
            foreach (var (s, d) in pairs) d.Register();
            foreach (var (s, d) in pairs) if (d.activeInHierarchy) d.AwakeAll();
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var d = new GameObject(s._name, false) { tag = s.tag, layer = s.layer };
            d.activeSelf_ = s.activeSelf_;
            map[s] = d;
            pairs.Add((s, d));
            foreach (var c in s.comps)
            {
                Component nc = c is Transform ? d.transform : (Component)New(c.GetType());
                if (!(c is Transform))
                {
                    nc.go = d; d.comps.Add(nc);
                    if (nc is Behaviour b) b._enabled = ((Behaviour)c)._enabled;
                }
                map[c] = nc;
            }
            var st = s.transform;
            d.transform.localPosition = st.localPosition; d.transform.localRotation = st.localRotation; d.transform.localScale = st.localScale;
            if (parent != null) { d.transform.parent_ = parent; parent.children.Add(d.transform); }
            foreach (var ch in st.children) CloneTree(ch.gameObject, d.transform, map, pairs);
            return d;
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(null) ?? RuntimeHelpers.GetUninitializedObject(t);

        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields of a type (game types: Unity's rule; stand-in types: every field not marked [NonSerialized]).
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool stub = t.Assembly == stubs;
                    if (stub || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType))) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == stubs && !typeof(YieldInstruction).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && t.Assembly != typeof(object).Assembly);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return na;
                case IDictionary d:
                    var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in d) nd[e.Key] = CopyValue(e.Value, map, depth);
                    return nd;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(CopyValue(e, map, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return v;
            if (t.Assembly == stubs || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                var n = t.IsValueType ? v : New(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }

        // ---- Destroy ----
        internal static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            pendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject g) g.DestroyTree(true);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c) c.gameObject.DestroyComponent(c);
            else obj.destroyed = true;
        }

        internal static void ProcessDestroys(bool all)
        {
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                var (o, t) = pendingDestroy[i];
                if (all || t <= Time.time) { pendingDestroy.RemoveAt(i--); DestroyNow(o); }
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g != null) g.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Find(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T)).Cast<T>().ToArray();

        static IEnumerable<Object> Find(Type type)
        {
            foreach (var g in GameObject.all.ToArray())
            {
                if (!g.activeInHierarchy || g.destroyed) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps)
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// This stub only runs the constructor; Unity's CreateInstance also calls the new
        /// instance's Awake and OnEnable messages.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
