using System;
using System.IO;
using System.Linq;
using GarlaTo.Common;
using GarlaTo.GameRule;
using UnityEngine;
using Xunit;

public class StartTests
{
	static string[] Screen()
	{
		return GUIRecorder.Drawn.Select(d => d.ToString()).ToArray();
	}

	[Fact]
	public void TheLevelMenuStartsAServerAndTheChosenCharacterJoinsTheMatch()
	{
		string dir = Path.Combine(Path.GetTempPath(), "garlato-start-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dir);
		Engine.Reset();
		PlayerPrefs.SetString("PlayerName", "Tester");

		Example.Program.Start("level");
		Example.Program.Execute("frames 5");
		Assert.Equal(new[] { "button: Start Server", "button: Advanced settings", "button: Online Play", "button: LAN Play", "button: Direct Join:" },
			Screen().Take(5));

		Example.Program.Execute("click Start Server");
		Example.Program.Execute("frames 1");
		Assert.True(Network.isServer);
		Assert.True(GameRuleManager.Instance.IsPlaying);
		Assert.Equal(new[] { "button: Character: Trianga", "button: Character: Quadra" }, Screen().Take(2));

		Example.Program.Execute("click Character: Quadra");
		Example.Program.Execute("frames 2");
		BasicCharacterBase mine = NetStart.Instance.myCharacter;
		Assert.True(mine);
		Assert.False(mine.controlledByAI);
		Assert.Equal("Tester - Quadra 0", mine.name);
		Assert.Equal(GarlaToTag.Quadra, ((BSStandardCharacter)mine).characterTag);
		Assert.Contains(mine, BasicCharacterBase.AllCharacters);
		Assert.Same(mine.gameObject, CameraObserve.Instance.observed);
		Assert.Same(mine, NetPlayerViewer.LocalViewer.PlayerMainClass);
		Assert.Equal(new[] { "label: Chat mode: [To All]" }, Screen().Take(1));
	}
}
