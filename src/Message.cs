/*
 * An inbox entry holds its type, time, friend id, text and item reward. It converts to and from a
 * string-keyed dictionary for saving and loading, and it looks up the friend's profile lazily
 * through Game.FBHelper. A requestId marks an entry that comes from an app request, and this id is
 * not part of the saved dictionary.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using Game = Torrobex.Game;

public class Message 
{
	public enum Type
	{
		AskFor,	   // 0
		Send,	   // 1
		Generic,   // 2
		MoreGames, // 3

		Count,
	}

	public Type type;

	public DateTime   time;
	public string friend;

	public string text;

	public string itemId;
	public int	  itemCount;

	public string requestId;

	private Game.FBHelper.User fbUser;

	/// <summary>
	/// The user lookup is cached after the first success. While logged out, each call returns null
	/// and tries again next time.
	/// </summary>
	public Sprite GetFriendPhoto()
	{
		if(fbUser == null)
		{
			fbUser = GetFBUser(friend);
		}
		if(fbUser == null)
		{
			return null;
		}
		return fbUser.photo;
	}

	public string GetFriendName()
	{
		if(fbUser == null)
		{
			fbUser = GetFBUser(friend);
		}
		if(fbUser == null)
		{
			return null;
		}
		return fbUser.firstName;
	}

	private Dictionary<string, object> outDict = new Dictionary<string, object>();

	/// <summary>
	/// Both the parse and the format use the same fixed culture, so saved times read back the same
	/// regardless of the device locale.
	/// </summary>
	public static CultureInfo culture = new CultureInfo("en-US");

	public void LoadDictionary(IDictionary dict)
	{
		if(dict == null)
			return;

		string timeString = string.Empty;
		int typeInt = 0;

		Game.SaveUtil.Assign<int>(dict, "type", ref typeInt);
		Game.SaveUtil.Assign<string>(dict, "time", ref timeString);
		Game.SaveUtil.Assign<string>(dict, "friend", ref friend);
		Game.SaveUtil.Assign<string>(dict, "text", ref text);
		Game.SaveUtil.Assign<string>(dict, "itemId", ref itemId);
		Game.SaveUtil.Assign<int>(dict, "itemCount", ref itemCount);

		// An out-of-range type value leaves the current type in place, which for a new message is
		// the default AskFor.
		if(typeInt < (int)Type.Count)
		{
			type = (Type)typeInt;
		}
		if(!string.IsNullOrEmpty(timeString))
		{
			time = DateTime.Parse(timeString, culture);
		}
	}
	
	/// <summary>
	/// The same dictionary instance is returned every time, so each call overwrites the values a
	/// caller got from the previous call.
	/// </summary>
	public IDictionary ToDictionary()
	{
		if(outDict.Count <= 0) InitDictionary();

		outDict["type"] = (int)type;
		outDict["time"] = time.ToString(culture);
		outDict["friend"] = friend;
		outDict["text"] = text;
		outDict["itemId"] = itemId;
		outDict["itemCount"] = itemCount;
		return outDict;
	}

	public override string ToString() 
	{
		return JsonUtility.ToJson (this, true);
	}
	
	private void InitDictionary()
	{
		outDict.Add("type", null);
		outDict.Add("time", null);
		outDict.Add("friend", null);
		outDict.Add("text", null);
		outDict.Add("itemId", null);
		outDict.Add("itemCount", null);
	}

	private Game.FBHelper.User GetFBUser(string fbId)
	{
		if(Game.FBHelper.IsLoggedIn)
		{
			return Game.FBHelper.GetUser(fbId);
		}
		return null;
	}
}
