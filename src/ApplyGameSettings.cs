/*
 * Applies the shared game settings at startup, after each single-mode scene load and on teardown,
 * each step gated by its own flag. Before applying, CheckValid installs this component's settings
 * object as the singleton if none is set yet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ApplyGameSettings : MonoBehaviour
{
	public GameSettings gameSettings;
	public bool applyOnLoad = true;
	public bool applyOnLevelLoad = true;
	public bool applyOnDestroy = true;

	void Awake()
	{
		Shader.WarmupAllShaders();

		this.CheckValid();

		if (this.applyOnLoad)
			this.Apply();

		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Additive scene loads are ignored.
		if (mode == LoadSceneMode.Single)
		{
			this.CheckValid();

			if (this.applyOnLevelLoad)
				this.Apply();
		}
	}

	void CheckValid()
	{
		if (!GameSettings.Instance)
		{

			GameSettings.Instance = this.gameSettings;
		}
	}

	public void Apply()
	{
		this.CheckValid();
		if (GameSettings.Instance)
		{
			GameSettings.Instance.ApplySettings();
		}

	}
	void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		if (this.applyOnDestroy)
			this.Apply();
	}
}
