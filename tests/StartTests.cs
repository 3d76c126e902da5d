/*
 * Hosts a Team Free For All match from the level's menu and checks that the chosen Quadra joins as
 * the local player: on team 2, not AI-controlled, listed among all characters, watched by the
 * camera and held by the local network viewer. Screen turns what GUIRecorder drew into text lines,
 * and the first line drawn must be the chat mode label.
 */
using System;
using System.IO;
using System.Linq;
using GarlaTo.Common;
using GarlaTo.GameRule;
using GarlaTo.GameRule.OfficialRule;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
	static string[] Screen()
	{
		return GUIRecorder.Drawn.Select(d => d.ToString()).ToArray();
	}

	[Fact]
	public void ThePlayModeChosenInTheMenuPlaysAndTheChosenCharacterJoinsTheMatch()
	{
		Fresh.Run();
		PlayerPrefs.SetString("PlayerName", "Tester");

		Example.Program.Start("level");
		Example.Program.Execute("frames 5");
		Assert.Contains("ui button: Team Free For All", UIHost.Describe());

		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Team Free For All");
		Example.Program.Execute("click Create Server");
		// Create Server must leave this process as the network server, running the rule that was
		// picked.
		Assert.True(Network.isServer);
		Assert.IsType<RuleTeamFreeForAll>(GameRuleBase.CurrentPlayingGameRule);

		Example.Program.Execute("click Quadra");
		Example.Program.Execute("click Join Team 2");
		Example.Program.Execute("frames 2");
		BasicCharacterBase mine = NetStart.Instance.myCharacter;
		Assert.True(mine);
		Assert.False(mine.controlledByAI);
		Assert.Equal(2, mine.team);
		Assert.Equal(GarlaToTag.Quadra, ((BSStandardCharacter)mine).characterTag);
		Assert.Contains(mine, BasicCharacterBase.AllCharacters);
		Assert.Same(mine.gameObject, CameraObserve.Instance.observed);
		Assert.Same(mine, NetPlayerViewer.LocalViewer.PlayerMainClass);
		Assert.Equal(new[] { "label: Chat mode: [To All]" }, Screen().Take(1));
	}
}
