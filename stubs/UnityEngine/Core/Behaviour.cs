// Stand-in for Unity's Behaviour, MonoBehaviour, ScriptableObject, Coroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                bool before = IsLive();
                m_Enabled = value;
                Engine.EnabledChanged(this, before);
            }
        }
        public bool isActiveAndEnabled { get { return IsLive(); } }
        internal override bool IsLive() { return m_Enabled && base.IsLive(); }
    }

    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_Started, m_OnEnableCalled;
        [NonSerialized] internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            Engine.s_Coroutines.Add(co);
            // If the GameObject is inactive, this first step stops the coroutine without a
            // message. Unity instead logs an error and does not start it.
            co.Step(Coroutine.Phase.Update);
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in m_Coroutines.ToArray()) if (co.m_MethodName == methodName) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in m_Coroutines.ToArray()) co.Stop();
        }
    }

    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Invoke(so, "Awake", null);
            Messages.Invoke(so, "OnEnable", null);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public class YieldInstruction
    {
        /// <summary>True while a coroutine that yielded this must wait (stand-in hook for async operations).</summary>
        internal virtual bool KeepWaiting() { return false; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_WaitUntil;
        internal bool m_Done;
        int m_LastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        internal override bool KeepWaiting() { return !m_Done; }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }

        bool Ready(Phase phase)
        {
            object w = m_Wait;
            if (w == null) return phase == Phase.Update;
            if (w is WaitForSeconds) return phase == Phase.Update && Time.time >= m_WaitUntil;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (w is WaitForFixedUpdate) return phase == Phase.FixedUpdate;
            if (w is YieldInstruction) return phase == Phase.Update && !((YieldInstruction)w).KeepWaiting();
            return phase == Phase.Update;
        }

        internal void Step(Phase phase)
        {
            if (m_Done) return;
            if (m_Owner.m_Destroyed || m_Owner.m_GameObject == null || !m_Owner.m_GameObject.activeInHierarchy) { Stop(); return; }
            if (!Ready(phase) || (phase == Phase.Update && m_LastStepFrame == Time.frameCount)) return;
            m_LastStepFrame = Time.frameCount;
            m_Wait = null;
            while (m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (m_Done) return;
                if (!more) { m_Stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator) { m_Stack.Push((IEnumerator)cur); continue; }
                m_Wait = cur;
                if (cur is WaitForSeconds) m_WaitUntil = Time.time + ((WaitForSeconds)cur).m_Seconds;
                return;
            }
            Stop();
        }
    }
}
