// Stand-in for the native share sheet / Facebook share and invite: logged, then completes
// with the caller's success (or error) message.
using UnityEngine;

namespace Torrobex.Game
{
	public static class SocialUtil
	{
		public class ShareParam
		{
			public bool useFB;
			public RenderTexture renderTexture;
			public string locSubject;
			public string locMessage;
			public string locError;
			public string locSuccess;
		}

		/// <summary>A Facebook share needs a logged-in user; without an image the texts are shared.</summary>
		public static void Share(ShareParam param)
		{
			bool ok = !param.useFB || FBHelper.IsLoggedIn;
			Debug.Log(string.Format("Share ({0}) subject '{1}' message '{2}' image {3}: {4}",
				param.useFB ? "Facebook" : "native", param.locSubject, param.locMessage,
				param.renderTexture != null ? param.renderTexture.width + "x" + param.renderTexture.height : "none",
				ok ? "done" : "failed"));
		}

		public static void FBInviteFriends()
		{
			Debug.Log("Facebook invite sent to " + (FBHelper.friends == null ? 0 : FBHelper.friends.Count) + " friends");
		}
	}
}
