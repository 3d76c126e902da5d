using GarlaTo.Common;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads levels by name or path through SceneManager, with the asset bundle that holds a mod
/// level, and remembers what it loaded so the server can send it to joining clients.
/// </summary>
public static class SceneLoader
{
	private static AssetBundle loadedBundle;

	static SceneLoader()
	{
		currentScene = SceneManager.GetActiveScene().name;
		currentBundlePath = string.Empty;
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	/// <summary>
	/// True from a load request until the scene has loaded.
	/// </summary>
	public static bool IsLoading { get; private set; }

	/// <summary>
	/// The level last requested, as it was named (scene name or path).
	/// </summary>
	public static string currentScene { get; private set; }

	/// <summary>
	/// The bundle of the level last requested; empty for a level built into the game.
	/// </summary>
	public static string currentBundlePath { get; private set; }

	/// <summary>
	/// Loads a level of GameSettings' level lists, or any scene by name, with the bundle its
	/// LevelInfo names. An empty name goes back to a lobby.
	/// </summary>
	public static bool LoadNextLevel(string levelPath)
	{
		string bundlePath = string.Empty;
		if (GameSettings.Instance)
		{
			LevelInfo level = GameSettings.Instance.graphicalLevelList.Find(item => item.name == levelPath)
							  ?? GameSettings.Instance.graphicalModLevelList.Find(item => item.name == levelPath);
			if (level != null)
			{
				bundlePath = level.bundlePath;
			}
		}
		return LoadNextLevel(levelPath, bundlePath);
	}

	/// <summary>
	/// Loads the level, first loading its bundle when it comes from one. Returns false, loading
	/// nothing, when the bundle cannot be loaded. An empty level goes back to a lobby of
	/// GameSettings' lobby list.
	/// </summary>
	public static bool LoadNextLevel(string levelPath, string bundlePath)
	{
		if (string.IsNullOrEmpty(levelPath))
		{
			levelPath = GameSettings.Instance.lobbyList[Random.Range(0, GameSettings.Instance.lobbyList.Count)];
			bundlePath = string.Empty;
		}
		bundlePath = bundlePath ?? string.Empty;
		if (bundlePath != currentBundlePath)
		{
			if (loadedBundle)
			{
				loadedBundle.Unload(false);
				loadedBundle = null;
			}
			if (bundlePath.Length > 0)
			{
				// A scene bundle GameModManager still holds is released first.
				GameModManager.UnloadAllSceneMod(false);
				loadedBundle = AssetBundle.LoadFromFile(bundlePath);
				if (!loadedBundle)
				{
					Debug.LogError("Cannot load the bundle " + bundlePath + " of level " + levelPath);
					currentBundlePath = string.Empty;
					return false;
				}
			}
			currentBundlePath = bundlePath;
		}
		IsLoading = true;
		currentScene = levelPath;
		SceneManager.LoadScene(levelPath);
		return true;
	}

	/// <summary>
	/// The scene name without its folders and ".unity", e.g. "Assets/Scenes/[Scene]Beach.unity"
	/// gives "[Scene]Beach".
	/// </summary>
	public static string GetSceneShortPath(this string scenePath)
	{
		return scenePath.Substring(scenePath.LastIndexOf('/') + 1).Replace(".unity", string.Empty);
	}

	private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (mode == LoadSceneMode.Single)
		{
			IsLoading = false;
		}
	}
}
