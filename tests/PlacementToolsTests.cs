/*
 * Tests of the scene tools loaded into the host's "tools" or "capture" scene: placers, pooling,
 * the texture combiner, mesh and rig tools, the bullet demo, transform copying, culling and the
 * capture tool. Load resets the world on one folder per process, fills the named scene and steps a
 * given number of frames, so the asserts read whatever state the tools reached in those frames. Go
 * finds objects by name, and Near compares vectors within a thousandth and prints both values when
 * it fails. Some tests then change a tool's fields and step more frames, or call private Unity
 * callbacks by reflection as the editor would.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GarlaTo.AppxOcclusionCulling;
using PlacerTool.CurvePlacer;
using UnityEngine;
using Xunit;

// The placement, mesh, animation and effect tools of the host's "tools" (and "capture") scene.
public class PlacementToolsTests
{
	/// <summary>
	/// The name comes from the process id, so every test in one process shares this folder; the
	/// capture test clears its own subfolder for that reason.
	/// </summary>
	static readonly string Dir = Path.Combine(Path.GetTempPath(), "placement-tests-" + Environment.ProcessId);

	/// <summary>
	/// The frame count sets how long the tools that work per frame can run before the asserts.
	/// </summary>
	static void Load(string scene = "tools", int frames = 1)
	{
		Fresh.Run(Dir);
		Example.Scenes.Fill(scene);
		Engine.Frames(frames);
	}

	static GameObject Go(string name) { return GameObject.Find(name); }
	/// <summary>
	/// The bound is on the distance, so small float error in any component passes; Vector2
	/// arguments reach it through Unity's implicit conversion to Vector3.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual); }

	[Fact]
	public void PlacersLayOutCopiesOfTheirPrefabs()
	{
		Load();
		Transform grid = Go("Array Container").transform;
		Assert.Equal(6, grid.childCount); // 3 rows x 2 columns, each step the crate's size (2, 1, 1) plus spacing (0.5, 0, 1)
		// The last copy sits two steps of 2.5 along x and one step of 2 along z, which is (5, 0,
		// 2).
		Near(new Vector3(5f, 0f, 2f), grid.GetChild(5).localPosition);

		GameObject water = Go("Water Array");
		// Every tile must refer to the one PlanarReflection on the array object itself.
		Assert.All(water.GetComponentsInChildren<UnityStandardAssets.Water.WaterTile>(), t => Assert.Same(water.GetComponent<UnityStandardAssets.Water.PlanarReflection>(), t.reflection));
		Near(new Vector3(20f, 0f, 20f), water.GetComponent<BoxCollider>().size);
		Near(new Vector3(5f, 0f, 5f), water.GetComponent<BoxCollider>().center);

		var posts = Go("Fence Curve").GetComponent<CurvePlacer>().instantiatedObjects; // 2 long + 0.5 apart along 10 then 6
		Assert.Equal(7, posts.Count);
		// The first post sits half a step (1.25) in from the curve's start at x -30, which gives
		// -28.75.
		Near(new Vector3(-28.75f, 0f, 20f), posts[0].transform.position);
		// Posts 0 to 3 fill the first 10 units exactly (4 x 2.5), so post 4 is half a step past
		// the corner at (-20, 0, 20), with its right axis turned along the second leg.
		Near(new Vector3(-20f, 0f, 21.25f), posts[4].transform.position);
		Near(Vector3.forward, posts[4].transform.right);

		// The walkers are compared by sorted x, so the order they were created in does not matter;
		// they stand 2 apart from -40.
		var walkers = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Walker(Clone)").Select(t => t.position.x).OrderBy(x => x);
		Assert.Equal(new[] { -40f, -38f, -36f }, walkers);
	}

	[Fact]
	public void CurvePlacerCarriesACornersRemainderAndStopsOnAStepOfZero()
	{
		Load();
		var placer = Go("Fence Curve").GetComponent<CurvePlacer>();
		placer.spacing = 1f; // steps of 3: the fourth post turns the corner at 10, the fifth starts 2 past it
		// No frame is stepped before the assert, so setting GroupSeed must re-place the posts by
		// itself.
		placer.GroupSeed = 8;
		Near(new Vector3(-20f, 0f, 23.5f), placer.instantiatedObjects[4].transform.position);
		// An empty bound with zero spacing makes each step zero, and the placer must stop at one
		// post on the curve's start rather than repeat.
		placer.prefabs[0].prefabBound = new Bounds(); // a prefab never measured, no spacing
		placer.spacing = 0f;
		placer.GroupSeed = 9;
		Near(new Vector3(-30f, 0f, 20f), Assert.Single(placer.instantiatedObjects).transform.position);
	}

	[Fact]
	public void PlacersLayOutCopiesInEditMode()
	{
		Load();
		var tool = Go("Crate Array").GetComponent<PlacerTool.ArrayTool.ArrayTool>();
		var placer = Go("Fence Curve").GetComponent<CurvePlacer>();
		// The flags switch to edit mode only around these calls and are put back in finally, so a
		// failing call cannot leave later tests running as the editor.
		Application.isPlaying = false;
		Application.isEditor = true;
		try
		{
			tool.row = 2; // the inspector's change: OnValidate, then the edit-mode Update places
			typeof(PlacerTool.ArrayTool.ArrayTool).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, null);
			typeof(PlacerTool.ArrayTool.ArrayTool).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, null);
			placer.GroupSeed = 8;
		}
		finally
		{
			Application.isPlaying = true;
			Application.isEditor = false;
		}
		// Two rows instead of three leaves 4 copies, and the curve placer keeps its 7 posts in
		// edit mode as well.
		Assert.Equal(4, Go("Array Container").transform.childCount);
		Assert.Equal(7, placer.instantiatedObjects.Count);
	}

	[Fact]
	public void GenericPoolingHandsBackWhatWasPushed()
	{
		// No scene is loaded here; Engine.Reset only gives an empty world for the pool.
		Engine.Reset();
		var prefab = new GameObject("Spark");
		GameObject a = GarlaTo.Pooling.GenericPooling.NewInstance(prefab);
		// While the first copy is still out, a second request makes a new object; once the copy is
		// pushed back, the next request returns that same object.
		Assert.NotSame(a, GarlaTo.Pooling.GenericPooling.NewInstance(prefab));
		Assert.True(GarlaTo.Pooling.GenericPooling.PushInstance(a));
		Assert.Same(a, GarlaTo.Pooling.GenericPooling.NewInstance(prefab));
		Assert.False(GarlaTo.Pooling.GenericPooling.PushInstance(prefab)); // not made by the pool
	}

	[Fact]
	public void TextureCombinerPacksOneAtlasAndRemapsEachMeshIntoItsSlot()
	{
		Load();
		Renderer part = Go("Combined Part 1").GetComponent<Renderer>();
		Assert.Same(Go("Combined Part 0").GetComponent<Renderer>().sharedMaterial, part.sharedMaterial);
		float size = part.sharedMaterial.mainTexture.width; // 256 alone; the static material table keeps earlier scenes' slots
		Vector2[] uv = Go("Combined Part 1").GetComponent<MeshFilter>().sharedMesh.uv;
		Near(new Vector2(128f, 64f) / size, uv[3] - uv[0]); // the 0..1 quad now spans the 128 x 64 albedo's slot
	}

	static GameObject Combinee(string name, Material mat, int corners)
	{
		// corners takes the first 3 or 4 corners of the unit square, and the single triangle 0, 1,
		// 2 fits either count.
		var uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) }.Take(corners).ToArray();
		GameObject go = new GameObject(name);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[corners], uv = uv, triangles = new[] { 0, 1, 2 } };
		go.AddComponent<MeshRenderer>().sharedMaterial = mat;
		// CombineTextureObject is what marks the object for a TextureCombiner to gather.
		go.AddComponent<CombineTextureObject>();
		return go;
	}

	[Fact]
	public void TextureCombinerGivesEachMaterialAndMeshItsSlotAndKeepsTheSources()
	{
		Fresh.Run(Dir);
		// Each material gets its albedo plus a 64 x 64 normal map, so the combiner has two
		// textures to place for every material.
		Material Mat(Texture2D albedo) { var m = new Material(Shader.Find("Standard")) { mainTexture = albedo }; m.SetTexture("_BumpMap", new Texture2D(64, 64)); return m; }
		var shared = new Texture2D(64, 64);
		Material first = Mat(shared), gone = Mat(new Texture2D(32, 32));
		// Quad and Triangle share one material, while Twin has another material with the same
		// albedo; Kept's material loses its second user, Gone, before the combiner runs.
		GameObject quad = Combinee("Quad", first, 4), triangle = Combinee("Triangle", first, 3), twin = Combinee("Twin", Mat(shared), 4);
		GameObject kept = Combinee("Kept", gone, 4);
		UnityEngine.Object.DestroyImmediate(Combinee("Gone", gone, 4)); // one user of a shared material leaves
		new GameObject("Combiner").AddComponent<TextureCombiner>();
		// One frame after the combiner is added is enough for it to gather the objects and swap in
		// the atlas.
		Engine.Frame();
		Material atlas = quad.GetComponent<Renderer>().sharedMaterial;
		Assert.All(new[] { triangle, twin, kept }, go => Assert.Same(atlas, go.GetComponent<Renderer>().sharedMaterial));
		Vector2[] slot = quad.GetComponent<MeshFilter>().sharedMesh.uv, own = triangle.GetComponent<MeshFilter>().sharedMesh.uv;
		Assert.Equal(new[] { slot[0], slot[1], slot[2] }, own); // the triangle keeps its own three corners in the quad's slot
		Assert.NotEqual(slot[0], twin.GetComponent<MeshFilter>().sharedMesh.uv[0]); // same albedo, a slot of its own

		GameObject later = Combinee("Later", Mat(new Texture2D(16, 16)), 4);
		Mesh source = later.GetComponent<MeshFilter>().sharedMesh;
		new GameObject("Second Combiner").AddComponent<TextureCombiner>();
		Engine.Frame();
		// The second combiner leaves the mesh the Later object started with unchanged, so its
		// corner 3 is still (1, 1), and the first pass's uv stays as it was.
		Assert.Equal(new Vector2(1, 1), source.uv[3]);
		Assert.Equal(slot, quad.GetComponent<MeshFilter>().sharedMesh.uv);
	}

	[Fact]
	public void MeshToolsBuildCopyAndRearrangeMeshesAndRigs()
	{
		Load(frames: 10);
		// At 10 triangles a frame, ten frames give 100 triangles, which is 300 indices.
		Assert.Equal(300, Go("Mesh Builder").GetComponent<MeshFilter>().sharedMesh.triangles.Length); // 10 triangles a frame

		// The copy shares the same mesh and material objects rather than equal copies.
		Assert.Same(Go("Copy Source").GetComponent<MeshFilter>().sharedMesh, Go("Mesh Copy").GetComponent<MeshFilter>().sharedMesh);
		Assert.Same(Go("Copy Source").GetComponent<Renderer>().sharedMaterial, Go("Mesh Copy").GetComponent<Renderer>().sharedMaterial);

		GameObject clothes = Go("Clothes");
		// The clothes take the skeleton's bone array, and the CopySkinnedBone component is gone
		// once that is done.
		Assert.Equal(Go("Skeleton").GetComponent<SkinnedMeshRenderer>().bones, clothes.GetComponent<SkinnedMeshRenderer>().bones);
		Assert.Null(clothes.GetComponent<CopySkinnedBone>());

		GameObject hair = Go("Hair");
		Renderer twoSided = hair.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
		Assert.Equal(2f, hair.GetComponent<Renderer>().material.GetFloat("_Cull")); // back faces culled
		Assert.Equal(0f, twoSided.material.GetFloat("_Cull"));
		// The two-sided child is also listed among the first LOD's renderers.
		Assert.Contains(twoSided, hair.GetComponent<LODGroup>().GetLODs()[0].renderers);

		Transform rig = Go("Optimized Rig").transform;
		Assert.Equal(new[] { "Hand", "Body", "Hat" }, rig.Cast<Transform>().Select(t => t.name));
		Assert.Equal(4, rig.GetComponentsInChildren<Transform>(true).Length); // Hips and Spine are gone
	}

	[Fact]
	public void BulletDemoCountsItsBulletsAndTheEnemyBurstsWhenItsLifeRunsOut()
	{
		Load(frames: 30);
		var bullets = Go("Example Game").GetComponent<ExampleBulletManager>();
		int before = bullets.m_num_active_entities;
		// 24 bullets a frame for 30 frames gives 720, and the GUI shows the same count.
		Assert.Equal(30 * 24, before);
		Assert.Contains(GUIRecorder.Drawn, d => d.Text == "bullets: " + before);
		var enemy = Go("Example Enemy").GetComponent<ExampleEnemy>();
		// Damage equal to its whole life bursts the enemy; on the next frame the burst's 512
		// bullets join the usual 24, and the enemy object is destroyed.
		enemy.AddDamage(enemy.m_life);
		Engine.Frame();
		Assert.Equal(before + 512 + 24, bullets.m_num_active_entities);
		Assert.Null(Go("Example Enemy"));
	}

	[Fact]
	public void CaptureToolWritesOnePngAFrameThenQuits()
	{
		string folder = Path.Combine(Dir, "Capture");
		// Captures left in the shared folder by an earlier run are removed so that only this run's
		// files are counted.
		if (Directory.Exists(folder)) Directory.Delete(folder, true);
		Load("capture", 12); // frames start .. start + 11
		Assert.True(Application.quitRequested);
		Assert.Equal(12, Directory.GetFiles(folder, "Capture *.png").Length);
	}

	[Fact]
	public void CopyTransformTakesTheLeadersPose()
	{
		Load();
		Transform leader = Go("Leader").transform, follower = Go("Follower").transform;
		Near(leader.position, follower.position);
		Assert.Equal(leader.rotation, follower.rotation);
		Assert.Equal(leader.localScale, follower.localScale);
	}

	[Fact]
	public void CopyTransformWithSmoothingCatchesUpWithAStillLeader()
	{
		Load();
		Transform leader = Go("Leader").transform, follower = Go("Follower").transform;
		// With a smoothFactor of 10 the follower eases toward the leader instead of snapping; 300
		// frames are allowed for it to close a 5-unit move and a 135-degree turn.
		follower.GetComponent<AnimationTools.AnimationContraints.CopyTransform>().smoothFactor = 10f;
		leader.position += Vector3.forward * 5f;
		leader.rotation = Quaternion.Euler(0f, 135f, 0f);
		Engine.Frames(300); // the leader moved once, then stays
		Near(leader.position, follower.position);
		Assert.True(Quaternion.Angle(leader.rotation, follower.rotation) < 0.01f);
	}

	[Fact]
	public void CullingSwitchesByDistanceAndViewFromTheCamera()
	{
		Load(frames: 30);
		Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, Go("LOD Tree").GetComponent<Renderer>().shadowCastingMode); // 25 away: first variant
		Assert.True(Go("Tree LOD1(Clone)").activeInHierarchy);
		Assert.Null(Go("Tree LOD2(Clone)"));

		// Near objects keep their light and cloth running, and the far ones have them switched
		// off.
		Assert.True(Go("Near Lamp").GetComponentInChildren<Light>().enabled);
		Assert.False(Go("Far Lamp").GetComponentInChildren<Light>().enabled);
		Assert.True(Go("Flag").GetComponent<Cloth>().enabled);
		Assert.False(Go("Far Flag").GetComponent<Cloth>().enabled);
		Near(Vector3.right, Go("Flag").GetComponent<Cloth>().randomAcceleration); // wind 2 x modifier 0.5 along the zone

		var occlusion = Go("Approximate Occlusion").GetComponent<AppoximateOcclusion>();
		Near(new Vector3(3f, 1f, 4f), occlusion.ChunkCountXYZ); // bounds 37 x 12 x 45 in chunks of 13
		Near(new Vector3(2f, 0f, 3f), occlusion.WorldPosToChunkIndex(new Vector3(20f, 5f, 40f)));
		Assert.True(occlusion.WorldPosVisibilityCheck(Vector3.zero, new Vector3(20f, 5f, 40f))); // no baked data: visible

		// Tips in view stay simulated, the tip behind the camera turns kinematic, and the ponytail
		// tip hangs within 0.2 of a point 0.5 below its parent.
		Assert.False(Go("Antenna Tip").GetComponent<Rigidbody>().isKinematic);
		Assert.True(Go("Rear Antenna Tip").GetComponent<Rigidbody>().isKinematic); // behind the camera
		Assert.True(Vector3.Distance(Go("Ponytail Tip").transform.localPosition, Vector3.down * 0.5f) <= 0.2001f);
	}

	[Fact]
	public void AJointHackInViewHasItsDragClearedAndWithoutAMainCameraIsHeldStill()
	{
		Load(frames: 2);
		Rigidbody tip = Go("Antenna Tip").GetComponent<Rigidbody>();
		Assert.False(tip.isKinematic);
		tip.velocity = new Vector3(5f, 0f, 0f);
		Engine.Frames(1);
		// One frame after a sideways push, the tip in view has its x velocity back at 0.
		Assert.Equal(0f, tip.velocity.x);

		// Without the MainCamera tag, Camera.main finds nothing; stderr is captured and restored
		// in finally to check that nothing mentioning JointHack was logged while the tip is held
		// kinematic.
		Camera.main.tag = "Untagged";
		TextWriter stderr = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		try { Engine.Frames(2); }
		finally { Console.SetError(stderr); }
		Assert.DoesNotContain("JointHack", log.ToString());
		Assert.True(tip.isKinematic);
	}

	[Fact]
	public void EffectsFollowTheirSources()
	{
		Load();
		Transform wake = Go("Wake").transform, swimmer = Go("Swimmer").transform;
		Near(new Vector3(10f, 0.5f, 30f), wake.position);
		Assert.Equal(1f, wake.GetComponent<ParticleSystem>().emissionRate); // a tenth while the swimmer stays put
		swimmer.position += Vector3.right * 6f;
		Engine.Frame();
		// After a 6-unit move in one frame, the rate rises from 1 to 10 and the wake follows the
		// swimmer to x 16.
		Assert.Equal(10f, wake.GetComponent<ParticleSystem>().emissionRate);
		Near(new Vector3(16f, 0.5f, 30f), wake.position);

		Near(new Vector3(-10f, 8f, 40f), Go("Fireworks Light").transform.position);
		Assert.Contains(Go("Fireworks Light").GetComponent<Light>().intensity, new[] { 1f, 2f, 3f });
		Assert.Equal(3f, Go("Fountain").GetComponent<ParticleSystem>().startSpeed);

		// The road and terrain components end up disabled, the prop gets no Rigidbody, and the
		// copied reference gets a GUID different from its source.
		Assert.False(Go("Road").GetComponent<EVRILIXRoad>().enabled);
		Assert.False(Go("Terrain Patch").GetComponent<EVRILIXTerrain>().enabled);
		Assert.Null(Go("Prop Body").GetComponent<Rigidbody>());
		string a = Go("Graph Reference").GetComponent<Pathfinding.UnityReferenceHelper>().GetGUID();
		Assert.NotEqual(a, Go("Graph Reference Copy").GetComponent<Pathfinding.UnityReferenceHelper>().GetGUID());
	}

	[Fact]
	public void TestingFireAngleLobsABalloonAtTheTargetEachSecond()
	{
		Load(frames: 62);
		Transform shooter = Go("Fire Angle Test").transform, aim = Go("Sphere").transform;
		Assert.True(aim.position.y > 5f); // at 20 m/s the target 29 m away takes a lob
		// The aim sphere sits at the target's x and z, and the shooter faces it; only one balloon
		// exists after 62 frames.
		Near(new Vector3(20f, aim.position.y, 30f), aim.position);
		Near((aim.position - shooter.position).normalized, shooter.forward);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<WaterBalloon>());
	}

	[Fact]
	public void InstructionPlayLocksTheCursorAndExitOpensTheBuildsFirstScene()
	{
		Fresh.Run(Dir);
		Example.Program.Start("tools");
		Engine.Frames(1);
		// Play is an IMGUI button, so its click is queued on GUIRecorder before the frames in
		// which it is drawn.
		GUIRecorder.QueueClick("Play");
		Engine.Frames(2);
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		// The cursor is freed by hand after the check, so the Exit click runs with a free cursor.
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		Example.Program.Execute("click Exit");
		Assert.Equal("lobby", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void KeyBoardStringKeepsTheAxesAndButtons()
	{
		var keys = KeyBoard.InputFromString(new KeyBoard { keyVertical = 0.456f, keyHorizontal = -1f, keyUse = true, weaponMode = 2 }.ToString());
		// The round trip through the string keeps two decimals, so 0.456 comes back as 0.46, while
		// the button and weapon mode come back unchanged.
		Assert.Equal(0.46f, keys.keyVertical);
		Assert.Equal(-1f, keys.keyHorizontal);
		Assert.True(keys.keyUse);
		Assert.Equal(2, keys.weaponMode);
	}
}
