// Stand-in for Unity's GameObject: a node of the scene tree with a name, an active flag and components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> s_All = new List<GameObject>();
        [ThreadStatic] internal static GameObject s_Constructing;

        internal readonly List<Component> ComponentList = new List<Component>();
        Transform m_Transform;
        bool m_ActiveSelf = true;
        internal bool m_Suspended; // a copy that Instantiate is still building: out of the scene, no messages

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform here, even one made with new GameObject(); in
            // Unity that constructor gives a plain Transform, so a check for RectTransform can
            // give a different answer than it would in Unity.
            m_Transform = (Transform)NewComponent(typeof(RectTransform));
            m_Transform.m_GameObject = this;
            ComponentList.Add(m_Transform);
            lock (s_All) s_All.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.parent)
                {
                    var g = t.gameObject;
                    if (!g.m_ActiveSelf || g.m_Suspended) return false;
                }
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) PropagateActive(this, !was);
        }

        // run Awake/OnEnable (or OnDisable) on the part of the tree whose activeInHierarchy changed
        internal static void PropagateActive(GameObject go, bool nowActive)
        {
            foreach (var c in go.ComponentList.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (nowActive) c.EngineActivate(); else c.EngineDeactivate();
            }
            foreach (var child in go.m_Transform.Children.ToArray())
                if (child.gameObject.m_ActiveSelf && !child.gameObject.m_Destroyed) PropagateActive(child.gameObject, nowActive);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            GameObject[] all;
            lock (s_All) all = s_All.ToArray();
            foreach (var g in all)
                if (!g.m_Destroyed && !g.IsSuspended) yield return g;
        }
        bool IsSuspended
        {
            get { for (var t = m_Transform; t != null; t = t.parent) if (t.gameObject.m_Suspended) return true; return false; }
        }

        // ---- components ----
        Component NewComponent(Type type)
        {
            var prev = s_Constructing;
            s_Constructing = this;
            try { return (Component)Activator.CreateInstance(type, true); }
            finally { s_Constructing = prev; }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = NewComponent(componentType);
            c.m_GameObject = this;
            ComponentList.Add(c);
            if (activeInHierarchy) c.EngineActivate();
            return c;
        }
        // a blank component of the same type for Instantiate's copy (filled by Object.CopyComponentFields)
        internal Component AddCopiedComponent(Component src)
        {
            var c = NewComponent(src.GetType());
            c.m_GameObject = this;
            ComponentList.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in ComponentList) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return ComponentList.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return ComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return ComponentsInChildren(type, includeInactive).ToArray(); }
        IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in GetComponents(type)) yield return c;
            foreach (var child in m_Transform.Children.ToArray())
                foreach (var c in child.gameObject.ComponentsInChildren(type, includeInactive)) yield return c;
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        Component GetComponentInParent(Type type, bool includeInactive) { return ComponentsInParent(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return ComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.GetComponents(type)) yield return c;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            if (rooted) parts = parts.Skip(1).ToArray();
            foreach (var g in SceneObjects())
            {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                var t = g.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && rooted && t.parent != null) ok = false;
                if (ok) return g;
            }
            return null;
        }

        // ---- copy / destroy (Object.Instantiate, Object.Destroy) ----
        internal static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var copy = new GameObject(src.name);
            copy.m_Suspended = true;
            copy.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = copy;
            copy.m_Transform.CopyValuesFrom(src.m_Transform);
            map[src.m_Transform] = copy.m_Transform;
            foreach (var c in src.ComponentList)
                if (!(c is Transform) && !c.m_Destroyed) map[c] = copy.AddCopiedComponent(c);
            foreach (var child in src.m_Transform.Children)
            {
                if (child.gameObject.m_Destroyed) continue;
                var cc = CopyTree(child.gameObject, map);
                cc.m_Transform.SetParentInternal(copy.m_Transform, false);
                cc.m_Suspended = false;
            }
            return copy;
        }

        // the copy's root leaves "suspended": it joins the scene, Awake/OnEnable run where active
        internal void OnCreatedInScene()
        {
            m_Suspended = false;
            if (activeInHierarchy) PropagateActive(this, true);
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (var child in m_Transform.Children.ToArray()) child.gameObject.DestroyNow();
            bool active = activeInHierarchy;
            foreach (var c in ComponentList.ToArray()) c.EngineDestroy(active);
            foreach (var c in ComponentList) c.m_Destroyed = true;
            m_Destroyed = true;
            m_Transform.SetParentInternal(null, false);
            lock (s_All) s_All.Remove(this);
        }
    }
}
