using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GarlaTo.GameRule;
using GarlaTo.GameRule.OfficialRule;
using UnityEngine;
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

	[Fact]
	public void LanPlayFindsTheHostTheServerBroadcastsAndStopsLookingAfterTenSeconds()
	{
		NetStart ns = StartLevel();
		// This process plays both ends: the server broadcasts through the level's discovery, LAN Play listens
		// through a second one, each its own NetworkTransport host (UDP on 127.0.0.1, a port free for this test).
		NetDiscoveryBase server = ns.netDiscovery;
		NetDiscoveryBase looker = ns.gameObject.AddComponent<NetDiscoveryCustom>();
		// A free port below the ephemeral range, so the server's own socket is never given it as well.
		var random = new System.Random();
		for (int port = random.Next(20000, 30000); server.broadcastPort != port; port = random.Next(20000, 30000))
			try { new UdpClient(new IPEndPoint(IPAddress.Loopback, port)).Dispose(); server.broadcastPort = looker.broadcastPort = port; }
			catch (SocketException) { }
		ns.netDiscovery = looker;
		Example.Program.Execute("click LAN Play");
		ns.netDiscovery = server;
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
	public void OnlinePlayListsTheHostThePublicServerRegistered()
	{
		NetStart ns = StartLevel();
		ns.localServerSettings.isPublicServer = true;
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Create Server");
		ns.OnlinePlay();
		Example.Program.Execute("frames 2");

		HostData host = Assert.Single(NetStart.HostsData);
		Assert.Equal(NetStart.serverSettings._NameGame, host.gameName);
		Assert.Equal(NetStart.serverSettings._port, host.port);
	}

	[Fact]
	public void DirectJoinConnectsToTheTypedAddressOnTheServerPort()
	{
		StartLevel();
		TextWriter stderr = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		try
		{
			Example.Program.Execute("type Host localhost");
			Example.Program.Execute("click Connect");
			Example.Program.Execute("frames 1");
		}
		finally
		{
			Console.SetError(stderr);
		}
		Assert.Contains("Network.Connect: no server in this process answers localhost:" + NetStart.serverSettings._port, log.ToString());
		Assert.False(NetStart.IsConnecting); // OnFailedToConnect arrived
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
