using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class HoroscopeTests : World
{
	static string Day(int offset)
	{
		return DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	}

	// The horoscope download as a file in the test's folder, the config's root pointing at it; then the Title boot
	// downloads it. texts null: no file there.
	void Boot(Dictionary<string, string> texts)
	{
		string root = Path.Combine(dataDir, "horoscope");
		string dir = Path.Combine(root, Torrobex.Game.Util.GetPlatformName());
		Directory.CreateDirectory(dir);
		if (texts != null)
			File.WriteAllText(Path.Combine(dir, Horoscope.GetABFile()), JsonConvert.SerializeObject(texts));
		HoroscopeConfig.Instance.urlRoot = root + "/";
		StandIn.LoadScene("Title");
		StandIn.Step(4);
	}

	[Theory]
	[InlineData(1, 1, Horoscope.Sign.Capricorn)]
	[InlineData(1, 19, Horoscope.Sign.Capricorn)]
	[InlineData(1, 20, Horoscope.Sign.Aquarius)]
	[InlineData(2, 18, Horoscope.Sign.Aquarius)]
	[InlineData(2, 19, Horoscope.Sign.Pisces)]
	[InlineData(2, 29, Horoscope.Sign.Pisces)]
	[InlineData(3, 20, Horoscope.Sign.Pisces)]
	[InlineData(3, 21, Horoscope.Sign.Aries)]
	[InlineData(4, 19, Horoscope.Sign.Aries)]
	[InlineData(4, 20, Horoscope.Sign.Taurus)]
	[InlineData(5, 20, Horoscope.Sign.Taurus)]
	[InlineData(5, 21, Horoscope.Sign.Gemini)]
	[InlineData(6, 20, Horoscope.Sign.Gemini)]
	[InlineData(6, 21, Horoscope.Sign.Cancer)]
	[InlineData(7, 22, Horoscope.Sign.Cancer)]
	[InlineData(7, 23, Horoscope.Sign.Leo)]
	[InlineData(8, 22, Horoscope.Sign.Leo)]
	[InlineData(8, 23, Horoscope.Sign.Virgo)]
	[InlineData(9, 22, Horoscope.Sign.Virgo)]
	[InlineData(9, 23, Horoscope.Sign.Libra)]
	[InlineData(10, 22, Horoscope.Sign.Libra)]
	[InlineData(10, 23, Horoscope.Sign.Scorpio)]
	[InlineData(11, 21, Horoscope.Sign.Scorpio)]
	[InlineData(11, 22, Horoscope.Sign.Sagittarius)]
	[InlineData(12, 21, Horoscope.Sign.Sagittarius)]
	[InlineData(12, 22, Horoscope.Sign.Capricorn)]
	[InlineData(12, 31, Horoscope.Sign.Capricorn)]
	public void EveryDateGivesTheSignOfItsRange(int month, int day, Horoscope.Sign sign)
	{
		Assert.Equal(sign, Horoscope.GetSign(month, day));
	}

	[Fact]
	public void ADayTheDownloadLacksHasNoText()
	{
		Boot(new Dictionary<string, string> {
			{ Day(-1) + "/Leo/Daily", "Yesterday's text." },
			{ Day(1) + "/Leo/Daily", "Tomorrow's text." },
		});

		Assert.True(HoroscopeLoader.Instance.IsDone);
		Assert.Null(HoroscopeLoader.Instance.Error);
		Assert.Null(Horoscope.GetDaily(Horoscope.Sign.Leo));
	}
}
