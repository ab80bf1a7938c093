// Stand-in for the Facebook SDK wrapper: a local user, friends and received app requests from
// stubs/Facebook/facebook.json (copied to the output); Login always succeeds; sent app requests are logged and kept;
// deleted requests are kept in <persistentDataPath>/facebook-deleted.txt so a later start does not bring them back.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Torrobex.Game
{
	public static class FBHelper
	{
		public enum AppRequestType { AskFor, Send }

		public class User
		{
			public string userId;
			public string name;
			public string firstName;
			public Sprite photo;
			public Dictionary<string, object> customData = new Dictionary<string, object>();
		}

		public class RequestData
		{
			public string requestId;
			public string fromUserId;
			public string toUserId;
			public string message;
			public string data;
			public DateTime time;
		}

		private class Account
		{
			public User user;
			public List<User> friends = new List<User>();
			public List<RequestData> requests = new List<RequestData>();
		}

		public static bool IsLoggedIn { get; private set; }
		public static bool loginInProgress { get; private set; }
		public static User CurrentUser { get; private set; }
		public static List<User> friends { get; private set; }
		public static List<RequestData> requests { get; private set; }

		public static event Action<bool> OnUserLogin;
		public static event Action OnUserLogout;
		public static event Action onFriendsUpdate;
		public static event Action onAppRequestsReceived;
		public static event Action<User> OnUserInfoUpdate;
		public static event Action<User> OnPhotoUpdate;

		/// <summary>App requests sent this run, kept in memory.</summary>
		public static readonly List<RequestData> sentRequests = new List<RequestData>();

		/// <summary>Requests deleted, one id a line; a later check does not bring them back.</summary>
		private static string DeletedPath { get { return Path.Combine(Application.persistentDataPath, "facebook-deleted.txt"); } }

		private static Account ReadAccount()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "stubs", "Facebook", "facebook.json");
			return JsonConvert.DeserializeObject<Account>(File.ReadAllText(path));
		}

		public static void Login()
		{
			loginInProgress = true;
			Account account = ReadAccount();
			CurrentUser = account.user;
			friends = account.friends;
			requests = new List<RequestData>();
			IsLoggedIn = true;
			loginInProgress = false;
			Debug.Log("FB login: " + CurrentUser.name + ", " + friends.Count + " friends");

			if (OnUserInfoUpdate != null) OnUserInfoUpdate(CurrentUser);
			if (onFriendsUpdate != null) onFriendsUpdate();
			LoadPhoto(CurrentUser);
			foreach (User friend in friends)
				LoadPhoto(friend);
			if (OnUserLogin != null) OnUserLogin(true);
		}

		private static void LoadPhoto(User user)
		{
			user.photo = Resources.Load<Sprite>("FBPhoto/" + user.userId);
			if (OnPhotoUpdate != null) OnPhotoUpdate(user);
		}

		public static void Logout()
		{
			IsLoggedIn = false;
			CurrentUser = null;
			friends = null;
			requests = null;
			Debug.Log("FB logout");
			if (OnUserLogout != null) OnUserLogout();
		}

		public static User GetUser(string fbId)
		{
			if (CurrentUser != null && CurrentUser.userId == fbId)
				return CurrentUser;
			if (friends == null)
				return null;
			return friends.Find(u => u.userId == fbId);
		}

		/// <summary>Receives the account's app requests that were not deleted, addressed to or sent by the user.</summary>
		public static void CheckForAppRequests()
		{
			if (!IsLoggedIn)
				return;
			List<string> deleted = File.Exists(DeletedPath) ? new List<string>(File.ReadAllLines(DeletedPath)) : new List<string>();
			requests = ReadAccount().requests.FindAll(r => !deleted.Contains(r.requestId) &&
				(r.toUserId == CurrentUser.userId || r.fromUserId == CurrentUser.userId));
			Debug.Log("FB app requests: " + requests.Count);
			if (onAppRequestsReceived != null) onAppRequestsReceived();
		}

		/// <summary>Sends an app request to each friend; message carries the type, data the gift.</summary>
		public static void SendAppRequest(AppRequestType type, string data, string title, IList<string> to)
		{
			foreach (string userId in to)
			{
				sentRequests.Add(new RequestData { requestId = "sent-" + (sentRequests.Count + 1), fromUserId = CurrentUser.userId,
					toUserId = userId, message = type.ToString(), data = data, time = DateTime.Now });
				Debug.Log("FB app request " + type + " to " + userId + ": " + title + " " + data);
			}
		}

		public static void DeleteAppRequest(string requestId)
		{
			File.AppendAllLines(DeletedPath, new[] { requestId });
			if (requests != null)
				requests.RemoveAll(r => r.requestId == requestId);
			Debug.Log("FB app request deleted: " + requestId);
		}
	}
}
