/*
 * Each mesh object registers itself in static state in Awake: a list of all live instances, and a
 * map from each distinct shared material to the first mesh seen with it. A separate caller reads
 * AllSharedMaterials and packs their textures into one atlas in that key order. It then passes the
 * atlas material, with one rect per material, to AssignMaterialAndUV. That method rescales each
 * mesh's UVs into its material's rect, switches every matching object to the atlas material and
 * static-batches the objects of each material together. OnDestroy removes the instance and, once
 * no one else uses its material, that material's entry.
 */
using GarlaTo;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class CombineTextureObject : BSObjectBehaviour
{

    private static Dictionary<Material, Mesh> dictSharedMaterial = new Dictionary<Material,Mesh>();
    private static List<CombineTextureObject> listCombinees = new List<CombineTextureObject>();
    private static bool firstQuery = true;

    public static Material[] AllSharedMaterials
    {
        get
        {
            int iCount = dictSharedMaterial.Keys.Count;
            Material[] result = new Material[iCount];
            dictSharedMaterial.Keys.CopyTo(result, 0);
            return result;
        }
    }

    /// <summary>
    /// uvs[i] is applied to the i-th key of the same Keys copy that AllSharedMaterials returns, so
    /// the material set must not change between packing and this call.
    /// </summary>
    public static void AssignMaterialAndUV(Material mat, Rect[] uvs)
    {
        int iCount = dictSharedMaterial.Keys.Count;
        Debug.Log("Combining " + iCount + " materials...");
        Material[] keyList = new Material[iCount];

        dictSharedMaterial.Keys.CopyTo(keyList, 0);
        for (int i = 0; i < iCount; i++)
        {
            Material currentMaterial = keyList[i];
            Mesh uvExloiatedMesh;

            // On the first call, and on the first after a new material registered, the mesh is
            // copied so the imported asset is not altered; other calls remap the existing copy again.
            if(firstQuery)
            {
                uvExloiatedMesh = Mesh.Instantiate<Mesh>(dictSharedMaterial[currentMaterial]);
            }
            else
            {
                 uvExloiatedMesh = dictSharedMaterial[currentMaterial];
            }

            Vector2[] uv = uvExloiatedMesh.uv;
            Vector2[] newUV = new Vector2[uv.Length];

            for (int j = 0; j < uv.Length; j++)
            {
                // Example: uv (0.5, 0.5) placed into a rect with x 0.25, y 0, width 0.25 and
                // height 0.5 becomes (0.375, 0.25).
                newUV[j] = new Vector2(uv[j].x *uvs[i].width + uvs[i].x, uv[j].y * uvs[i].height + uvs[i].y);
            }

            uvExloiatedMesh.uv = newUV;

            // Matching uses each object's current sharedMaterial, so objects already switched to
            // the atlas material by an earlier call no longer match the original material.
            List<CombineTextureObject> listApplicant = listCombinees.FindAll(item => (item.MeshRendererComponent.sharedMaterial).Equals(currentMaterial));
            List<GameObject> sharedGameObject = new List<GameObject>();
            
            Debug.Log("Found " + listApplicant.Count + " shared mesh object...");

            foreach (var item in listApplicant)
            {
                if (item.MeshFilterComponent.sharedMesh != dictSharedMaterial[currentMaterial])
                {
                    // Another mesh under the same material takes its own copy, remapped into the same slot.
                    Mesh ownMesh = Mesh.Instantiate<Mesh>(item.MeshFilterComponent.sharedMesh);
                    Vector2[] ownUV = ownMesh.uv;
                    for (int j = 0; j < ownUV.Length; j++)
                    {
                        ownUV[j] = new Vector2(ownUV[j].x * uvs[i].width + uvs[i].x, ownUV[j].y * uvs[i].height + uvs[i].y);
                    }
                    ownMesh.uv = ownUV;
                    item.MeshFilterComponent.sharedMesh = ownMesh;
                }
                else
                {
                    item.MeshFilterComponent.sharedMesh = uvExloiatedMesh;
                }
                item.MeshRendererComponent.sharedMaterial = mat;
                sharedGameObject.Add(item.gameObject);
            }

            // Stores the remapped copy, so later comparisons are made against the mesh the objects
            // now hold.
            dictSharedMaterial[currentMaterial] = uvExloiatedMesh;
            if(sharedGameObject.Count > 0)
            {
                // All objects of one material are combined, with the first of them as the static
                // batching root.
                StaticBatchingUtility.Combine(sharedGameObject.ToArray(), sharedGameObject[0]);
            }

        }
        Resources.UnloadUnusedAssets();
        firstQuery = false;
    }

    void Awake()
    {
        // When the renderer material or the mesh is missing, only this component is removed, not
        // the GameObject, and nothing is registered.
        if (!this.MeshRendererComponent ||
            !this.MeshFilterComponent ||
            this.MeshRendererComponent.sharedMaterials.Length == 0 ||
            this.MeshFilterComponent.sharedMesh == null)
        {
            Destroy(this);
            return;
        }

        if(!listCombinees.Contains(this))
        {
            listCombinees.Add(this);
        }

        if(!dictSharedMaterial.ContainsKey(this.MeshRendererComponent.sharedMaterial))
        {
            dictSharedMaterial.Add(this.MeshRendererComponent.sharedMaterial, this.MeshFilterComponent.sharedMesh);
            firstQuery = true;
        }
    }

    void OnDestroy()
    {
        listCombinees.Remove(this);
        if(this.MeshRendererComponent && !listCombinees.Exists(item => item.MeshRendererComponent.sharedMaterial == this.MeshRendererComponent.sharedMaterial))
        {
            // Removes the shared material entry once no other object uses that material.
            dictSharedMaterial.Remove(this.MeshRendererComponent.sharedMaterial);
        }
    }
}
