using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, as Unity's is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Fresh
{
	/// <summary>A new run of the player: a clean world whose files (settings, prefs) go to the folder, a new one by default.</summary>
	public static string Run(string dir = null)
	{
		dir = dir ?? Path.Combine(Path.GetTempPath(), "garlato-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dir);
		Engine.Reset();
		return dir;
	}
}
