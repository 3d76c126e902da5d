// Stand-in for Unity's player loop: the frame loop a host calls (Start, FixedUpdate, Update, coroutines, animators, LateUpdate, OnGUI, destroys).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The engine's frame loop. A host builds its scene, then calls <see cref="Frame"/> or <see cref="Frames"/>.</summary>
    public static class Engine
    {
        struct PendingDestroy { public Object obj; public float time; }

        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_LooseObjects = new List<Object>();
        static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
        internal static Action<GameObject, PrimitiveType> OnCreatePrimitive;

        /// <summary>Name of the scene new objects belong to.</summary>
        public static string ActiveSceneName = "";
        /// <summary>The scenes of the build settings, by index (the host names them).</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        /// <summary>Called at the start of each fixed step, before the scripts' FixedUpdate (physics).</summary>
        public static event Action PhysicsStep;
        /// <summary>Called before OnGUI runs (the IMGUI recorder starts its frame).</summary>
        public static event Action BeforeGUI;
        /// <summary>Called at the start of each frame (input, network messages).</summary>
        public static event Action BeforeUpdate;
        /// <summary>Called after a frame completes.</summary>
        public static event Action AfterFrame;

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed && mb.m_Enabled) yield return mb;
                }
            }
        }

        static void Call(MonoBehaviour mb, string method)
        {
            if (mb.m_Destroyed || !mb.IsLive()) return;
            Messages.Invoke(mb, method, null);
        }

        // Update, FixedUpdate and LateUpdate never run before Start: a behaviour woken mid-frame starts next frame.
        static void StartPending()
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (!mb.m_Started)
                {
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Frame()
        {
            if (s_Quit) return;
            Time.Advance();
            BeforeUpdate?.Invoke();
            StartPending();
            // fixed step
            PhysicsStep?.Invoke();
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.m_Started) Call(mb, "FixedUpdate");
            StepCoroutines(Coroutine.Phase.FixedUpdate);
            // update
            StartPending();
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.m_Started) Call(mb, "Update");
            StepCoroutines(Coroutine.Phase.Update);
            Animator.StepAll(Time.deltaTime);
            StartPending(); // a script woken during Update starts before LateUpdate, as in Unity
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.m_Started) Call(mb, "LateUpdate");
            // gui
            BeforeGUI?.Invoke();
            foreach (MonoBehaviour mb in LiveBehaviours()) Call(mb, "OnGUI");
            StepCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys(false);
            AfterFrame?.Invoke();
            if (Application.quitRequested) Quit();
        }

        static bool s_Quit;

        /// <summary>The program quits (Application.Quit at the end of its frame, or the host's own end): every live
        /// script gets OnApplicationQuit, once, and no frame runs after it.</summary>
        public static void Quit()
        {
            if (s_Quit) return;
            s_Quit = true;
            Application.quitRequested = true;
            foreach (MonoBehaviour mb in LiveBehaviours()) Call(mb, "OnApplicationQuit");
        }

        static void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                co.Step(phase);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add(new PendingDestroy { obj = obj, time = Time.time + t });
        }

        static void RunDestroys(bool all)
        {
            foreach (PendingDestroy d in s_Destroys.ToArray())
            {
                if (!all && d.time > Time.time) continue;
                s_Destroys.Remove(d);
                Object.DestroyImmediate(d.obj);
            }
        }

        /// <summary>Raised by <see cref="Reset"/>, so each module can forget its state.</summary>
        public static event Action Resetting;

        /// <summary>A fresh start of the player: every object is destroyed, pending work dropped, modules reset.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null) go.DestroyNow();
            s_Destroys.Clear();
            s_Coroutines.Clear();
            s_LooseObjects.Clear();
            Application.quitRequested = false;
            s_Quit = false;
            Random.seed = 0;
            Resetting?.Invoke();
        }

        /// <summary>Destroys every object not marked DontDestroyOnLoad (a scene change).</summary>
        public static void UnloadScene()
        {
            RunDestroys(true);
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) go.DestroyNow();
        }

        // ---- lifecycle ----
        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || !c.m_GameObject.activeInHierarchy) return;
            Awake(mb);
            if (mb.m_Enabled && !mb.m_Destroyed) Enable(mb);
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.m_Awoken) return;
            mb.m_Awoken = true;
            Messages.Invoke(mb, "Awake", null);
        }
        static void Enable(MonoBehaviour mb)
        {
            mb.m_OnEnableCalled = true;
            Messages.Invoke(mb, "OnEnable", null);
        }
        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            foreach (Coroutine co in mb.m_Coroutines.ToArray()) co.Stop();
            Messages.Invoke(mb, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b, bool before)
        {
            // An animator enabled again starts over: default states, default parameters.
            if (b is Animator && !before && b.IsLive()) ((Animator)b).Rebind();
            var mb = b as MonoBehaviour;
            if (mb == null) return;
            bool now = b.IsLive();
            if (now && !before) { Awake(mb); Enable(mb); }
            else if (!now && before) Disable(mb);
        }

        internal static void ActiveChanged(List<KeyValuePair<Component, bool>> before, GameObject root)
        {
            var was = before?.ToDictionary(p => p.Key, p => p.Value);
            var comps = new List<Component>();
            foreach (Transform t in root.transform.GetComponentsInChildren<Transform>(true)) comps.AddRange(t.gameObject.m_Components);
            // Awake everything first, then OnEnable, as a scene load does.
            foreach (Component c in comps)
            {
                var mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Awake(mb);
            }
            foreach (Component c in comps)
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                bool w = was != null && was.TryGetValue(c, out bool v) && v;
                bool now = mb.IsLive();
                if (now && !w && !mb.m_OnEnableCalled) Enable(mb);
                else if (!now && w) Disable(mb);
            }
        }

        /// <summary>OnDisable for every live script of a tree about to be destroyed, while its hierarchy is intact.</summary>
        internal static void DisableTree(GameObject go)
        {
            foreach (Transform t in go.transform.GetComponentsInChildren<Transform>(true))
                foreach (Component c in t.gameObject.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.IsLive()) Disable(mb);
        }

        internal static void ComponentDestroyed(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            if (mb.IsLive()) Disable(mb);
            foreach (Coroutine co in mb.m_Coroutines.ToArray()) co.Stop();
            if (mb.m_Awoken) Messages.Invoke(mb, "OnDestroy", null);
        }
    }
}
