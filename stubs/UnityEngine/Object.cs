// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_Name;
        internal bool destroyed;

        public string name
        {
            get { var c = this as Component; return (object)c != null && (object)c.go != null ? c.go.name : m_Name; }
            set { var c = this as Component; if ((object)c != null && (object)c.go != null) c.go.name = value; else m_Name = value; }
        }

        static bool Dead(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object x, Object y) { return Dead(x) ? Dead(y) : !Dead(y) && ReferenceEquals(x, y); }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !Dead(exists); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) Engine.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if ((object)go != null) go.transform.root.gameObject.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var g in Engine.objects.ToList())
                if (g.Live && g.activeInHierarchy)
                {
                    var c = g.GetComponent(type);
                    if ((object)c != null) return c;
                }
            return null;
        }

        public static GameObject Instantiate(GameObject original)
        {
            var copy = Cloner.CloneTree(original);
            copy.name = original.name + "(Clone)";
            if (copy.Live && !Engine.building) Engine.Activate(copy);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool active = true, asset, keep;

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            // Unity gives a new GameObject a plain Transform; this stub always attaches a
            // RectTransform, and transform reads it from the first slot.
            Attach(new RectTransform());
        }

        internal void Attach(Component c) { c.go = this; comps.Add(c); var b = c as Behaviour; if ((object)b != null) Engine.behaviours.Add(b); }
        internal GameObject Root { get { return transform.root.gameObject; } }
        internal bool Live { get { return !destroyed && !Root.asset; } }

        public Transform transform { get { return (Transform)comps[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && ((object)transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.HierarchyChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            var b = c as Behaviour;
            if ((object)b != null && Live && activeInHierarchy && !Engine.building) Engine.Wake(b);
            return c;
        }

        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T GetComponent<T>() { foreach (var c in comps) if (c is T && !c.destroyed) return (T)(object)c; return default(T); }
        public T[] GetComponents<T>() { return comps.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        // Every caller includes the inactive objects.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // includeInactive is not read here: inactive children are always returned, where Unity
            // leaves them out when the flag is false.
            return GetComponents<T>().Concat(transform.kids.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(true))).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal bool awoken, enabledSent, started;
        internal Action update;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if ((object)go == null || !go.Live || !go.activeInHierarchy || Engine.building) return;
                if (value) Engine.Wake(this); else Engine.Disable(this);
            }
        }
        internal void SetEnabledQuiet(bool value) { m_Enabled = value; }
        public bool isActiveAndEnabled { get { return m_Enabled && (object)go != null && go.Live && go.activeInHierarchy && awoken; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = Engine.FindMessage(GetType(), methodName, 0), due = Time.time + time });
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> kids = new List<Transform>();
        public Vector3 position;
        public Quaternion rotation;

        public Transform parent { get { return m_Parent; } }
        public Transform root { get { var t = this; while ((object)t.m_Parent != null) t = t.m_Parent; return t; } }
        public IEnumerator GetEnumerator() { return kids.ToList().GetEnumerator(); }
        /// <summary>
        /// worldPositionStays is ignored and position is left as it is; in Unity, false keeps the
        /// local position instead, which moves the object in world space.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            bool was = gameObject.activeInHierarchy;
            if ((object)m_Parent != null) m_Parent.kids.Remove(this);
            m_Parent = parent;
            if ((object)parent != null) { parent.kids.Add(this); gameObject.keep = false; }
            Engine.HierarchyChanged(gameObject, was);
        }
        List<Transform> Siblings { get { return (object)m_Parent != null ? m_Parent.kids : null; } }
        /// <summary>
        /// An object without a parent reports index 0 here, where Unity gives its place among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return Siblings == null ? 0 : Siblings.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            // Without a parent nothing moves, where Unity reorders the scene's root objects.
            var s = Siblings; if (s == null) return;
            s.Remove(this); s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        // No transform here is rotated, so world space is the transform's own.
        public void Translate(float x, float y, float z, Space relativeTo) { position = position + new Vector3(x, y, z); }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax = new Vector2(1, 1);
    }

    // Instantiate's deep copy: objects and components of the tree are copied; fields are copied as Unity serializes them.
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject CloneTree(GameObject src)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = Shell(src, null, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, true, 0);
            return copy;
        }

        static GameObject Shell(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name);
            g.active = src.active;
            map[src] = g;
            var st = src.transform; var t = (RectTransform)g.transform;
            map[st] = t;
            var sr = (RectTransform)st;
            t.position = st.position; t.anchorMin = sr.anchorMin; t.anchorMax = sr.anchorMax;
            if ((object)parent != null) { t.m_Parent = parent; parent.kids.Add(t); }
            foreach (var c in src.comps.Skip(1))
            {
                if (c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
                var b = c as Behaviour;
                if ((object)b != null) ((Behaviour)n).SetEnabledQuiet(b.enabled);
            }
            foreach (var k in st.kids) Shell(k.gameObject, t, map);
            return g;
        }

        static bool IsEngineBase(Type t) { return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour); }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool component, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    var v = f.GetValue(src);
                    if (v is Events.UnityEventBase && engine) continue;
                    object nv;
                    if (Convert(v, f.FieldType, map, engine, depth, out nv)) f.SetValue(dst, nv);
                }
            }
        }

        // Gives the copy's value of a serialized field; false leaves the constructor default.
        static bool Convert(object v, Type type, Dictionary<object, object> map, bool shallowOk, int depth, out object nv)
        {
            nv = v;
            if (v == null || type.IsValueType || v is string) return true;
            var o = v as Object;
            if ((object)o != null) { object m; if (map.TryGetValue(o, out m)) nv = m; return true; }
            if (depth > 7) return false;
            var arr = v as Array;
            if (arr != null)
            {
                var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { object e; if (Convert(arr.GetValue(i), na.GetType().GetElementType(), map, shallowOk, depth + 1, out e)) na.SetValue(e, i); }
                nv = na; return true;
            }
            var vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = vt.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)v) { object ne; nl.Add(Convert(e, et, map, shallowOk, depth + 1, out ne) ? ne : null); }
                nv = nl; return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && vt.Assembly != typeof(object).Assembly)
            {
                var n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
                try { n = Activator.CreateInstance(vt, true); } catch (MissingMethodException) { }
                CopyFields(v, n, map, false, depth + 1);
                nv = n; return true;
            }
            return shallowOk;
        }
    }
}
