/*
 * Shows either the host object's own renderers or one child graphic from listGraphicObjects,
 * selected by index, and runs in edit mode too. Update first makes sure a child named "Group
 * Objects" sits directly under this transform with identity local values, then clamps index and
 * hides or shows the host renderers according to hideMode and showParentObject. It then activates
 * only the selected listed child and destroys any other direct child of the group. lastIndex and
 * lastShowParentObject hold the last applied state so IsChanged lets subclasses skip work, and
 * Start seeds them as different so the first Update applies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

[ExecuteInEditMode]
[AddComponentMenu("GarlaTo/Game System/Switchable Object")]
public class SwitchableObject : BSObjectBehaviour
{
    public enum HIDE_MODE
    {
        Shadow_Only,
        Cull_Completely
    }
    protected bool lastShowParentObject;
    public HIDE_MODE hideMode = HIDE_MODE.Shadow_Only;
    public Transform groupObject;
    public bool dumpToLog = false;
    /// <summary>
    /// -1 shows the host; 0 and up select a listGraphicObjects entry.
    /// </summary>
    public int index = -1;
    public List<Transform> listGraphicObjects = new List<Transform>();
    public bool showParentObject = true;
    [Tooltip("Should all the child graphics use the same refection method as parent?")]
    public bool unifyReflectionUsage = true;

    /// <summary>
    /// -2 never equals a clamped index, so the first IsChanged check reports a change.
    /// </summary>
    protected int lastIndex = -2;
    

    /// <summary>
    /// Cached in play mode; refetched every frame in the editor so added or removed renderers are
    /// picked up.
    /// </summary>
    protected Renderer[] allRenderers = null;

    protected virtual void Start()
    {
        if (!groupObject)
        {
            // A group found by name, or an empty object created here, is renamed, unhidden and
            // parented under this transform by Update.
            groupObject = transform.FindChild("Group Objects");
            if (!groupObject)
            {
                groupObject = new GameObject().GetComponent<Transform>();
            }
        }
        lastShowParentObject = !showParentObject;
    }
    protected virtual bool IsChanged()
    {
        return index != lastIndex || showParentObject != lastShowParentObject;
    }
    protected virtual void Update()
    {
        if (!groupObject)
        {
            groupObject = transform.FindChild("Group Objects");
            if (!groupObject)
            {
                groupObject = new GameObject().GetComponent<Transform>();
            }
        }

        if (!groupObject.name.Equals("Group Objects"))
        {
            groupObject.name = "Group Objects";
        }

        if (groupObject.hideFlags != HideFlags.None)
        {
            groupObject.hideFlags = HideFlags.None;
        }

        // Parenting keeps the local values and then resets them, so the group sits exactly on this
        // transform.
        if (groupObject.parent != transform)
        {
            groupObject.SetParent(transform, false);
            groupObject.localScale = new Vector3(1, 1, 1);
            groupObject.localRotation = new Quaternion();
            groupObject.localPosition = Vector3.zero;
        }
        // With 3 listed objects an index of 7 becomes 2 and -5 becomes -1; with none, any index
        // becomes -1.
        int newIndex = Mathf.Clamp(index, -1, listGraphicObjects.Count - 1);
        if (newIndex != index)
        {
            index = newIndex;
        }

        if (allRenderers == null || !Application.isPlaying)
        {
            allRenderers = GetComponents<Renderer>();
        }

        // While a listed child is shown, the host renderers are disabled or switched to shadows
        // only, and the inherited LODGroupComponent is turned off.
        if (index >= 0)
        {
            if (IsChanged())
            {
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    if (hideMode == HIDE_MODE.Cull_Completely)
                    {
                        if (allRenderers[i].enabled)
                        {
                            allRenderers[i].enabled = false;
                        }
                    }
                    else
                    {
                        if (allRenderers[i].shadowCastingMode != ShadowCastingMode.ShadowsOnly)
                        {
                            allRenderers[i].shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                        }
                    }
                }

                if (LODGroupComponent)
                {
                    LODGroupComponent.enabled = false;
                }
            }
        }
        else
        {
            // In Shadow_Only the host renderers are enabled and cast normal shadows only while
            // showParentObject is true, otherwise they render just shadows; in Cull_Completely
            // their enabled state follows showParentObject.
            if (IsChanged())
            {
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    if (hideMode == HIDE_MODE.Shadow_Only)
                    {
                        if (!allRenderers[i].enabled)
                        {
                            allRenderers[i].enabled = true;
                        }
                        if (showParentObject)
                        {
                            allRenderers[i].shadowCastingMode = ShadowCastingMode.On;
                        }
                        else
                        {
                            allRenderers[i].shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                        }
                    }
                    else
                    {
                        if (allRenderers[i].enabled != showParentObject)
                        {
                            allRenderers[i].enabled = showParentObject;
                        }
                    }
                }

                if (LODGroupComponent)
                {
                    LODGroupComponent.enabled = true;
                }
            }
        }

        if (listGraphicObjects.Count > 0)
        {
            if (dumpToLog) Debug.Log(name + " changing to " + this.index, gameObject);
            // Direct children of the group that remain after the listed objects are removed are
            // destroyed below, so the group keeps only listed graphics.
            List<Transform> unlistedChildren = new List<Transform>(groupObject.GetComponentsInChildren<Transform>());
            unlistedChildren.Remove(transform);
            unlistedChildren.Remove(groupObject);
            unlistedChildren.RemoveAll(item => item.parent != groupObject);

            for ( int i = 0; i < listGraphicObjects.Count; i++ )
            {
                Transform obj =  listGraphicObjects[i];
                if (obj)
                {
                    unlistedChildren.Remove(obj);
                    // An object not yet under the group is cloned into it and the list entry is
                    // replaced with the clone; the source is left where it was.
                    if (obj.parent != groupObject)
                    {
                        obj = Instantiate(obj.gameObject).transform;
                        listGraphicObjects[i] = obj;
                        obj.SetParent(groupObject, false);
                        obj.localScale = new Vector3(1, 1, 1);
                        obj.localRotation = new Quaternion();
                        obj.localPosition = new Vector3();
                    }

                    if (this.index == i)
                    {
                        if (dumpToLog) Debug.Log(name + " found index " + i, gameObject);

                        if (!obj.gameObject.activeInHierarchy)
                        {
                            obj.gameObject.SetActive(true);
                        }

                        // The shown child copies reflection probe usage from the host's mesh
                        // renderer, or from its skinned mesh renderer when there is no mesh
                        // renderer.
                        if (unifyReflectionUsage && obj.GetComponent<Renderer>() && (MeshRendererComponent || SkinnedMeshRendererComponent))
                        {
                            obj.GetComponent<Renderer>().reflectionProbeUsage = MeshRendererComponent ? MeshRendererComponent.reflectionProbeUsage : SkinnedMeshRendererComponent.reflectionProbeUsage;
                        }
                    }
                    else if (obj.gameObject.activeInHierarchy)
                    {
                        obj.gameObject.SetActive(false);
                    }
                }
            }

            foreach (Transform item in unlistedChildren)
            {
                if (item)
                {
                    DestroyImmediate(item.gameObject);
                }
            }
        }

        lastIndex = index;
        lastShowParentObject = showParentObject;
    }
    /// <summary>
    /// Destroys the group and its graphic children, ignoring any exception, then re-enables every
    /// host renderer.
    /// </summary>
    protected virtual void OnDestroy()
    {
        try
        {
            if (groupObject)
            {
                DestroyImmediate(groupObject.gameObject);
            }
        }
        catch (System.Exception)
        {
            //ignore
        }

        Renderer[] renderers = GetComponents<Renderer>();
        foreach (Renderer item in renderers)
        {
            item.enabled = true;
        }
    }
}
