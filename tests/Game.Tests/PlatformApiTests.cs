/*
 * Runs a platform server process for the whole test class and drives every request through APIMgr
 * against it, waiting on each reply with Await. A test creates a player, reads the six-digit
 * verification code from the server's output through Code, and verifies it to get a session before
 * syncing or querying. The error tests call HandleApiError directly and check the message box it
 * opens and that its OK button loads Title. The last test points the config at an address where no
 * server listens, so every request fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Torrobex.API;
using Torrobex.API.Response;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The platform server stand-in run beside the tests (PlatformServer.dll is built next to them) on a
// free port, holding two notifications; a bound port that never listens stands for a server that is down.
public class PlatformServerProcess : IDisposable
{
	public string url;
	public readonly string downUrl;
	Process process;
	/// <summary>
	/// Bound in the constructor but never told to listen, so it keeps its port taken for the
	/// fixture's lifetime.
	/// </summary>
	readonly Socket down = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
	readonly string dataFile = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N") + ".json");
	/// <summary>
	/// Maps each player id to the last verification code the server printed for it; written on the
	/// output reader's thread and read by Code on the test thread.
	/// </summary>
	readonly ConcurrentDictionary<string, string> codes = new ConcurrentDictionary<string, string>();

	public PlatformServerProcess()
	{
		// Port 0 lets the operating system choose a free loopback port, which downUrl then names.
		down.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		downUrl = "http://127.0.0.1:" + ((IPEndPoint)down.LocalEndPoint).Port + "/";
		File.WriteAllText(dataFile, "{\"notifications\":[{\"id\":1,\"title\":\"a\"},{\"id\":2,\"title\":\"b\"}]}");
		// The port is free when picked; another program may take it first, so a few tries.
		for (int i = 0; i < 3 && url == null; i++)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			// The listener only borrows a free port number; stopping it frees the port for the
			// server to bind.
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var ready = new ManualResetEventSlim();
			process = new Process { StartInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false } };
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "PlatformServer.dll"), port.ToString(), dataFile })
				process.StartInfo.ArgumentList.Add(arg);
			process.OutputDataReceived += (s, e) => {
				// Captures the player id and the six-digit code from a line such as "verification
				// code for p123: 482913".
				Match m = Regex.Match(e.Data ?? "", @"^verification code for (\S+): (\d{6})");
				if (m.Success) codes[m.Groups[1].Value] = m.Groups[2].Value;
				if ((e.Data ?? "").StartsWith("platform server listening")) ready.Set();
			};
			process.Start();
			process.BeginOutputReadLine();
			// Polls in 100 ms slices until the server prints its listening line or exits; if it
			// exits first, url stays null and the loop starts another process on a new port.
			while (!ready.Wait(100) && !process.HasExited) { }
			if (ready.IsSet) url = "http://127.0.0.1:" + port + "/";
		}
		Assert.NotNull(url);
	}

	// The code the server "sent" to that player (read from its output).
	public string Code(string player)
	{
		string code;
		// Polls for up to 200 × 25 ms, about five seconds; if no code has arrived by then, the
		// indexer below throws KeyNotFoundException and the test fails.
		for (int i = 0; i < 200 && !codes.TryGetValue(player, out code); i++) Thread.Sleep(25);
		return codes[player];
	}

	public void Dispose()
	{
		// Kill(true) also ends any child processes of the server.
		if (!process.HasExited) process.Kill(true);
		process.WaitForExit();
		down.Dispose();
		File.Delete(dataFile);
	}
}

/// <summary>
/// IClassFixture shares one server among all tests of this class, so each test uses its own random
/// player id to keep accounts apart.
/// </summary>
public class PlatformApiTests : World, IClassFixture<PlatformServerProcess>
{
	readonly PlatformServerProcess server;
	readonly string player = "p" + Guid.NewGuid().ToString("N").Substring(0, 10);

	public PlatformApiTests(PlatformServerProcess server)
	{
		this.server = server;
		// Every APIMgr request in these tests goes to this base address.
		PlatformConfig.Instance.developmentDetails.altitudeURL = server.url;
		// SecurePrefs outlives the world: no token, no session yet.
		PlatformData.accessToken = string.Empty;
		PlatformData.sessionID = string.Empty;
		PlayerData.Reset();
	}

	// Sends a request and steps frames until its callback has run (the reply comes on another thread).
	static T Await<T>(Action<Action<T>> send)
	{
		T result = default(T);
		bool done = false;
		send(r => { result = r; done = true; });
		// Steps frames so the callback can run, giving up after 1000 rounds of at least 10 ms
		// each; Assert.True then fails.
		for (int i = 0; i < 1000 && !done; i++) { StandIn.Step(); Thread.Sleep(10); }
		Assert.True(done);
		return result;
	}

	static VerifyResponse Verify(string player, string code)
	{
		// Folds the two-argument callback into a tuple so Await can carry both values.
		var r = Await<(ApiResponse, VerifyResponse)>(cb => APIMgr.PlayerVerify(player, code, (s, v) => cb((s, v))));
		Assert.Equal(ApiResponse.Success, r.Item1);
		return r.Item2;
	}

	static ApiResponse Sync(string player)
	{
		return Await<ApiResponse>(cb => APIMgr.PlayerSync(player, (s, resp) => cb(s)));
	}

	static List<object> Notifications(Dictionary<string, object> reply)
	{
		// Reduces the reply to its notification ids in order, so two lists can be compared with a
		// plain equality check.
		return ((List<object>)reply["notifications"]).Select(n => ((Dictionary<string, object>)n)["id"]).ToList();
	}

	// The error box HandleApiError shows (its message term), or null.
	static string ErrorBox()
	{
		GameObject box = GameObject.Find("UIMsgBoxOK");
		// The true argument includes inactive children; Single throws unless exactly one child is
		// named textMessage.
		return box == null ? null : box.GetComponentsInChildren<Text>(true).Single(t => t.name == "textMessage").text;
	}

	[Fact]
	public void EachRequestAnswersThroughItsCallback()
	{
		Assert.Equal((ApiResponse.Success, true), Await<(ApiResponse, bool)>(cb => APIMgr.CheckVersion((s, ok) => cb((s, ok)))));
		Assert.Equal((ApiResponse.Success, false), Await<(ApiResponse, bool)>(cb => APIMgr.TrialStatus(player, (s, ok) => cb((s, ok)))));

		Assert.Equal(ApiResponse.Success, Await<ApiResponse>(cb => APIMgr.PlayerCreate(player, cb)));
		Assert.Equal(player, PlatformData.playerID);
		Assert.Equal(VerifyResponse.Valid, Verify(player, server.Code(player)));
		Assert.NotEmpty(PlatformData.sessionID);

		var subbed = Await<(ApiResponse, bool, Dictionary<string, object>)>(cb => APIMgr.PlayerIsSubscribed(player, 0, (s, sub, data) => cb((s, sub, data))));
		Assert.Equal((ApiResponse.Success, false, (Dictionary<string, object>)null), subbed);

		// The sync uploads the player's data: the server gives it back with the subscription.
		PlayerData.inventory.Set("GEM", 123);
		Assert.Equal(ApiResponse.Success, Sync(player));
		subbed = Await<(ApiResponse, bool, Dictionary<string, object>)>(cb => APIMgr.PlayerIsSubscribed(player, 0, (s, sub, data) => cb((s, sub, data))));
		// Compared as serialized JSON, since two separate dictionaries are never equal by
		// reference.
		Assert.Equal(Json.Serialize(PlayerData.ToDictionary()), Json.Serialize(subbed.Item3));

		Assert.Equal((ApiResponse.Success, MysteryBoxResponse.Real), Await<(ApiResponse, MysteryBoxResponse)>(cb =>
			APIMgr.PlayerMysteryBox(player, PlatformManager.ForcedMboxParams.ForceReal, (s, m) => cb((s, m)))));

		var notifs = Await<(ApiResponse, Dictionary<string, object>)>(cb => APIMgr.PlayerGetNotifications(player, (s, d) => cb((s, d))));
		Assert.Equal(new List<object> { 1, 2 }, Notifications(notifs.Item2));
		notifs = Await<(ApiResponse, Dictionary<string, object>)>(cb => APIMgr.PlayerMarkNotifications(player, new[] { 1 }, (s, d) => cb((s, d))));
		Assert.Equal(new List<object> { 2 }, Notifications(notifs.Item2));
	}

	[Theory]
	[InlineData(ApiResponse.Success, null)]
	[InlineData(ApiResponse.AccessTokenInvalid, "Your login has expired. The game will restart.")]
	[InlineData(ApiResponse.SessionInvalid, "Your session has ended. The game will restart.")]
	[InlineData(ApiResponse.GatewayTimeout, "The server did not answer. The game will restart.")]
	[InlineData(ApiResponse.ServerMaintenance, "The server is down for maintenance. The game will restart.")]
	[InlineData(ApiResponse.IncompatibleVersion, "A new version is out. Please update the game.")]
	public void EachFailedStatusShowsItsErrorBoxAndOKRestarts(ApiResponse status, string message)
	{
		APIMgr.HandleApiError(status);
		StandIn.Step();
		Assert.Equal(message, ErrorBox());
		// Success opens no box, so there is no button to press.
		if (message == null) return;
		GameObject.Find("UIMsgBoxOK").GetComponent<UIMsgBoxOK>().OnButtonOK();
		Assert.Equal("Title", StandIn.ActiveScene);
	}

	[Fact]
	public void AWrongCodeStoresNoSessionAndTheServerRefusesThePlayer()
	{
		Await<ApiResponse>(cb => APIMgr.PlayerCreate(player, cb));
		string code = server.Code(player);
		// Chooses a code that cannot be the real one, whatever the server sent.
		Assert.Equal(VerifyResponse.Invalid, Verify(player, code == "123456" ? "654321" : "123456"));
		Assert.Empty(PlatformData.sessionID);
		Assert.Equal(ApiResponse.SessionInvalid, Sync(player));

		// A refused access token is dropped, and the next request fetches a new one.
		PlatformData.accessToken = "expired";
		// The expiry is pushed as far as an int allows, so the client treats the token as still
		// valid and sends it.
		PlatformData.accessTokenExpiry = int.MaxValue;
		Assert.Equal(ApiResponse.AccessTokenInvalid, Sync(player));
		Assert.Empty(PlatformData.accessToken);
		// The real code still verifies after the wrong attempt, and its session lets the next sync
		// succeed.
		Assert.Equal(VerifyResponse.Valid, Verify(player, code));
		Assert.Equal(ApiResponse.Success, Sync(player));
	}

	[Fact]
	public void WithTheServerDownEveryRequestFailsAndTheBoxRestarts()
	{
		PlatformConfig.Instance.developmentDetails.altitudeURL = server.downUrl;
		var statuses = new List<ApiResponse> {
			Await<ApiResponse>(cb => APIMgr.CheckVersion((s, ok) => cb(s))),
			Await<ApiResponse>(cb => APIMgr.TrialStatus(player, (s, ok) => cb(s))),
			Await<ApiResponse>(cb => APIMgr.PlayerCreate(player, cb)),
			Await<ApiResponse>(cb => APIMgr.PlayerVerify(player, "123456", (s, v) => cb(s))),
			Await<ApiResponse>(cb => APIMgr.PlayerIsSubscribed(player, 0, (s, sub, d) => cb(s))),
			Sync(player),
			Await<ApiResponse>(cb => APIMgr.PlayerMysteryBox(player, 0, (s, m) => cb(s))),
			Await<ApiResponse>(cb => APIMgr.PlayerGetNotifications(player, (s, d) => cb(s))),
			Await<ApiResponse>(cb => APIMgr.PlayerMarkNotifications(player, new int[0], (s, d) => cb(s))),
		};
		// A request that cannot reach any server reports Failed, never a server-side status.
		Assert.All(statuses, s => Assert.Equal(ApiResponse.Failed, s));

		// Failed falls under the generic restart message, unlike the specific statuses of the
		// theory above.
		APIMgr.HandleApiError(statuses[0]);
		StandIn.Step();
		Assert.Equal("Something went wrong. The game will restart.", ErrorBox());
		GameObject.Find("UIMsgBoxOK").GetComponent<UIMsgBoxOK>().OnButtonOK();
		Assert.Equal("Title", StandIn.ActiveScene);
	}
}
