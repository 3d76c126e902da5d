/*
 * Pulls a rigidbody child back toward the local position it had at Start: quickly with lerpFactor
 * once it has strayed at least thresholdDistance, and with innerLerpFactor inside that range.
 * FixedUpdateEvent wipes the velocities that physics builds up. LateUpdateEvent freezes the body
 * and snaps it home whenever the main camera is missing or facing away; JointHackManager
 * dispatches both.
 */
using UnityEngine;

namespace JointHacking
{
    [RequireComponent(typeof(Rigidbody))]
    public class JointHack : JointHackBase
    {
        public float lerpFactor;
        public float innerLerpFactor;

        private Vector3 startPosition;
        public float thresholdDistance = 1.0f;

        public bool clearDragVelocity = true;
        public bool clearAngularVelocity = true;

        public override void Start()
        {
            base.Start();

            startPosition = transform.localPosition;
        }

        public override void FixedUpdateEvent()
        {
            // Clearing velocity each physics step stops the body from drifting on its own; only
            // parented, simulated bodies are touched.
            if (transform.parent && RigidbodyComponent && !RigidbodyComponent.isKinematic)
            {
                if (clearDragVelocity)
                    RigidbodyComponent.velocity = Vector3.zero;

                if (clearAngularVelocity)
                    RigidbodyComponent.angularVelocity = Vector3.zero;
            }
        }

        public override void LateUpdateEvent()
        {
            Vector3 tPos = startPosition;

            // Without a main camera visibility cannot be judged, so the part is held kinematic.
            RigidbodyComponent.isKinematic = !Camera.main || Vector3.Angle(transform.position - Camera.main.transform.position, Camera.main.transform.forward) > Camera.main.fieldOfView;

            if (RigidbodyComponent.isKinematic)
            {
                transform.localPosition = tPos;
                return;
            }

            if (transform.parent)
            {
                if (Time.timeScale != 0)
                {
                    if (Vector3.Distance(transform.localPosition, tPos) >= thresholdDistance)
                    {
                        if (lerpFactor <= 0)
                        {
                            transform.localPosition = tPos;
                        }
                        else
                        {
                            // The lerp fraction is lerpFactor times unscaled frame time, so 10 at
                            // 0.016 s closes 16% of the remaining gap. Vector3.Lerp clamps the
                            // fraction, so a product of 1 or more snaps.
                            transform.localPosition = Vector3.Lerp(transform.localPosition, tPos, lerpFactor * Time.unscaledDeltaTime);
                        }
                    }
                    else
                    {
                        if (innerLerpFactor <= 0)
                        {
                            transform.localPosition = tPos;
                        }
                        else
                        {
                            transform.localPosition = Vector3.Lerp(transform.localPosition, tPos, innerLerpFactor * Time.unscaledDeltaTime);
                        }
                    }
                }
                else
                {
                    // While time is paused the part snaps to its rest position instead of easing.
                    transform.localPosition = tPos;
                }
            }
            else
            {
                // Without a parent, the rest position follows the current local position, so after
                // reparenting the part eases toward where it last was.
                startPosition = transform.localPosition;
            }
        }
    }
}
