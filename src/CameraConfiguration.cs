/*
 * Drives a CameraOrbit from an array of named camera states: each frame it picks the current
 * state, eases the orbit offsets toward that state's values, sets the orbit distance, and decides
 * whether the camera is locked. The Lean button mirrors the horizontal offset while the cursor is
 * hidden.
 */
using UnityEngine;

[RequireComponent(typeof(CameraOrbit))]
public class CameraConfiguration : BSObjectBehaviour {
    [System.Serializable]
    public struct StateConfig {
        public string name;
        public float offsetX;
        public float offsetY;
        public float camDistance;
        public bool lockCam;
    }
    public StateConfig[] states = new StateConfig[0];
    public int currentState;
    CameraOrbit camOrbit;
    /// <summary>
    /// Re-acquires the orbit when none is cached or the cached one sits on a different GameObject.
    /// </summary>
    protected CameraOrbit CamOrbit {
        get {
            if (!camOrbit) {
                camOrbit = AcquireComponent<CameraOrbit> ();
            }
            if (camOrbit && camOrbit.gameObject != this.gameObject) {
                camOrbit = AcquireComponent<CameraOrbit> ();
            }

            return camOrbit;
        }
    }
    // Use this for initialization
    void Start () {
    }
    private float offsetFactorX = 1;
    private float offsetFactorY = 1;
    // Update is called once per frame
    void Update () {
        // Guarantees at least one default state so the index clamp below has a valid range.
        if (states.Length <= 0) {
            states = new StateConfig[1]{
                default(StateConfig)
            };
        }
        currentState = Mathf.Clamp (currentState, 0, states.Length - 1);
        var sConfig = states [currentState];

        if (Input.GetButtonDown ("Lean") && !Cursor.visible && !Input.GetButton ("Interact")) {
            offsetFactorX  = -offsetFactorX;
        }

        if (CamOrbit) {
            // Each frame closes a Time.deltaTime * 2 share of the gap, about 3% at 60 fps, so a
            // state change or lean eases in rather than jumping.
            CamOrbit.camOffsetX = Mathf.Lerp (CamOrbit.camOffsetX, sConfig.offsetX * offsetFactorX, Time.deltaTime * 2);
            CamOrbit.camOffsetY = Mathf.Lerp (CamOrbit.camOffsetY, sConfig.offsetY * offsetFactorY, Time.deltaTime * 2);
            CamOrbit.camdistanceProper = sConfig.camDistance;
            CamOrbit.locked = (sConfig.lockCam || Cursor.visible || Input.GetAxis ("Interact") > 0.5f);
        }

    }
    void OnValidate () {
        // Max(0, ...) keeps the upper bound at 0 when the array is empty, since Update refills it
        // later.
        currentState = Mathf.Clamp (currentState, 0, Mathf.Max (0, states.Length - 1));
    }
}
