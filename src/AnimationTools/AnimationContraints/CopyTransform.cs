/*
 * Each LateUpdate makes the source transform follow the target transform, including in edit mode.
 * It copies world position and rotation, each either snapped or eased by smoothFactor, and local
 * scale, which is always snapped, each only when its flag is set. The last copied target values
 * are cached so unchanged targets are skipped while not smoothing.
 */
using UnityEngine;

namespace AnimationTools.AnimationContraints
{

    [ExecuteInEditMode]
    public class CopyTransform : MonoBehaviour
    {
        public Transform source;
        public Transform target;

        [Tooltip("Greater than zero will smooth out postion copy and rotation copy, unaffect scale.")]
        public float smoothFactor;

        public bool copyPosition;
        public bool copyRotation;
        public Vector3 rotationFix;
        public bool copyScale;

        /// <summary>
        /// Cached target values from the last copy. Because they start at zero and identity, the
        /// first frame copies unless the target already equals them.
        /// </summary>
        private Vector3 lastTargetPos = Vector3.zero;
        private Quaternion lastTargetRot = Quaternion.identity;
        private Vector3 lastTargetScale = Vector3.zero;

        private void Start()
        {
            if (!source) { source = transform; }
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the target's movement for this frame has already
        /// been applied before it is copied.
        /// </summary>
        private void LateUpdate()
        {
            if (!target || !source) { return; }

            if (copyPosition)
            {
                // A copy happens on frames where the target changed since the last copy, and on
                // every frame while smoothing, so the source goes on closing the gap.
                if (target.position != lastTargetPos || smoothFactor > 0)
                {
                    if (smoothFactor <= 0)
                    {
                        source.position = target.position;
                    }
                    else
                    {
                        // The Lerp weight is smoothFactor times deltaTime. For example, 5 × 0.02
                        // gives 0.1, so the source covers 10% of the remaining gap this frame. A
                        // product of 1 or more snaps, because Lerp clamps its weight.
                        source.position = Vector3.Lerp(source.position, target.position, smoothFactor*Time.deltaTime);
                    }
                    lastTargetPos = target.position;
                }
            }
            if (copyRotation)
            {
                if (target.rotation != lastTargetRot || smoothFactor > 0)
                {
                    if (smoothFactor <= 0)
                    {
                        source.rotation = target.rotation;
                    }
                    else
                    {
                        source.rotation = Quaternion.Slerp(source.rotation, target.rotation, smoothFactor * Time.deltaTime);
                    }
                    lastTargetRot = target.rotation;
                }
            }
            if (copyScale)
            {
                // Scale ignores smoothFactor and is written only when the target's local scale
                // differs from the cached one.
                if (target.localScale != lastTargetScale)
                {
                    source.localScale = target.localScale;
                    lastTargetScale = target.localScale;
                }
            }
        }
    }
}
