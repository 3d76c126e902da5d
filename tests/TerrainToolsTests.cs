/*
 * Tests of the terrain tools in the host's tools scene: procedural terrain, grass billboards,
 * splat drawing, detail rules, Gaussian blur and the chunked map of MapData and ChunkManager.
 * Tools resets the engine, fills the scene and steps one frame so the tools' start-up has run,
 * unless told not to; tests that must act before start-up pass false and step frames themselves.
 * Gradient writes a 129 x 129 heightmap whose samples all differ, plus one tree, so heights copied
 * into a chunk can be traced back to their source row and column.
 */
using System.Linq;
using System.Threading;
using OWTool;
using PTRule;
using UnityEngine;
using Xunit;

// The terrain and open-world tools of the host's "tools" scene, called as the player or the editor calls them.
public class TerrainToolsTests
{
	static Terrain Tools(bool start = true)
	{
		Engine.Reset();
		Example.Scenes.Fill("tools");
		if (start) Engine.Frame();
		return GameObject.Find("Terrain").GetComponent<Terrain>();
	}

	static float[,] Gradient(TerrainData d)
	{
		var h = new float[129, 129];
		// Each sample is (row * 129 + column) / 20000, so h[1, 2] is (129 + 2) / 20000, or
		// 0.00655.
		for (int r = 0; r < 129; r++) for (int c = 0; c < 129; c++) h[r, c] = (r * 129 + c) / 20000f;
		d.SetHeights(0, 0, h);
		d.treeInstances = new[] { new TreeInstance { position = new Vector3(0.6f, 0.1f, 0.3f) } };
		return h;
	}

	[Fact]
	public void ProceduralTerrainRaisesARepeatableCopyAndRestoresTheAsset()
	{
		// The frame is held back so the asset can be captured before start-up swaps in a generated
		// copy; the asset stays flat, generating again gives the same heights, and ClearGeneration
		// puts the asset back.
		var t = Tools(false);
		var asset = t.terrainData;
		Engine.Frame();
		var first = t.terrainData.GetHeights(0, 0, 129, 129);
		Assert.NotSame(asset, t.terrainData);
		Assert.Same(t.terrainData, t.GetComponent<TerrainCollider>().terrainData);
		Assert.True(first.Cast<float>().Max() > 0.1f && asset.GetHeights(0, 0, 129, 129).Cast<float>().Max() == 0f);
		Assert.False(t.drawTreesAndFoliage); // TreeTerrainRenderer draws the trees itself
		var tool = t.GetComponent<ProceduralTerrain>();
		tool.GenerateTerrain();
		Assert.Equal(first, t.terrainData.GetHeights(0, 0, 129, 129));
		tool.ClearGeneration();
		Assert.Same(asset, t.terrainData);
	}

	[Fact]
	public void BillboardDetailsTurnsThinGrassIntoParticlesOnTheGround()
	{
		var t = Tools(false);
		var grass = new int[64, 64];
		grass[10, 40] = 1;
		grass[20, 5] = 3;
		t.terrainData.SetDetailLayer(0, 0, 0, grass);
		Engine.Frame();
		var p = Assert.Single(Object.FindObjectOfType<EllipsoidParticleEmitter>().particles);
		// Row 10, column 40 of the 64 x 64 detail map lies at x 40 x 15.625 = 625 and z 10 x
		// 15.625 = 156.25, with its height taken from heightmap sample (80, 20), two samples per
		// detail cell; the density-3 cell gives no particle.
		Assert.Equal(new Vector3(625, t.terrainData.GetHeight(80, 20), 156.25f), p.position);
		Assert.Equal(0f, t.detailObjectDistance);
	}

	[Fact]
	public void TerrainDrawerPaintsItsSplatOverTheRectangle()
	{
		var t = Tools();
		t.GetComponent<TerrainDrawer>().DrawOnTerrain(new Rect(100, 200, 50, 50));
		// The rectangle spans x 100 to 150 and z 200 to 250, so the two points inside read splat 1
		// and the points past its x or z edge keep 0.
		int At(float x, float z) => Utils.GetHighestSplashMap(t.terrainData, Utils.WorldPosToTerrain(t, new Vector3(x, 0, z)));
		Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { At(100, 200), At(130, 230), At(160, 230), At(130, 180) });
	}

	[Fact]
	public void DetailsPlacementScattersOnSteepGroundOfItsSplatAndStops()
	{
		var t = Tools();
		var d = t.terrainData;
		// Splat 1 covers x 0 to 500 of the 1000-wide terrain, which is detail columns up to 32;
		// placements must stay there even though steep cells exist past column 33.
		t.GetComponent<TerrainDrawer>().DrawOnTerrain(new Rect(0, 0, 500, 1000));
		var rule = ScriptableObject.CreateInstance<PTDetailsPlacement>();
		rule.OnInspectorUpdate(t);
		rule.randomSeed = 7;
		rule.detailPrototypes[0].randomThreshold = 1;
		rule.detailPrototypes[0].splashMapIndex = 1;
		rule.Generate();
		// The placement runs in steps, so OnUpdate is pumped until currentProgress is null.
		do rule.OnUpdate(); while (rule.currentProgress != null);
		var layer = d.GetDetailLayer(0, 0, 64, 64, 0);
		var placed = Enumerable.Range(0, 64 * 64).Where(i => layer[i / 64, i % 64] > 0).ToList();
		Assert.NotEmpty(placed);
		Assert.All(placed, i => Assert.True(i % 64 <= 32 && d.GetSteepness((i % 64 + 1) / 64f, (i / 64 + 1) / 64f) >= 1));
		Assert.Contains(Enumerable.Range(0, 64 * 64), i => i % 64 > 33 && d.GetSteepness((i % 64 + 1) / 64f, (i / 64 + 1) / 64f) >= 1);
		// The second run on splat 0 is stopped after 10 updates, and the layer must still match
		// the first result after 100 more.
		rule.detailPrototypes[0].splashMapIndex = 0;
		rule.Generate();
		for (int i = 0; i < 10; i++) rule.OnUpdate();
		rule.StopGenerating();
		for (int i = 0; i < 100; i++) rule.OnUpdate();
		Assert.Equal(layer, d.GetDetailLayer(0, 0, 64, 64, 0));
	}

	[Fact]
	public void DetailGeneratorBasicFillsEverySteepCell()
	{
		var t = Tools();
		var rule = ScriptableObject.CreateInstance<PTDetailGeneratorBasic>();
		rule.OnInspectorUpdate(t);
		rule.randomSeed = 3;
		rule.Generate();
		// Generate finishes without pumping: every cell with steepness 1 or more gets 16, and
		// every other cell 0.
		var layer = t.terrainData.GetDetailLayer(0, 0, 64, 64, 0);
		for (int y = 0; y < 64; y++)
			for (int x = 0; x < 64; x++)
				Assert.Equal(t.terrainData.GetSteepness((x + 1) / 64f, (y + 1) / 64f) >= 1 ? 16 : 0, layer[y, x]);
	}

	[Fact]
	public void DetailRulesFollowTheTerrainsPrototypeOrder()
	{
		var t = Tools();
		var d = t.terrainData;
		var grass = d.detailPrototypes[0];
		var other = new DetailPrototype { prototypeTexture = new Texture2D(0, 0), renderMode = DetailRenderMode.GrassBillboard };
		d.detailPrototypes = new[] { grass, other };
		var basic = ScriptableObject.CreateInstance<PTDetailGeneratorBasic>();
		var placement = ScriptableObject.CreateInstance<PTDetailsPlacement>();
		basic.OnInspectorUpdate(t);
		placement.OnInspectorUpdate(t);
		basic.detailPrototypes[0].randomThreshold = 2; // grass never, the other on every steep cell
		placement.detailPrototypes[0].randomThreshold = -1;
		placement.detailPrototypes[1].randomThreshold = 1;
		basic.randomSeed = placement.randomSeed = 3;
		// The rules were set up while grass was prototype 0; after the order is swapped,
		// OnInspectorUpdate must carry each setting with its prototype, so the other prototype,
		// now layer 0, is placed and grass is not.
		d.detailPrototypes = new[] { other, grass };
		int Placed(int layer) => d.GetDetailLayer(0, 0, 64, 64, layer).Cast<int>().Count(n => n > 0);
		basic.OnInspectorUpdate(t);
		basic.Generate();
		Assert.True(Placed(0) > 0 && Placed(1) == 0);
		// Layer 0 is cleared between the two rules, so the second check sees only what placement
		// wrote.
		d.SetDetailLayer(0, 0, 0, new int[64, 64]);
		placement.OnInspectorUpdate(t);
		placement.Generate();
		do placement.OnUpdate(); while (placement.currentProgress != null);
		Assert.True(Placed(0) > 0 && Placed(1) == 0);
	}

	[Fact]
	public void GaussianBlurSpreadsASpikeOnItsWorkerThread()
	{
		var t = Tools(false);
		var d = t.terrainData;
		d.SetHeights(64, 64, new float[,] { { 1 } });
		var rule = ScriptableObject.CreateInstance<PTHeightMapGassianBlur>();
		rule.OnInspectorUpdate(t);
		rule.Generate();
		// While the blur runs, the terrain is hidden from the hierarchy.
		Assert.Equal(HideFlags.HideInHierarchy, t.hideFlags);
		// The loop polls every 10 ms, up to 1000 times, while the centre still reads 600, the
		// spike's full height on this terrain.
		for (int i = 0; i < 1000 && d.GetHeight(64, 64) == 600f; i++)
		{
			Thread.Sleep(10);
			rule.OnUpdate();
		}
		var h = d.GetHeights(0, 0, 129, 129);
		// The spike is spread out: the centre falls below 0.01, samples three away rise above 0,
		// and the total stays 1 to three decimals.
		Assert.True(h[64, 64] < 0.01f && h[64, 67] > 0 && h[67, 64] > 0);
		Assert.Equal(1f, h.Cast<float>().Sum(), 3);
		Assert.Equal(HideFlags.None, t.hideFlags);
	}

	[Fact]
	public void GaussianBlurRefusesARadiusOfZero()
	{
		var t = Tools(false);
		var d = t.terrainData;
		d.SetHeights(64, 64, new float[,] { { 1 } });
		var rule = ScriptableObject.CreateInstance<PTHeightMapGassianBlur>();
		rule.OnInspectorUpdate(t);
		rule.radius = 0;
		rule.Generate();
		for (int i = 0; i < 50; i++)
		{
			Thread.Sleep(10);
			rule.OnUpdate();
		}
		// With radius 0, the spike is still 1 after 50 polls and the terrain is not left hidden.
		Assert.Equal(1f, d.GetHeights(64, 64, 1, 1)[0, 0]);
		Assert.Equal(HideFlags.None, t.hideFlags);
	}

	[Fact]
	public void MapDataCutsHeightsDetailsTreesAndPrefabsIntoChunks()
	{
		Tools();
		var map = ChunkManager.Instance.mapData;
		var h = Gradient(map.baseMapData);
		var grass = new int[64, 64];
		grass[20, 37] = 5;
		map.baseMapData.SetDetailLayer(0, 0, 0, grass);
		// At 250 a chunk on the 1000-wide map, there are 4 chunks a row; chunk (2, 1) starts at
		// heightmap column 64 and row 32, and at detail column 32 and row 16.
		map.BakeMap(250);
		var rock = new GameObject("Rock");
		rock.transform.position = new Vector3(620, 0, 310);
		map.GetChunkData(new Vector2(2, 1)).prefabs.Add(rock);
		var c = new TerrainData();
		map.InitializeMap(c);
		var spawned = map.LoadChunk(c, new Vector2(2, 1), new Vector3(0, 0, 100));
		Assert.Equal((4, 33, 16, new Vector3(250, 600, 250)), (map.ChunkPerRow, c.heightmapResolution, c.detailResolution, c.size));
		Assert.Equal(h[32 + 5, 64 + 7], c.GetHeights(0, 0, 33, 33)[5, 7]);
		Assert.Equal(5, c.GetDetailLayer(0, 0, 16, 16, 0)[4, 5]);
		// The tree at normalised (0.6, 0.3) becomes (0.6 x 4 - 2, 0.3 x 4 - 1) = (0.4, 0.2) inside
		// chunk (2, 1).
		Assert.True((Assert.Single(c.treeInstances).position - new Vector3(0.4f, 0.1f, 0.2f)).magnitude < 1e-4f);
		// The rock is placed by the load offset: z 310 + 100 = 410.
		Assert.Equal(new Vector3(620, 0, 410), Assert.Single(spawned).transform.position);
		Assert.Same(GameObject.Find("Map Cutting Info").GetComponent<MapCuttingInfo>(), MapCuttingInfo.Instance);
		// A second MapCuttingInfo is destroyed, so the instance stays the one found in the scene.
		Assert.True(new GameObject().AddComponent<MapCuttingInfo>() == null);
	}

	[Fact]
	public void MapDataRebakesItsGridAndKnowsEachChunksPlace()
	{
		Tools();
		var map = ChunkManager.Instance.mapData;
		map.BakeMap(250);
		map.BakeMap(500);
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) }, map.GetAllChunkData().Select(c => c.chunkPosition));
		// After rebaking at 500, (600, 400) falls in chunk (1, 0), while x 1100 is past the
		// 1000-wide map and gives (-1, -1).
		Assert.Equal((new Vector2(1, 0), new Vector2(-1, -1)), (map.GetChunkIndexFromOriginPos(new Vector3(600, 0, 400)), map.GetChunkIndexFromOriginPos(new Vector3(1100, 0, 400))));
		Assert.Equal(new Vector2(2, 1), ScriptableObject.CreateInstance<MapData>().GetChunkData(new Vector2(2, 1)).chunkPosition);
	}

	[Fact]
	public void ChunkManagerKeepsTheThreeByThreeBlockInsideTheMap()
	{
		Tools();
		var m = ChunkManager.Instance;
		var h = Gradient(m.mapData.baseMapData);
		m.mapData.BakeMap(250);
		m.InitializeMap();
		m.LoadChunk(3, 0);
		// Asking for corner chunk (3, 0) centres the block on (2, 1), so the 3 x 3 block stays
		// inside the 4 x 4 grid; up-left is (1, 2) and down-right is (3, 0).
		Assert.Equal((new Vector2(2, 1), new Vector2(1, 2), new Vector2(3, 0)), (m.ChunkIndex, m.upLeftTerrain.ChunkIndex, m.downRightTerrain.ChunkIndex));
		Assert.Equal(new Vector3(-250, 0, 250), m.upLeftTerrain.transform.position);
		// Up-left chunk (1, 2) starts at heightmap row 64 and column 32.
		Assert.Equal(h[64 + 3, 32 + 2], m.upLeftData.GetHeights(0, 0, 33, 33)[3, 2]);
		// The Gradient tree is in chunk (2, 1), the centre here and the right-hand chunk once the
		// centre moves to (1, 1).
		Assert.Equal(1, m.centerData.treeInstanceCount);
		m.LoadChunk(1, 1);
		Assert.Equal((0, 1), (m.centerData.treeInstanceCount, m.rightData.treeInstanceCount));
		// Centred on (1, 1), the down-left chunk is (0, 0), whose first sample is h[0, 0].
		Assert.Equal(h[0, 0], m.downLeftData.GetHeights(0, 0, 1, 1)[0, 0]);
	}
}
