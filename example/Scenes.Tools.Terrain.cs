using UnityEngine;
using OWTool;

namespace Example
{
	public static partial class Scenes
	{
		static readonly string[] ChunkSlots = { "UpLeft", "Up", "UpRight", "Left", "Center", "Right", "DownLeft", "Down", "DownRight" };

		/// <summary>
		/// A terrain with the terrain tools on it (ProceduralTerrain raises it on Start, TerrainDrawer, TreeTerrainRenderer,
		/// BillboardDetails), and the open-world tool: a MapData over a base terrain, a ChunkManager with its nine
		/// chunk terrains, and the map cutting info. Art is blank placeholders.
		/// </summary>
		static partial void BuildTerrainTools()
		{
			var tree = new GameObject("Tree");
			tree.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			tree.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Nature/Tree Soft Occlusion Bark")) };
			tree.SetActive(false);

			var terrainGo = new GameObject("Terrain");
			var terrain = terrainGo.AddComponent<Terrain>();
			terrain.terrainData = NewTerrainData("Terrain Data", 1000, tree);
			terrainGo.AddComponent<TerrainCollider>().terrainData = terrain.terrainData;
			terrainGo.AddComponent<ProceduralTerrain>();
			terrainGo.AddComponent<TerrainDrawer>().splatIndex = 1;
			terrainGo.AddComponent<TreeTerrainRenderer>();

			new GameObject("Grass Billboards").AddComponent<BillboardDetails>().currentTerrain = terrain;

			var mapData = ScriptableObject.CreateInstance<MapData>();
			mapData.name = "Map Data";
			mapData.baseMapData = NewTerrainData("World Data", 1000, tree);

			var manager = new GameObject("Chunk Manager").AddComponent<ChunkManager>();
			manager.mapData = mapData;
			var slots = new ChunkInstance[ChunkSlots.Length];
			for (int i = 0; i < slots.Length; i++)
			{
				var chunk = new GameObject("Chunk " + ChunkSlots[i]);
				chunk.AddComponent<Terrain>().terrainData = new TerrainData { name = "Chunk Data " + ChunkSlots[i] };
				chunk.AddComponent<TerrainCollider>().terrainData = chunk.GetComponent<Terrain>().terrainData;
				slots[i] = chunk.AddComponent<ChunkInstance>();
			}
			manager.upLeftTerrain = slots[0]; manager.upTerrain = slots[1]; manager.upRightTerrain = slots[2];
			manager.leftTerrain = slots[3]; manager.centerTerrain = slots[4]; manager.rightTerrain = slots[5];
			manager.downLeftTerrain = slots[6]; manager.downTerrain = slots[7]; manager.downRightTerrain = slots[8];

			var cutting = new GameObject("Map Cutting Info").AddComponent<MapCuttingInfo>();
			cutting.pivot = cutting.transform;
		}

		/// <summary>A blank terrain asset: flat, two splat layers, one billboard grass and one tree prototype.</summary>
		static TerrainData NewTerrainData(string name, float width, GameObject tree)
		{
			var data = new TerrainData { name = name };
			data.heightmapResolution = 129;
			data.size = new Vector3(width, 600, width);
			data.alphamapResolution = 64;
			data.splatPrototypes = new[] { new SplatPrototype { texture = new Texture2D(0, 0) }, new SplatPrototype { texture = new Texture2D(0, 0) } };
			data.SetDetailResolution(64, 8);
			data.detailPrototypes = new[] { new DetailPrototype { prototypeTexture = new Texture2D(0, 0), renderMode = DetailRenderMode.GrassBillboard } };
			data.treePrototypes = new[] { new TreePrototype { prefab = tree } };
			return data;
		}
	}
}
