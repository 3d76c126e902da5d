/*
 * Forwards a rectangle to Utils.DrawOnTerrain to paint the chosen splat layer. It falls back to
 * this object's Terrain component when none is assigned.
 */
using UnityEngine;

public class TerrainDrawer : MonoBehaviour {
    
    public Terrain terrain;
    [Tooltip("Index of the splat map on the terrain")]
    public int splatIndex = 0;

    void Awake()
    {
        if(!terrain)
            terrain = GetComponent<Terrain>();
    }

    public void DrawOnTerrain (Rect area) {
        // The rectangle's x and y become world x and z, and its width and height are truncated to
        // whole numbers.
        Vector3 position = new Vector3(area.position.x, 0, area.position.y);
        int mapWidth = (int)area.width;
        int mapHeight = (int)area.height;
        if (terrain)
        {
            Utils.DrawOnTerrain (terrain, position, splatIndex, new Vector2(mapWidth, mapHeight));
        }
    }
}
