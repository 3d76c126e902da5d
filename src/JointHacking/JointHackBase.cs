/*
 * Base for components driven by JointHackManager: Awake registers the instance and OnDestroy
 * unregisters it, so overrides must call the base, and the empty hooks are the manager's per-frame
 * callbacks.
 */
using UnityEngine;

namespace JointHacking
{
    public class JointHackBase : BSObjectBehaviour
    {
        public virtual void Awake()
        {
            JointHackManager.RegisterJointHack(this);
        }

        public virtual void Start() { }

        public virtual void UpdateEvent() { }

        public virtual void FixedUpdateEvent() { }

        public virtual void LateUpdateEvent() { }

        public virtual void OnDestroy()
        {
            JointHackManager.UnregisterJointHack(this);
        }
    }
}
