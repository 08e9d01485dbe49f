// The host's side of the engine stand-in: the frame loop, object lifecycle, coroutines, Invoke, Destroy, Instantiate and scenes.
// Only the host (the example and the tests) calls this namespace; no game file imports it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityHost
{
    public static class Engine
    {
        /// <summary>Game time that one frame advances.</summary>
        public const float Step = 0.05f;
        public static string DataPath = Path.Combine(AppContext.BaseDirectory, "data");
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static bool EchoLog;
        /// <summary>Set by the host: true while a script's thread does work that fits in a device's frame; the next frame waits for it.</summary>
        public static Func<bool> Working;
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; private set; }
        public static int ActiveScene { get; private set; } = -1;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int? sceneToLoad;
        static bool inFrame, building;

        public static IEnumerable<GameObject> Objects => objects.Where(g => !g.destroyed).ToList();
        public static IEnumerable<GameObject> Roots => Objects.Where(g => g.transform.parent == null);

        /// <summary>Clears every object, scene, timer and in-memory preference, as a fresh start of the program.</summary>
        public static void Reset()
        {
            foreach (var g in Roots) DestroyNow(g);
            objects.Clear(); scenes.Clear(); awoken.Clear(); started.Clear(); toStart.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear();
            lock (Logs) Logs.Clear();
            Exceptions.Clear(); OpenedUrls.Clear();
            sceneToLoad = null; ActiveScene = -1; QuitRequested = false; inFrame = false;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0; Time.frameCount = 0; Time.timeScale = 1;
            PlayerPrefs.Forget();
        }

        public static void RegisterScene(int index, Action build) => scenes[index] = build;

        public static void LoadScene(int index)
        {
            if (inFrame) sceneToLoad = index; else DoLoadScene(index);
        }

        static void DoLoadScene(int index)
        {
            foreach (var g in Roots.Where(g => !g.keepOnLoad)) DestroyNow(g);
            ActiveScene = index;
            if (scenes.TryGetValue(index, out var build)) build();
        }

        /// <summary>
        /// Runs one frame: Start, Update, Invoke, coroutines, LateUpdate, destruction (after the updates and before rendering, as
        /// Unity does), end of frame, then scene loading.
        /// </summary>
        public static void Frame()
        {
            if (Working != null) System.Threading.SpinWait.SpinUntil(() => !Working(), 5000);
            inFrame = true;
            Time.deltaTime = Step * Time.timeScale; Time.unscaledDeltaTime = Step;
            Time.time += Time.deltaTime; Time.unscaledTime += Step; Time.frameCount++;
            RunStarts();
            foreach (var mb in Behaviours()) if (started.Contains(mb) && mb.isActiveAndEnabled) Call(mb, "Update", null, true);
            foreach (var inv in invokes.ToList())
            {
                if (!invokes.Contains(inv) || inv.at > Time.time) continue;
                invokes.Remove(inv);
                if (inv.mb.destroyed) continue;
                Call(inv.mb, inv.method, null);
            }
            foreach (var co in coroutines.ToList()) if (Ready(co)) Resume(co);
            RunStarts();
            foreach (var mb in Behaviours()) if (started.Contains(mb) && mb.isActiveAndEnabled) Call(mb, "LateUpdate", null, true);
            RunStarts();
            foreach (var d in doomed.ToList()) if (d.at <= Time.time) { doomed.Remove(d); DestroyNow(d.obj); }
            foreach (var co in coroutines.ToList()) if (co.waiting is WaitForEndOfFrame && !co.done) Resume(co);
            coroutines.RemoveAll(c => c.done);
            inFrame = false;
            if (sceneToLoad is int s) { sceneToLoad = null; DoLoadScene(s); }
        }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }
        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / Step));

        /// <summary>Tells every active script that the application was paused or resumed.</summary>
        public static void Pause(bool paused) { foreach (var mb in Behaviours()) if (mb.isActiveAndEnabled) Call(mb, "OnApplicationPause", new object[] { paused }, true); }

        /// <summary>
        /// A finger lifted at a screen point over the object: the pointer moves there and the event system sends the click to the
        /// nearest object up from it that has click handlers.
        /// </summary>
        public static void PointerClick(GameObject target, Vector3 position)
        {
            Input.mousePosition = position;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled).OfType<UnityEngine.EventSystems.IPointerClickHandler>().ToList();
                foreach (var h in handlers)
                    try { h.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerEnter = target }); }
                    catch (Exception e) { Report(e); }
                if (handlers.Count > 0) return;
            }
        }

        static List<MonoBehaviour> Behaviours() => objects.Where(g => !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => !m.destroyed).ToList();

        static void RunStarts()
        {
            for (int guard = 0; toStart.Count > 0 && guard < 100; guard++)
                foreach (var mb in toStart.ToList())
                {
                    if (mb.destroyed) { toStart.Remove(mb); continue; }
                    if (!mb.isActiveAndEnabled) continue;
                    toStart.Remove(mb); started.Add(mb);
                    if (Call(mb, "Start", null, true) is IEnumerator e) StartCoroutine(mb, e);
                }
        }

        // ---- lifecycle ----

        internal static void Register(GameObject g) => objects.Add(g);

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return g.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(g);
            g.components.Add(c);
            if (!building && g.activeInHierarchy && c is MonoBehaviour mb) Awaken(mb);
            return c;
        }

        /// <summary>Engine types are blank when a scene would have given them; the game's own components never are.</summary>
        internal static bool IsBlankable(Type t) => !t.IsAbstract && !t.IsInterface && typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Engine).Assembly
            && ((t.Namespace ?? "").StartsWith("UnityEngine") || (t.Namespace ?? "") == "TMPro");

        static void Awaken(MonoBehaviour mb)
        {
            if (!awoken.Add(mb)) return;
            Call(mb, "Awake", null, true);
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable", null, true);
            toStart.Add(mb);
        }

        internal static void SetActive(GameObject g, bool value)
        {
            if (g.activeSelfField == value) return;
            var before = Hierarchy(g).ToDictionary(x => x, x => x.activeInHierarchy);
            g.activeSelfField = value;
            Transition(before);
        }

        internal static void HierarchyChanged(GameObject g, bool wasActive)
        {
            if (building || wasActive == g.activeInHierarchy) return;
            var before = Hierarchy(g).ToDictionary(x => x, x => x.activeSelf && wasActive);
            Transition(before);
        }

        static void Transition(Dictionary<GameObject, bool> before)
        {
            foreach (var kv in before)
            {
                var g = kv.Key; bool now = g.activeInHierarchy;
                if (kv.Value == now) continue;
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed) continue;
                    if (now) { if (!awoken.Contains(mb)) Awaken(mb); else if (mb.enabled) Call(mb, "OnEnable", null, true); }
                    else
                    {
                        if (awoken.Contains(mb) && mb.enabled) Call(mb, "OnDisable", null, true);
                        StopCoroutines(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (mb.enabled) { if (!awoken.Contains(mb)) Awaken(mb); else { Call(mb, "OnEnable", null, true); if (!started.Contains(mb)) toStart.Add(mb); } }
            else if (awoken.Contains(mb)) Call(mb, "OnDisable", null, true);
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.children.ToList()) foreach (var x in Hierarchy(c.gameObject)) yield return x;
        }

        internal static void KeepOnLoad(Object o)
        {
            var g = o as GameObject ?? (o as Component)?.gameObject;
            if (g == null) return;
            g.transform.SetParent(null);
            g.keepOnLoad = true;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            doomed.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject g)
            {
                var all = Hierarchy(g).ToList();
                foreach (var x in all) if (x.activeInHierarchy) foreach (var mb in x.components.OfType<MonoBehaviour>().ToList()) if (awoken.Contains(mb) && mb.enabled) Call(mb, "OnDisable", null, true);
                foreach (var x in all)
                {
                    foreach (var c in x.components.ToList()) Forget(c);
                    x.destroyed = true;
                    objects.Remove(x);
                }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && awoken.Contains(mb) && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable", null, true);
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (awoken.Remove(mb)) Call(mb, "OnDestroy", null, true);
                StopCoroutines(mb); CancelInvoke(mb); started.Remove(mb); toStart.Remove(mb);
            }
            c.destroyed = true;
        }

        // ---- Instantiate ----

        /// <summary>Clones an object with its children and components; references inside the clone point at the clone, as Unity's do.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            building = true;
            GameObject root;
            try
            {
                root = CloneTree(source, map);
                foreach (var kv in map.ToList()) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
                root.name = source.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, false);
            }
            finally { building = false; }
            Transition(Hierarchy(root).ToDictionary(x => x, x => false));
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag };
            g.activeSelfField = src.activeSelfField;
            map[src] = g; map[src.transform] = g.transform;
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed)) map[c] = g.AddComponent(c.GetType());
            foreach (var child in src.transform.children.Where(c => !c.destroyed))
                CloneTree(child.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }

        static readonly Type[] structural = { typeof(Object), typeof(Component), typeof(GameObject) };

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && !structural.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engine = t.Assembly == typeof(Engine).Assembly;
                    if (f.IsInitOnly && !engine || f.IsNotSerialized || f.Name == "children" && t == typeof(Transform) || f.Name.Contains("parentField")) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engine && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map, engine));
                }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return engine ? null : v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map, engine), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(CloneValue(x, map, engine));
                    return list;
            }
            var type = v.GetType();
            if (type.IsValueType || type.IsEnum || !(engine || type.IsSerializable)) return v;
            if (engine && (type.IsGenericType || type.Namespace?.StartsWith("System") == true)) return v;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, map);
            return copy;
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.gameObject.activeInHierarchy)
            {
                Log(LogType.Error, "Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static bool Ready(Coroutine co)
        {
            if (co.done) return false;
            if (co.owner.destroyed) { co.done = true; return false; }
            switch (co.waiting)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt - 1e-4f;
                case WaitForEndOfFrame _: return false;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Resume(Coroutine co)
        {
            co.waiting = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { co.done = true; Report(e); return; }
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waiting = y;
                if (y is Coroutine inner && inner.done) continue;
                return;
            }
            co.done = true;
        }

        internal static void StopCoroutine(MonoBehaviour mb, object routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == mb && (c == routine || c.root == routine || routine is string s && c.root.GetType().Name.Contains("<" + s + ">")))) co.done = true;
        }

        internal static void StopCoroutines(MonoBehaviour mb) { foreach (var co in coroutines.Where(c => c.owner == mb)) co.done = true; }

        internal static void Invoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.time + time));
        internal static void CancelInvoke(MonoBehaviour mb) => invokes.RemoveAll(i => i.mb == mb);

        // ---- calls by name: lifecycle messages, the host's taps and contacts ----

        static MethodInfo Find(Type type, string name, int argc)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name + argc), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
                return methods[(type, name + argc)] = m;
            }
        }

        /// <summary>The scene builder gave all of this object's children: Transform.Find answers null for any other.</summary>
        public static void HoldsAllChildren(GameObject g) => g.transform.holdsAllChildren = true;

        /// <summary>
        /// Wires a scene event to a script's method, as the inspector does; passValue hands the event's value on, and an
        /// argument (an object of the scene) is handed on instead.
        /// </summary>
        public static void Wire(UnityEngine.Events.UnityEventBase ev, Object target, string method, bool passValue = false, Object argument = null) =>
            ev.persistent.Add(new UnityEngine.Events.PersistentCall { target = target, method = method, passValue = passValue, argument = argument });

        /// <summary>Calls a method of the target by name, as a scene's wiring would; an exception in it is logged as Unity logs it.</summary>
        public static object Call(object target, string method, object[] args, bool optional = false)
        {
            var m = Find(target.GetType(), method, args?.Length ?? 0);
            if (m == null)
            {
                if (optional) return null;
                throw new MissingMethodException(target.GetType().Name, method);
            }
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        /// <summary>Sends a message, such as a physics contact or an animation event, to every script on the object.</summary>
        public static void Send(GameObject g, string method, object arg)
        {
            foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                if (mb.isActiveAndEnabled)
                {
                    if (Find(mb.GetType(), method, 1) != null) Call(mb, method, new[] { arg });
                    else Call(mb, method, null, true);
                }
        }

        static void Report(Exception e)
        {
            lock (Exceptions) Exceptions.Add(e);
            Log(LogType.Exception, e);
        }

        internal static void Log(LogType type, object message)
        {
            string text = type == LogType.Log ? "" + message : type + ": " + message;
            lock (Logs) Logs.Add(text);
            if (EchoLog) Console.Error.WriteLine(text);
            Application.RaiseLog("" + message, type == LogType.Exception ? (message as Exception)?.StackTrace : "", type);
        }

        internal static void OpenUrl(string url)
        {
            OpenedUrls.Add(url);
            Console.WriteLine("[open] " + url);
        }

        internal static void Quit() => QuitRequested = true;

        /// <summary>Ends the program as Unity's quit does: every active script gets OnApplicationQuit, then the preferences are written.</summary>
        public static void End()
        {
            foreach (var mb in Behaviours()) if (mb.isActiveAndEnabled) Call(mb, "OnApplicationQuit", null, true);
            PlayerPrefs.Save();
        }
    }
}
