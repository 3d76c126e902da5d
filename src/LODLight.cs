/*
 * Enables or disables every Light under this object from the distance and angle between their
 * averaged position and player, which is taken from the main camera when useMainCamera is set and
 * player is empty. Lights are gathered at Start, or on the first Update if the array is still
 * null.
 */
using UnityEngine;

public class LODLight : MonoBehaviour
{

    public Transform player;
    [Tooltip("The furthes distance from this gameobject to player. If value is less than or equal to zero, light(s) won't be cull.")]
    public float maxCullDistance = -1;
    [Tooltip("The backward culling distance. The light won't be culled if the distance is less than this distance. " +
        "If value is less than or equal to zero, light(s) won't be cull.")]
    public float backwardCullingDistance = -1;
    public bool useMainCamera;
    public bool turnOffWhenOffScreen;

    private float distance;
    private float angle;
    private Light[] allLights;

    // Use this for initialization
    void Start()
    {
        allLights = GetComponentsInChildren<Light>();
    }

    // Update is called once per frame
    void Update()
    {
        if (allLights == null)
        {
            allLights = GetComponentsInChildren<Light>();
        }

        if (allLights.Length == 0)
        {
            return;
        }

        if (!player && useMainCamera)
        {
            player = Camera.main.transform;
        }

        if (player)
        {
            distance = 0;
            angle = 0;
            Vector3 position = Vector3.zero;
            foreach (Light light in allLights)
            {
                position += light.transform.position;
            }
            // The divisor is never zero because an empty light array returned earlier.
            position = position / allLights.Length;
            distance = Vector3.Distance(position, player.position);
            angle = Vector3.Angle(player.forward, (position - player.position));

            bool shouldCull = distance > (maxCullDistance) && maxCullDistance > 0;
            // Here the off-screen angle can add a cull, but any cull then also needs a positive
            // backwardCullingDistance below the distance, so with the default -1 the lights stay
            // on.
            if (useMainCamera)
            {
                shouldCull |= (angle > player.GetComponent<Camera>().fieldOfView && turnOffWhenOffScreen);
                shouldCull = shouldCull && distance > backwardCullingDistance && backwardCullingDistance > 0;
            }

            foreach (Light light in allLights)
            {
                light.enabled = !shouldCull;
            }
        }
    }
}
