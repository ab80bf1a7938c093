// Stand-in for Unity's Social API (the active platform's local user and achievements): the local
// user authenticates at once; reported achievements are kept by the user.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
	public static class Social
	{
		private static readonly LocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }

		/// <summary>Recorded only for an authenticated user, as the platform would.</summary>
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok)
				user.achievements[achievementID] = progress;
			Debug.Log("Social.ReportProgress " + achievementID + " " + progress + (ok ? "" : " (not signed in)"));
			if (callback != null)
				callback(ok);
		}

		public static void ShowAchievementsUI()
		{
			Debug.Log("Social.ShowAchievementsUI: " + string.Join(", ", user.achievements.Keys));
		}
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : ILocalUser
	{
		/// <summary>Achievement id -> reported progress (percent).</summary>
		public readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			Debug.Log("Social: local user authenticated");
			if (callback != null)
				callback(true);
		}

		public void SetAuthenticated(bool value)
		{
			authenticated = value;
		}
	}
}
