/*
 * Picks which of the inherited listGraphicObjects to show from the distance to a reference
 * transform, and hides the object when it is out of range or off screen. In edit mode Update keeps
 * LODdistances sorted and the same length as listGraphicObjects. In play mode it turns the
 * distance into index and showParentObject, and the base Update applies them only when IsChanged
 * sees a difference.
 */
using System.Collections.Generic;
using UnityEngine;

public class LODGroups : SwitchableObject
{
    [Tooltip("This is the center. Object's appearance will be based on this transform")]
    public Transform mainTransform;
    [Tooltip("Use main camera instead of a custom object")]
    public bool useMainCameraInstead;
    [Tooltip("When the object is not visible, turn its renders off")]
    public bool turnOffWhenOffScreen;
    [Tooltip("If the LOD distances list has MORE than zero item, should this object be turned off if it's further than the highest value?")]
    public bool turnOffWhenOutOfRange;
    [Tooltip("Cull the object if the object is futher than this distance AND the object is in front of the main transform. If less than zero then the forward cull will be discarded.")]
    public float forwardCullDistance = -1;
    [Tooltip("Cull the object if the object is futher than this distance AND the object is behind the main transform. If less than zero then the forward cull will be discarded.")]
    public float backwardCullDistance = 100;
    [Tooltip("Override Camera's FOV with this FOV value. Less than 0 to use main camera FOV.")]
    public float overridedFOV = -1;

    /// <summary>
    /// Ascending start distances, one per graphic object: with [0, 10, 50] a distance of 20 first
    /// exceeds nothing past 50 at position 2, so index becomes 1, while a distance of 60 finds no
    /// match and falls to the last entry.
    /// </summary>
    public List<float> LODdistances = new List<float>();
    private float distance;

    private Vector3 lastMainTransformPos = Vector3.zero;

    /// <summary>
    /// A duplicate component logs an error and removes itself at once, before base.Start finds or
    /// creates a group object.
    /// </summary>
    protected override void Start()
    {
        LODGroups[] all = GetComponents<LODGroups>();
        if (all.Length > 1)
        {
            Debug.LogError("Cannot have 2 or more LODGroups in this game object!");
            DestroyImmediate(this);
        }
        else
        {
            base.Start();
        }
    }

    /// <summary>
    /// True when the bounds center and both bounds corners are at least FOV degrees from
    /// mainTransform.forward and the bounds do not contain mainTransform; without a renderer only
    /// the transform position is tested, and with no mainTransform the result is false.
    /// </summary>
    public bool IsOffScreen( float FOV)
    {
        if (!mainTransform)
        {
            return false;
        }

        Vector3 centeriod = transform.position;
        if (GetComponent<Renderer>())
        {
            Bounds b = GetComponent<Renderer>().bounds;
            centeriod = b.center;

            return (Vector3.Angle(centeriod - mainTransform.position, mainTransform.forward) >= FOV
            && Vector3.Angle(b.max - mainTransform.position, mainTransform.forward) >= FOV
             && Vector3.Angle(b.min - mainTransform.position, mainTransform.forward) >= FOV
            && !b.Contains(mainTransform.position));
        }
        else
        {
            return (Vector3.Angle(centeriod - mainTransform.position, mainTransform.forward) > FOV);
        }
    }
    protected override void Update()
    {
        if (!Application.isPlaying)
        {
            // Pad with copies of the last distance (or 0 when empty) or trim from the end, so each
            // graphic object has exactly one threshold.
            int diff = listGraphicObjects.Count - LODdistances.Count;
            if (diff > 0)
            {
                for (int i = 0; i < diff; i++)
                {
                    if (LODdistances.Count == 0)
                    {
                        LODdistances.Add(0);
                    }
                    else
                    {
                        LODdistances.Add(LODdistances[LODdistances.Count - 1]);
                    }
                }
            }
            if (diff < 0)
            {
                for (int i = 0; i < -diff; i++)
                {
                    LODdistances.RemoveAt(LODdistances.Count - 1);
                }
            }

            // Sorting keeps the thresholds ascending, which the FindIndex lookup below depends on.
            var sortedList = new List<float>(LODdistances.ToArray());
            sortedList.Sort();

            if (!ReferenceEquals(sortedList, LODdistances))
            {
                LODdistances = sortedList;
            }
        }

        bool offScreen = false;

        if (Application.isPlaying)
        {
            // Within 2 units of mainTransform the whole frame is skipped and the current state is
            // kept.
            if (mainTransform && Vector3.Distance(mainTransform.position, transform.position) <= 2)
            {
                return;
            }

            bool active = true;
            distance = 0;
            Vector3 position = transform.position;

            if (useMainCameraInstead && !mainTransform)
            {
                mainTransform = Camera.main.transform;
            }

            //culling distance
            if (mainTransform && Vector3.Distance(transform.position, mainTransform.position) >= CameraObserve.ObservingCamera.farClipPlane && !showParentObject)
            {
                // Only skipped while already hidden, so a visible object beyond the far clip plane
                // still gets recomputed.
                return;
            }
            
            if (mainTransform)
            {
                if (GetComponent<Renderer>())
                {
                    position = GetComponent<Renderer>().bounds.center;
                }
                distance = Vector3.Distance(mainTransform.position, position);
            }

            index = Mathf.Clamp(LODdistances.FindIndex(item => item > distance) - 1, -1, LODdistances.Count);
            if (LODdistances.Count > 0 && distance > LODdistances[LODdistances.Count - 1])
            {
                index = LODdistances.Count - 1;
                if (turnOffWhenOutOfRange)
                {
                    active = false;
                }
            }
            offScreen = overridedFOV <= 0 ? IsOffScreen(Camera.main.fieldOfView) : IsOffScreen(overridedFOV);
            if (distance > forwardCullDistance && forwardCullDistance > 0)
            {
                offScreen = true;
            }
            // Culling needs all three: off screen, turnOffWhenOffScreen, and a distance of at
            // least backwardCullDistance; index -1 then deactivates every graphic object as well.
            if (offScreen && turnOffWhenOffScreen && distance >= backwardCullDistance)
            {
                index = -1;
                active = false;
            }

            showParentObject = active;
            if (mainTransform)
            {
                lastMainTransformPos = mainTransform.position;
            }
        }
        else
        {
            showParentObject = true;
        }
        

        // When nothing changed, base Update and its group and child maintenance are skipped for
        // this frame.
        if (IsChanged())
        {
            base.Update();
        }
    }
}
