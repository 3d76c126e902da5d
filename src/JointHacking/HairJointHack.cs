/*
 * Makes a jointed rigidbody, such as a hair strand, trail its parent with physical lag while
 * staying near its rest pose, and freezes it when the main camera cannot see it or is too far
 * away. Awake records the rest pose and the first parent position. JointHackManager calls
 * LateUpdateEvent each frame, and DoFix switches the body between kinematic and simulated, limits
 * its offset and pushes it against the parent's motion. parentLastPos carries the tracked parent
 * position from frame to frame.
 */
using UnityEngine;

namespace JointHacking
{
    [RequireComponent(typeof(Joint))]
    [RequireComponent(typeof(Rigidbody))]
    public class HairJointHack : JointHackBase
    {
        private Vector3 startLocalPos;
        private Quaternion startLocalRot;

        private Rigidbody connectedBody = null;
        private Vector3 parentLastPos = Vector3.zero;

        private RigidbodyInterpolation oldInterpolation;
        private Joint joint;

        private bool isIgnore = false;

        public float thresholdDistance = 1.0f;

        public override void Awake()
        {
            base.Awake();

            joint = (Joint)AcquireComponent(typeof(Joint));

            startLocalPos = transform.localPosition;
           
            // When a joint is present, its connectedAnchor becomes the rest position instead of
            // the transform's local position, and Start moves the transform onto it.
            if (joint)
                startLocalPos = joint.connectedAnchor;

            startLocalRot = transform.localRotation;

            if (transform.parent)
                parentLastPos = transform.parent.position;

            if (joint)
            {
                connectedBody = joint.connectedBody;
                if (connectedBody)
                    parentLastPos = connectedBody.transform.position;
            }

            if (RigidbodyComponent)
            {
                RigidbodyComponent.isKinematic = false;

                // Kept so the interpolation mode can be restored after a freeze has switched
                // interpolation off.
                oldInterpolation = RigidbodyComponent.interpolation;
            }
        }

        public override void Start()
        {
            base.Start();

            transform.localPosition = startLocalPos;
        }

        public override void LateUpdateEvent()
        {
            DoFix();
        }

        private void DoFix()
        {
            if (!transform.parent)
                return;

            if (Camera.main == null)
            {
                RigidbodyComponent.isKinematic = true;
                return;
            }

            Camera camera = Camera.main;

            // The part counts as unseen when the angle between the camera's forward axis and the
            // direction to the part exceeds fieldOfView; for example, 70 degrees off-axis with a
            // fieldOfView of 60.
            isIgnore = Vector3.Angle(transform.position - camera.transform.position, camera.transform.forward) > camera.fieldOfView;

            if (JointHackManager.Instance && !isIgnore)
            {
                isIgnore = Vector3.Distance(transform.position, camera.transform.position) >= JointHackManager.Instance.jointHackDistance;
            }

            // This block runs only on the frame the frozen state flips. Freezing snaps the part
            // home if it drifted past thresholdDistance or turned 5 degrees or more. The tracked
            // parent position is then refreshed so that motion made while frozen gives no push on
            // the first active frame.
            if (RigidbodyComponent.isKinematic != isIgnore)
            {
                RigidbodyComponent.detectCollisions = !isIgnore;
                RigidbodyComponent.isKinematic = isIgnore;

                if (isIgnore)
                {
                    if (RigidbodyComponent.interpolation != RigidbodyInterpolation.None)
                        oldInterpolation = RigidbodyComponent.interpolation;

                    RigidbodyComponent.interpolation = RigidbodyInterpolation.None;

                    if (Vector3.Distance(transform.localPosition, startLocalPos) > thresholdDistance)
                        transform.localPosition = startLocalPos;

                    if (Quaternion.Angle(transform.localRotation, startLocalRot) >= 5.0f)
                        transform.localRotation = startLocalRot;
                }
                else
                {
                    RigidbodyComponent.interpolation = oldInterpolation;
                }

                if (connectedBody == false)
                {
                    parentLastPos = transform.parent.position;
                }
                else
                {
                    parentLastPos = connectedBody.worldCenterOfMass;
                }
            }

            if (isIgnore) return;

            thresholdDistance = Mathf.Clamp(thresholdDistance, 0.0f, float.PositiveInfinity);

            float distance = Vector3.Distance(transform.localPosition, startLocalPos);

            // Keeps the part inside a sphere of radius thresholdDistance around the rest position:
            // with a threshold of 1 and an offset of (0, 3, 0), the position becomes start + (0,
            // 1, 0).
            if (distance > thresholdDistance)
            {
                Vector3 direction = transform.localPosition - startLocalPos;

                transform.localPosition = startLocalPos + (direction.normalized * thresholdDistance);
            }

            Vector3 currentPos = Vector3.zero;

            if (connectedBody == false)
            {
                currentPos = transform.parent.position;
            }
            else
            {
                currentPos = connectedBody.worldCenterOfMass;
            }

            if (parentLastPos != currentPos)
            {
                // VelocityChange adds the vector straight to the velocity, so a parent that moved
                // (0.2, 0, 0) since the last frame gives the part (-0.2, 0, 0) of extra velocity
                // and it lags behind.
                RigidbodyComponent.AddForce(parentLastPos - currentPos, ForceMode.VelocityChange);
                
                parentLastPos = currentPos;
            }
        }
    }
}
