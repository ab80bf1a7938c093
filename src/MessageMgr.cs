/*
 * A static inbox keeps the list of messages. LoadList fills it from saved dictionaries, and ToList
 * writes it back while leaving out the AskFor and Send entries. After Init subscribes to
 * Game.FBHelper, each batch of received app requests replaces every request-backed message with
 * fresh ones and raises the update event. Remove also deletes the matching app request and raises
 * the event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Game = Torrobex.Game;

public static class MessageMgr 
{
	public static List<Message> messages = new List<Message>();

	private static List<IDictionary> outList = new List<IDictionary>();
	
	public static event Action onMessagesUpdate;

	/// <summary>
	/// The public wrapper adds and removes handlers on the same delegate that Remove and
	/// OnAppRequestsReceived invoke.
	/// </summary>
	public static event Action OnMessagesUpdate
	{
		add { onMessagesUpdate += value; }
		remove { onMessagesUpdate -= value; }
	}

	public static void Init()
	{
		Game.FBHelper.onAppRequestsReceived += OnAppRequestsReceived;
	}

	public static void LoadList(IList list)
	{
		if(list == null) return;

		messages.Clear ();
		foreach(IDictionary dict in list)
		{
			Message m = new Message();
			m.LoadDictionary(dict);
			messages.Add (m);
		}
	}

	/// <summary>
	/// AskFor and Send messages are skipped because they are rebuilt from app requests rather than
	/// saved. The returned list is reused and is cleared on every call.
	/// </summary>
	public static IList ToList()
	{
		outList.Clear();

		foreach(Message m in messages)
		{
			if(m.type == Message.Type.AskFor)
				continue;

			if(m.type == Message.Type.Send)
				continue;

			outList.Add(m.ToDictionary());
		}

		return outList;
	}

	public static void Reset()
	{
		// clean up messages
		messages.Clear();
		// add welcome message
		AddWelcome();
	}

	public static void Remove(Message m)
	{
		messages.Remove(m);
		if(!string.IsNullOrEmpty(m.requestId))
		{
			Game.FBHelper.DeleteAppRequest(m.requestId);
		}

		if(onMessagesUpdate != null)
		{
			onMessagesUpdate();
		}
	}

	private static void AddWelcome()
	{
		Message welcome = new Message();
		if(welcome == null)
			return;

		welcome.time = DateTime.Now;
		welcome.type = Message.Type.Generic;
		welcome.text = LocConfig.Instance.inboxWelcomeMessage;

		welcome.itemCount = GlobalConfig.Instance.welcomeMessageRewardAmt;
		messages.Add(welcome);
	}

	public static void AddMoreGames()
	{
		Message moreGames = new Message();
		if(moreGames == null)
			return;
		moreGames.time = DateTime.Now;
		moreGames.type = Message.Type.MoreGames;
		moreGames.text = "UIInbox/MoreGames";
		moreGames.itemCount = 0;
		messages.Add(moreGames);
	}

	private static void OnAppRequestsReceived()
	{
		if(!Game.FBHelper.IsLoggedIn)
			return;
		if(Game.FBHelper.CurrentUser == null)
			return;
		if(Game.FBHelper.requests == null)
			return;

		string currentFbUser = Game.FBHelper.CurrentUser.userId;

		// remove all requests
		bool isFound = true;

		// Each pass removes the first message that has a requestId and then rescans, ending once a
		// full pass finds none.
		while(isFound)
		{
			isFound = false;
			for(int i = 0; i < messages.Count; i++)
			{
				if(string.IsNullOrEmpty(messages[i].requestId))
					continue;
				isFound = true;
				messages.RemoveAt(i);
				break;
			}
		}

		// add requests
		for(int i = 0; i < Game.FBHelper.requests.Count; i++)
		{
			Game.FBHelper.RequestData request = Game.FBHelper.requests[i];
			if(request == null)
				continue;

			Message m = new Message();
			if(m == null)
				continue;

			m.time = request.time;

			// The friend is always the other party of the request, whichever side the current user
			// is on.
			if(request.fromUserId != currentFbUser)
			{
				m.friend = request.fromUserId;
			}
			else
			{
				m.friend = request.toUserId;
			}

			// A request whose message matches neither name keeps the default type AskFor.
			if(request.message == Game.FBHelper.AppRequestType.AskFor.ToString())
			{
				m.type = Message.Type.AskFor;
			}
			else if(request.message == Game.FBHelper.AppRequestType.Send.ToString())
			{
				m.type = Message.Type.Send;
			}

			m.requestId = request.requestId;

			if(!string.IsNullOrEmpty(request.data))
			{
				Dictionary<string, object> dict = (Dictionary<string, object>)Game.Json.Deserialize(request.data);
				// A "TYPE" key, compared by Game.Util.StringCompare, overrides the type when its
				// value is a defined Message.Type. Any other key becomes the item; if there are
				// several, the last one wins.
				foreach(KeyValuePair<string, object> pair in dict)
				{
					if(Game.Util.StringCompare(pair.Key, "TYPE", false) == 0)
					{
						int t = (int)pair.Value;
						if(Enum.IsDefined(typeof(Message.Type), t))
						{
							m.type = (Message.Type)t;
						}
					}
					else
					{
						m.itemId = pair.Key;
						m.itemCount = (int)pair.Value;
					}
				}
			}
			else
			{
				// A request with no data is treated as one LIFE.
				m.itemId = "LIFE";
				m.itemCount = 1;
			}

			messages.Add(m);
		}
		if(onMessagesUpdate != null)
		{
			onMessagesUpdate();
		}
	}
}
