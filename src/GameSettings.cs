/*
 * Holds the game's settings as a singleton component: audio, video and gameplay groups that are
 * saved under one entry, restored and applied to the engine, plus scene lists, rules, team colours
 * and tips. Setting Instance for the first time loads the saved groups, and later assignments are
 * ignored. ApplySettings runs video, then audio, then gameplay, and each group pushes its values
 * into QualitySettings, lights, cameras or components it finds. Subclasses replace a group by
 * overriding its property, so saving, loading and applying all use the subclass objects.
 */
using System;
using System.Collections.Generic;
using GarlaTo.Common;
using GarlaTo.GameRule;
using CustomAttributes;
using UnityEngine;
using GarlaTo.UI;

public class GameSettings : MonoBehaviour
{
	#region use for combine scene
	public static readonly string PREFIX_SCENE = "[Scene]"; //string before an actual scene
	public static readonly string PREFIX_CHANGING_ROOM = "[Change]"; //string before the changing room scene
	public static readonly string PREFIX_LOBBY = "[Lobby]"; //string before the lobby scene
	public static readonly string PREFIX_LOADER = "[Loader]"; //string before the loading scene
	#endregion

	#region Singleton

	/// <summary>
	/// Stays null until the setter is first given an object; ApplyGameSettings does this from its
	/// own assigned field.
	/// </summary>
	private static GameSettings instance;

	public static GameSettings Instance
	{
		get
		{
			return instance;
		}
		set
		{
			// The first non-null assignment wins, so a later value never replaces it, and Init,
			// which loads saved data, runs once for that object.
			if (!instance)
			{
				instance = value;
				instance.Init();
			}
		}
	}

	#endregion

	#region Inspector API
	public UnityEngine.Object preloadScene;
	public UnityEngine.Object loaderScene;
	public MovieTexture movieIntro;
	public WaypointsDriver defaultWaypointDriver;
	public NetPlayerViewer NetPlayerViewerPrototype;
	[SerializeField]
	protected AudioSettings _audioSettings;
	public GameRuleBase[] allGameRules;

	#endregion

	#region Properties

	public virtual AudioSettings audioSettings
	{
		get
		{
			return _audioSettings;
		}
		set
		{
			// Null is ignored, so a null slot in loaded data keeps the current group.
			if(value != null)
				_audioSettings = value;
		}
	}

	[SerializeField]
	protected VideoSettings sw = new VideoSettings();
	public virtual VideoSettings videoSettings
	{
		get
		{
			return sw;
		}
		set
		{
			if(value != null)
				sw = value;
		}
	}

	[SerializeField]
	protected GameplaySettings _gameplaySettings = new GameplaySettings();
	public virtual GameplaySettings gameplaySettings
	{
		get
		{
			return _gameplaySettings;
		}
		set
		{
			if(value != null)
				_gameplaySettings = value;
		}
	}
	#endregion

	public string saveEntry = "Game Settings";

	public UIPrefabs defaultUIPrefabs = new UIPrefabs();

	#region functions

	private void Init()
	{
		// Loading failures are swallowed, leaving the inspector values in place.
		try
		{
			this.LoadData();
		}
		catch (Exception)
		{

		}
	}

	public void SaveData()
	{
		// The array order (audio, video, gameplay) is the order LoadData reads back by index.
		GameSettingsManager.PushEntry(this.saveEntry, new object[] { this.audioSettings, this.videoSettings, this.gameplaySettings });
	}

	public void LoadData()
	{
		object[] settings = GameSettingsManager.GetEntryObject(this.saveEntry);
		// With no stored entry the current values stay; a stored array with fewer than three items
		// throws on indexing, which Init catches.
		if (settings != null)
		{
			this.audioSettings = (AudioSettings)settings[0];
			this.videoSettings = (VideoSettings)settings[1];
			this.gameplaySettings = (GameplaySettings)settings[2];
		}
	}

	public virtual void ApplySettings()
	{
		// Each group is skipped when its property returns null.
		if (this.videoSettings != null)
		{
			this.videoSettings.ApplySettings();
		}
		if (this.audioSettings != null)
		{
			this.audioSettings.ApplySettings();
		}
		if (this.gameplaySettings != null)
		{
			this.gameplaySettings.ApplySettings();
		}
	}
	#endregion

	#region classes

	[Serializable]
	public class VideoSettings
	{
		#region Properties enum
		public enum DrawDistance : int
		{
			Low = 5,
			Medium = 10,
			High = 15,
			Super = 20,
		}

		public enum MXAA : int
		{
			Disable = 0,
			MXAAx2 = 2,
			MXAAx4 = 4,
			MXAAx8 = 8
		}

		public enum VSyncMode : int
		{
			None = 0,
			Double = 1,
			Triple = 2
		}

		public enum TextureQuality : int
		{
			Full = 0,
			High = 1,
			Medium = 2,
			Low = 3,
			Lowest = 4
		}

		public enum ShadowQuality : int
		{
			Low = 0,
			Medium = 2,
			High = 4,
		}

		public enum ShadowDistance : int
		{
			Off = 0,
			Low = 100,
			Medium = 200,
			High = 300,
			Super = 500,
			Ultra = 700
		}

		public enum ModelQuality : int
		{
			Low = 0,
			Medium = 1,
			High = 2,
			Super = 3
		}
		#endregion

		[FieldMetaData("Multi-Sample Antialias (MXAA)")]
		public MXAA mxaa;
		[FieldMetaData("VSync mode")]
		public VSyncMode vsync;
		[FieldMetaData("Soft Vegetation")]
		public bool softVegetation;
		[FieldMetaData("Anisotropic Filtering")]
		public AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
		[FieldMetaData("Draw Distance")]
		public DrawDistance drawDistance = DrawDistance.Medium;
		[FieldMetaData("Animation Quality")]
		public BlendWeights boneBlendWeights = BlendWeights.TwoBones;
		[FieldMetaData("Texture Quality")]
		public TextureQuality textureQuality = TextureQuality.High;
		[FieldMetaData("Shadow Quality")]
		public ShadowQuality shadowQuality = ShadowQuality.Medium;
		[FieldMetaData("Shadow Distance")]
		public ShadowDistance shadowDistance = ShadowDistance.Medium;
		[FieldMetaData("Default Field of View")]
		[Range(60, 90)]
		public int defaultFOV = 70;
		[FieldMetaData("Frame rate", Visibility.DebugOnly)]
		public int TargetFrameRate = -1;
		[FieldMetaData("Max Queued Frame", Visibility.DebugOnly)]
		[Range(0, 10)]
		public int maxQueuedFrames = 2;

		public virtual void ApplySettings()
		{
			QualitySettings.anisotropicFiltering = this.anisotropicFiltering;
			// The enum values are sample counts passed straight to the engine; Disable gives 0.
			QualitySettings.antiAliasing = (int)this.mxaa;
			// Zero or negative targets become -1, the platform default rate.
			Application.targetFrameRate = this.TargetFrameRate <= 0 ? -1 : this.TargetFrameRate;

			// Draw distance is scaled to an LOD bias, e.g. Medium 10 gives 1.0 and Super 20 gives
			// 2.0.
			QualitySettings.lodBias = (int)drawDistance / 10f;
			// The values are mip levels dropped from every texture: Full 0 keeps full size, High 1
			// halves it, and Lowest 4 leaves one sixteenth.
			QualitySettings.masterTextureLimit = (int)textureQuality;

			// None 0 turns vsync off; Double and Triple sync to every or every second vertical
			// blank.
			QualitySettings.vSyncCount = (int)vsync;
			if((int)shadowQuality >= 0)
			{
				// The ShadowQuality values double as cascade counts: 0, 2 or 4.
				QualitySettings.shadowCascades = (int)shadowQuality;
			}

			// Directional lights get hard shadows at Low and Medium and soft shadows at High.
			Light[] directionals = Light.GetLights(LightType.Directional, 0);
			foreach (Light l in directionals)
			{
				switch (shadowQuality)
				{
				case ShadowQuality.Low:
				case ShadowQuality.Medium:
					l.shadows = LightShadows.Hard;
					break;
				case ShadowQuality.High:
					l.shadows = LightShadows.Soft;
					break;
				}
			}

			QualitySettings.softVegetation = softVegetation;
			// The enum values are shadow distances in world units; Off gives 0.
			QualitySettings.shadowDistance = (int)shadowDistance;
			QualitySettings.blendWeights = boneBlendWeights;

			QualitySettings.maxQueuedFrames = maxQueuedFrames;

			if (Camera.main)
			{
				// The main camera's depth texture mode is reset to none on every apply.
				Camera.main.depthTextureMode = DepthTextureMode.None;
			}
		}
	}

	[Serializable]
	public class GameplaySettings
	{
		#region Properties enum
		public enum MorphAnimationQuality : int
		{
			Off = 0,
			Minimal,
			Normal,
			Full
		}
		#endregion

		[FieldMetaData("Cloth")]
		public bool enableCloth;
		[FieldMetaData("Facial Expression")]
		public MorphAnimationQuality facialExpression = MorphAnimationQuality.Normal;
		[FieldMetaData("AI Level")]
		public AI_Level aiLevelGlobal = AI_Level.Regular;
		[FieldMetaData("High Quality Character Shadow")]
		public bool characterShadow = true;
		[FieldMetaData("Modding Enable")]
		public bool useMod = true;
		[FieldMetaData("Mouse sensitivity")]
		[Range(1, 10)]
		public int mouseSensitivity = 2;

		/// <summary>
		/// Only the character shadow and the mouse sensitivity are acted on here.
		/// </summary>
		public virtual void ApplySettings()
		{
			// Only the first UniqueShadowSun found is toggled.
			UniqueShadowSun uss = FindObjectOfType<UniqueShadowSun>();
			if (uss)
			{
				uss.enabled = this.characterShadow;
			}

			if (this.mouseSensitivity <= 0)
			{
				// Zero or negative sensitivity is raised to 1, the bottom of the inspector range.
				this.mouseSensitivity = 1;
			}
		}
	}

	[Serializable]
	public class AudioSettings
	{
		/// <summary>
		/// Not serialized, so every load starts unmuted.
		/// </summary>
		[NonSerialized]
		[FieldMetaData("Mute", Visibility.Off)]
		public bool isMute = false;

		[SerializeField]
		[FieldMetaData("Music Volume", Visibility.Visible)]
		[Range(0, 1)]
		protected float _musicVolume = 1;
		public float musicVolume
		{
			get
			{
				// Muting reports 0 without overwriting the stored volume, so unmuting brings it
				// back.
				return isMute ? 0 : _musicVolume;
			}
			set
			{
				_musicVolume = value;
			}
		}

		[FieldMetaData("SFX Volume", Visibility.Visible)]
		[Range(0, 1)]
		[SerializeField]
		protected float _soundVolume = 1;
		public float soundVolume
		{
			get
			{
				return isMute ? 0 : _soundVolume;
			}
			set
			{
				_soundVolume = value;
			}
		}

		[FieldMetaData("Voice Volume", Visibility.Visible)]
		[Range(0, 1)]
		[SerializeField]
		protected float _voiceVolume = 1;
		public float voiceVolume
		{
			get
			{
				return isMute ? 0 : _voiceVolume;
			}
			set
			{
				_voiceVolume = value;
			}
		}

		[FieldMetaData("Microphone Device", Visibility.Off)]
		public string microphoneDevice = string.Empty;

		public void ApplySettings()
		{
			// A stored device missing from the current list is replaced by the first detected
			// device; with no devices the name is cleared.
			List<string> detectedDevices = new List<string>(Microphone.devices);
			if (detectedDevices.Count > 0)
			{
				if (!detectedDevices.Contains(microphoneDevice))
				{
					microphoneDevice = detectedDevices[0];
				}
			}
			else
			{
				microphoneDevice = string.Empty;
			}
		}
	}

	[Serializable]
	public class GameTips
	{
		public Sprite mainImage;
		public string character;
		[TextArea]
		public string tips;
	}

	[Serializable]
	public class HUDElement
	{
		public GameObject _hitCheckPrefab;
		public GameObject _takeDownEventPrefab;

	}
	#endregion

	#region Scenes and Rules

	/// <summary>
	/// The scene lists, level lists and tips are plain data here; nothing in this class reads them.
	/// </summary>
	[SerializeField]
	public List<string> lobbyList = new List<string>();
	[SerializeField]
	public List<string> dressingRoomList = new List<string>();
	[SerializeField]
	public List<LevelInfo> graphicalLevelList = new List<LevelInfo>();
	[SerializeField]
	public List<LevelInfo> graphicalModLevelList = new List<LevelInfo>();
	public UnityEngine.Color[] teamColor = new UnityEngine.Color[] {Color.white, Color.cyan, Color.magenta, Color.red, Color.blue};
	
	public List<GameTips> tipsList = new List<GameTips>();

	#endregion
}
