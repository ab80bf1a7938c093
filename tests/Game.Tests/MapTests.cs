using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;
using Xunit;

public class MapTests : World
{
	// The start as the program makes it: Title, the loader, then the map and its start sequence.
	void StartToMap()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
	}

	static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
	}

	[Fact]
	public void StartReachesTheMapAndALevelClickOpensLevelSelect()
	{
		StartToMap();
		Assert.True(UIMgr.IsTopLayerUI("UIMap"));
		List<MapChunk> chunks = GSMap.Instance.GetChunks();
		Assert.Equal(new[] { "Zone1", "Zone2", "MapEnd" }, chunks.Select(c => c.name));
		Assert.Same(chunks[0], GSMap.Instance.GetChunkCurrent());

		MapButton button = chunks[0].GetNode(0).GetComponentInChildren<MapButton>();
		Assert.Equal("1", button.GetComponentInChildren<Text>().text);
		button.OnClick();
		Assert.True(UIMgr.IsOpen("UILevelSelect"));
	}

	[Theory]
	[InlineData(2, false)]
	[InlineData(4, true)]
	public void ZoneGateOpensOnlyWithTheStarsItAsks(int stars, bool opens)
	{
		StartToMap();
		PlayerData.SetLevelStar(0, stars / 2);
		PlayerData.SetLevelStar(1, stars / 2);
		MapChunk zone = GSMap.Instance.GetChunks()[0];
		GSMap.Instance.RefreshLevels(false);
		int gems = PlayerData.inventory.Get("GEM");

		UIMapZoneGate gate = UIMgr.Open("UIMapZoneGate", new Dictionary<string, object> { { "chunk", zone }, { "chunkNext", null } }).GetComponent<UIMapZoneGate>();
		Assert.Equal(opens, Field<Button>(gate, "buttonAccept").gameObject.activeSelf);
		if (opens)
		{
			gate.OnButtonAccept();
			Assert.Equal(gems + 10, PlayerData.inventory.Get("GEM"));
			Assert.True(PlayerData.inventory.Get("Zone1") > 0);
			Assert.False(UIMgr.IsOpen("UIMapZoneGate"));
		}
	}

	[Fact]
	public void SettingsKeepAudioAndResetAsksFirst()
	{
		StartToMap();
		UISettings settings = UIMgr.Open("UISettings").GetComponent<UISettings>();
		settings.OnMusicChanged(false);
		settings.OnSFXChanged(true);
		Assert.Equal(0, PlayerPrefs.GetInt("BGM", 1));
		Assert.Equal(1, PlayerPrefs.GetInt("SFX", 0));

		PlayerData.SetLevelStar(0, 3);
		settings.OnResetData();
		Assert.Equal(3, PlayerData.GetLevelStar(0));
		Object.FindObjectOfType<UIMsgBoxYesNo>().OnButtonYes();
		Assert.Equal(0, PlayerData.GetLevelStar(0));
		StandIn.Step();
		Assert.NotNull(Object.FindObjectOfType<UITitle>());
	}

	[Fact]
	public void HowToPlayStaysWithinItsPages()
	{
		UIHowToPlay howTo = UIMgr.Open("UIHowToPlay").GetComponent<UIHowToPlay>();
		StandIn.Step();
		howTo.OnBtnPrev();
		Assert.Equal(0, Field<int>(howTo, "index"));
		howTo.OnBtnNext();
		howTo.OnBtnNext();
		howTo.OnBtnNext();
		Assert.Equal(2, Field<int>(howTo, "index"));
	}
}
