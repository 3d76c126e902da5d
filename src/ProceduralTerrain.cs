/*
 * Raises random square patches of a terrain's heightmap from a fixed seed. GenerateTerrain works
 * on a copy of the terrain data, swaps it into the terrain and its collider, and restores the
 * global random seed afterwards. ClearGeneration destroys the copy and puts the earlier data back.
 * It runs before each generation and on destroy.
 */
using UnityEngine;

public class ProceduralTerrain : MonoBehaviour 
{
    private Terrain terrain;
    private TerrainData terrainData;
    private TerrainData oldTerrainData;

    public int randomSeed = 12415;
    public float minimumHeightIncrement = 0.1f;
    public int chunkSize = 64;
    public bool generateOnStart = true;
    
	void Start () 
    {
        terrain = GetComponent<Terrain>();
        oldTerrainData = terrain.terrainData;
        if(generateOnStart)
        {
            GenerateTerrain();
        }
	}
    
    public void GenerateTerrain()
    {
        ClearGeneration();
        int oldSeed = Random.seed;
        oldTerrainData = terrain.terrainData;
        terrainData = Instantiate(terrain.terrainData) as TerrainData;
        terrain.terrainData = terrainData;
        // A fixed seed makes each run with the same settings produce the same heights. The
        // previous seed is put back at the end so other random users are unaffected.
        Random.seed = randomSeed;
        
        // The patch count runs from half to just under the full resolution. For 513, Range(256,
        // 513) gives 256 to 512 patches.
        int totalTime = Random.Range(terrainData.heightmapResolution/2, terrainData.heightmapResolution);
        for (int i = 0; i < totalTime; i++)
        {
            // The exclusive maximum keeps each patch inside the heightmap. For 513 and chunk 64, x
            // stays within 0 to 448, so x + 64 ≤ 512.
            int x = Random.Range(0, terrainData.heightmapResolution - chunkSize);
            int z = Random.Range(0, terrainData.heightmapResolution - chunkSize);
            float[,] chunk = terrainData.GetHeights(x, z, chunkSize, chunkSize);
            for (int k = 0; k < chunkSize; k++)
            {
                for (int j = 0; j < chunkSize; j++)
                {
                    // Heights are fractions of the terrain's height, so 0.1 adds a tenth per
                    // patch, and overlapping patches stack.
                    chunk[k, j] += minimumHeightIncrement;
                }
            }
            terrainData.SetHeightsDelayLOD(x, z, chunk);
        }
        
        terrain.ApplyDelayedHeightmapModification();
        GetComponent<TerrainCollider>().terrainData = terrain.terrainData;
        
        Random.seed = oldSeed;
    }
    
    public void ClearGeneration()
    {
        if(terrainData)
            Destroy(terrainData);
        if(oldTerrainData)
            terrain.terrainData = oldTerrainData;
    }
    
	void Update () 
    {
	}
    
    void OnDestroy()
    {
        ClearGeneration();
    }
}
