/*
 * Persists the player's platform session state as typed values in one SecurePrefs profile. Each
 * static property reads or writes a single key with a fixed default. Load creates the profile on
 * first run by saving it when GetProfile returns null. IsDirty asks SecurePrefs about the
 * profile's state, and Save writes the profile out. The setters here never call Save themselves.
 */
using System.Collections;

namespace Torrobex.API
{
  public class PlatformData
  {
    /// <summary>
    /// Shared by every key in this class; each getter and setter addresses its value by this
    /// profile name plus its own key.
    /// </summary>
    const string PROFILE_NAME = "pltfrm";

    const string KEY_TRIAL_STATE = "trialState";
    /// <summary>
    /// Defaults to null rather than an empty string, unlike the other string properties, so an
    /// unset trial state can be told apart from an empty one.
    /// </summary>
    public static string trialState {
      get {
        return SecurePrefs.Get<string>( PROFILE_NAME, KEY_TRIAL_STATE, null );
      }
      set {
        SecurePrefs.Set<string>( PROFILE_NAME, KEY_TRIAL_STATE, value, false );
      }
    }

    const string KEY_PLAYER_ID = "playerId";
    public static string playerID {
      get {
        return SecurePrefs.Get<string>( PROFILE_NAME, KEY_PLAYER_ID, string.Empty );
      }
      set {
        SecurePrefs.Set<string>( PROFILE_NAME, KEY_PLAYER_ID, value, false );
      }
    }

    const string KEY_ACCESS_TOKEN = "aToken";
    public static string accessToken {
      get {
        return SecurePrefs.Get<string>( PROFILE_NAME, KEY_ACCESS_TOKEN, string.Empty);
      }
      set {
        SecurePrefs.Set<string>(PROFILE_NAME, KEY_ACCESS_TOKEN, value, false);
      }
    }

    const string KEY_ACCESS_TOKEN_EXPIRY = "aTExpiry";
    /// <summary>
    /// Reads 0 when no expiry has been stored.
    /// </summary>
    public static int accessTokenExpiry {
      get {
        return SecurePrefs.Get<int>( PROFILE_NAME, KEY_ACCESS_TOKEN_EXPIRY, 0);
      }
      set {
        SecurePrefs.Set<int>( PROFILE_NAME, KEY_ACCESS_TOKEN_EXPIRY, value, false );
      }
    }

    const string KEY_PLAYER_VERIFIED = "playerVerified";
    public static bool playerVerified {
      get {
        return SecurePrefs.Get<bool>( PROFILE_NAME, KEY_PLAYER_VERIFIED, false );
      }
      set {
        SecurePrefs.Set<bool>( PROFILE_NAME, KEY_PLAYER_VERIFIED, value, false );
      }
    }

    const string KEY_PLAYER_RESENT_ONCE = "playerResentOnce";
    public static bool playerResentOnce {
      get {
        return SecurePrefs.Get<bool>( PROFILE_NAME, KEY_PLAYER_RESENT_ONCE, false );
      }
      set {
        SecurePrefs.Set<bool>( PROFILE_NAME, KEY_PLAYER_RESENT_ONCE, value, false );
      }
    }

    const string KEY_SESSION_ID = "sId";

    public static string sessionID {
      get {
        return SecurePrefs.Get<string>( PROFILE_NAME, KEY_SESSION_ID, string.Empty );
      }
      set {
        SecurePrefs.Set<string>( PROFILE_NAME, KEY_SESSION_ID, value, false );
      }
    }

    const string KEY_FB_ID = "fbId";

    public static string fbID {
      get {
        return SecurePrefs.Get<string>( PROFILE_NAME, KEY_FB_ID, string.Empty );
      }
      set {
        SecurePrefs.Set<string>( PROFILE_NAME, KEY_FB_ID, value, false );
      }
    }

    const string KEY_SUB_STATE = "subState";

    public static bool subState {
      get {
        return SecurePrefs.Get<bool>( PROFILE_NAME, KEY_SUB_STATE, false );
      }
      set {
        SecurePrefs.Set<bool>( PROFILE_NAME, KEY_SUB_STATE, value, false );
      }
    }

    const string KEY_SUB_LAST_CHECK = "subLastCheck";

    /// <summary>
    /// Kept as a string rather than a DateTime; empty when no check has been stored.
    /// </summary>
    public static string subLastCheck {
      get {
        return SecurePrefs.Get<string>( PROFILE_NAME, KEY_SUB_LAST_CHECK, string.Empty );
      }
      set {
        SecurePrefs.Set<string>( PROFILE_NAME, KEY_SUB_LAST_CHECK, value, false );
      }
    }

    public static bool IsDirty()
    {
      return SecurePrefs.IsDirty( PROFILE_NAME );
    }

    /// <summary>
    /// Only creates the profile when GetProfile returns null; an existing profile is left as is.
    /// Nothing is copied into this class, since every property reads SecurePrefs on each access.
    /// </summary>
    public static void Load()
    {
      IDictionary profile = SecurePrefs.GetProfile( PROFILE_NAME );
      if ( null == profile )
      {
        // Save a new profile if it doesn't exist.
        SecurePrefs.Save( PROFILE_NAME );
      }
    }

    /// <summary>
    /// Returns whatever SecurePrefs.Save reports for this profile.
    /// </summary>
    public static bool Save()
    {
      return SecurePrefs.Save( PROFILE_NAME );
    }
  }
}
