/*
 * On Start, flattens the transform hierarchy under this object's Animator with Unity's
 * AnimatorUtility, keeping the transforms named in the exposed list. When a CharacterRig is found,
 * both override hands and the head, chest and hips bones are added to the exposed list, and the
 * hands are also added to the excluded list. Excluded transforms under this object are unparented
 * during the optimization so it cannot remove them. Afterwards they go back under their old
 * parent, or under this object if that parent is gone.
 */
namespace Utilities.AnimatorOptimizer
{
    using System.Collections.Generic;
    using UnityEngine;

    [AddComponentMenu("GarlaTo Utils/Animator Opimizer Utilities")]
    public class AnimatorOptimizerUtil : BSObjectBehaviour
    {
        public Transform[] exposedTransform;
        public Transform[] excludedTransform;

        /// <summary>
        /// Holds the excluded transforms that are children of this object, gathered during
        /// Optimize.
        /// </summary>
        private List<Transform> excludedChildren = new List<Transform>();

        private void Optimize()
        {
            // Without an Animator, nothing is changed.
            if(!this.AnimatorComponent)
            {
                return;
            }

            if(this.AcquireComponent<CharacterRig>())
            {
                CharacterRig charRig = this.AcquireComponent<CharacterRig>();

                List<Transform> listExposedTransform = new List<Transform>(this.exposedTransform);

                if (!listExposedTransform.Contains(charRig.overridedHandL))
                {
                    listExposedTransform.Add(charRig.overridedHandL);
                }

                if (!listExposedTransform.Contains(charRig.overridedHandR))
                {
                    listExposedTransform.Add(charRig.overridedHandR);
                }

                // GetBoneTransform can return null for a missing bone; null entries are skipped
                // later when names are collected.
                if(!listExposedTransform.Contains(charRig.AnimatorComponent.GetBoneTransform(HumanBodyBones.Head)))
                {
                    listExposedTransform.Add(charRig.AnimatorComponent.GetBoneTransform(HumanBodyBones.Head));
                }

                if (!listExposedTransform.Contains(charRig.AnimatorComponent.GetBoneTransform(HumanBodyBones.Chest)))
                {
                    listExposedTransform.Add(charRig.AnimatorComponent.GetBoneTransform(HumanBodyBones.Chest));
                }

                if (!listExposedTransform.Contains(charRig.AnimatorComponent.GetBoneTransform(HumanBodyBones.Hips)))
                {
                    listExposedTransform.Add(charRig.AnimatorComponent.GetBoneTransform(HumanBodyBones.Hips));
                }

                this.exposedTransform = listExposedTransform.ToArray();

                List<Transform> listExcludedTransform = new List<Transform>(this.excludedTransform);

                if(!listExcludedTransform.Contains(charRig.overridedHandL))
                {
                    listExcludedTransform.Add(charRig.overridedHandL);
                }

                if (!listExcludedTransform.Contains(charRig.overridedHandR))
                {
                    listExcludedTransform.Add(charRig.overridedHandR);
                }

                this.excludedTransform = listExcludedTransform.ToArray();

                charRig.Validate();
            }
            this.excludedChildren.AddRange(this.excludedTransform);
            this.excludedChildren.RemoveAll(item => item == null);
            // Only descendants of this object are detached, since other transforms lie outside the
            // optimized hierarchy.
            this.excludedChildren.RemoveAll(item => !item.IsChildOf(this.transform));
            Dictionary<Transform, Transform> listParentObject = new Dictionary<Transform, Transform>();

            foreach (var item in this.excludedChildren)
            {
                if(item)
                {
                    if(!listParentObject.ContainsKey(item))
                    {
                        // The old parent is recorded before detaching, so the item can be returned
                        // to it afterwards.
                        listParentObject.Add(item, item.parent);
                    }

                    // worldPositionStays true keeps the item's world pose while it has no parent.
                    item.SetParent(null, true);

                }
            }

            List<string> exposedStringTransform = new List<string>();
            foreach (var item in this.exposedTransform)
            {
                if (item)
                {
                    // Exposed transforms are passed by name, so two transforms sharing a name
                    // cannot be told apart.
                    exposedStringTransform.Add(item.name);
                }
            }

            // Removes the transform objects of the hierarchy, except those named, which are kept
            // under this object.
            AnimatorUtility.OptimizeTransformHierarchy(this.gameObject, exposedStringTransform.ToArray());

            foreach (var item in this.excludedChildren)
            {
                if (item)
                {
                    Transform parent = null;

                    // A parent destroyed by the optimization compares as null, so the item falls
                    // back to this object.
                    if (listParentObject.TryGetValue(item, out parent))
                    {
                        if (parent)
                        {
                            item.SetParent(parent, true);
                        }
                        else
                        {
                            item.SetParent(this.transform, true);
                        }
                    }
                    else
                    {
                        item.SetParent(this.transform, true);
                        Debug.LogWarning("Cannot find parent of " + item.name + ", adding to global Object");
                    }
                }
            }
        }

        private void Start()
        {
            this.Optimize();
        }
    }
}
