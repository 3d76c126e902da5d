/*
 * Builds the level scene and the run-wide template objects its Inspector fields point at. Assets
 * makes an inactive, DontDestroyOnLoad holder on first use, fills it with network prefabs, a
 * balloon weapon, two characters, four rules and the game settings, then lets RuleAssets and
 * CharacterAssets add to the same holder; the result stays cached while the holder lives. Level
 * takes those assets, creates each root object inactive through SceneObject, wires the roots to
 * the templates, and runs LevelCharacters, LevelJoin and LevelHud on the same roots list before it
 * activates any root. Prefab, Child and Sensor build GameObjects, and State and Transition build
 * the animator graph that Character gives each skin.
 */
using System.Collections.Generic;
using GarlaTo.Common;
using GarlaTo.GameRule;
using GarlaTo.GameRule.OfficialRule;
using UnityEditor.Animations;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// The project's assets the level's Inspector fields point at (prefabs, settings, character data).
		/// As in the Unity player they exist once per run, outside every scene: template objects kept
		/// under an inactive holder, so they never play themselves; Instantiate makes live copies.
		/// </summary>
		public sealed class LevelAssets
		{
			/// <summary>
			/// Parent of every template; because it is inactive, nothing placed under it is active
			/// in the hierarchy.
			/// </summary>
			public GameObject holder;
			public BSGameSettings gameSettings;
			public NetPlayerViewer netPlayerViewer;
			public GameRuleRPC gameRuleRPC;
			/// <summary>
			/// Trianga is at index 0; CharacterAssets reads its first weapon there, and the same
			/// array becomes each rule's playerPrefabs and NetStart's _PlayerPrefab.
			/// </summary>
			public GameObject[] characters;
			public GameRuleBase[] rules;
			public GUISkin guiSkin;
		}

		static LevelAssets s_LevelAssets;

		/// <summary>The assets, made on first use (and again after the engine was reset).</summary>
		public static LevelAssets Assets()
		{
			// The holder test uses Unity's overloaded bool, which is false once the object is
			// destroyed, so a destroyed holder makes the whole set rebuild.
			if (s_LevelAssets != null && s_LevelAssets.holder)
				return s_LevelAssets;

			var a = new LevelAssets();
			a.holder = new GameObject("[Assets]");
			// Deactivated before any child is parented, so no template is ever active in the
			// hierarchy.
			a.holder.SetActive(false);
			// Keeps the templates across scene loads, so a reloaded level reuses the same set.
			Object.DontDestroyOnLoad(a.holder);

			// Network prefabs: the player record viewer and the game rule's RPC relay.
			a.netPlayerViewer = Prefab<NetPlayerViewer>(a.holder, "NetPlayerViewer", typeof(NetworkView));
			a.gameRuleRPC = Prefab<GameRuleRPC>(a.holder, "GameRuleRPC", typeof(NetworkView));

			// Water balloon, the weapon throwing it, and the characters carrying that weapon.
			WaterBalloon balloon = Prefab<WaterBalloon>(a.holder, "WaterBalloon", typeof(SphereCollider));
			balloon.wetValue = 100;
			Weapon weapon = Prefab<Weapon>(a.holder, "Water Balloon", typeof(BoxCollider));
			weapon.bullet = balloon.gameObject;
			weapon.fireLocation = Child(weapon.transform, "Fire Location", new Vector3(0, 0, 0.3f));
			weapon.preview = new Texture2D(1, 1);
			weapon.crosshair = new Texture2D(1, 1);

			// Arguments after the weapon are wetMax, speed, jumpForce, strength and accuracy;
			// Trianga, for example, gets 1000, 8, 5, 20 and 10.
			a.characters = new[]
			{
				Character(a.holder, "Trianga", GarlaToTag.Trianga, weapon, 1000, 8, 5, 20, 10),
				Character(a.holder, "Quadra", GarlaToTag.Quadra, weapon, 1500, 6, 4, 35, 5),
			};

			// The official rules, each a prefab GameRuleManager plays a copy of.
			a.rules = new GameRuleBase[]
			{
				Rule<RuleTeamFreeForAll>(a, "Team Free For All"),
				Rule<RuleTeamTactics>(a, "Team Tactics"),
				Rule<RuleTechDemo>(a, "Tech Demo"),
				Rule<RuleSBotGuidance>(a, "SBot Guidance"),
			};
			// Needs a.rules filled, since it gives the respawn effect to the PvP rules in that
			// array.
			RuleAssets(a);

			a.gameSettings = Prefab<BSGameSettings>(a.holder, "GameSettings");
			a.gameSettings.NetPlayerViewerPrototype = a.netPlayerViewer;
			a.gameSettings.allGameRules = a.rules;
			a.gameSettings.audioSettings = new GameSettings.AudioSettings();
			// These names match the built scene "lobby" and the second scene name on Level.
			a.gameSettings.lobbyList.Add("lobby");
			a.gameSettings.graphicalLevelList.Add(new LevelInfo { name = "[Scene]Level" });

			a.guiSkin = ScriptableObject.CreateInstance<GUISkin>();

			// Runs last: it reads characters[0] and a.rules and writes
			// gameSettings.defaultWaypointDriver, so all three must already exist.
			CharacterAssets(a);
			// Cached only after every step has succeeded.
			s_LevelAssets = a;
			return a;
		}

		/// <summary>The level: camera, network start, settings, rules, map, bots' helpers and ground.</summary>
		[Scene("level", "[Scene]Level")]
		static void Level()
		{
			LevelAssets a = Assets();
			var roots = new List<GameObject>();

			GameObject camera = SceneObject(roots, "Main Camera", typeof(Camera), typeof(AudioListener), typeof(CameraOrbit), typeof(CameraObserve), typeof(CameraConfiguration));
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(0, 5, -10);
			// This single preset stays at index 0; LevelHud keeps states[0] and adds its two
			// observing presets after it.
			camera.GetComponent<CameraConfiguration>().states = new[]
			{
				new CameraConfiguration.StateConfig { name = "Playing", offsetX = 0.5f, offsetY = 0.5f, camDistance = 3 },
			};

			GameObject settings = SceneObject(roots, "Game Settings", typeof(ApplyGameSettings));
			settings.GetComponent<ApplyGameSettings>().gameSettings = a.gameSettings;

			GameObject netStart = SceneObject(roots, "NetStart", typeof(NetworkView), typeof(NetStart));
			NetStart ns = netStart.GetComponent<NetStart>();
			ns.playerViewerPrefab = a.netPlayerViewer;
			ns._GUISkin = a.guiSkin;
			ns._ServerIp = "127.0.0.1";
			// _PlayerPrefab is non-public and is set by reflection; if no such field exists,
			// GetField returns null and SetValue throws.
			typeof(NetStart).GetField("_PlayerPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(ns, a.characters);

			GameObject rules = SceneObject(roots, "GameRuleManager", typeof(GameRuleManager));
			rules.GetComponent<GameRuleManager>()._gameRuleRPCPrefab = a.gameRuleRPC;

			GameObject map = SceneObject(roots, "MapSettings", typeof(MapSettings));
			MapSettings mapSettings = map.GetComponent<MapSettings>();
			mapSettings.supportedGameRules = a.rules;
			mapSettings.specialSpawnPos = new GameObject[0];
			// One spawn point per team; for example, team 0 sits at (0, 1, -40), and team 1 is
			// turned 90 degrees to (-40, 1, 0).
			mapSettings.spawnPos = new GameObject[4];
			for (int team = 0; team < mapSettings.spawnPos.Length; team++)
			{
				Transform spawn = Child(map.transform, "Spawn Team " + (team + 1), Quaternion.Euler(0, team * 90, 0) * new Vector3(0, 1, -40));
				// A zero Y scale leaves a flat 4 by 4 area.
				spawn.localScale = new Vector3(4, 0, 4);
				mapSettings.spawnPos[team] = spawn.gameObject;
			}

			SceneObject(roots, "AIManager", typeof(AIManager));

			GameObject waypoints = SceneObject(roots, "Waypoints", typeof(Waypoints));
			// Four points 25 units from the centre at 45, 135, 225 and 315 degrees; i = 0 gives
			// about (17.7, 0, 17.7).
			for (int i = 0; i < 4; i++)
				Child(waypoints.transform, "Waypoint " + i, Quaternion.Euler(0, 45 + i * 90, 0) * new Vector3(0, 0, 25));

			SceneObject(roots, "GUIGlobal", typeof(GUIGlobal));
			SceneObject(roots, "Analytics", typeof(GarlaTo.Analytic.BSAnalyticsSubmitter));

			GameObject ground = SceneObject(roots, "Ground", typeof(BoxCollider));
			BoxCollider floor = ground.GetComponent<BoxCollider>();
			floor.size = new Vector3(200, 1, 200);
			// A 1-unit-thick box centred at -0.5 puts its top face at y = 0.
			floor.center = new Vector3(0, -0.5f, 0);

			// These three find roots by name, such as "MapSettings" and "NetStart", so they must
			// run after those roots exist; List.Find returns null when no root matches.
			LevelCharacters(a, roots);
			LevelJoin(a, roots);
			LevelHud(a, roots);

			// The scene has loaded: everything wakes together.
			foreach (GameObject root in roots)
				root.SetActive(true);
		}

		/// <summary>A scene object, inactive until the whole scene is built.</summary>
		static GameObject SceneObject(List<GameObject> roots, string name, params System.Type[] components)
		{
			var go = new GameObject(name);
			// Stays inactive so that Awake and OnEnable run only at the final activation, after
			// every field is wired.
			go.SetActive(false);
			foreach (System.Type type in components)
				if (!go.GetComponent(type))
					go.AddComponent(type);
			roots.Add(go);
			return go;
		}

		static T Prefab<T>(GameObject holder, string name, params System.Type[] components) where T : Component
		{
			var go = new GameObject(name);
			// False keeps the local transform rather than the world one while it is parented under
			// the holder.
			go.transform.SetParent(holder.transform, false);
			foreach (System.Type type in components)
				go.AddComponent(type);
			// The extra components go on first, so T is added to an object that already has them.
			return go.AddComponent<T>();
		}

		static Transform Child(Transform parent, string name, Vector3 localPosition)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = localPosition;
			return go.transform;
		}

		static ColliderSensor Sensor(Transform group, string name, Vector3 localPosition, Vector3 localScale)
		{
			Transform t = Child(group, name, localPosition);
			t.localScale = localScale;
			// A trigger box scaled to the sensor's size reports overlaps without blocking
			// movement.
			t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			return t.gameObject.AddComponent<ColliderSensor>();
		}

		/// <summary>A state tagged with its name.</summary>
		static AnimatorState State(AnimatorStateMachine layer, string tag)
		{
			AnimatorState state = layer.AddState(tag);
			// The tag repeats the state's name, so code that checks tags can tell the states
			// apart.
			state.tag = tag;
			return state;
		}

		/// <summary>A transition taken when its condition holds (if any), once the state's motion has played where <paramref name="atEnd"/>.</summary>
		static void Transition(AnimatorState from, AnimatorState to, bool atEnd, string parameter = null, AnimatorConditionMode mode = AnimatorConditionMode.If, float threshold = 0)
		{
			AnimatorStateTransition transition = from.AddTransition(to);
			transition.hasExitTime = atEnd;
			// The exit time of 1 only applies when hasExitTime is set; the transition then waits
			// for the state's whole motion to play.
			transition.exitTime = 1;
			if (parameter != null)
				transition.AddCondition(mode, threshold, parameter);
		}

		static T Rule<T>(LevelAssets a, string ruleName) where T : GameRuleBase
		{
			T rule = Prefab<T>(a.holder, ruleName);
			rule.ruleName = ruleName;
			rule.playerPrefabs = a.characters;
			return rule;
		}

		/// <summary>A character prefab: the body, its skin rig (with equipment slots) and its data.</summary>
		static GameObject Character(GameObject holder, string name, GarlaToTag tag, Weapon weapon, float wetMax, float speed, float jumpForce, byte strength, float accuracy)
		{
			// Skin: the rig's animator controller holds the parameters and layers the character drives.
			var controller = new AnimatorController();
			foreach (string p in new[] { "Speed", "Turn", "BoredTime", "Vertical", "VAngle", "HAngle", "Wet", "HeadAngleVertical", "HeadAngleHorizontal" })
				controller.AddParameter(p, AnimatorControllerParameterType.Float);
			foreach (string p in new[] { "Touch", "Reload", "Switch", "Bolt" })
				controller.AddParameter(p, AnimatorControllerParameterType.Bool);
			foreach (string p in new[] { "Weapon", "FaceState" })
				controller.AddParameter(p, AnimatorControllerParameterType.Int);
			// A new controller starts with no layers, so these become layers 0, 1 and 2 in that
			// order, as read below.
			controller.AddLayer("Base Layer");
			controller.AddLayer("Weapon");
			controller.AddLayer("Head Control");
			// The states the character's code reads by their tags, moved by the parameters it sets: soaked past
			// full wetness, then held until it is reset; the weapon drawn (Switch), aimed and fired (Shoot), reloaded, bolted.
			AnimatorStateMachine baseLayer = controller.layers[0].stateMachine;
			AnimatorState locomotion = baseLayer.AddState("Locomotion");
			AnimatorState soaked = State(baseLayer, "Wet");
			// No exit time: Locomotion leaves as soon as Wet goes above 1.
			Transition(locomotion, soaked, false, "Wet", AnimatorConditionMode.Greater, 1);
			// No condition: Wet always moves on to Reset once its motion has played.
			Transition(soaked, State(baseLayer, "Reset"), true);
			AnimatorStateMachine arms = controller.layers[1].stateMachine;
			AnimatorState idle = arms.AddState("Idle");
			AnimatorState draw = State(arms, "Switch");
			AnimatorState aim = State(arms, "Shoot");
			AnimatorState reload = State(arms, "Reload");
			AnimatorState bolt = State(arms, "Bolt");
			Transition(idle, draw, false, "Switch");
			// Both transitions out of Switch wait for the motion; this conditioned one is added
			// first, so with Weapon above 0 it leads to Shoot, and otherwise Idle follows.
			Transition(draw, aim, true, "Weapon", AnimatorConditionMode.Greater, 0);
			Transition(draw, idle, true);
			foreach (AnimatorState from in new[] { aim, reload, bolt })
				Transition(from, draw, false, "Switch");
			Transition(aim, reload, false, "Reload");
			Transition(aim, bolt, false, "Bolt");
			// Reload and Bolt return to Shoot as soon as their Bool is cleared.
			Transition(reload, aim, false, "Reload", AnimatorConditionMode.IfNot);
			Transition(bolt, aim, false, "Bolt", AnimatorConditionMode.IfNot);

			EquipmentRig equipment = Prefab<EquipmentRig>(holder, name + " Equipment");
			equipment.chest = Child(equipment.transform, "Chest", new Vector3(0, 1.3f, 0));
			equipment.hips = Child(equipment.transform, "Hips", new Vector3(0, 0.9f, 0));
			equipment.weapon = Child(equipment.transform, "Long Weapon", new Vector3(0, 1.3f, -0.2f));

			CharacterRig skin = Prefab<CharacterRig>(holder, name + " Skin");
			skin.GetComponent<Animator>().runtimeAnimatorController = controller;
			skin._equipmentRigPrefab = equipment;
			skin.characterName = name;
			skin.cameraCenter = Child(skin.transform, "Camera Center", new Vector3(0, 1.5f, 0));
			skin.overridedHead = Child(skin.transform, "Head", new Vector3(0, 1.6f, 0));
			skin.overridedHandL = Child(skin.transform, "Hand L", new Vector3(-0.3f, 1, 0.2f));
			skin.overridedHandR = Child(skin.transform, "Hand R", new Vector3(0.3f, 1, 0.2f));

			var data = ScriptableObject.CreateInstance<CharacterData>();
			data.name = name + " Data";
			data.symbol = new Texture2D(1, 1);
			data.previewLarge = new Texture2D(1, 1);
			// A single weapon here; for every character, CharacterAssets later replaces this list
			// with the thrower and the four deployers.
			data.weaponList = new[] { weapon };

			// Trigger sensors for the ground and for obstacles ahead (Start stretches the forward ones by speed).
			ColliderSensorsGroup sensors = Prefab<ColliderSensorsGroup>(holder, name + " Sensors");
			// The ground sensor is thin and sits at the feet; the three forward sensors stack at
			// heights 0.2, 0.6 and 1.2, each 1 unit deep.
			sensors.groundSensor = Sensor(sensors.transform, "Ground Sensor", new Vector3(0, 0, 0), new Vector3(0.4f, 0.2f, 0.4f));
			sensors.lowerFwdSensor = Sensor(sensors.transform, "Lower Forward Sensor", new Vector3(0, 0.2f, 0), new Vector3(0.4f, 0.2f, 1));
			sensors.forwardSensor = Sensor(sensors.transform, "Forward Sensor", new Vector3(0, 0.6f, 0), new Vector3(0.4f, 0.4f, 1));
			sensors.upperFwdSensor = Sensor(sensors.transform, "Upper Forward Sensor", new Vector3(0, 1.2f, 0), new Vector3(0.4f, 0.4f, 1));

			// The Rigidbody, collider, NetworkView and Animator are added before BasicTrianga.
			BasicTrianga body = Prefab<BasicTrianga>(holder, name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(NetworkView), typeof(Animator));
			body._SensorsGroupPrefab = sensors;
			body.tag = "Player";
			body.characterTag = tag;
			body.shortName = name;
			body.skinPrefab = skin;
			body.characterData = data;
			body.wetMax = wetMax;
			body.v = speed;
			body.jumpForce = jumpForce;
			// The byte strength is stored as weightResistant; Quadra's 35 against Trianga's 20 is
			// one such value.
			body.weightResistant = strength;
			body.accuracyAid = accuracy;
			CapsuleCollider capsule = body.GetComponent<CapsuleCollider>();
			capsule.center = new Vector3(0, 0.9f, 0);
			capsule.height = 1.8f;
			capsule.radius = 0.3f;
			// The clothes chosen for this character in the dressing room.
			Outfit(body.gameObject, name + " Clothes", body);
			return body.gameObject;
		}
	}
}
