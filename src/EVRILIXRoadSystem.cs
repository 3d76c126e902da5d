/*
 * An empty component that declares no fields and adds no behaviour.
 */
using UnityEngine;

public class EVRILIXRoadSystem : MonoBehaviour
{
    public EVRILIXRoadSystem()
    {
    }
}
