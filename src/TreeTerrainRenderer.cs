/*
 * Draws a terrain's trees itself with Graphics.DrawMesh, in edit mode and play mode, instead of
 * the terrain's own tree rendering. InitData caches each tree prototype's mesh, materials and
 * layer by prototype index. LateUpdate turns off the terrain's trees-and-foliage drawing and
 * issues one draw per material per tree instance every frame. The "Update terrain" context menu
 * rebuilds the cache in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TreeTerrainRenderer : MonoBehaviour 
{
    public struct TreeData
    {
        public Mesh mesh;
        public Material[] materials;
        public int prototypeIndex;
        public LayerMask layer;
    }
    
    public Terrain thisTerrain;
    
    TreeData[] treeData;
    
	void Start () 
    {
        InitData();
	}
    
    [ContextMenu("Update terrain")]
    void InitData () 
    {
        thisTerrain = GetComponent<Terrain>();
        if(thisTerrain)
        {
            treeData = new TreeData[thisTerrain.terrainData.treePrototypes.Length];
            for(int i = 0; i < treeData.Length; i++)
            {
                TreePrototype treePrototypeCache = thisTerrain.terrainData.treePrototypes[i];
                // Each prototype's prefab needs a MeshFilter and a MeshRenderer on its root
                // object.
                treeData[i].mesh = treePrototypeCache.prefab.GetComponent<MeshFilter>().sharedMesh;
                treeData[i].materials = treePrototypeCache.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                treeData[i].prototypeIndex = i;
                treeData[i].layer = treePrototypeCache.prefab.layer;
            }
        }
    }
    
    void LateUpdate()
    {
        // Re-initialization here happens only in play mode when no terrain is set.
        if(!thisTerrain && Application.isPlaying)
        {
            InitData();
        }
        
        if(thisTerrain)
        {
            // disable tree drawing in terrain because it doens't draw the actual mesh for that
            thisTerrain.drawTreesAndFoliage = false;
            // Each frame, every tree instance is drawn, and treeData must have an entry for each
            // prototype index in use.
            for (int i = 0; i < thisTerrain.terrainData.treeInstanceCount; i++)
            {
                TreeInstance tree = thisTerrain.terrainData.treeInstances[i];
                for (int j = 0; j < treeData[tree.prototypeIndex].materials.Length; j++)
                {
                    // Tree positions are 0 to 1 within the terrain, so scaling by size and adding
                    // the terrain's position gives world space. For example, (0.5, 0, 0.5) on a
                    // 1000 by 600 by 1000 terrain at the origin draws at (500, 0, 500). Material j
                    // is drawn as submesh j with identity rotation.
                    Graphics.DrawMesh
                    (
                        treeData[tree.prototypeIndex].mesh,
                        Vector3.Scale(tree.position, thisTerrain.terrainData.size) + thisTerrain.GetPosition(),
                        Quaternion.identity,
                        treeData[tree.prototypeIndex].materials[j],
                        treeData[tree.prototypeIndex].layer,
                        null,
                        j
                    );
                }
            }
        }
    }
}
