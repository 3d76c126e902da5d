using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Example
{
	/// <summary>Marks a method of <see cref="Scenes"/> that fills the scene of one of these names.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class SceneAttribute : Attribute
	{
		public readonly string[] Names;
		public SceneAttribute(params string[] names) { Names = names; }
	}

	/// <summary>
	/// The scenes, built in code: the objects and Inspector values a Unity scene and its prefabs would hold,
	/// with blank placeholders for art. One file a scene.
	/// </summary>
	public static partial class Scenes
	{
		public static void Fill(string name)
		{
			MethodInfo build = typeof(Scenes).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.GetCustomAttribute<SceneAttribute>()?.Names.Contains(name, StringComparer.OrdinalIgnoreCase) == true);
			if (build == null)
			{
				// A scene from a loaded asset bundle already holds its objects.
				if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(name).GetRootGameObjects().Length == 0)
					Debug.LogWarning("The host has no scene named " + name + "; it stays empty.");
				return;
			}
			build.Invoke(null, null);
		}

		/// <summary>The names of each scene the host builds.</summary>
		static IEnumerable<string[]> AllNames()
		{
			return typeof(Scenes).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Select(m => m.GetCustomAttribute<SceneAttribute>()?.Names).Where(n => n != null);
		}

		/// <summary>The own name of every scene the host builds.</summary>
		public static string[] Names()
		{
			return AllNames().Select(n => n[n.Length - 1]).ToArray();
		}

		/// <summary>The scene's own name, the last of its names ("level" is "[Scene]Level"): the name the game sees.</summary>
		public static string FullName(string name)
		{
			string[] names = AllNames().FirstOrDefault(n => n.Contains(name, StringComparer.OrdinalIgnoreCase));
			return names != null ? names[names.Length - 1] : name;
		}
	}
}
