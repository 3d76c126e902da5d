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

public class LobbyTests
{
	[Fact]
	public void ALevelButtonOfTheLobbyLoadsThatLevelThroughSceneLoader()
	{
		Fresh.Run();
		Example.Program.Start("lobby");
		Example.Program.Execute("frames 2");
		Assert.Contains("ui button: Load (disabled)", UnityEngine.UI.UIHost.Describe());

		Example.Program.Execute("click Level");
		Example.Program.Execute("click Load");
		Assert.Equal("[Scene]Level", SceneLoader.currentScene);
		Assert.Equal("[Scene]Level", SceneManager.GetActiveScene().name);
		Assert.True(NetStart.Instance);
	}

	[Fact]
	public void TheLobbyMusicPlaysItsPlaylistInOrderWithItsCredit()
	{
		Fresh.Run();
		Example.Program.Start("lobby");
		Example.Program.Execute("frames 70");
		Assert.Contains("label: Now Listening: Track 1 Author 1", GUIRecorder.Drawn.Select(d => d.ToString()));
		Example.Program.Execute("frames 180");
		Assert.Contains("label: Now Listening: Track 2 Author 2", GUIRecorder.Drawn.Select(d => d.ToString()));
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
		KeyValuePair<string, IDictionary<string, object>> sent = Analytics.Sent.Single(e => e.Key == "PreGameEvent");
		Assert.Equal((int)GameSettings.Instance.gameplaySettings.aiLevelGlobal, sent.Value["AI Level Global"]);
	}

	const string LevelMod = @"{ ""scenes"": { ""Assets/Canal/[Directive]ModDirectiveScene.unity"": [ { ""name"": ""Directive"", ""components"": {
		""GarlaTo.Modding.ModdingDirective"": { ""modType"": ""Level"", ""scenes"": [ { ""name"": ""Assets/Canal/[Scene]Canal.unity"" } ] } } } ],
		""Assets/Canal/[Scene]Canal.unity"": [ { ""name"": ""Main Camera"", ""tag"": ""MainCamera"", ""components"": { ""UnityEngine.Camera"": {} } },
			{ ""name"": ""NetStart"", ""components"": { ""UnityEngine.NetworkView"": {}, ""NetStart"": { ""_ServerIp"": ""127.0.0.1"" } } } ] } }";
	const string SkinMod = @"{ ""assets"": {
		""Assets/Skin/modDirective.prefab"": { ""name"": ""modDirective"", ""components"": { ""GarlaTo.Modding.ModdingDirective"": { ""modType"": ""Character"", ""Quadra_Replacement"": ""Quadra Skin"" } } },
		""Assets/Skin/Quadra Skin.prefab"": { ""name"": ""Quadra Skin"", ""children"": [ { ""name"": ""Hand"" } ],
			""components"": { ""CharacterRig"": { ""overridedHandL"": ""Hand"" } } } } }";

	[Fact]
	public void TheLobbyLoadsTheModsInTheirOrderAndOpensTheModLevel()
	{
		string dir = Fresh.Run();
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(dir);
		try
		{
			string mods = GameModManager.ModdingPath;
			Directory.CreateDirectory(mods);
			File.WriteAllText(Path.Combine(mods, "canal.mod"), LevelMod);
			File.WriteAllText(Path.Combine(mods, "skin.mod"), SkinMod);
			SaveAndLoad<List<GameModManager.ModOrder>>.Save(GameModManager.ModdingOrderFilePath,
				new List<GameModManager.ModOrder> { new GameModManager.ModOrder { isIncluded = true, path = Path.Combine(mods, "skin.mod") } });

			Example.Program.Start("lobby");
			Example.Program.Execute("frames 2");
			Assert.Equal(GameModManager.STATUS.Done, GameModManager.status);
			Assert.Contains("ui button: Canal", UnityEngine.UI.UIHost.Describe());

			Assert.Equal(new[] { ModType.Character, ModType.Level }, ModdingDirective.allDirective.Select(d => d.modType));
			Assert.Equal("canal.mod", ModdingDirective.allDirective[1].modBundle.modName);
			LevelInfo level = GameSettings.Instance.graphicalModLevelList.Single();
			Assert.Equal("[Scene]Canal", level.name);
			Assert.Equal(Path.Combine(mods, "canal.mod"), level.bundlePath);

			CharacterRig skin = Example.Scenes.Assets().characters[1].GetComponent<BSStandardCharacter>().skinPrefab;
			Assert.Equal("Quadra Skin", skin.name);
			Assert.Equal("item_L", skin.overridedHandL.name);
			Assert.True(skin._equipmentRigPrefab);
			Assert.True(skin.AnimatorComponent.runtimeAnimatorController);

			// Opened twice: the lobby's second visit neither loads the mods again nor fails to read the level's bundle.
			for (int visit = 0; visit < 2; visit++)
			{
				Example.Program.Execute("click Canal");
				Example.Program.Execute("click Load");
				Assert.Equal("[Scene]Canal", SceneManager.GetActiveScene().name);
				Example.Program.Execute("click Back to lobby");
				Example.Program.Execute("frames 2");
				Assert.Same(level, GameSettings.Instance.graphicalModLevelList.Single());
			}
			Example.Program.Execute("click Level");
			Example.Program.Execute("click Load");
			Assert.Equal("[Scene]Level", SceneManager.GetActiveScene().name);
		}
		finally
		{
			Directory.SetCurrentDirectory(cwd);
		}
	}
}
