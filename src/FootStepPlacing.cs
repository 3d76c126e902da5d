/*
 * Places footprints where this trigger touches a collider that has a FootPrintPlacer. The first
 * contact with each object stores its GetComponent result in touchedObject, null included, so
 * later contacts skip the lookup. A ray is then cast straight down from the UPPER_CENTER bound
 * point of this collider, and a print is placed only when the first hit within 100 units on
 * detectionMask is that same collider.
 */
using UnityEngine;
using System.Collections.Generic;

public class FootStepPlacing : BSObjectBehaviour
{
    public enum Direction
    {
        Forward,
        Backward,
        Left,
        Right,
        Up,
        Down
    }
    public Direction forwardDirection;
    /// <summary>
    /// Left at 0 the raycast hits no layers, so no footprint is ever placed.
    /// </summary>
    public LayerMask detectionMask = 0;

    Dictionary<GameObject, FootPrintPlacer> touchedObject = new Dictionary<GameObject, FootPrintPlacer>();

    private void OnTriggerEnter(Collider other)
    {
        if (!touchedObject.ContainsKey(other.gameObject))
            touchedObject.Add(other.gameObject, other.GetComponent<FootPrintPlacer>());

        FootPrintPlacer placer;
        if (touchedObject.TryGetValue(other.gameObject, out placer) && placer)
        {
            RaycastHit hit;

            var forwardDir = transform.forward;
            // Forward has no case and keeps transform.forward.
            switch(forwardDirection)
            {
                case Direction.Backward:
                    forwardDir = -transform.forward;
                    break;
                case Direction.Left:
                    forwardDir = -transform.right;
                    break;
                case Direction.Right:
                    forwardDir = transform.right;
                    break;
                case Direction.Up:
                    forwardDir = transform.up;
                    break;
                case Direction.Down:
                    forwardDir = -transform.up;
                    break;
            }

            var r = new Ray(Utils.GetBoundPoint(ColliderComponent, Utils.BoundPosition.UPPER_CENTER), Vector3.down);

            if (Physics.Raycast(r, out hit, 100, detectionMask) && hit.collider == other)
            {
                // The facing is flattened onto the hit surface without renormalising: on level
                // ground with normal up, (0, 0.5, 0.87) becomes (0, 0, 0.87).
                placer.PlaceFootPrint(hit.point, Vector3.ProjectOnPlane(forwardDir, hit.normal));
            }
        }
    }
}
