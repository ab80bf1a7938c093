/*
 * Puts a user's photo on this object's Image. It shows the current user when no id is set and
 * otherwise the user with that id, and it refreshes on SetFBID, on Start and on every user info
 * update.
 */
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

public class FBFace : MonoBehaviour
{
    string fbId = string.Empty;

    public void SetFBID(string id)
    {
        fbId = id;
        UpdatePhoto();
    }

    public string GetFBID()
    {
        return fbId;
    }

	void Start()
    {
        // The handler is attached to a static event, so OnDestroy removes it to stop calls on a
        // destroyed object.
        FBHelper.OnUserInfoUpdate += OnUserInfoUpdate;
        UpdatePhoto();
    }

    void OnDestroy()
    {
        FBHelper.OnUserInfoUpdate -= OnUserInfoUpdate;
    }

    void OnUserInfoUpdate(FBHelper.User user)
    {
        UpdatePhoto();
    }

    void UpdatePhoto()
    {
        FBHelper.User user = null;
        if (string.IsNullOrEmpty(fbId))
        {
            user = FBHelper.CurrentUser;
        }
        else
        {
            user = FBHelper.GetUser(fbId);
        }

        if (user == null)
        {
            return;
        }
        if (user.photo == null)
        {
            return;
        }

        Image img = GetComponent<Image>();
        if (img == null)
        {
            return;
        }
        img.sprite = user.photo;
    }
}
