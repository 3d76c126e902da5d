// Stand-in for Unity's UnityEngine.Events (UnityAction delegates and UnityEvent listener lists: runtime listeners, and the persistent ones the Inspector sets, through UnityEditor.Events.UnityEventTools).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized in Unity, so a cloned event starts without them.
        [NonSerialized]
        private List<Delegate> calls;

        private List<Delegate> Calls
        {
            get
            {
                if (calls == null)
                {
                    calls = new List<Delegate>();
                }
                return calls;
            }
        }

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        // A copy, so listeners may add or remove listeners while the event runs.
        protected Delegate[] GetCalls()
        {
            return Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        // One call set in the Inspector: a public method of an Object, by name, with the event's argument or a fixed one.
        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool fixedArgument;
            public object argument;
            public bool noArgument;
        }

        // Serialized with the event, so an Instantiated copy calls the copy's own components (as in Unity).
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Delegate call, bool fixedArgument, object argument, bool noArgument = false)
        {
            if (!(call.Target is Object))
            {
                throw new ArgumentException("Could not register callback " + call.Method.Name + ": its target must be a UnityEngine.Object.");
            }
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name, fixedArgument = fixedArgument, argument = argument, noArgument = noArgument });
        }

        // As in Unity: persistent calls run before runtime listeners, and a destroyed target is skipped.
        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                object[] callArgs = call.noArgument ? new object[0] : call.fixedArgument ? new[] { call.argument } : args;
                MethodInfo method = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == call.methodName && m.GetParameters().Length == callArgs.Length);
                try
                {
                    method.Invoke(call.target, callArgs);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate call in GetCalls())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate call in GetCalls())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    // Stand-in for the editor's UnityEventTools: how the host sets the calls a scene or prefab holds in the Inspector.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call, false, null);
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call, false, null, true);
        }

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
        {
            unityEvent.AddPersistentCall(call, true, argument);
        }
    }
}
