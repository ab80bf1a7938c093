/*
 * Shows a preview of a share image that a camera in a separate share group renders, and lets the
 * player pick its background by thumbnail or by horizontal drag before sharing. When the UI opens,
 * the payload's "shareGroup" object supplies the UIHoroscopeShare, the camera and that camera's
 * target render texture, and one thumbnail is spawned per share thumbnail path. Every background
 * change calls FlagUpdatePreview, which enables the camera and starts a countdown. When the
 * countdown ends, LateUpdate copies the render texture into the preview texture and disables the
 * camera again. The share buttons pass the same render texture to SocialUtil and log an analytics
 * event tagged with the payload's horoscope type.
 */
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Torrobex.Game;
using System.Collections.Generic;

public class UIHoroscopePreview : MonoBehaviour {
	[SerializeField] private Button buttonNext;
	[SerializeField] private Button buttonPrev;
	
	[SerializeField] private GameObject thumbnailParent;
	[SerializeField] private GameObject thumbnailPrefab;
	
	[SerializeField] private RawImage imagePreview;
	
	private UIHoroscopeShare share;
	private List<UIPreviewThumbnail> thumbnails = new List<UIPreviewThumbnail>();
	
	// RenderTexture
	private RenderTexture shareRT;
	private Camera shareCamera;
	private Texture2D texPreview;
	/// <summary>
	/// -1 means no copy is pending; a positive value is the number of LateUpdate calls left before
	/// the render texture is read back.
	/// </summary>
	private int updatePreviewCount = -1;
	
	// Analytics
	private Horoscope.Type type;

	private void Awake() {
		if(thumbnailPrefab != null) {
			thumbnailPrefab.SetActive(false);
		}
		
		// Created once and shown by the RawImage from Start onward; LateUpdate writes into it from
		// (0,0) using the render texture's width and height.
		texPreview = new Texture2D(1024, 1024);
	}
	
	private void Start() {
		if(imagePreview != null) {
			imagePreview.texture = texPreview;
		}
	}
	
    void OnUIOpening() {
		CheckForPayload();
	}
	
	/// <summary>
	/// Each missing piece ends setup with no error, leaving share null, so OnHoroscopeDrag and
	/// RefreshThumbnails return early afterwards.
	/// </summary>
	private void CheckForPayload() {
		UIHelper uiHelper = GetComponent<UIHelper>();
		if(uiHelper == null) {
			return;
		}
		
		Dictionary<string, object> payload = uiHelper.GetPayload();
		if(payload == null) {
			return;
		}
		if(!payload.ContainsKey("shareGroup")) {
			return;
		}
		
		GameObject shareGroup = (GameObject)payload["shareGroup"];
		if(shareGroup == null) {
			return;
		}
		
		share = shareGroup.GetComponentInChildren<UIHoroscopeShare>();
		if(share == null) {
			return;
		}
		
		// Camera
		shareCamera = shareGroup.GetComponentInChildren<Camera>();
		if(shareCamera != null) {
			// The camera's own target texture is the source for both the preview readback and the
			// shared image.
			shareRT = shareCamera.targetTexture;
		}
		
		// Thumbnails
		for(int i = 0; i < share.thumbnails.Length; i++) {
			string path = share.GetThumbnail(i);
			Sprite thumb = Resources.Load<Sprite>(path);
			if(thumb == null) {
				continue;
			}
			
			GameObject thumbGo = GameObject.Instantiate(thumbnailPrefab);
			if(thumbGo == null) {
				continue;
			}
			
			thumbGo.transform.SetParent(thumbnailParent.transform);
			thumbGo.transform.localScale = Vector3.one;
			thumbGo.SetActive(true);
			
			UIPreviewThumbnail t = thumbGo.GetComponent<UIPreviewThumbnail>();
			if(t == null) {
				continue;
			}
			
			t.SetParentUI(this);
			t.SetSprite(thumb);
			// Only the first thumbnail starts highlighted, matching background 0 that
			// UIHoroscopeShare.Awake selects by cycling from -1.
			t.ToggleHighlight(i == 0);
			
			thumbnails.Add(t);
		}

		// With more than four backgrounds, the thumbnail container's pivot moves to its top-left
		// corner (0,1).
		if(share.BGCount > 4) {
			RectTransform rt = thumbnailParent.GetComponent<RectTransform>();
			rt.pivot = new Vector2(0f,1f);
		}
		
		// Renders the initially selected background into the preview.
		FlagUpdatePreview();
		
		if(payload.ContainsKey("type")) {
			type = (Horoscope.Type)payload["type"];
		}
	}
	
	/// <summary>
	/// When the player is not logged in, this subscribes to the login callback and starts login;
	/// the handler unsubscribes itself on its first call, so it runs once per attempt.
	/// </summary>
	public void OnButtonFacebook() {
		if(FBHelper.IsLoggedIn) {
			OnButtonShare(true);
		} else {
			FBHelper.OnUserLogin += OnUserLogin;
			FBHelper.Login();
		}
	}
	
	private void OnUserLogin(bool isLoggedIn) {
		FBHelper.OnUserLogin -= OnUserLogin;

	}
	
	/// <summary>
	/// The quest event fires before SocialUtil.Share is called; the localized strings are filled
	/// only when a LocConfig instance exists.
	/// </summary>
	public void OnButtonShare(bool isFB) {
		SocialUtil.ShareParam param = new SocialUtil.ShareParam();
		param.useFB = isFB;
		param.renderTexture = shareRT;
		
		if(LocConfig.Instance != null) {
			param.locSubject = LocConfig.Instance.shareSubject;
			param.locMessage = LocConfig.Instance.shareMessage;
			param.locError = LocConfig.Instance.shareError;
			param.locSuccess = LocConfig.Instance.shareSuccess;
		}
		
		// report quest event
		QuestMgr.TriggerEvent(QuestEvent.HoroscopeShare);
		
		// do the share
		SocialUtil.Share(param);

		//Analytics Event
		//FB.Horoscope.FBShare
		//				  .Universal
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		// If the payload had no "type", this logs the enum's default value.
		parameters.Add("type", type.ToString());
		GameUtilSGX.AddPayloadProgress(ref parameters);

		// if share to FB
		if(isFB)
		{
			SwrveHelper.Instance.NamedEvent("FB.Horoscope.FBShare", parameters);
		}
		else
		{
			//universal share
			SwrveHelper.Instance.NamedEvent("FB.Horoscope.Universal", parameters);
		}
	}
	
    
    /// <summary>
    /// Called by a thumbnail with itself as the source. The pressed thumbnail's list index selects
    /// the background, and every other thumbnail is unhighlighted.
    /// </summary>
    public void OnPreviewClicked(object source) {
		if(source == null) {
			return;
		}
		if(!(source is UIPreviewThumbnail)) {
			return;
		}
		
		UIPreviewThumbnail pressed = (UIPreviewThumbnail)source;
		
		for(int i = 0; i < thumbnails.Count; i++) {
			UIPreviewThumbnail t = thumbnails[i];
			if(pressed == t) {
				t.ToggleHighlight(true);
				
				share.SetBG(i);
			} else {
				t.ToggleHighlight(false);
			}
		}

		FlagUpdatePreview();
	}

	public void OnHoroscopeDrag(object deltaObj) {
		if(share == null) {
			return;
		}
		
		Vector2 delta = (Vector2)deltaObj;
		
		// y component must be more flat, don't wanna pick up the UIScrollView
		if(Mathf.Abs(delta.x) < Mathf.Abs(delta.y * 2f)) {
			return;
		}
		
		// A leftward drag (negative x) steps to the next background and a rightward drag steps
		// back; CycleBG handles wrap-around.
		int dir = delta.x < 0 ? 1 : -1;
		
		share.CycleBG(dir);
		RefreshThumbnails();
		FlagUpdatePreview();
	}
	
	private void RefreshThumbnails() {
		if(share == null) {
			return;
		}
		
		int index = share.BGIndex;
		
		for(int i = 0; i < thumbnails.Count; i++) {
			UIPreviewThumbnail thumb = thumbnails[i];
			if(thumb == null) {
				continue;
			}
			
			thumb.ToggleHighlight(i == index);
		}
	}
	
	private void FlagUpdatePreview() {
		// LateUpdate counts 3→2→1→0 and copies on the third call, which gives the newly enabled
		// camera frames to render the new background first.
		updatePreviewCount = 3;
		
		if(shareCamera != null) {
			shareCamera.enabled = true; 
		}
	}
	
	/// <summary>
	/// ReadPixels reads from the active render texture, so shareRT is made active for the copy and
	/// the previous active texture is restored afterwards.
	/// </summary>
	public void LateUpdate() {
		if(updatePreviewCount < 0) {
			return;
		}
		updatePreviewCount--;
		if(updatePreviewCount != 0) {
			return;
		}

		if(shareRT == null) {
			return;
		}

		RenderTexture oldRenderTexture = RenderTexture.active;
		RenderTexture.active = shareRT;
		int w = shareRT.width;
		int h = shareRT.height;
		
		texPreview.ReadPixels(new Rect(0f,0f,w,h), 0, 0);
		texPreview.Apply();
		
		RenderTexture.active = oldRenderTexture;
		// Resetting to -1 stops further copies until the next FlagUpdatePreview call.
		updatePreviewCount = -1;
		
		if(shareCamera != null) {
			shareCamera.enabled = false;
		}
	}
}
