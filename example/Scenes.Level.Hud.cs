using System.Collections.Generic;
using BSGUIPack;
using GarlaTo.HUD;
using UnityEditor.Animations;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The NetStart Inspector switch: false (the default) plays the uGUI server menu; set, NetStart's own IMGUI
		/// menu is drawn instead, which lists the LAN and online hosts found but cannot choose a play mode.</summary>
		public static bool LegacyMenu;

		/// <summary>
		/// What a player sees and uses in the level: the camera's presets, culling and HUD, the kill feed, the
		/// console, the hit indicator and hit text, the terrain the radar maps, and the uGUI menu NetStart opens
		/// (ServerSettingsManager) in place of its legacy IMGUI menu.
		/// </summary>
		static void LevelHud(LevelAssets a, List<GameObject> roots)
		{
			GameObject camera = roots.Find(go => go.name == "Main Camera");
			CameraConfiguration config = camera.GetComponent<CameraConfiguration>();
			config.states = new[]
			{
				config.states[0],
				new CameraConfiguration.StateConfig { name = "Observing", offsetX = 0.5f, offsetY = 1, camDistance = 5 },
				new CameraConfiguration.StateConfig { name = "Observing Far", offsetY = 2, camDistance = 10, lockCam = true },
			};
			CameraObserve observe = camera.GetComponent<CameraObserve>();
			observe.observingCamConfig = new[] { 1, 2 };
			observe._HUDPrefab = HudPrefab();
			observe.radioCommand = camera.AddComponent<RadioCommBase>();
			camera.AddComponent<CameraCulling>();

			NetStart netStart = roots.Find(go => go.name == "NetStart").GetComponent<NetStart>();
			netStart.disableLegacyGUI = !LegacyMenu;
			netStart._ServerManagerPrefab = MenuPrefab();
			if (!s_HitIndicator)
			{
				s_HitIndicator = Kit.Prefab("Hit Indicator");
				s_HitIndicator.AddComponent<RotatableGuiItem>().texture = new Texture2D(1, 1);
				s_HitIndicator.AddComponent<HitIndicator>();
				s_HitText = Kit.Prefab("Hit Text");
				s_HitText.AddComponent<GUIText>();
				s_HitText.AddComponent<HitText>();
			}
			netStart.hitIndicator = s_HitIndicator;
			netStart.hitText = s_HitText;

			SceneObject(roots, "Event Boards", typeof(GUIEventBoards));
			SceneObject(roots, "Game Console", typeof(GameConsole));
			SceneObject(roots, "FPS Display", typeof(FPSDisplay));

			// The flat terrain under the ground: the radar maps positions on it.
			GameObject terrain = SceneObject(roots, "Terrain", typeof(Terrain));
			terrain.transform.position = new Vector3(-100, 0, -100);
			terrain.GetComponent<Terrain>().terrainData = new TerrainData { size = new Vector3(200, 20, 200) };
		}

		static GameObject s_HitIndicator, s_HitText;
		static BSHUDBasic s_Hud;
		static ServerSettingsManager s_Menu;

		static Animator HudAnimator(GameObject go, AnimatorControllerParameterType type, params string[] parameters)
		{
			var controller = new AnimatorController();
			foreach (string p in parameters)
				controller.AddParameter(p, type);
			Animator animator = go.AddComponent<Animator>();
			animator.runtimeAnimatorController = controller;
			return animator;
		}

		static Slider HudSlider(Transform parent, string name, float min, float max)
		{
			Slider slider = Kit.UI(name, parent).AddComponent<Slider>();
			slider.minValue = min;
			slider.maxValue = max;
			return slider;
		}

		/// <summary>The HUD the camera shows over the watched player (CameraObserve._HUDPrefab).</summary>
		public static BSHUDBasic HudPrefab()
		{
			if (s_Hud)
				return s_Hud;
			GameObject root = Kit.Prefab("HUD");
			root.AddComponent<RectTransform>();
			RotatableGuiItem crosshair = root.AddComponent<RotatableGuiItem>();
			crosshair.useCenterCamera = true;
			BSHUDBasic hud = s_Hud = root.AddComponent<BSHUDBasic>();
			hud.speakerIcon = new Texture2D(1, 1);
			hud.defaultCrosshair = new Texture2D(1, 1);
			WaterDropletManager droplets = Kit.UI("Water Droplets", root.transform).AddComponent<WaterDropletManager>();
			droplets.dropletTextures = new[] { new Texture2D(1, 1), new Texture2D(1, 1) };
			hud.waterDropletManager = droplets;

			GameObject canvasObject = Kit.UI("HUD Canvas", root.transform);
			hud.childCanvas = canvasObject.AddComponent<Canvas>();
			hud.childCanvasAnimator = HudAnimator(canvasObject, AnimatorControllerParameterType.Bool, "Normal", "Highlighted", "Pressed", "Disabled");
			Transform c = canvasObject.transform;

			hud.playerStatsPanel = (RectTransform)Kit.UI("Player Stats", c).transform;
			Transform stats = hud.playerStatsPanel;
			hud.playerSymbol = Kit.UI("Player Symbol", stats).AddComponent<Image>();
			hud.playerName = Kit.Text(stats, "Player Name", "");
			hud.playerTeam = Kit.Text(stats, "Team", "");
			hud.playerTeamRank = Kit.Text(stats, "Team Rank", "");
			hud.playerTakeDown = Kit.Text(stats, "Take Downs", "");
			hud.playerStreak = Kit.Text(stats, "Streak", "");
			hud.playerDefeated = Kit.Text(stats, "Defeated", "");
			hud.healthSlider = HudSlider(stats, "Wetness", 0, 1);
			hud.textHealth = Kit.Text(stats, "Wetness Text", "");
			hud.healthBarHolder = Kit.UI("Wet Bar Holder", c).AddComponent<Image>();
			hud.healthBarImage = Kit.UI("Wet Bar", hud.healthBarHolder.transform).AddComponent<Image>();
			hud.healthBarIndicator = Kit.UI("Wet Indicator", hud.healthBarHolder.transform).AddComponent<Image>();

			// One weapon image per weapon of the watched player; its animator shows the weapon's state.
			hud.weaponList = Kit.UI("Weapons", c).transform;
			GameObject weaponImage = Kit.Prefab("Weapon Image");
			weaponImage.AddComponent<RectTransform>();
			HudAnimator(weaponImage, AnimatorControllerParameterType.Float, "State");
			BSGUIContentElement content = weaponImage.AddComponent<BSGUIContentElement>();
			HudField(content, "_image", Kit.UI("Image", weaponImage.transform).AddComponent<Image>());
			HudField(content, "_textObject", Kit.Text(weaponImage.transform, "Number", ""));
			hud.weaponImagePrefab = weaponImage;
			hud.ammoPanel = (RectTransform)Kit.UI("Ammo", c).transform;
			hud.weaponAmmoSlider = HudSlider(hud.ammoPanel, "Ammo", 0, 1);
			hud.weaponAmmo = Kit.Text(hud.ammoPanel, "Ammo Count", "");

			// The radar: the map turns and moves under the watched player; a dot for each character.
			hud.minimapPanel = (RectTransform)Kit.UI("Radar", c).transform;
			hud.minimap = (RectTransform)Kit.UI("Map", hud.minimapPanel).transform;
			hud.minimap.gameObject.AddComponent<Image>();
			hud.playerDotPrefab = Kit.Prefab("Player Dot").AddComponent<Image>();
			hud.specialPlayerDotPrefab = Kit.Prefab("Special Player Dot").AddComponent<Image>();
			hud.playerArrowPrefab = Kit.Prefab("Player Arrow").AddComponent<Image>();

			// The radio command menu, shown when a radio command fills it.
			Transform commands = Kit.UI("Command Menu", c).transform;
			commands.gameObject.SetActive(false);
			CommandMenu menu = new CommandMenu();
			menu.UpLeftButton = Kit.Button(commands, "Up Left");
			menu.UpButton = Kit.Button(commands, "Up");
			menu.UpRightButton = Kit.Button(commands, "Up Right");
			menu.LeftButton = Kit.Button(commands, "Left");
			menu.CenterButton = Kit.Button(commands, "Center");
			menu.RightButton = Kit.Button(commands, "Right");
			menu.DownLeftButton = Kit.Button(commands, "Down Left");
			menu.DownButton = Kit.Button(commands, "Down");
			menu.DownRightButton = Kit.Button(commands, "Down Right");
			hud.commandButtons = menu;

			// The screen shakes on hits: the HUD canvas hangs on two scrollbars.
			BSHUDShaking shaking = root.AddComponent<BSHUDShaking>();
			shaking.horizontal = Kit.UI("Shake Horizontal", c).AddComponent<Scrollbar>();
			shaking.vertical = Kit.UI("Shake Vertical", c).AddComponent<Scrollbar>();

			// Banners: a hit dealt by the watched player, a take down.
			GameObject hitCheck = Kit.UI("Hit Check", c);
			HudAnimator(hitCheck, AnimatorControllerParameterType.Int, "State");
			hitCheck.AddComponent<HitCheck>();
			GameObject takeDown = Kit.UI("Take Down Check", c);
			HudAnimator(takeDown, AnimatorControllerParameterType.Int, "State");
			TakeDownCheck check = takeDown.AddComponent<TakeDownCheck>();
			check.guiElements.displayText = Kit.Text(takeDown.transform, "Take Down", "");
			check.guiElements.defeatedCharacterText = Kit.Text(takeDown.transform, "Defeated Character", "");
			return hud;
		}

		static void HudField(object target, string field, object value)
		{
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>A team's score table on the menu's score board: team line and name, score, defeated and ping columns.</summary>
		static TableScoreElement ScoreTablePrefab()
		{
			GameObject root = Kit.Prefab("Score Table");
			root.AddComponent<RectTransform>();
			TableScoreElement table = root.AddComponent<TableScoreElement>();
			table._LabelPrefab = Kit.Prefab("Score Label");
			table._LabelPrefab.AddComponent<Text>();
			table.guiComponents = new TableScoreElement.GUIComponent();
			table.guiComponents.TextTeam = Kit.Text(root.transform, "Team", "");
			table.guiComponents.PanelColumnContent = new[]
			{
				Kit.UI("Names", root.transform).transform,
				Kit.UI("Scores", root.transform).transform,
				Kit.UI("Defeated", root.transform).transform,
				Kit.UI("Pings", root.transform).transform,
			};
			return table;
		}

		/// <summary>
		/// The level's uGUI menu (NetStart._ServerManagerPrefab): start a server with a play mode and its host
		/// settings, find or join one, choose a character and team, watch a player, the score board and timers.
		/// Without the canvas's animation clips every panel stays shown; the script toggles the parts it toggles.
		/// </summary>
		public static ServerSettingsManager MenuPrefab()
		{
			if (s_Menu)
				return s_Menu;
			GameObject root = Kit.Prefab("Server Settings Canvas");
			root.AddComponent<RectTransform>();
			Canvas canvas = root.AddComponent<Canvas>();
			Animator animator = HudAnimator(root, AnimatorControllerParameterType.Int, "State");
			((AnimatorController)animator.runtimeAnimatorController).AddParameter("HideAll", AnimatorControllerParameterType.Bool);
			ServerSettingsManager menu = s_Menu = root.AddComponent<ServerSettingsManager>();
			GameSettingsPrefab();
			menu._optionCanvasPrefab = OptionsCanvasPrefab();
			menu._ButtonPrefab = (BSGUIButtonWarper)Kit.Button(Kit.Prefab("Menu Button").transform, null);
			menu._ButtonImagePrefab = (BSGUIButtonWarper)Kit.Button(Kit.Prefab("Play Mode Button").transform, null);
			menu._TableScoreElementPrefab = ScoreTablePrefab();
			ServerSettingsManager.GUIComponent gui = menu.guiComponent = new ServerSettingsManager.GUIComponent();
			gui.CanvasObject = canvas;
			Transform r = root.transform;

			Transform main = Kit.UI("Panel Menu", r).transform;
			gui.StartServer = Kit.Button(main, "Start Server", menu.OnStartServerClick);
			gui.ButtonResume = Kit.Button(main, "Resume", menu.OnButtonResumeClick);
			gui.ButtonDisconnect = Kit.Button(main, "Disconnect", menu.OnButtonDisconnectClick);
			gui.Multiplay = Kit.Button(main, "Multiplayer", menu.OnMultiplayerClick);
			gui.Options = Kit.Button(main, "Options", menu.OnOptionsClick);
			gui.BackToLobby = Kit.Button(main, "Back to Lobby", menu.OnBackToLobbyClick);

			gui.PanelMultiplay = Kit.UI("Panel Multiplayer", r);
			Transform multi = gui.PanelMultiplay.transform;
			gui.OnlinePlay = Kit.Button(multi, "Online Play", menu.OnOnlinePlayClick);
			gui.LANPlay = Kit.Button(multi, "LAN Play", menu.OnLANPlayClick);
			gui.DirectPlay = Kit.Button(multi, "Direct Play", menu.OnButtonDirectJoinClick);
			InputField hostName = Kit.InputField(multi, "Host");
			hostName.text = "127.0.0.1";
			UnityEventTools.AddObjectPersistentListener<InputField>(Kit.Button(multi, "Connect").onClick, menu.OnButtonDirectConnectClick, hostName);

			// The play modes: Start makes a button for each rule the map supports.
			gui.PanelPlayMode = Kit.UI("Panel Play Mode", r);
			Transform play = gui.PanelPlayMode.transform;
			gui.PanelPlayMode.AddComponent<ScrollRect>().content = (RectTransform)Kit.UI("Play Modes", play).transform;
			gui.scrollbarPlayMode = Kit.UI("Play Mode Scrollbar", play).AddComponent<Scrollbar>();
			gui.GameModeDescription = Kit.Text(play, "Game Mode Description", "");
			gui.serverSettings = Kit.Button(play, "Host Settings", menu.OnServerSettingsClick);
			gui.OKCreateServer = Kit.Button(play, "Create Server", menu.OnOKCreateServerClick);
			gui.CancelServer = Kit.Button(play, "Cancel", menu.OnBackToMainClick);

			// The chosen rule's parameters, generated by Utils.GenerateGUI.
			Transform settings = Kit.UI("Panel Host Settings", r).transform;
			gui.TextGameModeInfo = Kit.Text(settings, "Game Mode", "");
			gui.PanelHostSettingsLabel = (RectTransform)Kit.UI("Host Settings Labels", settings).transform;
			gui.PanelHostSettingsValue = (RectTransform)Kit.UI("Host Settings Values", settings).transform;
			gui.SliderAILevel = HudSlider(settings, "AI Level", 0, 10);
			gui.SliderAILevel.wholeNumbers = true;
			gui.SliderAILevel.value = 5;
			gui.OKSettings = Kit.Button(settings, "OK", menu.OnOKServerSettingsClick);

			// Character select: a button per character of the playing rule, its preview and stats, then a team.
			gui.PanelCharacter = Kit.UI("Panel Character", r);
			Transform character = gui.PanelCharacter.transform;
			gui.ScrollViewContentCharacter = Kit.UI("Characters", character);
			gui.ImageCharacter = Kit.UI("Preview", character).AddComponent<Image>();
			gui.ImageCharacterRaw = Kit.UI("Preview Video", character).AddComponent<RawImage>();
			gui.ImageCharacterSymbol = Kit.UI("Symbol", character).AddComponent<Image>();
			gui.SliderCharWet = HudSlider(character, "Wet Resistance", 0, 1);
			gui.SliderCharSpeed = HudSlider(character, "Speed", 0, 1);
			gui.SliderCharStrength = HudSlider(character, "Strength", 0, 1);
			gui.SliderCharAccuracy = HudSlider(character, "Accuracy", 0, 1);
			foreach (Slider stat in new[] { gui.SliderCharWet, gui.SliderCharSpeed, gui.SliderCharStrength, gui.SliderCharAccuracy })
				stat.interactable = false;
			gui.TextCharDesc = Kit.Text(character, "Description", "");
			gui.PanelTeamSelect = Kit.UI("Team Select", character);
			gui.PanelSwitchChar = Kit.UI("Panel Switch Character", r);
			gui.ButtonSwitchChar = Kit.Button(gui.PanelSwitchChar.transform, "Switch Character", menu.OnSwitchCharacterClick);

			// While not playing: whom to watch. Timer, rule and player notices, the score board.
			gui.PanelGameStatus = Kit.UI("Panel Game Status", r);
			gui.BoxObserving = Kit.UI("Observing", r);
			gui.PanelCharacterObserve = Kit.UI("Observe List", gui.BoxObserving.transform);
			gui.BoxTimer = Kit.UI("Timer", r);
			gui.TextTimer = Kit.Text(gui.BoxTimer.transform, "Time", "");
			gui.BoxEventGUI = Kit.UI("Rule Event", r);
			gui.TextEventGUI = Kit.Text(gui.BoxEventGUI.transform, "Text", "");
			gui.BoxPlayerEventGUI = Kit.UI("Player Event", r);
			gui.TextPlayerEventGUI = Kit.Text(gui.BoxPlayerEventGUI.transform, "Text", "");
			gui.PanelScoreBoard = Kit.UI("Score Board", r);
			gui.ScrollScore = Kit.UI("Score Scrollbar", r).AddComponent<Scrollbar>();
			return menu;
		}
	}
}
