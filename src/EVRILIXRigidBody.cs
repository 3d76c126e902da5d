/*
 * Deletes the Rigidbody on this object, if it has one, as soon as the component wakes.
 */
using UnityEngine;

public class EVRILIXRigidBody : MonoBehaviour
{
    private Rigidbody RB;
    public float MinCollVelocity = 2f;

    public EVRILIXRigidBody()
    {
    }

    private void Awake()
    {
        RB = transform.GetComponent<Rigidbody>();
        if (RB != null)
        {
            Object.DestroyImmediate(RB);
        }
    }
}
