// Stand-in for Unity's UnityEngine.Object: names, Unity's "destroyed == null" rule, Instantiate/Destroy/Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId = 1;
        int m_InstanceId = s_NextId++;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public int GetInstanceID() { return m_InstanceId; }
        public override int GetHashCode() { return m_InstanceId; }
        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && o == null) return false;
            return this == o;
        }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object clone;
                if (original is Material mat) clone = new Material(mat);
                else if (original.GetType().Assembly == typeof(Object).Assembly) clone = CloneShallow(original);
                else
                {
                    // a game asset (ScriptableObject): a new instance with its serialized fields deep-copied
                    clone = (Object)SerializationRules.NewInstance(original.GetType());
                    var none = new Dictionary<object, object>();
                    for (var x = original.GetType(); x != null && x != typeof(Object); x = x.BaseType)
                        foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (SerializationRules.IsSerializedField(f)) f.SetValue(clone, CopySerialized(f.GetValue(original), none, 0));
                }
                clone.name = original.name + "(Clone)";
                return clone;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var rootCopy = GameObject.CopyTree(srcGo, map);
            rootCopy.name = srcGo.name + "(Clone)";
            // fill the copied components; references into the source tree point into the copy
            foreach (var kv in map.ToList())
                if (kv.Key is Component sc && !(sc is Transform)) CopyComponentFields(sc, (Component)kv.Value, map);
            rootCopy.transform.SetParentInternal(parent, worldPositionStays);
            rootCopy.OnCreatedInScene();
            return original is GameObject ? (Object)rootCopy : (Object)map[original];
        }

        static Object CloneShallow(Object o)
        {
            // A member-by-member copy, so a cloned Texture2D shares its pixel array with the
            // original, and SetPixels on one changes both. Unity gives the clone its own pixels.
            var c = (Object)o.MemberwiseClone();
            c.m_InstanceId = s_NextId++;
            c.m_Destroyed = false;
            return c;
        }

        // As Unity: the copy was built by its constructor; the game's serialized fields (public or [SerializeField])
        // are deep-copied, its other fields keep their initial values. The stand-ins' own engine state is copied whole.
        static void CopyComponentFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine) f.SetValue(dst, CopyEngineValue(f.GetValue(src), map));
                    else if (SerializationRules.IsSerializedField(f)) f.SetValue(dst, CopySerialized(f.GetValue(src), map, 0));
                }
            }
            dst.ResetForCopy();
        }
        static object Remap(object v, Dictionary<object, object> map) { return v != null && map.TryGetValue(v, out var n) ? n : v; }
        static object CopyEngineValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object) return Remap(v, map);
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType(), true);
            if (v is Array arr) { var na = (Array)arr.Clone(); for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i); return na; }
            var t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Remap(e, map));
                return nl;
            }
            return v;
        }
        static object CopySerialized(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string) return v;
            var t = v.GetType();
            // A struct is copied as a value, so a list or class object inside a [Serializable]
            // struct stays shared with the original. Unity deep-copies serialized struct fields
            // too.
            if (t.IsPrimitive || t.IsEnum || t.IsValueType) return v;
            if (v is Object) return Remap(v, map);
            // A UnityEvent field gets a new empty event, so listeners set on the original are not
            // carried over. Unity copies an event's persistent listeners to the clone.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopySerialized(arr.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopySerialized(e, map, depth + 1));
                return nl;
            }
            if (depth > 10) return null; // Unity's serialization depth limit
            var copy = SerializationRules.NewInstance(t);
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (SerializationRules.IsSerializedField(f)) f.SetValue(copy, CopySerialized(f.GetValue(v), map, depth + 1));
            return copy;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }
        internal virtual void DestroyNow() { m_Destroyed = true; }

        /// <summary>
        /// Does nothing in this stub; Unity moves the object to a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        // objects of active GameObjects in the scene
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { result.Add(go); continue; }
                foreach (var c in go.ComponentList)
                    if (type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }
    }
}
