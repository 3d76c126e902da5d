/*
 * Adjusts the camera's far clip plane each frame from a sphere cast along its view, smoothing the
 * change and holding it at or above minFarClip, while one chosen layer gets a fixed cull distance
 * beyond the furthest clip. Fog distances can be scaled with the clip plane. Runs in edit mode
 * too, but fog is only changed while playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CameraCulling : BSObjectBehaviour {
    public enum EVALUATION {
        Nearest,
        Furthest
    }

    public bool disableRealtimeRaycast;
    public LayerMask noCullingLayers;
    public LayerMask castingLayers;
    public float focalDimension = 10;
    public EVALUATION evaluationMode = EVALUATION.Furthest;
    public float maxFarClip = 1000;
    public float minFarClip = 200;
    public float correctness = 200;
    public float smoothFactor = 5;
    public bool affectFog;

    /// <summary>
    /// Captured in Start and used as the reference ratio for fog scaling.
    /// </summary>
    float originFarClip;
    float originFogNear;
    float originFogFar;

    int lastCullingLayer = -1;

    // Use this for initialization
    void Start () {
        if (!CameraComponent) {
            Debug.LogError ("Only support Camera");
            return;
        }
        originFarClip = CameraComponent.farClipPlane;
        originFogNear = RenderSettings.fogStartDistance;
        originFogFar = RenderSettings.fogEndDistance;
    }
    /// <summary>
    /// Returns the index of the highest set bit, or -1 for an empty mask: value 20 (bits 2 and 4)
    /// shifts five times and yields 4.
    /// </summary>
    int GetLayerNumber (LayerMask mask) {

        int layerNumber = -1;
        int bits = mask.value;
        while (bits > 0) {
            bits>>=1;
            layerNumber += 1;
        }
        return layerNumber;
    }

    /// <summary>
    /// Collects every index from 0 up to the highest set bit, e.g. value 20 gives 0 to 4, or null
    /// when the mask is empty.
    /// </summary>
    int[] GetLayerNumbers (LayerMask mask) {

        var layerNumbers = new System.Collections.ArrayList ();
        int layerNumber = -1;
        int bits = mask.value;
        while (bits > 0) {
            bits>>=1;
            layerNumber += 1;
            layerNumbers.Add (layerNumber);
        }
        if (layerNumbers.Count > 0) {
            var ret = new int[layerNumbers.Count];
            layerNumbers.CopyTo (ret, 0);
            return ret;
        }
        return null;
    }

    // Update is called once per frame
    void Update () {
        if (!CameraComponent) {
            this.enabled = false;
            return;
        }
        int layerNo = GetLayerNumber (noCullingLayers);
        float[] cullDistances = CameraComponent.layerCullDistances;
        // Only the highest layer in noCullingLayers gets a distance past maxFarClip; the previous
        // one is reset to 0, Unity's value for using the far clip plane, so at most one layer
        // keeps an override.
        if (layerNo > -1) {

            if (lastCullingLayer > -1) {
                cullDistances [lastCullingLayer] = 0;
            }

            cullDistances [layerNo] = maxFarClip + Mathf.Abs (correctness);
            lastCullingLayer  = layerNo;

        } else {
            if (lastCullingLayer > -1) {
                cullDistances [lastCullingLayer] = 0;
                lastCullingLayer  = -1;

            }
        }
        CameraComponent.layerCullDistances = cullDistances;
        float returnFarClip = maxFarClip;

        RaycastHit[] hits = null;
        CameraComponent.layerCullSpherical = true;

        float distance = maxFarClip;

        if (!disableRealtimeRaycast) {
            // returnFarClip equals maxFarClip, so the cast falls back to the current far clip only
            // when maxFarClip is zero or negative.
            if (returnFarClip <= 0) {
                hits = Physics.SphereCastAll (this.transform.position, focalDimension, this.transform.forward, CameraComponent.farClipPlane, castingLayers);
            } else {
                hits = Physics.SphereCastAll (this.transform.position, focalDimension, this.transform.forward, returnFarClip, castingLayers);
            }

            List<float> distanceList = new List<float> ();
            foreach (var hit in hits) {
                // Only hits whose collider's GameObject has an enabled Renderer count toward the
                // distance.
                if (hit.collider.gameObject.GetComponent<Renderer> () && hit.collider.gameObject.GetComponent<Renderer> ().enabled) {
                    distanceList.Add (hit.distance);
                }
            }
            // With no counted hits, distance stays at maxFarClip.
            if (distanceList.Count > 0) {
                distanceList.Sort ();
                switch (evaluationMode) {

                    case EVALUATION.Nearest:
                        distance = distanceList [0];
                        break;
                    case EVALUATION.Furthest:
                        distance = distanceList [distanceList.Count - 1];
                        break;
                    default:


                        distance = maxFarClip;

                        break;
                }
            }
            distanceList.Clear ();
            distanceList = null;
        } else {
            CameraComponent.farClipPlane = maxFarClip;
        }

        // Writes the clamp back into the field, so a negative correctness becomes 0.
        correctness = Mathf.Clamp (correctness, 0, float.PositiveInfinity);
        distance += correctness;
        if (smoothFactor <= 0) {
            CameraComponent.farClipPlane = distance;
        } else {
            // smoothFactor 5 at 60 fps closes about 8% of the gap per frame; zero or less snaps
            // straight to the target.
            CameraComponent.farClipPlane = Mathf.Lerp (CameraComponent.farClipPlane, distance, smoothFactor * Time.deltaTime);
        }

        if (CameraComponent.farClipPlane < minFarClip) {
            CameraComponent.farClipPlane = minFarClip;
        }
        if (affectFog && Application.isPlaying) {
            // Fog keeps its original proportion to the clip plane: far 1000 with fog 100 to 800,
            // clipped to 500, gives fog 50 to 400.
            RenderSettings.fogStartDistance = (CameraComponent.farClipPlane * originFogNear) / originFarClip;
            RenderSettings.fogEndDistance = (CameraComponent.farClipPlane * originFogFar) / originFarClip;
        }
    }

}
