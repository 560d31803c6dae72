// Stand-in for the Unity engine's player loop: the one entry the host uses to name scenes and prefabs and run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each frame passes this fixed step to Time.Advance, whatever real time went by; Unity
        /// measures each frame's real duration instead.
        /// </summary>
        public static float FrameStep = 1f / 30f;
        internal static bool buildingAsset, deferLifecycle;
        internal static Scene? buildingScene;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<string, Action<GameObject>> prefabBuilders = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        class InvokeEntry { public MonoBehaviour owner; public string method; public float at, repeat; }

        // --- host entry ---
        public static void RegisterScene(string name, Action build) { sceneBuilders[name] = build; }
        public static void RegisterPrefab(string path, Action<GameObject> build) { prefabBuilders[path] = build; }
        public static void LoadFirstScene(string name)
        {
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadSceneNow(name, LoadSceneMode.Single);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializers(RuntimeInitializeLoadType when)
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null) foreach (AssemblyName n in entry.GetReferencedAssemblies()) Assembly.Load(n);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || (a != typeof(Engine).Assembly && !Array.Exists(a.GetReferencedAssemblies(), n => n.Name == typeof(Engine).Assembly.GetName().Name))) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute attr = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(m, typeof(RuntimeInitializeOnLoadMethodAttribute));
                        if (attr == null || attr.loadType != when) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
            }
        }
        public static bool QuitRequested { get; private set; }
        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>
        /// Frame sends no FixedUpdate message, unlike Unity's loop, which runs a physics step with
        /// FixedUpdate before Update.
        /// </summary>
        public static void Frame()
        {
            // What the host destroyed between frames is gone before the next frame's scripts run.
            RunDestroys();
            Time.Advance(FrameStep);
            foreach (AsyncOperation op in operations.ToArray())
            {
                op.Poll();
                if (op.isDone) operations.Remove(op);
            }
            // A finished operation (a web exchange, a load) resumes its waiters before the frame's
            // scripts, so what was sent in one frame is answered in the next.
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.wait is AsyncOperation && ((AsyncOperation)co.wait).isDone) Advance(co);
            foreach (MonoBehaviour m in Behaviours())
                if (!m.started && m.isActiveAndEnabled) { m.started = true; Call(m, "Start"); }
            foreach (MonoBehaviour m in Behaviours())
                if (m.started && m.isActiveAndEnabled && !m.destroyed) Call(m, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour m in Behaviours())
                if (m.started && m.isActiveAndEnabled && !m.destroyed) Call(m, "LateUpdate");
            RunCoroutines(true);
            RunDestroys();
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in destroyQueue.ToArray())
                if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
        }

        /// <summary>The app leaves (paused) or comes back: the live behaviours get OnApplicationFocus and OnApplicationPause, in a phone's order.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (string message in paused ? new[] { "OnApplicationFocus", "OnApplicationPause" } : new[] { "OnApplicationPause", "OnApplicationFocus" })
                foreach (MonoBehaviour m in Behaviours())
                    if (!m.destroyed) Call(m, message, message == "OnApplicationFocus" ? !paused : paused);
        }

        /// <summary>The user presses Done on the open on-screen keyboard, having typed text.</summary>
        public static void KeyboardDone(string text) { TouchScreenKeyboard.Finish(text); }

        public static void Reset()
        {
            foreach (GameObject g in Objects()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); operations.Clear(); assets.Clear();
            QuitRequested = false;
        }

        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (MonoBehaviour m in Behaviours()) Call(m, "OnApplicationQuit");
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        // --- scene graph ---
        internal static void Register(GameObject g)
        {
            if (g.isAsset) return;
            objects.Add(g);
            g.ownScene = buildingScene ?? SceneManager.GetActiveScene();
        }
        internal static IEnumerable<GameObject> Objects()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.destroyed) yield return g;
        }
        internal static int RootIndex(GameObject g)
        {
            int i = 0;
            foreach (GameObject o in objects) { if (o == g) return i; if (o.transform.parent == null) i++; }
            return -1;
        }
        internal static List<GameObject> Roots(Scene s)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in Objects()) if (g.transform.parent == null && g.ownScene == s) list.Add(g);
            return list;
        }
        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject g in Objects())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void Wake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            if (c is MonoBehaviour) Call(c, "Awake");
            Behaviour b = c as Behaviour;
            if (b != null && b.enabledFlag && !c.destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        static void ActiveTree(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (Transform t in g.transform.children.ToArray()) if (t.gameObject.activeSelf) ActiveTree(t.gameObject, into);
        }

        static void WakeTree(GameObject g)
        {
            List<GameObject> tree = new List<GameObject>();
            ActiveTree(g, tree);
            foreach (GameObject o in tree)
                foreach (Component c in o.components.ToArray()) if (o.activeInHierarchy) Wake(c);
        }

        internal static void ActiveChanged(GameObject g, bool nowActive)
        {
            if (deferLifecycle) return;
            List<GameObject> tree = new List<GameObject>();
            ActiveTree(g, tree);
            foreach (GameObject o in tree)
                foreach (Component c in o.components.ToArray())
                {
                    if (nowActive) { if (!c.awoken) Wake(c); else if (c is Behaviour && ((Behaviour)c).enabledFlag) Call(c, "OnEnable"); }
                    else
                    {
                        if (c.awoken && c is Behaviour && ((Behaviour)c).enabledFlag) Call(c, "OnDisable");
                        if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null, null, null);
                    }
                }
        }

        internal static void QueueDestroy(Object o, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject g = o as GameObject;
            // Destroying a Transform here destroys its whole GameObject and subtree, while Unity
            // refuses to destroy a Transform component and only logs an error.
            if (o is Transform) g = ((Transform)o).gameObject;
            if (g != null)
            {
                List<GameObject> tree = new List<GameObject>();
                AllTree(g, tree);
                bool live = g.Live, active = g.activeInHierarchy;
                foreach (GameObject x in tree)
                    foreach (Component c in x.components.ToArray())
                        if (live && active && x.activeInHierarchy && c.awoken && c is Behaviour && ((Behaviour)c).enabledFlag) Call(c, "OnDisable");
                foreach (GameObject x in tree)
                    foreach (Component c in x.components.ToArray())
                    {
                        if (live && c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
                        Forget(c);
                    }
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
                foreach (GameObject x in tree) x.destroyed = true;
                objects.RemoveAll(x => x.destroyed);
                return;
            }
            Component comp = o as Component;
            if (comp != null)
            {
                if (comp.gameObject.Live && comp.awoken)
                {
                    if (comp is Behaviour && ((Behaviour)comp).enabledFlag && comp.gameObject.activeInHierarchy) Call(comp, "OnDisable");
                    if (comp is MonoBehaviour) Call(comp, "OnDestroy");
                }
                Forget(comp);
                comp.gameObject.components.Remove(comp);
                return;
            }
            if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
            o.destroyed = true;
        }
        static void AllTree(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (Transform t in g.transform.children) AllTree(t.gameObject, into);
        }
        static void Forget(Component c)
        {
            c.destroyed = true;
            MonoBehaviour m = c as MonoBehaviour;
            if (ReferenceEquals(m, null)) return;
            StopCoroutines(m, null, null, null);
            CancelInvoke(m, null);
        }

        // --- messages ---
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
            string key = name + "/" + argCount;
            MethodInfo found;
            if (byName.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition) { found = m; break; }
            byName[key] = found;
            return found;
        }

        internal static bool Call(Object target, string name) { return Call(target, name, null); }
        internal static bool Call(Object target, string name, object arg)
        {
            MethodInfo m = arg != null ? FindMethod(target.GetType(), name, 1) : null;
            object[] args = null;
            if (m != null) args = new object[] { arg };
            else m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)r, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // --- coroutines ---
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.gameObject.Live || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.wait = y;
                co.readyFrame = Time.frameCount + 1;
                WaitForSeconds ws = y as WaitForSeconds;
                if (ws != null) co.until = Time.time + ws.seconds;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= co.until;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            // Any yield value not matched above, WaitForFixedUpdate included, resumes on the next
            // frame's pass after Update; Unity resumes WaitForFixedUpdate after the physics step.
            return Time.frameCount >= co.readyFrame;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && Ready(co, endOfFrame)) Advance(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine handle, string methodName)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner == owner && (handle == null || co == handle) && (routine == null || co.root == routine) && (methodName == null || co.method == methodName))
                    Finish(co);
        }

        // --- invokes ---
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return invokes.Exists(i => i.owner == owner && (method == null || i.method == method)); }
        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (!invokes.Contains(e) || Time.time < e.at) continue;
                if (e.repeat > 0f) e.at += e.repeat; else invokes.Remove(e);
                if (!e.owner.destroyed && e.owner.gameObject.activeInHierarchy && !Call(e.owner, e.method))
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        // --- async operations ---
        internal static void Track(AsyncOperation op) { operations.Add(op); }

        // --- scenes ---

        internal static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (GameObject g in Objects())
                    if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
            Scene s = SceneManager.Open(name, mode);
            Action build;
            if (!sceneBuilders.TryGetValue(name, out build)) Debug.LogWarning("Scene '" + name + "' has no contents named by the host.");
            int first = objects.Count;
            bool oldDefer = deferLifecycle;
            deferLifecycle = true;
            buildingScene = s;
            try
            {
                if (build != null) build();
                List<GameObject> made = objects.GetRange(first, objects.Count - first);
                foreach (GameObject g in made)
                    foreach (Component c in g.components.ToArray()) FillPlaceholders(c);
            }
            finally { buildingScene = null; deferLifecycle = oldDefer; }
            foreach (GameObject g in Roots(s)) if (g.activeInHierarchy) WakeTree(g);
        }

        // --- prefabs and placeholders ---
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// A path with no make function and no registered prefab builder still usually gives an
        /// object, built by Blank and cached, whereas a Unity load of a missing asset gives null.
        /// </summary>
        internal static Object Asset(string path, Type type, Func<Object> make)
        {
            string key = path + "|" + type.FullName;
            Object o;
            if (assets.TryGetValue(key, out o) && o) return o;
            o = make != null ? make() : Blank(path, type);
            if (o != null) assets[key] = o;
            return o;
        }

        static Object Blank(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Prefab(path, name);
                if (type == typeof(GameObject) || type == typeof(Object)) return prefab;
                Component c = prefab.GetComponent(type);
                if (c == null && !type.IsAbstract && !type.IsInterface)
                {
                    bool old = buildingAsset;
                    buildingAsset = true;
                    try { c = prefab.AddComponent(type); FillPlaceholders(c); }
                    finally { buildingAsset = old; }
                }
                return c;
            }
            if (type == typeof(Object)) return Prefab(path, name);
            Object obj = NewObject(type);
            if (obj != null) obj.name = name;
            return obj;
        }

        static GameObject Prefab(string path, string name)
        {
            Object cached;
            if (assets.TryGetValue(path + "|" + typeof(GameObject).FullName, out cached) && cached) return (GameObject)cached;
            bool old = buildingAsset;
            buildingAsset = true;
            try
            {
                // Prefabs are mostly UI, so a blank one is a RectTransform object (still a Transform for the rest).
                GameObject g = new GameObject(name, typeof(RectTransform));
                Action<GameObject> build;
                if (prefabBuilders.TryGetValue(path, out build) || prefabBuilders.TryGetValue(name, out build)) build(g);
                foreach (Component c in g.GetComponentsInChildren<Component>(true)) FillPlaceholders(c);
                assets[path + "|" + typeof(GameObject).FullName] = g;
                return g;
            }
            finally { buildingAsset = old; }
        }

        internal static Object NewObject(Type type)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            return (Object)Activator.CreateInstance(type, true);
        }

        public static void FillPlaceholders(Component c) { Fill(c, c.GetType(), c.gameObject, 0); }
        // Fields that the scene leaves empty (None in the inspector): no placeholder fills them.
        static readonly HashSet<KeyValuePair<object, string>> leftEmpty = new HashSet<KeyValuePair<object, string>>();
        public static void LeaveEmpty(Component c, string field) { leftEmpty.Add(new KeyValuePair<object, string>(c, field)); }

        // A [Serializable] nested class's own fields are filled too, as Unity deserializes them, with placeholders under the owner.
        static void Fill(object target, Type type, GameObject owner, int depth)
        {
            if (IsEngineType(type)) return;
            foreach (FieldInfo f in SerializedFields(type))
            {
                Type t = f.FieldType;
                object v = f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(t))
                {
                    if (v as Object || leftEmpty.Contains(new KeyValuePair<object, string>(target, f.Name))) continue;
                    Object p = Placeholder(t, f.Name, owner, depth);
                    if (p != null) f.SetValue(target, p);
                    continue;
                }
                if (v == null && t == typeof(string)) f.SetValue(target, "");
                else if (v == null && t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (v == null && !t.IsAbstract && !t.IsInterface && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    f.SetValue(target, v = Activator.CreateInstance(t, true));
                if (v != null && t.IsClass && t != typeof(string) && !t.IsArray && depth < 2) Fill(v, t, owner, depth + 1);
            }
        }

        static Object Placeholder(Type t, string name, GameObject owner, int depth)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract || t.IsInterface || depth > 2) return null;
                if (!buildingAsset && IsSingleton(t))
                    foreach (GameObject other in Objects())
                        if (other.GetComponent(t) != null) return other.GetComponent(t);
                bool rect = t == typeof(RectTransform) || owner.transform is RectTransform;
                GameObject g = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
                g.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) return g;
                if (typeof(Transform).IsAssignableFrom(t)) return g.transform;
                Component c = g.AddComponent(t);
                Fill(c, t, g, depth + 1);
                return c;
            }
            Object o = NewObject(t);
            if (o != null) o.name = name;
            return o;
        }

        static bool IsSingleton(Type t)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            foreach (string n in new[] { "Instance", "instance", "s_Instance" })
            {
                PropertyInfo p = t.GetProperty(n, flags);
                FieldInfo f = t.GetField(n, flags);
                if ((p != null && p.PropertyType == t) || (f != null && f.FieldType == t)) return true;
            }
            return false;
        }

        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> list;
            if (fieldCache.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            bool engineType = IsEngineType(type);
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType) { list.Add(f); continue; }
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || HasAttr(f, "UnityEngine.SerializeField"))) continue;
                    if (Serializable(f.FieldType, 0)) list.Add(f);
                }
            fieldCache[type] = list;
            return list;
        }
        static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }
        static bool HasAttr(MemberInfo m, string fullName)
        {
            foreach (object a in m.GetCustomAttributes(true)) if (a.GetType().FullName == fullName) return true;
            return false;
        }
        static bool Serializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (depth == 0 && t.IsArray) return Serializable(t.GetElementType(), 1);
            if (depth == 0 && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], 1);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsArray || t.IsGenericParameter) return false;
            if (IsEngineType(t)) return true;
            // decimal counts as serializable here, though Unity's serializer does not store
            // decimal fields.
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return t == typeof(decimal);
            return t.IsSerializable;
        }

        // --- Instantiate ---
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null)
            {
                Object copy;
                if (original is ScriptableObject)
                {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                    Call(copy, "Awake"); Call(copy, "OnEnable");
                }
                else copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            bool oldDefer = deferLifecycle, oldAsset = buildingAsset;
            deferLifecycle = true; buildingAsset = false;
            GameObject root;
            try
            {
                root = CloneTree(srcGo, null, map, pairs);
                root.name = srcGo.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map, 0);
                if (parent != null)
                {
                    if (worldStays && pos == null) root.transform.SetParent(parent, true);
                    else { root.transform.parentTr = parent; parent.children.Add(root.transform); }
                }
                if (pos != null) root.transform.position = pos.Value;
                if (rot != null) root.transform.rotation = rot.Value;
            }
            finally { deferLifecycle = oldDefer; buildingAsset = oldAsset; }
            if (root.activeInHierarchy && !deferLifecycle) WakeTree(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject g = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            g.activeFlag = src.activeFlag; g.tag = src.tag; g.layer = src.layer;
            map[src] = g; map[src.transform] = g.transform;
            Transform st = src.transform, dt = g.transform;
            dt.localPos = st.localPos; dt.localRot = st.localRot; dt.localScl = st.localScl;
            if (st is RectTransform) ((RectTransform)dt).CopyRect((RectTransform)st);
            if (parent != null) { dt.parentTr = parent; parent.children.Add(dt); }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                if (c is Behaviour) ((Behaviour)n).enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform child in st.children) CloneTree(child.gameObject, dt, map, pairs);
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate || v is Type || depth > 8) return v;
            // A plain object reached twice is copied once and shared in the clone; Unity
            // serializes such fields by value, so its clone would hold separate copies.
            if (map.TryGetValue(v, out mapped)) return mapped;
            if (t.IsArray)
            {
                Array a = (Array)v, b = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = b;
                for (int i = 0; i < a.Length; i++) b.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return b;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList a = (IList)v, b = (IList)Activator.CreateInstance(t);
                map[v] = b;
                foreach (object x in a) b.Add(CloneValue(x, map, depth + 1));
                return b;
            }
            if (v is IDictionary && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary a = (IDictionary)v, b = (IDictionary)Activator.CreateInstance(t);
                map[v] = b;
                foreach (DictionaryEntry e in a) b[CloneValue(e.Key, map, depth + 1)] = CloneValue(e.Value, map, depth + 1);
                return b;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            // The clone gets a fresh, empty event, so listeners set on the original are not
            // copied; Unity's Instantiate copies an event's persistent listeners.
            if (t.Namespace == "UnityEngine.Events") return Activator.CreateInstance(t, true);
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
