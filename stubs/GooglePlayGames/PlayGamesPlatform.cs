// Stand-in for the Google Play Games plugin's platform: signing out signs Social's local user out.
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public void SignOut()
		{
			((LocalUser)Social.localUser).SetAuthenticated(false);
			Debug.Log("Play Games: signed out");
		}
	}
}
