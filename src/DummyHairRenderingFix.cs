/*
 * In play mode, adds a second renderer of the same kind on a new child, built by
 * Utils.AddComponent from the hair renderer, and splits drawing between the two. The original's
 * material culls back faces and moves one step later in the render queue, while the copy's
 * material culls nothing. If an LODGroup is present, the copy joins every LOD level that already
 * lists the original. Setup runs once, after which the component destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DummyHairRenderingFix : BSObjectBehaviour
{
    public Renderer hairRenderer;

	// Use this for initialization
	void Start () {
        if (!hairRenderer)
        {
            if (MeshRendererComponent)
                hairRenderer = MeshRendererComponent;
            // Checked second, so a SkinnedMeshRenderer is chosen over a MeshRenderer when both are
            // present.
            if (SkinnedMeshRendererComponent)
                hairRenderer = SkinnedMeshRendererComponent;
        }

        if (Application.isPlaying)
        {
            var duplicate = new GameObject();
            Renderer addedRenderer = null;

            duplicate.transform.SetParent(transform);
            duplicate.transform.position = transform.position;
            duplicate.transform.rotation = transform.rotation;

            // The type must match exactly; for any other renderer type addedRenderer stays null
            // and only the self-destroy below happens.
            if (hairRenderer.GetType().Equals(typeof(MeshRenderer)))
            {
                MeshRenderer source = (MeshRenderer)hairRenderer;
                addedRenderer = Utils.AddComponent<MeshRenderer>(duplicate, source);


            }

            if (hairRenderer.GetType().Equals(typeof(SkinnedMeshRenderer)))
            {
                SkinnedMeshRenderer source = (SkinnedMeshRenderer)hairRenderer;
                addedRenderer = Utils.AddComponent<SkinnedMeshRenderer>(duplicate, source);


            }


            if(addedRenderer)
            {
                hairRenderer.material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);
                hairRenderer.sharedMaterial.renderQueue++;
                addedRenderer.material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);

                if (AcquireComponent<LODGroup>())
                {
                    var lods = AcquireComponent<LODGroup>().GetLODs();

                    for (int i = 0; i < lods.Length; i++)
                    {
                        // GetLODs returns copies, so the renderer list is rebuilt with the copy
                        // appended and the whole array is written back through SetLODs.
                        List<Renderer> lodRenderers = new List<Renderer>(lods[i].renderers);

                        if (lodRenderers.Contains(hairRenderer))
                        {
                            lodRenderers.Add(addedRenderer);
                            lods[i].renderers = lodRenderers.ToArray();
                        }
                    }
                    AcquireComponent<LODGroup>().SetLODs(lods);
                }
            }


            Destroy(this);
        }
    }
}
