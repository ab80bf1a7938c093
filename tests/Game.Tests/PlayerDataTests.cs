using System;
using System.IO;
using UnityEngine;
using Xunit;

public class PlayerDataTests : World
{
	[Fact]
	public void ProgressSurvivesANewStartAndResetWipesIt()
	{
		// An empty data folder: the start resets and saves.
		PlayerData.Load();
		string file = Path.Combine(Application.persistentDataPath, "player.sav");
		Assert.True(File.Exists(file));

		PlayerData.inventory.Set("COIN", 120);
		PlayerData.inventory.Set("GEM", 7);
		PlayerData.inventory.Set("BST_FIRE", 2);
		PlayerData.SetLife(3);
		PlayerData.SetLevelStar(1, 2);
		PlayerData.SetSign("Leo");
		PlayerData.SetTempSign("Aries");   // after the first save
		PlayerData.Save();
		Assert.DoesNotContain("COIN", File.ReadAllText(file));

		// A fresh start reads it back: the memory is emptied (Reset also writes, so the file is kept aside).
		byte[] saved = File.ReadAllBytes(file);
		PlayerData.Reset();
		File.WriteAllBytes(file, saved);
		PlayerData.Load();
		Assert.Equal(120, PlayerData.inventory.Get("COIN"));
		Assert.Equal(7, PlayerData.inventory.Get("GEM"));
		Assert.Equal(2, PlayerData.inventory.Get("BST_FIRE"));
		Assert.Equal(3, PlayerData.GetLife());
		Assert.Equal(2, PlayerData.GetLevelStar(1));
		Assert.Equal(Horoscope.Sign.Leo, PlayerData.GetSign());
		Assert.Equal(Horoscope.Sign.Aries, PlayerData.GetTempSign());

		PlayerData.Reset();
		Assert.Equal(0, PlayerData.inventory.Get("COIN"));
		Assert.Equal(0, PlayerData.GetLevelStar(1));
		Assert.Equal(Horoscope.Sign.Null, PlayerData.GetSign());
	}

	[Theory]
	[InlineData(1, 1, 1)]      // less than one interval: nothing yet
	[InlineData(1, 3700, 3)]   // two whole half-hours
	[InlineData(4, 99999, 5)]  // capped at the maximum
	public void LivesRefillOverTimeUpToTheMaximum(int life, int secondsAgo, int expected)
	{
		PlayerData.Load();
		PlayerData.SetLife(life);
		PlayerData.timePrevLife = DateTime.Now.AddSeconds(-secondsAgo).ToString(PlayerData.culture);
		PlayerData.UpdateLife();
		Assert.Equal(expected, PlayerData.GetLife());
	}

	[Fact]
	public void UnlimitedLivesExpire()
	{
		PlayerData.unliLivesExpire = DateTime.Now.AddMinutes(5);
		Assert.True(PlayerData.IsUnliLife());
		PlayerData.unliLivesExpire = DateTime.Now.AddSeconds(-1);
		Assert.False(PlayerData.IsUnliLife());
	}

	[Fact]
	public void DailyLoginCountsNewDaysAndStartsOverAfterAGap()
	{
		DailyLogin login = new DailyLogin();
		DateTime day = new DateTime(2020, 3, 1);
		Assert.True(login.Login(day, false));
		Assert.False(login.Login(day.AddHours(5), false));   // same day
		Assert.True(login.Login(day.AddDays(1), false));
		Assert.Equal(1, login.LoginCount);
		Assert.True(login.Login(day.AddDays(2), false));
		Assert.Equal(2, login.LoginCount);
		Assert.True(login.Login(day.AddDays(5), false));     // a gap breaks the streak
		Assert.Equal(1, login.LoginCount);
	}

	[Theory]
	[InlineData(6, 7)]   // yesterday's streak day 6: today the last reward's day
	[InlineData(7, 1)]   // the last reward was yesterday: the streak starts over
	public void LoadStartsTheStreakOverAfterTheLastReward(int saved, int today)
	{
		PlayerData.Load();
		PlayerData.dailyLogin.LoadDictionary(new System.Collections.Hashtable {
			{ "loginCount", saved }, { "lastLogin", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") } });
		PlayerData.Save();
		PlayerData.Load();
		Assert.Equal(today, PlayerData.dailyLogin.LoginCount);
		Assert.True(PlayerData.dailyLogin.IsNewLogin);
	}
}
