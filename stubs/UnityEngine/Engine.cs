// Stand-in for the Unity player loop: frames on virtual time, messages, coroutines, scenes, input; Engine holds the host's hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Behaviour> behaviours = new List<Behaviour>();
        internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        internal static HashSet<KeyCode> keysNow = new HashSet<KeyCode>(), keysNext = new HashSet<KeyCode>();
        internal static Dictionary<string, Func<WWWRequest, WWWResponse>> servers = new Dictionary<string, Func<WWWRequest, WWWResponse>>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingLoad;
        internal static bool building;
        static int depth;

        internal class Invocation { public MonoBehaviour owner; public MethodInfo method; public float due; }

        public static event Action<IList<GameObject>> SceneBuilt, SceneAwake;
        public static event Action Tick;
        public static event Action<bool> ApplicationPause;
        public static bool QuitRequested;
        public static string PersistentDataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "data");
        public static string Version = (Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().GetName().Version : null) is Version v ? v.ToString(3) : "1.0.0";

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }
        public static void RegisterServer(string urlPrefix, Func<WWWRequest, WWWResponse> handler) { servers[urlPrefix] = handler; }
        public static GameObject NewPrefab(string name) { return new GameObject(name) { asset = true }; }
        public static IEnumerable<GameObject> Roots { get { return objects.Where(x => (object)x.transform.parent == null && !x.asset && !x.destroyed).ToList(); } }

        // Gives the null serialized fields of the game's components under root what a Unity scene or prefab holds: a
        // child named after the field (made if missing) with the field's component, "" for strings, empty arrays and lists,
        // a new instance for [Serializable] classes.
        public static void FillFields(GameObject root)
        {
            foreach (var c in root.GetComponentsInChildren<Component>(true)) FillFields(c);
        }

        static void FillFields(Component c)
        {
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(c) != null) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (f.GetCustomAttributes(true).Any(a => a.GetType().Name.Contains("Inject"))) continue;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
                    {
                        var child = c.transform.Cast<Transform>().Select(k => k.gameObject).FirstOrDefault(k => k.name == f.Name);
                        if (child == null) { child = c.gameObject.asset ? NewPrefab(f.Name) : new GameObject(f.Name); child.transform.SetParent(c.transform, false); }
                        var value = ft == typeof(GameObject) ? child : (object)(child.GetComponent(ft) ?? child.AddComponent(ft));
                        f.SetValue(c, value);
                        FillFields(child);
                    }
                }
        }

        // ---- frames ----
        public static void Run(float seconds)
        {
            float step = Math.Max(1f / 60f, Math.Min(1f / 3f, seconds / 600f));
            int n = (int)Math.Ceiling(seconds / step - 1e-4);
            for (int i = 0; i < n; i++) Frame(seconds / n);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            depth++;
            try
            {
                Time.Advance(deltaTime);
                keysNow = keysNext; keysNext = new HashSet<KeyCode>();
                // Load progress climbs by a fixed 0.3 per frame up to 0.9, whatever the scene
                // holds. A load started before a frame therefore completes at the end of the third
                // frame, once 0.3, 0.6 and 0.9 are reached, if activation is allowed. Unity
                // reports real loading progress instead.
                foreach (var op in asyncLoads) op.progress = Math.Min(0.9f, op.progress + 0.3f);
                int n = behaviours.Count;
                for (int i = 0; i < n; i++)
                {
                    var b = behaviours[i];
                    if (!b.started && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Send(b, "Start"); }
                }
                Update(n);
                RunCoroutines();
                foreach (var inv in invokes.Where(x => x.due <= Time.time).ToList())
                {
                    invokes.Remove(inv);
                    if (inv.owner != null && inv.method != null) Call(inv.owner, inv.method, null);
                }
                if (Tick != null)
                    foreach (Action h in Tick.GetInvocationList())
                        try { h(); } catch (Exception e) { Debug.LogException(e); }
                EndOfFrame();
            }
            finally { depth--; }
        }

        // Update of every started, active and enabled behaviour, through a delegate made once per behaviour.
        // As in Unity, one enabled during the loop is first called on the next frame.
        static void Update(int n)
        {
            var live = behaviours.Take(n).Select(b => b.isActiveAndEnabled).ToArray();
            for (int i = 0; i < live.Length; i++)
            {
                var b = behaviours[i];
                if (b.update == null)
                {
                    var m = FindMessage(b.GetType(), "Update", 0);
                    b.update = (object)m == null ? delegate { } : (Action)Delegate.CreateDelegate(typeof(Action), b, m);
                }
                if (!live[i] || !b.started || b.destroyed || !b.isActiveAndEnabled) continue;
                try { b.update(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void EndOfFrame()
        {
            foreach (var d in destroyQueue.Where(d => d.Value <= Time.time).ToList()) { destroyQueue.Remove(d); if (d.Key) DestroyNow(d.Key); }
            foreach (var op in asyncLoads.ToList())
                if (op.allowSceneActivation && op.progress >= 0.9f) { asyncLoads.Remove(op); Load(op.scene); op.progress = 1f; op.done = true; }
            if (pendingLoad != null) { var s = pendingLoad; pendingLoad = null; Load(s); }
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---- messages ----
        static Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMessage(Type t, string name, int argc)
        {
            var key = (t, name, argc);
            MethodInfo m;
            if (messageCache.TryGetValue(key, out m)) return m;
            for (var k = t; m == null && k != null && k != typeof(Object); k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
            return messageCache[key] = m;
        }

        internal static void Send(Behaviour b, string name, params object[] args)
        {
            var m = FindMessage(b.GetType(), name, args.Length);
            if (m != null) Call(b, m, args);
        }

        static void Call(object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.enabledSent && !b.destroyed && b.go.activeInHierarchy) { b.enabledSent = true; Send(b, "OnEnable"); }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledSent) return;
            b.enabledSent = false;
            Send(b, "OnDisable");
        }

        // Awake and OnEnable for a subtree that has become active: parents before children, components in order.
        internal static void Activate(GameObject g)
        {
            foreach (var c in g.comps.ToList())
            {
                if (!g.activeInHierarchy || g.destroyed) return;
                var b = c as Behaviour;
                if ((object)b != null) Wake(b);
            }
            foreach (var t in g.transform.kids.ToList())
                if (g.activeInHierarchy && t.gameObject.active) Activate(t.gameObject);
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.comps.ToList()) { var b = c as Behaviour; if ((object)b != null) Disable(b); }
            foreach (var t in g.transform.kids.ToList()) if (t.gameObject.active) Deactivate(t.gameObject);
        }

        internal static void HierarchyChanged(GameObject g, bool wasActive)
        {
            if (!g.Live || building) return;
            bool now = g.activeInHierarchy;
            if (now && !wasActive) Activate(g);
            else if (!now && wasActive) Deactivate(g);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var g = o as GameObject;
            var c = o as Component;
            if ((object)g != null)
            {
                bool live = g.Live;
                if (live && g.activeInHierarchy) Deactivate(g);
                Kill(g, live);
                if ((object)g.transform.parent != null) g.transform.parent.kids.Remove(g.transform);
            }
            else if ((object)c != null && !(c is Transform))
            {
                var b = c as Behaviour;
                if ((object)b != null) Disable(b);
                c.destroyed = true;
                if ((object)b != null && c.go.Live) Send(b, "OnDestroy");
                c.go.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Kill(GameObject g, bool live)
        {
            foreach (var t in g.transform.kids.ToList()) Kill(t.gameObject, live);
            g.destroyed = true;
            objects.Remove(g);
            // OnDestroy goes to every behaviour of a live object, even one that was never awoken,
            // whereas Unity calls OnDestroy only on objects that were once active.
            foreach (var c in g.comps) { c.destroyed = true; var b = c as Behaviour; if ((object)b != null && live) Send(b, "OnDestroy"); }
            coroutines.RemoveAll(co => co.owner.go == g);
            invokes.RemoveAll(i => i.owner.go == g);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine, frame = Time.frameCount };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            try
            {
                if (co.routine.MoveNext()) co.wait = co.routine.Current;
                else co.done = true;
            }
            catch (Exception e) { co.done = true; Debug.LogException(e); }
        }

        static bool Ready(object w)
        {
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WaitUntil) return ((WaitUntil)w).predicate();
            return true;
        }

        static void RunCoroutines()
        {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = coroutines[i];
                if (co.done || co.frame == Time.frameCount) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                co.frame = Time.frameCount;
                // A yielded value other than a coroutine, an async operation or a WaitUntil, null
                // included, resumes on the next frame. No yielded value can wait for a span of
                // time or for the end of the frame the way Unity's yield instructions do.
                if (Ready(co.wait)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- scenes ----
        internal static void LoadScene(string name)
        {
            // Called from outside a frame, the scene is built at once, while Unity always finishes
            // a LoadScene in the next frame.
            if (depth > 0) pendingLoad = name; else Load(name);
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation { scene = name };
            asyncLoads.Add(op);
            return op;
        }

        static void Load(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder registered"); return; }
            depth++;
            try
            {
                foreach (var g in objects.Where(x => (object)x.transform.parent == null && !x.asset && !x.keep).ToList()) DestroyNow(g);
                var before = new HashSet<GameObject>(objects);
                Func<List<GameObject>> roots = () => objects.Where(x => (object)x.transform.parent == null && !x.asset && !before.Contains(x)).ToList();
                building = true;
                try
                {
                    build();
                    try { if (SceneBuilt != null) SceneBuilt(roots()); } catch (Exception e) { Debug.LogException(e); }
                }
                finally { building = false; }
                var all = roots();
                foreach (var g in all) if (g.active && !g.destroyed) Activate(g);
                try { if (SceneAwake != null) SceneAwake(all); } catch (Exception e) { Debug.LogException(e); }
            }
            finally { depth--; }
        }

        // ---- host input ----
        public static void SetPaused(bool paused)
        {
            // Only subscribers of ApplicationPause hear this. Unity also sends OnApplicationPause
            // to every MonoBehaviour, which this stub never does.
            Deliver(() => { if (ApplicationPause != null) ApplicationPause(paused); });
        }

        internal static void Quit()
        {
            foreach (var b in behaviours.ToList()) if (b.isActiveAndEnabled) Send(b, "OnApplicationQuit");
            QuitRequested = true;
        }

        public static void PressKey(KeyCode key) { keysNext.Add(key); }

        public static bool Click(GameObject go) { return Pointer<IPointerClickHandler>(go, (h, e) => h.OnPointerClick(e)); }
        public static bool PointerDown(GameObject go) { return Pointer<IPointerDownHandler>(go, (h, e) => h.OnPointerDown(e)); }
        public static bool PointerUp(GameObject go) { return Pointer<IPointerUpHandler>(go, (h, e) => h.OnPointerUp(e)); }

        // Calls the handler on every enabled component of an active object; false when the object is not active.
        static bool Pointer<T>(GameObject go, Action<T, PointerEventData> call) where T : class
        {
            // Only the handlers on this object are called, with no raycast, so nothing covering it
            // blocks the event and parents are never reached. Unity's event system delivers the
            // event to the nearest object up the hierarchy that handles it.
            if (!go || !go.activeInHierarchy) return false;
            var data = new PointerEventData();
            Deliver(() =>
            {
                foreach (var c in go.comps.ToList())
                {
                    var h = c as T;
                    var b = c as Behaviour;
                    if ((object)h == null || c.destroyed || ((object)b != null && !b.enabled)) continue;
                    try { call(h, data); } catch (Exception e) { Debug.LogException(e); }
                }
            });
            return true;
        }

        // Game code run from the host's input counts as inside a frame: loads wait for the frame's end.
        static void Deliver(Action a) { depth++; try { a(); } finally { depth--; } }
    }

    public static class Time
    {
        static double t, ut;
        public static float time { get { return (float)t; } }
        public static float unscaledTime { get { return (float)ut; } }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            ut += dt; t += dt * timeScale;
            deltaTime = dt * timeScale; unscaledDeltaTime = dt;
            frameCount++;
        }
    }

    public enum KeyCode { Escape = 27 }
    public enum TouchPhase { Began = 0, Moved = 1 }
    public struct Touch { public TouchPhase phase; public Vector2 position; }

    public static class Input
    {
        /// <summary>
        /// True for the whole frame after PressKey, with no press or release tracked, whereas Unity
        /// gives true in the frame the user releases the key.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return Engine.keysNow.Contains(key); }
        /// <summary>
        /// Always zero, so no touch ever arrives, unlike Unity on a touchscreen.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner; internal IEnumerator routine; internal object wait; internal bool done; internal int frame;
    }
    public class AsyncOperation
    {
        internal string scene; internal bool done;
        public bool isDone { get { return done; } }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadSceneAsync(sceneName); }
    }
}
