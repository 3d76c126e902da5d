using System.Collections.Generic;
using System.Reflection;
using GarlaTo.Lobby;
using UnityEditor.Animations;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		static BSGUIButtonWarper s_LevelButton;

		/// <summary>
		/// The lobby: a camera, the game settings, the mod manager, the lobby music and ambience, and the
		/// menu canvas whose buttons call LobbyManager. The level buttons come from the GameSettings level
		/// lists (the level scene's own assets); the canvas animator has no states, so every menu shows at once.
		/// </summary>
		[Scene("lobby")]
		static void Lobby()
		{
			LevelAssets a = Assets();
			var roots = new List<GameObject>();

			GameObject camera = SceneObject(roots, "Main Camera", typeof(Camera), typeof(AudioListener));
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(0, 1, -10);

			SceneObject(roots, "Game Settings", typeof(ApplyGameSettings)).GetComponent<ApplyGameSettings>().gameSettings = GameSettingsPrefab();
			SceneObject(roots, "Mod Manager", typeof(GameModManager)).GetComponent<GameModManager>().logMode = GameModManager.LogMode.All;

			// Music: a playlist of blank (silent) tracks, each a few seconds long, with its "Now Listening" credit.
			BGMPLayer player = SceneObject(roots, "Music", typeof(BGMPLayer)).GetComponent<BGMPLayer>();
			var tracks = new BGMPLayer.AudioFile[3];
			for (int i = 0; i < tracks.Length; i++)
				tracks[i] = new BGMPLayer.AudioFile { audio = AudioClip.Create("Track " + (i + 1), 3 * 8000, 1, 8000, false), author = "Author " + (i + 1) };
			typeof(BGMPLayer).GetField("listFile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(player, tracks);
			player.repeatMode = BGMPLayer.RepeatMode.REPEAT_ALL;
			player.showCredit = true;

			// Ambience: a looping blank sound over the area around the camera.
			GameObject ambience = SceneObject(roots, "Ambience", typeof(AmbienceArea));
			ambience.transform.localScale = new Vector3(40, 20, 40);
			ambience.GetComponent<AudioSource>().clip = AudioClip.Create("Ambience", 8000, 1, 8000, false);

			GameObject canvas = SceneObject(roots, "Canvas", typeof(RectTransform), typeof(Canvas), typeof(Animator));
			var controller = new AnimatorController();
			controller.AddParameter("State", AnimatorControllerParameterType.Int);
			canvas.GetComponent<Animator>().runtimeAnimatorController = controller;
			Transform ui = canvas.transform;

			LobbyManager lobby = SceneObject(roots, "Lobby Manager", typeof(LobbyManager)).GetComponent<LobbyManager>();
			lobby.gameSettingsObject = GameSettingsPrefab();
			lobby._GUISkin = a.guiSkin;
			lobby.childCanvas = canvas.GetComponent<Canvas>();
			lobby._buttonPrefab = LevelButtonPrefab();
			lobby.OptionCanvas = OptionsCanvasPrefab().gameObject;
			lobby.listTitles.Add(Sprite.Create(new Texture2D(1, 1) { name = "Title 1" }, new Rect(0, 0, 1, 1), Vector2.zero));
			lobby.listTitles.Add(Sprite.Create(new Texture2D(1, 1) { name = "Title 2" }, new Rect(0, 0, 1, 1), Vector2.zero));
			lobby.TitleImage = Kit.UI("Title", ui).AddComponent<Image>();

			Kit.Button(ui, "Play", lobby.ShowPlayMenu);
			Kit.Button(ui, "Options", lobby.ShowOptionMenu);
			Kit.Button(ui, "Credits", lobby.ShowCredit);
			Kit.Button(ui, "How To Play", lobby.ShowHowToPlay);
			Kit.Button(ui, "Item Wiki", lobby.ShowItemWiki);
			Kit.Button(ui, "Extras", lobby.ShowVideoExtra);
			Kit.Button(ui, "Back", lobby.ShowMainMenu);
			Kit.Button(ui, "Quit", lobby.QuitGame);

			lobby.LevelPanel = Kit.UI("Level Panel", ui).transform;
			lobby.TextLevelName = Kit.Text(ui, "Level Name", "");
			lobby.TextLevelDecs = Kit.Text(ui, "Level Description", "");
			lobby.ImageLevel = Kit.UI("Level Image", ui).AddComponent<Image>();
			lobby.ButtonLoad = Kit.Button(ui, "Load", lobby.OnLoadGame);

			lobby.CreditPanel = Kit.UI("Credit Panel", ui).transform;
			lobby.HowToPlayPanel = Kit.UI("How To Play Panel", ui).transform;
			lobby.ItemWikiPanel = Kit.UI("Item Wiki Panel", ui).transform;
			lobby.VideoExtra = Kit.UI("Video Extra Panel", ui).transform;
			var video = new MovieTexture { name = "Extra Video", audioClip = AudioClip.Create("Extra Video", 5 * 8000, 1, 8000, false) };
			UnityEventTools.AddObjectPersistentListener<MovieTexture>(Kit.Button(lobby.VideoExtra, "Play Video").onClick, lobby.PlayVideo, video);

			foreach (GameObject root in roots)
				root.SetActive(true);
		}

		/// <summary>The level buttons' prefab: a BSGUIButtonWarper with its label.</summary>
		static BSGUIButtonWarper LevelButtonPrefab()
		{
			if (!s_LevelButton)
				s_LevelButton = (BSGUIButtonWarper)Kit.Button(Kit.Prefab("Level Button").transform, null);
			return s_LevelButton;
		}
	}
}
