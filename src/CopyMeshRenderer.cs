/*
 * In the editor outside play mode, keeps this object's MeshFilter and MeshRenderer showing the
 * shared mesh and shared materials of source, adding either component if absent.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CopyMeshRenderer : BSObjectBehaviour
{
    public GameObject source;
    MeshRenderer sMRenderer;
    MeshFilter sMFilter;

    // Update is called once per frame
    void Update()
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            if (!MeshFilterComponent)
                gameObject.AddComponent<MeshFilter>();

            if (!MeshRendererComponent)
                gameObject.AddComponent<MeshRenderer>();

            if (source)
            {
                // The cached component is copied first and only then checked against source, so
                // after source is reassigned the old data is copied for one more frame, the cache
                // is cleared, and the new source's component is fetched on the next Update.
                if (sMFilter)
                {
                    MeshFilterComponent.sharedMesh = sMFilter.sharedMesh;
                    if (sMFilter.gameObject != source)
                        sMFilter = null;
                }
                else
                    sMFilter = source.GetComponent<MeshFilter>();

                if (sMRenderer)
                {
                    MeshRendererComponent.sharedMaterials = sMRenderer.sharedMaterials;
                    if (sMRenderer.gameObject != source)
                        sMRenderer = null;
                }
                else
                    sMRenderer = source.GetComponent<MeshRenderer>();
            }
        }
    }
}
