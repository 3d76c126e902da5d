using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarlaTo.Common;
using GarlaTo.Modding;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test begins with Fresh.Run before starting a scene, so lobby state from an earlier test is
/// not relied on.
/// </summary>
public class LobbyTests
{
	[Fact]
	public void ALevelButtonOfTheLobbyLoadsThatLevelThroughSceneLoader()
	{
		Fresh.Run();
		Example.Program.Start("lobby");
		// The lobby runs two frames before its buttons are read, and Load must stay disabled until
		// a level has been clicked.
		Example.Program.Execute("frames 2");
		Assert.Contains("ui button: Load (disabled)", UnityEngine.UI.UIHost.Describe());

		Example.Program.Execute("click Level");
		Example.Program.Execute("click Load");
		// Both the loader's own record and the engine's active scene are checked, so the level
		// must arrive through SceneLoader.
		Assert.Equal("[Scene]Level", SceneLoader.currentScene);
		Assert.Equal("[Scene]Level", SceneManager.GetActiveScene().name);
		// Assert.True on a Unity object uses its bool conversion, which holds only for a live
		// instance.
		Assert.True(NetStart.Instance);
	}

	[Fact]
	public void ALobbyWithNoTitleSpritesStillListsItsLevels()
	{
		Fresh.Run();
		Example.Program.Start("lobby");
		// The titles are cleared before the first frame, so the lobby builds its level list with
		// no title sprites at all.
		UnityEngine.Object.FindObjectOfType<GarlaTo.Lobby.LobbyManager>().listTitles.Clear();
		Example.Program.Execute("frames 2");
		Assert.Contains("ui button: Level", UnityEngine.UI.UIHost.Describe());
	}

	[Fact]
	public void TheLobbyMusicPlaysItsPlaylistInOrderWithItsCredit()
	{
		Fresh.Run();
		Example.Program.Start("lobby");
		Example.Program.Execute("frames 70");
		Assert.Contains("label: Now Listening: Track 1 Author 1", GUIRecorder.Drawn.Select(d => d.ToString()));
		Example.Program.Execute("frames 180");
		// Track 2's credit following Track 1's shows the playlist plays in its listed order.
		Assert.Contains("label: Now Listening: Track 2 Author 2", GUIRecorder.Drawn.Select(d => d.ToString()));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheLobbyMusicStartsWithItsFirstTrackAndResumesWhereItWasPaused(bool sourceHoldsTheFirstTrack)
	{
		Fresh.Run();
		Example.Program.Start("lobby");
		// The track list is private, so it is read by reflection below.
		BGMPLayer music = UnityEngine.Object.FindObjectOfType<BGMPLayer>();
		// Its audio source holds a clip before the first frame, as an Inspector may leave one: a clip of its own, or
		// the first track itself, which has not played yet.
		var tracks = (BGMPLayer.AudioFile[])typeof(BGMPLayer).GetField("listFile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(music);
		music.Audiosource.clip = sourceHoldsTheFirstTrack ? tracks[0].audio : AudioClip.Create("Jingle", 8000, 1, 8000, false);
		Example.Program.Execute("frames 60");
		// Either way the first track must be playing: a foreign clip is replaced, and a clip that
		// already is Track 1 must not be skipped on to Track 2.
		Assert.Equal("Track 1", music.Audiosource.clip.name);
		music.Pause();
		Example.Program.Execute("frames 30");
		music.Play();
		Example.Program.Execute("frames 60");
		// Thirty paused frames still leave Track 1, so Play resumes it rather than moving to the
		// next track.
		Assert.Equal("Track 1", music.Audiosource.clip.name);
		Assert.True(music.Audiosource.isPlaying);
	}

	[Fact]
	public void StartingAServerSendsThePreGameAnalyticsEvent()
	{
		Fresh.Run();
		Example.Program.Start("level");
		Example.Program.Execute("frames 2");
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Team Free For All");
		Example.Program.Execute("click Create Server");
		// Single fails on none or on more than one, so creating a server must send the event
		// exactly once.
		KeyValuePair<string, IDictionary<string, object>> sent = Analytics.Sent.Single(e => e.Key == "PreGameEvent");
		// The enum is cast to int because the event carries the level as a number.
		Assert.Equal((int)GameSettings.Instance.gameplaySettings.aiLevelGlobal, sent.Value["AI Level Global"]);
	}

	/// <summary>A level mod: its directive scene (the same bare name in every level mod, with a value for a field the
	/// directive has not) and its level.</summary>
	static string LevelMod(string level)
	{
		// Every LEVEL is replaced, in the paths and in the scene name, so two level mods differ
		// only in folder and level scene.
		return (@"{ ""scenes"": { ""Assets/LEVEL/[Directive]ModDirectiveScene.unity"": [ { ""name"": ""Directive"", ""components"": {
		""GarlaTo.Modding.ModdingDirective"": { ""modType"": ""Level"", ""authorNote"": ""made for an older version"", ""scenes"": [ { ""name"": ""Assets/LEVEL/[Scene]LEVEL.unity"" } ] } } } ],
		""Assets/LEVEL/[Scene]LEVEL.unity"": [ { ""name"": ""Main Camera"", ""tag"": ""MainCamera"", ""components"": { ""UnityEngine.Camera"": {} } },
			{ ""name"": ""NetStart"", ""components"": { ""UnityEngine.NetworkView"": {}, ""NetStart"": { ""_ServerIp"": ""127.0.0.1"" } } } ] } }").Replace("LEVEL", level);
	}

	// Skins for Quadra and Trianga; the Trianga skin also carries a script this build lacks.
	const string SkinMod = @"{ ""assets"": {
		""Assets/Skin/modDirective.prefab"": { ""name"": ""modDirective"", ""components"": { ""GarlaTo.Modding.ModdingDirective"": { ""modType"": ""Character"",
			""Quadra_Replacement"": ""Quadra Skin"", ""Trianga_Replacement"": ""Trianga Skin"" } } },
		""Assets/Skin/Quadra Skin.prefab"": { ""name"": ""Quadra Skin"", ""children"": [ { ""name"": ""Hand"" } ],
			""components"": { ""CharacterRig"": { ""overridedHandL"": ""Hand"" } } },
		""Assets/Skin/Trianga Skin.prefab"": { ""name"": ""Trianga Skin"", ""components"": { ""CharacterRig"": {}, ""Shading.HairSway"": { ""stiffness"": 2 } } } } }";

	[Fact]
	public void TheLobbyLoadsTheModsOpensEachModLevelAndSavesTheOrderOnQuit()
	{
		string dir = Fresh.Run();
		// The working directory and Console.Error are restored in finally, so a failing assertion
		// does not leave later tests in the fresh folder or writing to the log.
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(dir);
		TextWriter stderr = Console.Error;
		try
		{
			string mods = GameModManager.ModdingPath;
			// The mod files are written before the lobby starts, so they are already there when it
			// loads mods.
			Directory.CreateDirectory(mods);
			File.WriteAllText(Path.Combine(mods, "canal.mod"), LevelMod("Canal"));
			File.WriteAllText(Path.Combine(mods, "pier.mod"), LevelMod("Pier"));
			File.WriteAllText(Path.Combine(mods, "skin.mod"), SkinMod);

			var log = new StringWriter();
			Console.SetError(log);
			Example.Program.Start("lobby");
			// A second manager that wakes while the first loads starts no second load.
			new GameObject("Second Mod Manager").AddComponent<GameModManager>();
			Example.Program.Execute("frames 4");
			// Four frames must be enough for the whole load to reach Done.
			Assert.Equal(GameModManager.STATUS.Done, GameModManager.status);
			Assert.DoesNotContain("already loaded", log.ToString());
			// The Trianga skin's unknown script only warns; the load still completes.
			Assert.Contains("Warning: The referenced script (Shading.HairSway)", log.ToString());
			// Three directives: the two level mods and the skin.
			Assert.Equal(3, ModdingDirective.allDirective.Length);
			Assert.Contains("ui button: Canal", UnityEngine.UI.UIHost.Describe());
			Assert.Contains("ui button: Pier", UnityEngine.UI.UIHost.Describe());

			// Only the contents are checked, not the list's order, so it is sorted by name first.
			LevelInfo[] levels = GameSettings.Instance.graphicalModLevelList.OrderBy(l => l.name).ToArray();
			Assert.Equal(new[] { "[Scene]Canal", "[Scene]Pier" }, levels.Select(l => l.name));
			// Each level keeps the mod file it came from as its bundle path.
			Assert.Equal(new[] { Path.Combine(mods, "canal.mod"), Path.Combine(mods, "pier.mod") }, levels.Select(l => l.bundlePath));

			CharacterRig skin = Example.Scenes.Assets().characters[1].GetComponent<BSStandardCharacter>().skinPrefab;
			Assert.Equal("Quadra Skin", skin.name);
			// Although the mod names its hand "Hand", the rig's overridden left hand ends up named
			// item_L.
			Assert.Equal("item_L", skin.overridedHandL.name);
			Assert.True(skin._equipmentRigPrefab);
			Assert.True(skin.AnimatorComponent.runtimeAnimatorController);
			Assert.Equal("Trianga Skin", Example.Scenes.Assets().characters[0].GetComponent<BSStandardCharacter>().skinPrefab.name);

			// The loading unloaded each bundle, so a mod loads again.
			Assert.True(GameModManager.LoadMods(Path.Combine(mods, "skin.mod")));
			Example.Program.Execute("frames 2");
			// Four: the first three plus the skin loaded again.
			Assert.Equal(4, ModdingDirective.allDirective.Length);

			// Each level opened twice: the lobby's second visit neither loads the mods again nor fails to read the level's bundle.
			for (int visit = 0; visit < 4; visit++)
			{
				// Even visits open Canal and odd ones Pier: Canal, Pier, Canal, Pier.
				string level = visit % 2 == 0 ? "Canal" : "Pier";
				Example.Program.Execute("click " + level);
				Example.Program.Execute("click Load");
				Assert.Equal("[Scene]" + level, SceneManager.GetActiveScene().name);
				Example.Program.Execute("click Back to lobby");
				Example.Program.Execute("frames 2");
				// Still two after each return: the lobby adds no duplicate entries for levels
				// already listed.
				Assert.Equal(2, GameSettings.Instance.graphicalModLevelList.Count);
			}
			// The built-in level must still load after the mod levels have been opened.
			Example.Program.Execute("click Level");
			Example.Program.Execute("click Load");
			Assert.Equal("[Scene]Level", SceneManager.GetActiveScene().name);

			// Quitting in the lobby saves the mod order, which the next start reads back.
			Example.Program.Execute("click Back to Lobby");
			Example.Program.Execute("frames 2");
			Assert.Equal("lobby", SceneManager.GetActiveScene().name);
			Engine.Quit();
			// Quit is what writes the order file; it is read back from the same path.
			Assert.NotNull(SaveAndLoad<List<GameModManager.ModOrder>>.Load(GameModManager.ModdingOrderFilePath));
		}
		finally
		{
			Console.SetError(stderr);
			Directory.SetCurrentDirectory(cwd);
		}
	}
}
