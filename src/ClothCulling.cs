/*
 * Turns the Cloth simulation on only while the renderer is visible, cloth is allowed by game
 * settings, the bounds centre lies inside the camera angle and cullingDistance, time is not
 * paused, and the root object is the one CameraObserve observes. Each check runs only if the
 * earlier ones passed, and a missing settings, camera or observer instance skips its check.
 */
using UnityEngine;

[RequireComponent(typeof(Cloth))]
public class ClothCulling : BSObjectBehaviour
{
    public bool useMainCamera = true;
    public float cullingDistance = 50;

    public Camera cameraTransform;

    Cloth thisCloth;

    // Use this for initialization
    void Start()
    {
        thisCloth = AcquireComponent<Cloth>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (useMainCamera && !cameraTransform)
            cameraTransform = Camera.main;

        if (thisCloth)
        {
            var isVisible = thisCloth.enabled;

            isVisible = RendererComponent.isVisible;
            if (isVisible)
            {
                if (GameSettings.Instance)
                    isVisible = GameSettings.Instance.gameplaySettings.enableCloth;

                if (cameraTransform && isVisible)
                {
                    // The angle from the camera's forward to the bounds centre is compared with
                    // the whole fieldOfView, so with 60 any centre within 60 degrees of forward
                    // passes.
                    isVisible = Vector3.Angle(cameraTransform.transform.forward, RendererComponent.bounds.center - cameraTransform.transform.position) <= cameraTransform.fieldOfView;
                    if (isVisible)
                    {
                        isVisible = Vector3.Distance(RendererComponent.bounds.center, cameraTransform.transform.position) <= cullingDistance;
                    }
                }

                if (Time.timeScale <= 0)
                    isVisible = false;

                if (isVisible)
                {
                    if (CameraObserve.Instance)
                        isVisible = CameraObserve.Instance.observed == transform.root.gameObject;
                }
            }

            // The component is written only when the state changes, and turning it off clears the
            // stored transform motion so movement made while disabled is not applied when it comes
            // back.
            if(thisCloth.enabled != isVisible)
            {
                thisCloth.enabled = isVisible;
                if (!thisCloth.enabled)
                {
                    thisCloth.ClearTransformMotion();
                }
            }
        }
    }

}
