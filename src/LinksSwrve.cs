/*
 * Supplies the contact, feedback and store links. Each getter starts from a built-in default. When
 * SwrveHelper.Instance exists, it asks for an attribute of the Links resource, with that default
 * as the fallback, so remote configuration can replace any link.
 */
using UnityEngine;
using Torrobex.Game;

public class LinksSwrve : ILinks
{
    private const string UID = "Links";

    public string GetContactUrl()
    {
        string defaultUrl = "mailto:contact@support.example";

        SwrveHelper swrve = SwrveHelper.Instance;
        if (swrve != null)
            defaultUrl = swrve.GetResourceAttribute(UID, "contactUrl", defaultUrl);

        return defaultUrl;
    }

    public string GetFeedbackUrl()
    {
        string defaultUrl = "http://feedback.example/form";

        SwrveHelper swrve = SwrveHelper.Instance;
        if (swrve != null)
            defaultUrl = swrve.GetResourceAttribute(UID, "feedback", defaultUrl);

        return defaultUrl;
    }

    /// <summary>
    /// Always returns the Google Play link, whatever the platform.
    /// </summary>
    public string GetStoreUrl()
    {
        return GetGooglePlayUrl();
    }

    private string GetGooglePlayUrl()
    {
        string defaultUrl = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";

        SwrveHelper swrve = SwrveHelper.Instance;
        if (swrve != null)
        {
            // When Swrve is present, the fallback switches from the web page to the store-app
            // scheme link before the lookup; only a missing SwrveHelper yields the web page.
            defaultUrl = "market://details?id=YOUR_PACKAGE_ID";
            defaultUrl = swrve.GetResourceAttribute(UID, "googlePlayAppUrl", defaultUrl);
        }

        return defaultUrl;
    }

    private string GetAppStoreUrl()
    {
        string defaultUrl = "https://itunes.apple.com/us/app/zodiac-pop!/idYOUR_APP_ID?ls=1&mt=8";

        SwrveHelper swrve = SwrveHelper.Instance;
        if (swrve != null)
        {
            // Same pattern as the Google Play getter, using the appStoreAppUrl attribute.
            defaultUrl = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
            defaultUrl = swrve.GetResourceAttribute(UID, "appStoreAppUrl", defaultUrl);
        }

        return defaultUrl;
    }
}
