// Stand-in for the Unity engine (GameObject): only the members this game calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true, keepOnLoad, isAsset;
        internal Scene ownScene;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            isAsset = Engine.buildingAsset;
            bool rect = false;
            foreach (Type t in types) if (t == typeof(RectTransform)) rect = true;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            tr.awoken = true;
            components.Add(tr);
            Engine.Register(this);
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal bool Live { get { return !isAsset && !destroyed; } }
        internal void SetTransform(Transform t) { components[0] = t; tr = t; }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted and compared here, while Unity gives an error when a tag that is
        /// not defined is set or passed to CompareTag.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Scene scene { get { return tr.root.gameObject.ownScene; } }
        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy { get { return activeFlag && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            if (Live && was != activeInHierarchy) Engine.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        /// <summary>
        /// A second Transform, a second RectTransform or a second copy of a
        /// DisallowMultipleComponent type is simply created and appended here, where Unity refuses
        /// with an error and returns null.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(tr is RectTransform))
            {
                RectTransform rt = new RectTransform();
                rt.CopyFrom(tr);
                rt.go = this; rt.awoken = true;
                SetTransform(rt);
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            foreach (object a in type.GetCustomAttributes(true))
                if (a.GetType().Name == "RequireComponent")
                    foreach (FieldInfo f in a.GetType().GetFields())
                        if (f.FieldType == typeof(Type) && f.GetValue(a) != null && GetComponent((Type)f.GetValue(a)) == null) AddComponent((Type)f.GetValue(a));
            if (Live && activeInHierarchy && !Engine.deferLifecycle) Engine.Wake(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        /// <summary>
        /// On an inactive live object this returns an empty array, because CollectInto skips that
        /// object, whereas Unity's GetComponents returns its components whatever the active state.
        /// </summary>
        public T[] GetComponents<T>() { return Collect<T>(typeof(T), false, false, false); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component[] all = Collect<Component>(type, true, false, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(typeof(T), true, false, includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            Component[] all = Collect<Component>(type, false, true, false);
            return all.Length > 0 ? all[0] : null;
        }

        T[] Collect<T>(Type type, bool down, bool up, bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInto(this, type, down, includeInactive, list);
            if (up) for (Transform p = tr.parent; p != null; p = p.parent) CollectInto(p.gameObject, type, false, includeInactive, list);
            return list.ToArray();
        }
        static void CollectInto<T>(GameObject g, Type type, bool down, bool includeInactive, List<T> list)
        {
            if (g.destroyed || (!includeInactive && !g.activeInHierarchy && g.Live)) return;
            foreach (Component c in g.components) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            if (down) for (int i = 0; i < g.tr.childCount; i++) CollectInto(g.tr.GetChild(i).gameObject, type, true, includeInactive, list);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) any |= Engine.Call(c, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        /// <summary>
        /// options is ignored, so a missing receiver is never reported here, unlike Unity with
        /// RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (MonoBehaviour m in GetComponentsInChildren<MonoBehaviour>()) Engine.Call(m, methodName, value);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject g in Engine.Objects())
            {
                if (!g.activeInHierarchy) continue;
                if (name.IndexOf('/') < 0 ? g.name == name : PathMatches(g.transform, name)) return g;
            }
            return null;
        }
        static bool PathMatches(Transform t, string path)
        {
            bool rooted = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != parts[i]) return false;
            return !rooted || t == null;
        }
    }
}
