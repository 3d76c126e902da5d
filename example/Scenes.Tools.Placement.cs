using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AnimationTools;
using AnimationTools.AnimationContraints;
using GarlaTo.AppxOcclusionCulling;
using GarlaTo.Tools.BlendShapeMaker;
using GarlaTo.WindPhysics;
using JointHacking;
using PlacerTool.ArrayTool;
using PlacerTool.CurvePlacer;
using UnityEngine;
using UnityStandardAssets.Water;
using Utilities.AnimatorOptimizer;

namespace Example
{
	public static partial class Scenes
	{
		static partial void BuildPlacementTools()
		{
			PlacementTools.Build();
		}

		/// <summary>CaptureTool on its own: it writes one PNG a frame into PersistentData/Capture, then quits the player.</summary>
		[Scene("capture")]
		static void Capture()
		{
			PlacementTools.MakeCamera();
			GameObject go = PlacementTools.Make("Capture Tool", Vector3.zero);
			CaptureTool capture = go.AddComponent<CaptureTool>();
			capture.folder = Path.Combine(Application.persistentDataPath, "Capture");
			capture.startFrame = Time.frameCount + 1;
			capture.stopFrame = capture.startFrame + 11;
			capture.targetRes = new Vector2(Screen.width, Screen.height);
			go.SetActive(true);
		}

		/// <summary>
		/// The placement, mesh, animation and effect tools (issue 12), each on objects as a designer sets them up.
		/// Prefabs are kept under an inactive root, as assets outside the scene: their copies come out active.
		/// Where a tool is driven from the editor, the host makes the editor's call (OnValidate, a context menu
		/// item, an inspector button, an edit-mode Update).
		/// </summary>
		internal static class PlacementTools
		{
			internal const int OccluderLayer = 8;

			internal static void Build()
			{
				MakeCamera();
				Transform assets = new GameObject("Placement Prefabs").transform;
				assets.gameObject.SetActive(false);
				Placers(assets);
				MeshTools();
				Animation();
				Effects(assets);
			}

			internal static GameObject Make(string name, Vector3 position, Transform parent = null)
			{
				GameObject go = new GameObject(name);
				go.SetActive(false);
				go.transform.SetParent(parent, false);
				go.transform.localPosition = position;
				return go;
			}

			static GameObject Primitive(PrimitiveType type, string name, Vector3 position, Transform parent = null)
			{
				GameObject go = GameObject.CreatePrimitive(type);
				go.name = name;
				go.transform.SetParent(parent, false);
				go.transform.localPosition = position;
				return go;
			}

			/// <summary>What the editor does: calls the named method (OnValidate, a [ContextMenu] item, an inspector button).</summary>
			internal static void EditorCall(Component target, string method)
			{
				for (Type t = target.GetType(); t != null; t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m != null)
					{
						m.Invoke(target, null);
						return;
					}
				}
			}

			/// <summary>Runs the calls as the editor does outside play mode.</summary>
			static void InEditMode(Action calls)
			{
				bool playing = Application.isPlaying, editor = Application.isEditor;
				Application.isPlaying = false;
				Application.isEditor = true;
				try
				{
					calls();
				}
				finally
				{
					Application.isPlaying = playing;
					Application.isEditor = editor;
				}
			}

			internal static void MakeCamera()
			{
				GameObject cam = new GameObject("Main Camera");
				cam.tag = "MainCamera";
				cam.AddComponent<Camera>();
				cam.transform.position = new Vector3(0f, 2f, -10f);
			}

			/// <summary>A flat grid of n x n quads, one unit each, uv 0..1 across (the shape of Unity's built-in Plane).</summary>
			static Mesh Grid(int n, string name)
			{
				var vertices = new List<Vector3>();
				var uv = new List<Vector2>();
				var triangles = new List<int>();
				for (int z = 0; z <= n; z++)
					for (int x = 0; x <= n; x++)
					{
						vertices.Add(new Vector3(x - n / 2f, 0f, z - n / 2f));
						uv.Add(new Vector2((float)x / n, (float)z / n));
						if (x < n && z < n)
						{
							int i = z * (n + 1) + x;
							triangles.AddRange(new[] { i, i + n + 1, i + 1, i + 1, i + n + 1, i + n + 2 });
						}
					}
				return new Mesh { name = name, vertices = vertices.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
			}

			static void Placers(Transform assets)
			{
				GameObject crate = Primitive(PrimitiveType.Cube, "Crate", Vector3.zero, assets);
				crate.transform.localScale = new Vector3(2f, 1f, 1f);

				// Array tool: the inspector's values, then OnValidate (measures the prefab) and the Place button, in play mode.
				GameObject array = Make("Crate Array", new Vector3(-30f, 0f, 0f));
				ArrayTool tool = array.AddComponent<ArrayTool>();
				tool._prefab = crate;
				tool.row = 3;
				tool.column = 2;
				tool.spacing = new Vector3(0.5f, 0f, 1f);
				tool.destroyOnAwake = false;
				array.SetActive(true);
				EditorCall(tool, "OnValidate");
				tool.Place();

				GameObject tile = Primitive(PrimitiveType.Plane, "Water Tile", Vector3.zero, assets);
				tile.AddComponent<WaterTile>();
				GameObject water = Make("Water Array", new Vector3(-60f, 0f, 0f));
				water.AddComponent<BoxCollider>();
				ArrayToolWater4Advanced waterTool = water.AddComponent<ArrayToolWater4Advanced>();
				waterTool._prefab = tile;
				waterTool.row = 2;
				waterTool.column = 2;
				waterTool.destroyOnAwake = false;
				waterTool.recalculateColliderBound = true;
				water.SetActive(true);
				EditorCall(waterTool, "OnValidate");
				waterTool.Place();

				// Curve placer: posts end to end along an L-shaped line; a new group seed re-runs the placement.
				GameObject post = Primitive(PrimitiveType.Cube, "Fence Post", Vector3.zero, assets);
				post.transform.localScale = new Vector3(2f, 1f, 0.2f);
				GameObject curve = Make("Fence Curve", new Vector3(-30f, 0f, 20f));
				CurvePlacer placer = curve.AddComponent<CurvePlacer>();
				placer.points = new List<Vector3> { Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 6f) };
				placer.prefabs.Add(new CurvePlacer.PrefabSettings { prefab = post, forward = CurvePlacer.Axis.X, upward = CurvePlacer.Axis.Y });
				placer.spacing = 0.5f;
				curve.SetActive(true);
				placer.GroupSeed = 7;

				// Crowd controller: spawns walkers of its prefab list.
				GameObject walker = Primitive(PrimitiveType.Capsule, "Walker", Vector3.zero, assets);
				GameObject crowdGo = Make("Crowd", new Vector3(-40f, 0f, 40f));
				CrowdControl.CrowdController crowd = crowdGo.AddComponent<CrowdControl.CrowdController>();
				crowd.prefabs.Add(walker);
				crowdGo.SetActive(true);
				for (int i = 0; i < 3; i++) crowd.Spawn(walker, new Vector3(-40f + 2f * i, 0f, 40f), Quaternion.identity);
			}

			static void MeshTools()
			{
				// Texture combiner: three objects with their own materials; on Start one atlas and remapped UVs.
				GameObject combiner = Make("Texture Combiner", new Vector3(30f, 0f, 0f));
				combiner.AddComponent<TextureCombiner>().atlasSize = TextureCombiner.AtlasSize.x1024;
				int[,] sizes = { { 64, 64 }, { 128, 64 }, { 32, 32 } };
				for (int i = 0; i < 3; i++)
				{
					GameObject part = Make("Combined Part " + i, new Vector3(2f * i, 0f, 0f), combiner.transform);
					part.AddComponent<MeshFilter>().sharedMesh = Grid(1, "Quad");
					Material mat = new Material(Shader.Find("Standard")) { name = "Part Material " + i };
					mat.mainTexture = new Texture2D(sizes[i, 0], sizes[i, 1]) { name = "Albedo " + i };
					mat.SetTexture("_BumpMap", new Texture2D(sizes[i, 0], sizes[i, 1]) { name = "Normal " + i });
					part.AddComponent<MeshRenderer>().sharedMaterial = mat;
					part.AddComponent<CombineTextureObject>();
					part.SetActive(true);
				}
				combiner.SetActive(true);

				// Mesh builder: builds the mesh up from nothing, 600 triangles a second, while the camera sees it.
				GameObject built = Make("Mesh Builder", new Vector3(0f, 0f, 10f));
				built.AddComponent<MeshFilter>().sharedMesh = Grid(10, "Plane");
				built.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
				built.AddComponent<MeshBuilder>().startBuildRate = 600;
				built.SetActive(true);

				// Copy mesh renderer: copies the source's mesh and materials in the editor, outside play mode.
				GameObject source = Primitive(PrimitiveType.Cube, "Copy Source", new Vector3(5f, 0f, 12f));
				GameObject copy = Make("Mesh Copy", new Vector3(5f, 0f, 10f));
				CopyMeshRenderer copier = copy.AddComponent<CopyMeshRenderer>();
				copier.source = source;
				copy.SetActive(true);
				InEditMode(() => { EditorCall(copier, "Update"); EditorCall(copier, "Update"); });

				// Copy skinned bone: takes the other renderer's bones and root bone, then removes itself.
				GameObject skeleton = Make("Skeleton", new Vector3(8f, 0f, 10f));
				var bones = new List<Transform>();
				Transform parent = skeleton.transform;
				foreach (string bone in new[] { "Hips", "Spine", "Head" })
				{
					parent = Make(bone, Vector3.up * 0.5f, parent).transform;
					parent.gameObject.SetActive(true);
					bones.Add(parent);
				}
				SkinnedMeshRenderer body = skeleton.AddComponent<SkinnedMeshRenderer>();
				body.bones = bones.ToArray();
				body.rootBone = bones[0];
				skeleton.SetActive(true);
				GameObject clothes = Make("Clothes", new Vector3(8f, 0f, 10f));
				clothes.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = "Clothes" };
				clothes.AddComponent<CopySkinnedBone>().otherRender = body;
				clothes.SetActive(true);

				// Dummy hair fix: a two-sided duplicate of the hair renderer, joined to the hair's LOD levels.
				GameObject hair = Make("Hair", new Vector3(-5f, 1f, 10f));
				SkinnedMeshRenderer strands = hair.AddComponent<SkinnedMeshRenderer>();
				strands.sharedMesh = new Mesh { name = "Hair" };
				strands.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Hair" };
				hair.AddComponent<LODGroup>().SetLODs(new[] { new LOD(0.5f, new Renderer[] { strands }), new LOD(0.1f, new Renderer[0]) });
				hair.AddComponent<DummyHairRenderingFix>();
				hair.SetActive(true);

				// Animator optimizer: flattens the rig, keeping the exposed bones and lifting the excluded prop out first.
				GameObject rig = Make("Optimized Rig", new Vector3(-8f, 0f, 10f));
				rig.AddComponent<Animator>();
				Transform hips = Make("Hips", Vector3.up, rig.transform).transform;
				Transform spine = Make("Spine", Vector3.up * 0.5f, hips).transform;
				Transform hand = Make("Hand", new Vector3(0.5f, 0.5f, 0f), spine).transform;
				Transform hat = Make("Hat", Vector3.up * 0.8f, spine).transform;
				GameObject mesh = Make("Body", Vector3.zero, hips);
				mesh.AddComponent<SkinnedMeshRenderer>();
				mesh.AddComponent<AnimOptimizerSkinnedMesh>();
				foreach (Transform t in new[] { hips, spine, hand, hat, mesh.transform }) t.gameObject.SetActive(true);
				AnimatorOptimizerUtil optimizer = rig.AddComponent<AnimatorOptimizerUtil>();
				optimizer.exposedTransform = new[] { hand };
				optimizer.excludedTransform = new[] { hat };
				rig.SetActive(true);

				// Blend shape output: the editor data for the blend shape maker (nothing runs).
				GameObject blend = Make("Blend Shape Output", new Vector3(-10f, 0f, 12f));
				BlendShapeOutput output = blend.AddComponent<BlendShapeOutput>();
				output.baseMesh = new Mesh { name = "Face" };
				output.listFrame.Add(new BlendShapeOutput.BlendShapeFrame("Smile") { mesh = new Mesh { name = "Face Smile" } });
				blend.SetActive(true);

				// Batch renderer demo: an enemy core fires at an enemy; its death bursts into 512 bullets.
				GameObject game = Make("Example Game", Vector3.zero);
				ExampleGame demo = game.AddComponent<ExampleGame>();
				demo.m_cube_renderer = game.AddComponent<Ist.BatchRenderer>();
				demo.m_sphere_renderer = Make("Sphere Renderer", Vector3.zero, game.transform).AddComponent<Ist.BatchRenderer>();
				demo.m_sphere_renderer.gameObject.SetActive(true);
				demo.m_bullets = game.AddComponent<ExampleBulletManager>();
				game.AddComponent<BulletTest>();
				game.SetActive(true);
				GameObject enemy = Make("Example Enemy", new Vector3(0f, 10f, 30f));
				enemy.AddComponent<Rigidbody>().useGravity = false;
				enemy.AddComponent<BatchRendererInstance>();
				enemy.AddComponent<ExampleEnemy>().m_accel = Vector3.up * 0.1f;
				enemy.SetActive(true);
				GameObject core = Make("Example Enemy Core", new Vector3(0f, 10f, 40f));
				core.transform.rotation = Quaternion.LookRotation(Vector3.back);
				core.AddComponent<BatchRendererInstance>();
				core.AddComponent<ExampleEnemyCore>();
				core.SetActive(true);
			}

			static void Animation()
			{
				// Master control: a timeline slider over the master animator and the ones it drives.
				GameObject timeline = Make("Timeline", new Vector3(15f, 0f, 10f));
				MasterControl master = timeline.AddComponent<MasterControl>();
				master.masterAnimator = timeline.AddComponent<Animator>();
				GameObject actor = Make("Timeline Actor", Vector3.right, timeline.transform);
				master.animators = new[] { actor.AddComponent<Animator>() };
				actor.SetActive(true);
				timeline.SetActive(true);

				// Copy transform: the follower takes the leader's position, rotation and scale.
				GameObject leader = Make("Leader", new Vector3(12f, 3f, 20f));
				leader.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
				leader.transform.localScale = Vector3.one * 2f;
				leader.SetActive(true);
				GameObject follower = Make("Follower", new Vector3(12f, 0f, 15f));
				CopyTransform copy = follower.AddComponent<CopyTransform>();
				copy.target = leader.transform;
				copy.copyPosition = copy.copyRotation = copy.copyScale = true;
				follower.SetActive(true);
			}

			static void Effects(Transform assets)
			{
				Transform cam = UnityEngine.Camera.main.transform;

				// LOD groups: two variants by distance (10, 30) from the camera; the tree stands 25 away.
				GameObject tree = Primitive(PrimitiveType.Cube, "LOD Tree", new Vector3(-15f, 0f, 10f));
				tree.SetActive(false);
				LODGroups lods = tree.AddComponent<LODGroups>();
				lods.mainTransform = cam;
				lods.LODdistances = new List<float> { 10f, 30f };
				lods.listGraphicObjects.Add(Primitive(PrimitiveType.Cube, "Tree LOD1", Vector3.zero, assets).transform);
				lods.listGraphicObjects.Add(Primitive(PrimitiveType.Cube, "Tree LOD2", Vector3.zero, assets).transform);
				tree.SetActive(true);

				// LOD lights: a lamp within 30 of the camera stays lit, one beyond is switched off.
				foreach (var lamp in new[] { ("Near Lamp", new Vector3(3f, 3f, 5f)), ("Far Lamp", new Vector3(0f, 3f, 60f)) })
				{
					GameObject go = Make(lamp.Item1, lamp.Item2);
					Make("Bulb", Vector3.zero, go.transform).AddComponent<Light>().gameObject.SetActive(true);
					LODLight l = go.AddComponent<LODLight>();
					l.player = cam;
					l.maxCullDistance = 30f;
					go.SetActive(true);
				}

				// Cloth: culled by distance from the camera; a directional wind zone pushes it.
				GameObject zone = Make("Wind Zone", new Vector3(0f, 5f, 0f));
				zone.transform.rotation = Quaternion.LookRotation(Vector3.right);
				zone.AddComponent<WindZone>().windMain = 2f;
				zone.AddComponent<WindSender>().modifier = 0.5f;
				zone.SetActive(true);
				foreach (var flag in new[] { ("Flag", new Vector3(2f, 2f, 15f)), ("Far Flag", new Vector3(0f, 2f, 80f)) })
				{
					GameObject go = Make(flag.Item1, flag.Item2);
					go.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = "Flag", bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)) };
					ClothCulling culling = go.AddComponent<ClothCulling>();
					culling.useMainCamera = false;
					culling.cameraTransform = cam.GetComponent<Camera>();
					go.AddComponent<ClothWindReceiver>();
					go.SetActive(true);
				}

				// Approximate occlusion: "Bake Chunk" splits the bounds of the occluder layer's colliders into chunks.
				foreach (var box in new[] { (new Vector3(20f, 5f, 40f), 10f), (new Vector3(-10f, 0f, 10f), 4f) })
				{
					GameObject go = Primitive(PrimitiveType.Cube, "Occluder", box.Item1);
					go.transform.localScale = Vector3.one * box.Item2;
					go.layer = OccluderLayer;
				}
				GameObject occlusion = Make("Approximate Occlusion", Vector3.zero);
				AppoximateOcclusion appx = occlusion.AddComponent<AppoximateOcclusion>();
				appx.cullingLayer = 1 << OccluderLayer;
				occlusion.SetActive(true);
				EditorCall(appx, "EncapsulateRenderer");

				// Simple wind: sways the bush's material.
				Primitive(PrimitiveType.Sphere, "Bush", new Vector3(-3f, 0f, 20f)).AddComponent<SimpleWind>();

				// Joint hacks: parts in view follow physics held near their rest pose; parts out of view are held still.
				new GameObject("Joint Hack Manager").AddComponent<JointHackManager>();
				foreach (var antenna in new[] { ("Antenna", new Vector3(-3f, 2f, 5f)), ("Rear Antenna", new Vector3(0f, 2f, -20f)) })
				{
					GameObject go = Make(antenna.Item1, antenna.Item2);
					GameObject tip = Make(antenna.Item1 + " Tip", Vector3.up, go.transform);
					tip.AddComponent<JointHack>();
					tip.SetActive(true);
					go.SetActive(true);
				}
				GameObject tail = Make("Ponytail", new Vector3(3f, 2f, 5f));
				GameObject tailTip = Make("Ponytail Tip", Vector3.down * 0.5f, tail.transform);
				tailTip.AddComponent<Joint>().connectedAnchor = Vector3.down * 0.5f;
				tailTip.AddComponent<HairJointHack>().thresholdDistance = 0.2f;
				tailTip.SetActive(true);
				tail.SetActive(true);

				// Water wave: the wake follows the swimmer across the water, emitting less while the swimmer stays put.
				GameObject swimmer = Primitive(PrimitiveType.Cube, "Swimmer", new Vector3(10f, 0f, 30f));
				GameObject wake = Make("Wake", new Vector3(0f, 0.5f, 0f));
				wake.AddComponent<WaterWave>().root = swimmer.transform;
				wake.SetActive(true);

				// Fireworks light: sits above its base with a random whole intensity.
				GameObject rocket = Make("Fireworks Base", new Vector3(-10f, 0f, 40f));
				rocket.SetActive(true);
				GameObject flash = Make("Fireworks Light", Vector3.zero);
				flash.AddComponent<Light>();
				FireworksLightBehaviour fireworks = flash.AddComponent<FireworksLightBehaviour>();
				fireworks.fireworksBase = rocket.transform;
				fireworks.upwardDistance = 8f;
				fireworks.minIntensity = 1f;
				fireworks.maxIntensity = 4f;
				fireworks.isEnable = true;
				flash.SetActive(true);

				// Particle parameters exposer: hands its fields to the particle system every frame.
				GameObject fountain = Make("Fountain", new Vector3(6f, 0f, 20f));
				ParticleParametersExposer exposer = fountain.AddComponent<ParticleParametersExposer>();
				exposer.startSpeed = 3f;
				exposer.playbackSpeed = 0.5f;
				fountain.SetActive(true);

				GameObject video = Make("Video Decoder", Vector3.zero);
				VideoDecoder decoder = video.AddComponent<VideoDecoder>();
				decoder.filename = "Intro.zip";
				decoder.tempFolder = "Temp";
				video.SetActive(true);

				// Instruction: the Play / Exit menu while the cursor shows; Play locks the cursor, Escape brings the menu back.
				GameObject instruction = Make("Instruction", Vector3.zero);
				instruction.AddComponent<Instruction>().centerScreenHorizontal = true;
				instruction.SetActive(true);

				// Testing fire angle: aims a balloon at the target every second (the game settings hold the sound volume it reads).
				GameObject settings = Make("Game Settings", Vector3.zero, assets);
				GameSettings gameSettings = settings.AddComponent<GameSettings>();
				gameSettings.audioSettings = new GameSettings.AudioSettings();
				gameSettings.gameplaySettings.enableCloth = true;
				settings.SetActive(true);
				GameObject apply = Make("Apply Game Settings", Vector3.zero);
				apply.AddComponent<ApplyGameSettings>().gameSettings = gameSettings;
				apply.SetActive(true);
				GameObject balloon = Primitive(PrimitiveType.Sphere, "Balloon", Vector3.zero, assets);
				balloon.AddComponent<Rigidbody>();
				WaterBalloon wb = balloon.AddComponent<WaterBalloon>();
				wb.initialVelocity = 20f;
				GameObject target = Make("Fire Target", new Vector3(20f, 0f, 30f));
				target.SetActive(true);
				GameObject shooter = Make("Fire Angle Test", new Vector3(20f, 1f, 0f));
				GameObject barrels = Make("Barrels", new Vector3(0f, 0.5f, 1f), shooter.transform);
				barrels.SetActive(true);
				TestingFireAngle test = shooter.AddComponent<TestingFireAngle>();
				test.wb = wb;
				test.target = target.transform;
				test.barrels = barrels.transform;
				shooter.SetActive(true);

				// EVRILIX: the road and terrain markers switch themselves off; the rigid body marker removes the Rigidbody.
				GameObject roads = Make("Road System", new Vector3(40f, 0f, 20f));
				roads.AddComponent<EVRILIXRoadSystem>();
				Make("Road", Vector3.zero, roads.transform).AddComponent<EVRILIXRoad>().gameObject.SetActive(true);
				roads.SetActive(true);
				Make("Terrain Patch", new Vector3(40f, 0f, 30f)).AddComponent<EVRILIXTerrain>().gameObject.SetActive(true);
				GameObject prop = Make("Prop Body", new Vector3(40f, 0f, 40f));
				prop.AddComponent<Rigidbody>();
				prop.AddComponent<EVRILIXRigidBody>();
				prop.SetActive(true);

				// Unity reference helper: each helper keeps a GUID of its own, a copied one takes a new one.
				GameObject reference = Make("Graph Reference", new Vector3(40f, 0f, 50f));
				reference.AddComponent<Pathfinding.UnityReferenceHelper>();
				reference.SetActive(true);
				UnityEngine.Object.Instantiate(reference).name = "Graph Reference Copy";
			}
		}
	}
}
