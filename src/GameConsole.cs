using UnityEngine;

/// <summary>
/// Developer console. The back-quote key opens and closes it; while open it has buttons for the
/// switches the other scripts read: DebugMode (extra logs, labels and debug-only settings) and
/// NoOnGUI (hides the IMGUI overlays). LastFPS is the frame rate of the last frame.
/// </summary>
public class GameConsole : MonoBehaviour
{
	public static bool DebugMode;
	public static bool NoOnGUI;
	public static bool ToggleConsole;
	public static float LastFPS;

	void Update()
	{
		if (Time.unscaledDeltaTime > 0)
		{
			LastFPS = 1f / Time.unscaledDeltaTime;
		}
		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			ToggleConsole = !ToggleConsole;
		}
	}

	void OnGUI()
	{
		if (ToggleConsole)
		{
			GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height / 3));
			GUILayout.Label("Console: " + LastFPS.ToString("0") + " fps, debug mode " + (DebugMode ? "on" : "off") + ", GUI " + (NoOnGUI ? "hidden" : "shown"));
			if (GUILayout.Button("Debug mode"))
			{
				DebugMode = !DebugMode;
			}
			if (GUILayout.Button("Hide GUI"))
			{
				NoOnGUI = !NoOnGUI;
			}
			GUILayout.EndArea();
		}
	}
}
