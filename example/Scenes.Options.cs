using GarlaTo.UI;
using UnityEditor.Animations;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// The options canvas opened over a scene (as the lobby's Options button opens it), with the
		/// camera effects, light and terrain the video settings act on.
		/// </summary>
		[Scene("options")]
		static void Options()
		{
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<Antialiasing>();
			camera.AddComponent<UnityStandardAssets.CinematicEffects.AmbientOcclusion>();
			camera.AddComponent<SunShafts>();
			camera.AddComponent<VignetteAndChromaticAberration>();
			new GameObject("Directional Light").AddComponent<Light>().type = LightType.Directional;
			GameObject terrain = new GameObject("Terrain");
			terrain.AddComponent<Terrain>().terrainData = new TerrainData();
			terrain.AddComponent<ScaleTrees>();

			GameSettingsApplier();
			Object.Instantiate(OptionsCanvasPrefab().gameObject);
		}

		/// <summary>
		/// The dressing room: a model of each of the level's characters wearing its switchable clothes,
		/// the room's camera and its canvas of buttons.
		/// </summary>
		[Scene("dressing")]
		static void Dressing()
		{
			GameSettingsApplier();
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.transform.position = new Vector3(0f, 1.5f, -6f);

			GameObject roomObject = new GameObject("Clothes Room");
			roomObject.SetActive(false);
			ClothesRoom room = roomObject.AddComponent<ClothesRoom>();
			room.affectedCamera = camera.GetComponent<Camera>();
			Transform canvas = Kit.UI("Dressing Canvas", roomObject.transform).transform;
			canvas.gameObject.AddComponent<Canvas>();

			// A model of each playable character, wearing the clothes saved under its name.
			GameObject[] characters = Assets().characters;
			for (int i = 0; i < characters.Length; i++)
			{
				GameObject model = new GameObject(characters[i].name);
				model.transform.position = new Vector3(i * 2f, 0f, 0f);
				foreach (SwitchableClothes piece in Outfit(model, characters[i].name + " Clothes", null).allClothes)
				{
					// The room's models report each change of piece in the log.
					piece.dumpToLog = true;
				}
				GameObject preview = new GameObject("Preview Camera");
				preview.transform.SetParent(model.transform, false);
				preview.transform.localPosition = new Vector3(0f, 1.2f, -2f);
				preview.AddComponent<Camera>().enabled = false;

				ClothesRoom.CharacterCloth cloth = new ClothesRoom.CharacterCloth();
				cloth.clothesCollection = model.GetComponent<ClothesCollections>();
				cloth.renderCamera = preview.GetComponent<Camera>();
				cloth.button = Kit.Button(canvas, "Character " + (i + 1));
				UnityEventTools.AddObjectPersistentListener<ClothesCollections>(cloth.button.onClick, room.OnClothesClick, cloth.clothesCollection);
				room.allClothesCollections.Add(cloth);
			}
			room.Top1 = Kit.Button(canvas, "Top 1", room.OnTop1Click);
			room.Top2 = Kit.Button(canvas, "Top 2", room.OnTop2Click);
			room.Bottom = Kit.Button(canvas, "Bottom", room.OnBottomClick);
			room.Socks = Kit.Button(canvas, "Socks", room.OnSocksClick);
			room.Shoes = Kit.Button(canvas, "Shoes", room.OnShoesClick);
			Kit.Button(canvas, "Reset Camera", room.OnResetCameraClick);
			Kit.Button(canvas, "Back", room.OnGoBackClick);
			roomObject.SetActive(true);
		}

		/// <summary>
		/// Dresses a character model: a ClothesCollections saved under dataKey over five switchable
		/// pieces, each with two blank variants under its "Group Objects". With a character the pieces
		/// are CharacterClothes that take its team colour and wet look, and the body gets a
		/// CharacterWetMaterial.
		/// </summary>
		public static ClothesCollections Outfit(GameObject model, string dataKey, BasicTrianga character)
		{
			bool active = model.activeSelf;
			model.SetActive(false);
			GameObject body = new GameObject("Body");
			body.transform.SetParent(model.transform, false);
			Kit.SkinnedMesh(body);
			if (character)
			{
				body.AddComponent<CharacterWetMaterial>().mainCharacter = character;
			}
			foreach (string pieceName in new[] { "Top 1", "Top 2", "Bottom", "Socks", "Shoes" })
			{
				GameObject piece = new GameObject(pieceName);
				piece.transform.SetParent(model.transform, false);
				Kit.SkinnedMesh(piece);
				SwitchableClothes clothes;
				if (character)
				{
					CharacterClothes characterClothes = piece.AddComponent<CharacterClothes>();
					characterClothes.mainCharacter = character;
					characterClothes.setTeamColor = true;
					characterClothes.applyClothesWet = true;
					clothes = characterClothes;
				}
				else
				{
					clothes = piece.AddComponent<SwitchableClothes>();
				}
				GameObject group = new GameObject("Group Objects");
				group.transform.SetParent(piece.transform, false);
				for (int i = 0; i < 2; i++)
				{
					GameObject variant = new GameObject(pieceName + " " + (i + 1));
					variant.transform.SetParent(group.transform, false);
					Kit.SkinnedMesh(variant);
					clothes.listGraphicObjects.Add(variant.transform);
				}
			}
			ClothesCollections collection = model.AddComponent<ClothesCollections>();
			collection.dataKey = dataKey;
			Transform t = model.transform;
			collection.Top1 = t.Find("Top 1").GetComponent<SwitchableClothes>();
			collection.Top2 = t.Find("Top 2").GetComponent<SwitchableClothes>();
			collection.Bottom = t.Find("Bottom").GetComponent<SwitchableClothes>();
			collection.Socks = t.Find("Socks").GetComponent<SwitchableClothes>();
			collection.Shoes = t.Find("Shoes").GetComponent<SwitchableClothes>();
			model.SetActive(active);
			return collection;
		}

		/// <summary>A scene's "Game Settings" object: ApplyGameSettings with the GameSettings prefab.</summary>
		public static ApplyGameSettings GameSettingsApplier()
		{
			GameObject go = new GameObject("Game Settings");
			go.SetActive(false);
			ApplyGameSettings apply = go.AddComponent<ApplyGameSettings>();
			apply.gameSettings = GameSettingsPrefab();
			go.SetActive(true);
			return apply;
		}

		/// <summary>
		/// The GameSettings prefab of the level's assets (Scenes.Level.cs), with what the options and
		/// the dressing room need of it: the dressing room scene by name, and the uGUI prefabs
		/// Utils.GenerateGUI builds the settings controls from.
		/// </summary>
		public static BSGameSettings GameSettingsPrefab()
		{
			BSGameSettings gameSettings = Assets().gameSettings;
			UIPrefabs ui = gameSettings.defaultUIPrefabs;
			if (!ui.textPrefab)
			{
				gameSettings.dressingRoomList.Add("dressing");
				ui.textPrefab = Kit.Prefab("Text").AddComponent<Text>();
				ui.togglePrefab = Kit.Toggle(Kit.Prefab("Toggle").transform, null, "");
				ui.dropdownPrefab = Kit.Dropdown(Kit.Prefab("Dropdown").transform, null);
				ui.sliderPrefab = Kit.Prefab("Slider").AddComponent<Slider>();
				ui.inputFieldPrefab = Kit.InputField(Kit.Prefab("InputField").transform, null);
			}
			return gameSettings;
		}

		static SettingsManager s_OptionsCanvas;

		/// <summary>
		/// The options canvas prefab: a SettingsManager with its Inspector values and the Video, Audio
		/// and Multiplayer panels whose buttons, toggle and field call it.
		/// </summary>
		public static SettingsManager OptionsCanvasPrefab()
		{
			if (s_OptionsCanvas)
			{
				return s_OptionsCanvas;
			}
			GameObject root = Kit.Prefab("Options Canvas");
			root.AddComponent<RectTransform>();
			Canvas canvas = root.AddComponent<Canvas>();
			AnimatorController controller = new AnimatorController();
			controller.AddParameter("State", AnimatorControllerParameterType.Int);
			root.AddComponent<Animator>().runtimeAnimatorController = controller;
			SettingsManager options = s_OptionsCanvas = root.AddComponent<SettingsManager>();
			BSGameSettings gameSettings = GameSettingsPrefab();
			options.gameSettings = gameSettings;
			options._textPrefab = gameSettings.defaultUIPrefabs.textPrefab;
			options._togglePrefab = gameSettings.defaultUIPrefabs.togglePrefab;
			options._sliderPrefab = gameSettings.defaultUIPrefabs.sliderPrefab;
			options._inputFieldPrefab = gameSettings.defaultUIPrefabs.inputFieldPrefab;
			options._dropDownPrefab = Kit.Dropdown(Kit.Prefab("Microphone").transform, null);
			options._buttonPrefab = (BSGUIButtonWarper)Kit.Button(Kit.Prefab("Device Button").transform, null);

			SettingsManager.CanvasObjects gui = options.guiComponent = new SettingsManager.CanvasObjects(canvas);
			Transform r = root.transform;
			Kit.Button(r, "Video", options.ShowVideoOption);
			Kit.Button(r, "Audio", options.ShowAudioOption);
			Kit.Button(r, "Multiplayer", options.ShowMultiplayerOption);
			Kit.Button(r, "Close", options.OnCloseClick);

			gui.PanelVideo = Kit.UI("Panel Video", r);
			Transform video = gui.PanelVideo.transform;
			gui.VideoResolution = Kit.Dropdown(video, "Resolution");
			gui.FullScreenToggle = Kit.Toggle(video, "Fullscreen", "Full Screen");
			UnityEventTools.AddVoidPersistentListener(gui.FullScreenToggle.onValueChanged, options.OnToggerFullScreen);
			Transform quality = Kit.UI("Quality", video).transform;
			foreach (string level in QualitySettings.names)
			{
				Button button = Kit.Button(quality, level);
				UnityEventTools.AddObjectPersistentListener<Button>(button.onClick, options.OnQualityClick, button);
			}
			gui.AVideoText = Kit.UI("Video Labels", video).transform;
			gui.AVideoValue = Kit.UI("Video Values", video).transform;

			gui.PanelAudio = Kit.UI("Panel Audio", r);
			Transform audio = gui.PanelAudio.transform;
			gui.RecordingDevices = Kit.UI("Recording Devices", audio).transform;
			gui.AAudioText = Kit.UI("Audio Labels", audio).transform;
			gui.AAudioValue = Kit.UI("Audio Values", audio).transform;

			gui.PanelMultiplayer = Kit.UI("Panel Multiplayer", r);
			Transform multiplayer = gui.PanelMultiplayer.transform;
			gui.PlayerName = Kit.InputField(multiplayer, "PlayerName");
			UnityEventTools.AddVoidPersistentListener(gui.PlayerName.onEndEdit, options.SetPlayerName);
			Kit.Button(multiplayer, "Character Customization", options.OnCharacterCustomizationClick);
			gui.AGPlayText = Kit.UI("Gameplay Labels", multiplayer).transform;
			gui.AGPlayValue = Kit.UI("Gameplay Values", multiplayer).transform;
			return options;
		}

		/// <summary>Makes the uGUI objects and prefabs of these scenes.</summary>
		static class Kit
		{
			/// <summary>A prefab: kept with the level's assets, out of every scene.</summary>
			public static GameObject Prefab(string name)
			{
				GameObject go = new GameObject(name);
				go.transform.SetParent(Assets().holder.transform, false);
				return go;
			}

			public static GameObject UI(string name, Transform parent)
			{
				GameObject go = new GameObject(name, typeof(RectTransform));
				go.transform.SetParent(parent, false);
				return go;
			}

			public static Text Text(Transform parent, string name, string text)
			{
				Text label = UI(name, parent).AddComponent<Text>();
				label.text = text;
				return label;
			}

			/// <summary>A button (an Image first, its label second); a null label makes the prefab root itself the button.</summary>
			public static Button Button(Transform parent, string label, UnityEngine.Events.UnityAction onClick = null)
			{
				GameObject go = label == null ? parent.gameObject : UI(label, parent);
				Button button = label == null ? go.AddComponent<BSGUIButtonWarper>() : go.AddComponent<Button>();
				UI("Image", go.transform).AddComponent<Image>();
				Text(go.transform, "Text", label ?? "");
				if (onClick != null)
				{
					UnityEventTools.AddPersistentListener(button.onClick, onClick);
				}
				return button;
			}

			public static Toggle Toggle(Transform parent, string name, string label)
			{
				GameObject go = name == null ? parent.gameObject : UI(name, parent);
				Toggle toggle = go.AddComponent<Toggle>();
				UI("Checkmark", go.transform).AddComponent<Image>();
				Text(go.transform, "Label", label);
				return toggle;
			}

			public static Dropdown Dropdown(Transform parent, string name)
			{
				GameObject go = name == null ? parent.gameObject : UI(name, parent);
				Dropdown dropdown = go.AddComponent<Dropdown>();
				dropdown.captionText = Text(go.transform, "Label", "");
				return dropdown;
			}

			public static InputField InputField(Transform parent, string name)
			{
				GameObject go = name == null ? parent.gameObject : UI(name, parent);
				InputField field = go.AddComponent<InputField>();
				Text(go.transform, "Text", "");
				return field;
			}

			/// <summary>A skinned renderer with a blank mesh and material.</summary>
			public static void SkinnedMesh(GameObject go)
			{
				SkinnedMeshRenderer renderer = go.AddComponent<SkinnedMeshRenderer>();
				renderer.sharedMesh = new Mesh();
				renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
			}
		}
	}
}
