using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The host: what the Unity player does. It builds the scene the game expects (Scenes.*), then runs
	/// the frame loop and feeds it the input read from standard input.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string scene = args.Length > 0 ? args[0] : "level";
			Scenes.LegacyMenu = args.Contains("--legacy-menu");
			Start(scene);
			string line;
			while (!Application.quitRequested && (line = Console.ReadLine()) != null)
			{
				if (!Execute(line)) break;
			}
			Engine.Quit();
			return 0;
		}

		/// <summary>Builds the named scene as the player's first scene, and every scene loaded later.</summary>
		public static void Start(string scene)
		{
			Input.Init();
			// The machine's capture devices, and the player's build settings: the game's scenes, the lobby first.
			Microphone.AddDevice("Built-in Microphone");
			Microphone.AddDevice("USB Microphone");
			Engine.BuildScenes.Clear();
			Engine.BuildScenes.AddRange(Scenes.Names().OrderBy(name => name != "lobby"));
			if (!s_Hooked)
			{
				s_Hooked = true;
				SceneManager.sceneLoaded += (loaded, mode) => Scenes.Fill(loaded.name);
			}
			SceneManager.LoadScene(Scenes.FullName(scene));
		}

		static bool s_Hooked;

		/// <summary>Runs one input command; false on quit.</summary>
		public static bool Execute(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			string rest = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "frames":
					int n;
					Engine.Frames(int.TryParse(rest, out n) ? n : 1);
					break;
				case "click":
					GUIRecorder.QueueClick(rest);
					UIHost.Click(rest);
					Engine.Frame();
					break;
				case "type":
					// A label may hold spaces: the longest label a control answers to wins.
					int space = rest.Length;
					while (space > 0 && !UIHost.Type(rest.Substring(0, space), space < rest.Length ? rest.Substring(space + 1) : ""))
						space = rest.LastIndexOf(' ', space - 1);
					// No uGUI control: each split is offered to the IMGUI fields, the longest label first.
					for (int at = rest.LastIndexOf(' '); space <= 0 && at > 0; at = rest.LastIndexOf(' ', at - 1))
						GUIRecorder.QueueText(rest.Substring(0, at), rest.Substring(at + 1));
					Engine.Frame();
					break;
				case "key":
					Input.Hold(rest);
					break;
				case "axis":
					string[] parts = rest.Split(' ');
					Input.SetAxis(string.Join(" ", parts.Take(parts.Length - 1)), float.Parse(parts.Last(), System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "release":
					Input.Release(rest);
					break;
				case "screen":
					foreach (var drawn in GUIRecorder.Drawn) Console.WriteLine(drawn);
					foreach (string control in UIHost.Describe()) Console.WriteLine(control);
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("commands: frames N | click LABEL | type LABEL TEXT | key NAME | axis NAME VALUE | release NAME | screen | quit");
					break;
			}
			return true;
		}
	}
}
