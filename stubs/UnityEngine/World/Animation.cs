// Stand-in for Unity's Animator and its data (controller parameters, layers and their named, tagged states and transitions, state info, humanoid avatar, AnimatorUtility; UnityEditor.Animations.AnimatorController to build a controller in code): each layer's state machine plays (a state's placeholder motion lasts 1 s), no motion is blended or applied.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftShoulder = 11,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftToes = 19,
        RightToes = 20,
        LeftEye = 21,
        RightEye = 22,
        Jaw = 23
    }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type = AnimatorControllerParameterType.Float;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;

        public int nameHash
        {
            get { return Animator.StringToHash(name); }
        }
    }

    /// <summary>A controller asset: its parameters, the names of its layers and each layer's states (name and tag; no motions).</summary>
    public class RuntimeAnimatorController : Object
    {
        internal List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        internal List<string> m_Layers = new List<string>();
        internal List<UnityEditor.Animations.AnimatorStateMachine> m_StateMachines = new List<UnityEditor.Animations.AnimatorStateMachine>();
    }

    /// <summary>What a layer is playing. Without states in the controller no state has a name or tag (all hashes 0).</summary>
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Tag;
        internal float m_NormalizedTime;
        internal float m_Length;

        public int fullPathHash
        {
            get { return m_FullPath; }
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float length
        {
            get { return m_Length; }
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == m_Tag;
        }
    }

    /// <summary>A humanoid avatar: which transform (by name) stands for each human bone.</summary>
    public class Avatar : Object
    {
        internal List<KeyValuePair<string, string>> m_HumanToBone = new List<KeyValuePair<string, string>>();
    }

    public static class AnimatorUtility
    {
        /// <summary>
        /// Flattens the hierarchy under the object: transforms named in exposedTransforms and transforms
        /// that carry other components (renderers, scripts) become direct children of the object, keeping
        /// their world pose; bare transforms (the skeleton) are destroyed.
        /// </summary>
        public static void OptimizeTransformHierarchy(GameObject go, string[] exposedTransforms)
        {
            if (go == null)
            {
                return;
            }
            List<string> exposed = new List<string>(exposedTransforms ?? new string[0]);
            Transform root = go.transform;
            List<Transform> all = new List<Transform>();
            Collect(root, all);
            List<Transform> bare = new List<Transform>();
            foreach (Transform t in all)
            {
                if (exposed.Contains(t.name) || t.GetComponents<Component>().Length > 1)
                {
                    if (exposed.Contains(t.name))
                    {
                        exposed.Remove(t.name);
                    }
                    t.SetParent(root, true);
                }
                else
                {
                    bare.Add(t);
                }
            }
            for (int i = bare.Count - 1; i >= 0; i--)
            {
                if (bare[i] != null)
                {
                    Object.DestroyImmediate(bare[i].gameObject);
                }
            }
        }

        static void Collect(Transform t, List<Transform> into)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform c = t.GetChild(i);
                into.Add(c);
                Collect(c, into);
            }
        }
    }

    /// <summary>
    /// Holds parameter values (by name hash), layer weights and look-at settings. Parameters and layers are
    /// those of the controller; values set are stored whether or not the controller declares them. Each frame,
    /// after Update, every layer's current state advances and takes the first of its transitions that holds.
    /// </summary>
    public class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        public Avatar avatar;
        public AnimatorCullingMode cullingMode = AnimatorCullingMode.AlwaysAnimate;

        [NonSerialized] readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        [NonSerialized] bool m_DefaultsSet;
        [NonSerialized] Vector3 m_LookAtPosition;
        [NonSerialized] float[] m_LookAtWeights = new float[5];
        [NonSerialized] readonly Dictionary<int, UnityEditor.Animations.AnimatorState> m_CurrentStates = new Dictionary<int, UnityEditor.Animations.AnimatorState>();
        [NonSerialized] readonly Dictionary<int, float> m_StateTimes = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        public bool isInitialized
        {
            get { return m_Controller != null && isActiveAndEnabled; }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return m_Controller != null ? m_Controller.m_Parameters.ToArray() : new AnimatorControllerParameter[0]; }
        }

        public int layerCount
        {
            get { return m_Controller != null ? m_Controller.m_Layers.Count : 0; }
        }

        /// <summary>The CRC-32 of the name, as Unity hashes animator names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }

        /// <summary>Sets every parameter back to the controller's default and every layer weight to its start value.</summary>
        public void Rebind()
        {
            m_Floats.Clear();
            m_Ints.Clear();
            m_Bools.Clear();
            m_LayerWeights.Clear();
            m_CurrentStates.Clear();
            m_StateTimes.Clear();
            if (m_Controller != null)
            {
                foreach (AnimatorControllerParameter p in m_Controller.m_Parameters)
                {
                    m_Floats[p.nameHash] = p.defaultFloat;
                    m_Ints[p.nameHash] = p.defaultInt;
                    m_Bools[p.nameHash] = p.defaultBool;
                }
            }
            m_DefaultsSet = true;
        }

        void EnsureDefaults()
        {
            if (!m_DefaultsSet)
            {
                Rebind();
            }
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            EnsureDefaults();
            m_Floats[id] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            EnsureDefaults();
            float v;
            return m_Floats.TryGetValue(id, out v) ? v : 0f;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            EnsureDefaults();
            m_Ints[id] = value;
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            EnsureDefaults();
            int v;
            return m_Ints.TryGetValue(id, out v) ? v : 0;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            EnsureDefaults();
            m_Bools[id] = value;
        }

        public bool GetBool(int id)
        {
            EnsureDefaults();
            bool v;
            return m_Bools.TryGetValue(id, out v) && v;
        }

        /// <summary>The base layer always weighs 1; other layers start at 0.</summary>
        public float GetLayerWeight(int layerIndex)
        {
            if (layerIndex == 0)
            {
                return 1f;
            }
            float w;
            return m_LayerWeights.TryGetValue(layerIndex, out w) ? w : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex > 0 && layerIndex < layerCount)
            {
                m_LayerWeights[layerIndex] = weight;
            }
        }

        public string GetLayerName(int layerIndex)
        {
            return m_Controller != null && layerIndex >= 0 && layerIndex < m_Controller.m_Layers.Count ? m_Controller.m_Layers[layerIndex] : null;
        }

        /// <summary>A transition moves the layer at once: there is no blend to be in.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        /// <summary>The layer's current state (its default state until a transition or Play chooses another).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            UnityEditor.Animations.AnimatorState state = CurrentState(layerIndex);
            if (state == null)
            {
                return new AnimatorStateInfo();
            }
            float time;
            m_StateTimes.TryGetValue(layerIndex, out time);
            return new AnimatorStateInfo { m_FullPath = StringToHash(GetLayerName(layerIndex) + "." + state.name), m_Tag = StringToHash(state.tag), m_NormalizedTime = time, m_Length = 1f };
        }

        UnityEditor.Animations.AnimatorState CurrentState(int layerIndex)
        {
            UnityEditor.Animations.AnimatorState state;
            if (!m_CurrentStates.TryGetValue(layerIndex, out state))
            {
                state = m_Controller != null && layerIndex >= 0 && layerIndex < m_Controller.m_StateMachines.Count ? m_Controller.m_StateMachines[layerIndex].defaultState : null;
            }
            return state;
        }

        /// <summary>Plays every live animator's layers one frame on (the engine calls it after Update).</summary>
        internal static void StepAll(float deltaTime)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    Animator animator = c as Animator;
                    if (animator != null && animator.IsLive() && animator.m_Controller != null)
                    {
                        animator.Step(deltaTime);
                    }
                }
            }
        }

        /// <summary>The current state's normalized time advances (its motion lasts 1 s); the first transition whose
        /// exit time has passed (where it has one) and whose conditions all hold moves the layer to its destination, at time 0.</summary>
        void Step(float deltaTime)
        {
            for (int i = 0; i < m_Controller.m_StateMachines.Count; i++)
            {
                UnityEditor.Animations.AnimatorState state = CurrentState(i);
                if (state == null)
                {
                    continue;
                }
                float time;
                m_StateTimes.TryGetValue(i, out time);
                time += deltaTime;
                m_CurrentStates[i] = state;
                m_StateTimes[i] = time;
                foreach (UnityEditor.Animations.AnimatorStateTransition transition in state.m_Transitions)
                {
                    if ((!transition.hasExitTime || time >= transition.exitTime) && transition.m_Conditions.TrueForAll(Holds))
                    {
                        m_CurrentStates[i] = transition.destinationState;
                        m_StateTimes[i] = 0f;
                        break;
                    }
                }
            }
        }

        bool Holds(UnityEditor.Animations.AnimatorCondition condition)
        {
            int id = StringToHash(condition.parameter);
            switch (condition.mode)
            {
                case UnityEditor.Animations.AnimatorConditionMode.If: return GetBool(id);
                case UnityEditor.Animations.AnimatorConditionMode.IfNot: return !GetBool(id);
                default:
                    AnimatorControllerParameter p = m_Controller.m_Parameters.Find(x => x.name == condition.parameter);
                    return (p != null && p.type == AnimatorControllerParameterType.Int ? GetInteger(id) : GetFloat(id)) > condition.threshold;
            }
        }

        /// <summary>Makes the state of that name (or full path) hash the layer's current state, at the normalized time given; a hash no state of the controller has changes nothing.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            for (int i = 0; m_Controller != null && i < m_Controller.m_StateMachines.Count; i++)
            {
                if (layer >= 0 && layer != i)
                {
                    continue;
                }
                foreach (UnityEditor.Animations.AnimatorState state in m_Controller.m_StateMachines[i].m_States)
                {
                    if (state.nameHash == stateNameHash || StringToHash(GetLayerName(i) + "." + state.name) == stateNameHash)
                    {
                        m_CurrentStates[i] = state;
                        m_StateTimes[i] = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
                        return;
                    }
                }
            }
        }

        /// <summary>The transform the avatar maps to the human bone, found by name under this object; null without a humanoid avatar.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (avatar == null)
            {
                return null;
            }
            string human = humanBoneId.ToString();
            foreach (KeyValuePair<string, string> pair in avatar.m_HumanToBone)
            {
                if (pair.Key.Replace(" ", "") == human)
                {
                    return FindDeep(transform, pair.Value);
                }
            }
            return null;
        }

        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name)
            {
                return t;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform found = FindDeep(t.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
            m_LookAtPosition = lookAtPosition;
        }

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
        {
            m_LookAtWeights = new[] { weight, bodyWeight, headWeight, eyesWeight, clampWeight };
        }
    }
}

namespace UnityEditor.Animations
{
    using UnityEngine;

    /// <summary>An animator controller built in code: parameters, layers and their states (a name, a tag and transitions each; no motions).</summary>
    public class AnimatorController : RuntimeAnimatorController
    {
        public AnimatorControllerLayer[] layers
        {
            get
            {
                AnimatorControllerLayer[] result = new AnimatorControllerLayer[m_Layers.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = new AnimatorControllerLayer { name = m_Layers[i], stateMachine = m_StateMachines[i] };
                }
                return result;
            }
        }

        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter p = new AnimatorControllerParameter();
            p.name = name;
            p.type = type;
            m_Parameters.Add(p);
        }

        public void AddLayer(string name)
        {
            m_Layers.Add(name);
            m_StateMachines.Add(new AnimatorStateMachine());
        }
    }

    public class AnimatorControllerLayer
    {
        public string name;
        public AnimatorStateMachine stateMachine;
    }

    /// <summary>A layer's states; the first one added is the default state.</summary>
    public class AnimatorStateMachine
    {
        internal List<AnimatorState> m_States = new List<AnimatorState>();
        public AnimatorState defaultState;

        public AnimatorState AddState(string name)
        {
            AnimatorState state = new AnimatorState { name = name };
            m_States.Add(state);
            if (defaultState == null)
            {
                defaultState = state;
            }
            return state;
        }
    }

    public class AnimatorState
    {
        public string name = "";
        public string tag = "";
        internal List<AnimatorStateTransition> m_Transitions = new List<AnimatorStateTransition>();

        public int nameHash
        {
            get { return Animator.StringToHash(name); }
        }

        /// <summary>Transitions are tried in the order they were added.</summary>
        public AnimatorStateTransition AddTransition(AnimatorState destinationState)
        {
            AnimatorStateTransition transition = new AnimatorStateTransition { destinationState = destinationState };
            m_Transitions.Add(transition);
            return transition;
        }
    }

    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3
    }

    public class AnimatorCondition
    {
        public AnimatorConditionMode mode;
        public string parameter;
        public float threshold;
    }

    public class AnimatorStateTransition
    {
        public AnimatorState destinationState;
        public bool hasExitTime;
        public float exitTime;
        internal List<AnimatorCondition> m_Conditions = new List<AnimatorCondition>();

        public void AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
        {
            m_Conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
        }
    }
}
