/*
 * Dispatches per-frame callbacks to every registered JointHackBase and holds the distance beyond
 * which hair parts freeze. The registry is a static list shared by all managers;
 * JointHackBase.Awake fills it and OnDestroy empties it, while Instance points at the most
 * recently enabled manager. Update and LateUpdate also drop destroyed entries after their pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JointHacking
{
    public class JointHackManager : BSObjectBehaviour
    {
        private static JointHackManager instance;

        public static JointHackManager Instance { get { return instance; } private set { instance = value; } }

        public float jointHackDistance = 100.0f;

        private static List<JointHackBase> listJointHack = new List<JointHackBase>();

        public static void RegisterJointHack(JointHackBase jointHack)
        {
            // Unity's overloaded bool test rejects null and destroyed components, and the Contains
            // check keeps one entry per component.
            if (jointHack && !listJointHack.Contains(jointHack))
            {
                listJointHack.Add(jointHack);
            }
        }

        public static void UnregisterJointHack(JointHackBase jointHack)
        {
            if (jointHack)
            {
                listJointHack.RemoveAll(item => item == jointHack);
            }
        }

        private static JointHackBase GetJointHackAt(int index)
        {
            if (index < 0 || index >= listJointHack.Count)
            {
                return null;
            }

            return listJointHack[index];
        }

        /// <summary>
        /// Destroyed components compare equal to null under Unity's operator, so this removes them
        /// as well as true nulls.
        /// </summary>
        private static void CleanUp()
        {
            listJointHack.RemoveAll(item => item == null);
        }

        private void OnEnable()
        {
            Instance = this;
        }

        void Start()
        {

        }

        void LateUpdate()
        {
            bool cleanUp = false;

            // The count is fixed before the loop. If the list shrank during callbacks,
            // GetJointHackAt returns null for an index past its end, and that index is handled
            // like a destroyed entry.
            for (int i = 0, length = listJointHack.Count; i < length; i++)
            {
                JointHackBase jointHack = GetJointHackAt(i);

                if (jointHack)
                {
                    if (jointHack.gameObject.activeInHierarchy && jointHack.enabled)
                    {
                        jointHack.LateUpdateEvent();
                    }
                }
                else
                {
                    cleanUp = true;
                }
            }

            if (cleanUp)
                CleanUp();
        }

        void FixedUpdate()
        {
            for (int i = 0, length = listJointHack.Count; i < length; i++)
            {
                JointHackBase jointHack = GetJointHackAt(i);

                if (jointHack && jointHack.gameObject.activeInHierarchy && jointHack.enabled)
                {
                    jointHack.FixedUpdateEvent();
                }
            }
        }

        void Update()
        {
            bool cleanUp = false;

            for (int i = 0, length = listJointHack.Count; i < length; i++)
            {
                JointHackBase jointHack = GetJointHackAt(i);

                if (jointHack)
                {
                    // Unlike the LateUpdate and FixedUpdate passes, this one does not check
                    // whether the object is active or the component is enabled.
                    jointHack.UpdateEvent();
                }
                else
                {
                    cleanUp = true;
                }
            }

            if (cleanUp)
                CleanUp();
        }
    }
}
