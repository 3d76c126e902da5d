using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using GarlaTo.GameRule;
using GarlaTo.GameRule.OfficialRule;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class JoinTests
{
	static NetStart StartLevel()
	{
		Fresh.Run();
		Example.Program.Start("level");
		Example.Program.Execute("frames 5");
		return NetStart.Instance;
	}

	/// <summary>A free port below the ephemeral range, so no socket of this process is given it as well.</summary>
	static int FreeBroadcastPort()
	{
		var random = new System.Random();
		while (true)
		{
			int port = random.Next(20000, 30000);
			try { new UdpClient(new IPEndPoint(IPAddress.Loopback, port)).Dispose(); return port; }
			catch (SocketException) { }
		}
	}

	[Fact]
	public void LanPlayFindsTheHostTheServerBroadcastsAndStopsLookingAfterTenSeconds()
	{
		NetStart ns = StartLevel();
		// This process plays both ends: the server broadcasts through the level's discovery, LAN Play listens
		// through a second one, each its own NetworkTransport host (UDP on 127.0.0.1, a port free for this test).
		NetDiscoveryBase server = ns.netDiscovery;
		NetDiscoveryBase looker = ns.gameObject.AddComponent<NetDiscoveryCustom>();
		server.broadcastPort = looker.broadcastPort = FreeBroadcastPort();
		ns.netDiscovery = looker;
		Example.Program.Execute("click LAN Play");
		ns.netDiscovery = server;
		// A LAN-only server: a public one's answer from the master server would end the LAN lookup this process runs too.
		NetStart.serverSettings.isPublicServer = false;
		GameRuleManager.Instance.ActiveGameRule = GameRuleManager.Instance.AllSupportedGameRules[0];
		((PvpGameRuleOfficial.PvpOfficialRuleParams)GameRuleManager.Instance.ActiveParameters).playWithAI = false;
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Create Server");

		DateTime deadline = DateTime.UtcNow.AddSeconds(5);
		while (NetStart.HostsData.Length == 0 && DateTime.UtcNow < deadline)
			Example.Program.Execute("frames 1");
		HostData host = Assert.Single(NetStart.HostsData);
		Assert.Equal(new[] { "127.0.0.1" }, host.ip);
		Assert.Equal(NetStart.serverSettings._port, host.port);
		Assert.Equal(NetStart.serverSettings._NameGame, host.gameName);
		Assert.True(NetStart.IsRefreshHosts);

		Example.Program.Execute("frames 600");
		Assert.False(NetStart.IsRefreshHosts);
	}

	[Fact]
	public void LanPlaySkipsABroadcastThatHoldsNoHostMessage()
	{
		NetDiscoveryBase looker = StartLevel().netDiscovery;
		looker.broadcastPort = FreeBroadcastPort();
		Example.Program.Execute("click LAN Play");
		// Another program on the network broadcasts plain text with the same credentials.
		var config = new UnityEngine.Networking.ConnectionConfig();
		config.AddChannel(UnityEngine.Networking.QosType.Unreliable);
		int other = UnityEngine.Networking.NetworkTransport.AddHost(new UnityEngine.Networking.HostTopology(config, 1));
		byte[] text = System.Text.Encoding.UTF8.GetBytes("New Game");
		byte error;
		UnityEngine.Networking.NetworkTransport.StartBroadcastDiscovery(other, looker.broadcastPort, looker.key, looker.version, looker.subversion, text, text.Length, 1000, out error);

		TextWriter stderr = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		try
		{
			Thread.Sleep(200);
			Example.Program.Execute("frames 3");
		}
		finally
		{
			Console.SetError(stderr);
			// The lookup is ended here rather than 10 s on: the flag it sets is static and would outlive this run.
			NetStart.Instance.StopRefreshingHost();
		}
		Assert.DoesNotContain("Exception", log.ToString());
		Assert.Empty(NetStart.HostsData);
	}

	[Fact]
	public void OnlinePlayListsTheHostThePublicServerRegistered()
	{
		NetStart ns = StartLevel();
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Create Server");
		ns.OnlinePlay();
		Example.Program.Execute("frames 2");

		// The master server is shared by this machine's processes: others may be listed too.
		Assert.Contains(NetStart.HostsData, host => host.port == NetStart.serverSettings._port && host.gameName == NetStart.serverSettings._NameGame);
	}

	[Fact]
	public void AHostWhosePortIsTakenListensOnTheNextFreeOne()
	{
		StartLevel();
		int port = NetStart.serverSettings._port;
		var taken = new TcpListener(IPAddress.Loopback, port);
		try { taken.Start(); } catch (SocketException) { } // held by another process already
		try
		{
			Example.Program.Execute("click Start Server");
			Example.Program.Execute("click Create Server");
			Assert.True(Network.isServer);
			Assert.True(NetStart.serverSettings._port > port);
		}
		finally
		{
			taken.Stop();
		}
	}

	/// <summary>A second process (the example, its own files) hosts a match as a player starts one; this process, started
	/// in the level or come to it through the lobby, joins it through the uGUI Host field and Connect, and plays in it.</summary>
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AClientJoinsAHostInAnotherProcessThroughTheMenu(bool throughLobby)
	{
		var hostScreen = new List<string>();
		Process host = StartHost(hostScreen);
		try
		{
			Join(host, hostScreen, throughLobby);
			Example.Program.Execute("click Trianga");
			Example.Program.Execute("click Join Team 1");

			// The host's score table holds the client's viewer, named as the client is, with the client's character.
			host.StandardInput.WriteLine("key Score");
			Until(() =>
			{
				host.StandardInput.WriteLine("screen");
				return HostSays(hostScreen, "Score Label\\(Clone\\) = (Guest - Trianga)") != null;
			}, host);
			Assert.NotNull(HostSays(hostScreen, @"(\*+Player connected\*+)"));

			// The client plays the host's rule, its round timer and team scores.
			Assert.IsType<RuleTeamFreeForAll>(GameRuleBase.CurrentPlayingGameRule);
			Assert.InRange(GameRuleBase.CurrentPlayingGameRule.RoundTimer, 1, 599.9f);
			string[] screen = UIHost.Describe().ToArray();
			Assert.Contains("ui text: Team = Team: 1 Score: 0", screen);
			Assert.Contains("ui text: Team = Team: 2 Score: 0", screen);
			Assert.Contains(screen, line => line.StartsWith("ui text: Time = 09:5"));
			Assert.True(NetStart.Instance.myCharacter);
			Assert.Equal(1, NetStart.Instance.myCharacter.team);
		}
		finally
		{
			host.Kill();
			host.WaitForExit();
		}
	}

	/// <summary>A client in the other team than the host's sends an ally message: the server relays it to the sender's team.</summary>
	[Fact]
	public void AClientsAllyMessageReachesTheClientsTeam()
	{
		var hostScreen = new List<string>();
		Process host = StartHost(hostScreen);
		try
		{
			Join(host, hostScreen, false);
			Example.Program.Execute("click Trianga");
			Example.Program.Execute("click Join Team 2");
			Until(() => NetStart.Instance.myCharacter && NetStart.Instance.myCharacter.team == 2, host);

			foreach (string command in new[] { "key SwitchChat", "frames 1", "release SwitchChat", "key Chat", "frames 1", "release Chat", "frames 1", "type ChatMess hi team", "click ---Send---" })
				Example.Program.Execute(command);
			Until(() => GUIRecorder.Drawn.Any(d => d.ToString().EndsWith("[Ally]Guest: hi team")), host);
		}
		finally
		{
			host.Kill();
			host.WaitForExit();
		}
	}

	/// <summary>A second process (the example, its own files) that hosts Team Free For All as a player starts one, with
	/// Trianga on team 1; what it prints goes to the list.</summary>
	static Process StartHost(List<string> hostScreen)
	{
		string dir = Fresh.Run();
		var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" level")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = Directory.CreateDirectory(Path.Combine(dir, "host")).FullName,
		};
		start.Environment["UNITY_PERSISTENT_DATA_PATH"] = start.Environment["UNITY_DATA_PATH"] = start.WorkingDirectory;
		Process host = Process.Start(start);
		host.OutputDataReceived += (sender, line) => { lock (hostScreen) hostScreen.Add(line.Data); };
		host.ErrorDataReceived += (sender, line) => { };
		host.BeginOutputReadLine();
		host.BeginErrorReadLine();
		foreach (string command in new[] { "frames 5", "click Start Server", "click Team Free For All", "type Max Player 2", "click Create Server", "click Trianga", "click Join Team 1", "frames 5", "screen" })
			host.StandardInput.WriteLine(command);
		return host;
	}

	/// <summary>This process, as "Guest", started in the level or come to it through the lobby, joins the host through the
	/// uGUI Host field and Connect.</summary>
	static void Join(Process host, List<string> hostScreen, bool throughLobby)
	{
		// The port the host got (the next free one when its own is taken), as its chat shows it.
		int port = 0;
		Until(() => int.TryParse(HostSays(hostScreen, @"Port:(\d+)"), out port), null);

		PlayerPrefs.SetString("PlayerName", "Guest");
		Example.Program.Start(throughLobby ? "lobby" : "level");
		if (throughLobby)
			foreach (string command in new[] { "frames 5", "click Level", "click Load" })
				Example.Program.Execute(command);
		else
			// As at a fresh start of the player, SceneLoader names the level it started in (its statics outlive this process's earlier runs).
			typeof(SceneLoader).GetProperty("currentScene").GetSetMethod(true).Invoke(null, new object[] { SceneManager.GetActiveScene().name });
		Example.Program.Execute("frames 5");
		NetStart.serverSettings._port = port;
		Example.Program.Execute("type Host localhost");
		Example.Program.Execute("click Connect");
		Until(() => Network.isClient && NetPlayerViewer.LocalViewer && GameRuleManager.Instance.IsPlaying, host);
	}

	/// <summary>Runs frames here (and in the other process, when given) until the condition holds, for up to a minute.</summary>
	static void Until(Func<bool> condition, Process other)
	{
		DateTime deadline = DateTime.UtcNow.AddMinutes(1);
		while (!condition())
		{
			Assert.True(DateTime.UtcNow < deadline, "timed out");
			Thread.Sleep(20);
			Example.Program.Execute("frames 1");
			other?.StandardInput.WriteLine("frames 1");
		}
	}

	/// <summary>The first group of the last line the other process printed that matches, or null.</summary>
	static string HostSays(List<string> screen, string pattern)
	{
		lock (screen)
			return screen.Select(line => Regex.Match(line ?? "", pattern)).LastOrDefault(m => m.Success)?.Groups[1].Value;
	}

	[Fact]
	public void TheClientPlaysTheRuleAndParametersTheServerSends()
	{
		// The server: Team Tactics chosen as the play-mode button does, its parameters edited as the settings GUI does.
		StartLevel();
		GameRuleManager rules = GameRuleManager.Instance;
		rules.ActiveGameRule = rules.AllSupportedGameRules.First(r => r is RuleTeamTactics);
		var sent = (RuleTeamTactics.TTacticsParam)rules.ActiveParameters;
		sent.gameName = "Synced";
		sent.roundCount = 3;
		sent.playWithAI = false;
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Create Server");
		// What OnPlayerConnected sends a joining player.
		object[] rpc = { rules.ActiveGameRule.GetType().AssemblyQualifiedName, rules.ActiveParameters.GetType().AssemblyQualifiedName, Utils.ObjectToXMLString(rules.ActiveParameters) };

		// The client: a fresh start of the level, then the RPC arrives.
		NetStart client = StartLevel();
		Assert.False(GameRuleManager.Instance.IsPlaying);
		typeof(NetStart).GetMethod("SyncGameRuleType", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(client, rpc);

		Assert.True(GameRuleManager.Instance.IsPlaying);
		var played = Assert.IsType<RuleTeamTactics>(GameRuleBase.CurrentPlayingGameRule);
		var received = Assert.IsType<RuleTeamTactics.TTacticsParam>(played.RuleParameter);
		Assert.Equal(("Synced", 3, false), (received.gameName, received.roundCount, received.playWithAI));
	}
}
