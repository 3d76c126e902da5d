/*
 * Runs in edit mode and switches itself off on its first Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EVRILIXRoad : MonoBehaviour
{
    public EVRILIXRoad()
    {
    }

    private void Start()
    {
        enabled = false;
    }
}
