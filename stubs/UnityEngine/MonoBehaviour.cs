// Stand-in for Unity's MonoBehaviour: messages by reflection and coroutines, driven by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_Registered;

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= 1) { m = mi; if (mi.GetParameters().Length == 0) break; }
                return s_Methods[(type, name)] = m;
            }
        }
        // calls the message if this behaviour has it; exceptions are logged, as Unity does
        internal bool CallMessage(string name, object arg = null)
        {
            var m = FindMethod(GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var r = m.Invoke(this, ps.Length == 0 ? null : new[] { arg });
                // Any message that returns an enumerator is started as a coroutine here, Awake and
                // Update included. Unity runs only some messages, such as Start, as coroutines.
                if (r is IEnumerator e && !m_Destroyed) StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            return true;
        }

        internal override void EngineActivate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                if (!m_Registered) { m_Registered = true; EngineLoop.Register(this); }
                CallMessage("Awake");
                if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (enabled) CallMessage("OnEnable");
        }
        internal override void EngineDeactivate()
        {
            if (m_Awoken && enabled) CallMessage("OnDisable");
            StopAllCoroutines();
        }
        internal override void EngineEnabledChanged(bool nowEnabled)
        {
            if (!m_Awoken) return;
            CallMessage(nowEnabled ? "OnEnable" : "OnDisable");
        }
        internal override void EngineDestroy(bool wasActive)
        {
            if (m_Destroyed) return;
            if (wasActive && m_Awoken && enabled) CallMessage("OnDisable");
            StopAllCoroutines();
            if (m_Awoken) CallMessage("OnDestroy");
        }
        internal override void ResetForCopy() { m_Awoken = m_Started = m_Registered = false; }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabledForCoroutines)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(co);
            co.Step();
            return co;
        }
        bool isActiveAndEnabledForCoroutines { get { return !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; } }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutines(this, c => c.root == routine); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, c => true); }
    }

    public class YieldInstruction { }

    // a running coroutine: a stack of enumerators (nested ones on top) and what it waits for
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool done;
        object m_Wait;
        int m_ResumeFrame;
        float m_ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; m_Stack.Push(routine); }
        internal void Stop() { done = true; m_Stack.Clear(); }

        internal bool Ready()
        {
            if (done) return false;
            if (Time.frameCount < m_ResumeFrame) return false;
            if (m_Wait is WaitForSeconds) return Time.time >= m_ResumeTime;
            if (m_Wait is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (m_Wait is Coroutine c) return c.done;
            if (m_Wait is AsyncOperation op) return op.isDone;
            return true;
        }

        internal void Step()
        {
            m_Wait = null;
            while (!done)
            {
                if (owner.m_Destroyed) { Stop(); return; }
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { done = true; return; }
                    continue;
                }
                var cur = top.Current;
                m_ResumeFrame = Time.frameCount + 1;
                if (cur is CustomYieldInstruction cy)
                {
                    if (!cy.keepWaiting) continue;
                    m_Wait = cy; m_ResumeFrame = Time.frameCount; return;
                }
                if (cur is IEnumerator nested) { m_Stack.Push(nested); continue; }
                if (cur is Coroutine c)
                {
                    if (c.done) continue;
                    m_Wait = c; m_ResumeFrame = Time.frameCount; return;
                }
                if (cur is AsyncOperation op) { m_Wait = op; m_ResumeFrame = Time.frameCount; return; }
                if (cur is WaitForSeconds w) { m_Wait = w; m_ResumeTime = Time.time + w.m_Seconds; return; }
                return; // null or anything else: next frame
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    // yielded, it holds the coroutine while keepWaiting is true
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>
    /// Holds only isDone. Unity's AsyncOperation also has progress, priority, allowSceneActivation
    /// and a completed event, none of which exist here.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;
        public bool isDone { get { return m_IsDone; } }
        // called on the main thread by EngineLoop when the work is finished
        internal void Complete() { m_IsDone = true; }
    }
}
