using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs in a fresh world with its own data folder, the scenes registered as the start does.
public abstract class World : IDisposable
{
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected World()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		StandIn.Reset();
		Program.RegisterScenes();
		// The game's statics that a map start reads, as a new run has them.
		PlayerData.dungeonShowPopup = true;
		PlayerData.levelAdvanced = false;
		PlayerData.iapOffer = new IAPOffer();
		PlayerData.dailyLogin = new DailyLogin();
	}

	public void Dispose()
	{
		StandIn.Reset();
		if (Directory.Exists(dataDir))
		{
			Directory.Delete(dataDir, true);
		}
	}
}
