using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Torrobex.Game;

namespace Torrobex.API
{
  /// <summary>
  /// Named profiles of key/value pairs, each kept encrypted in PlayerPrefs under the profile name.
  /// Set only marks the profile dirty unless saveNow is given.
  /// </summary>
  public static class SecurePrefs
  {
    static Dictionary<string, Dictionary<string, object>> profiles = new Dictionary<string, Dictionary<string, object>>();
    static HashSet<string> dirty = new HashSet<string>();

    public static T Get<T>( string profile, string key, T defaultValue )
    {
      Dictionary<string, object> dict = Profile( profile );
      object value;
      if ( !dict.TryGetValue( key, out value ) )
        return defaultValue;
      if ( value == null || value is T )
        return (T)value;
      return (T)Convert.ChangeType( value, typeof(T), CultureInfo.InvariantCulture );
    }

    public static void Set<T>( string profile, string key, T value, bool saveNow )
    {
      Profile( profile )[key] = value;
      dirty.Add( profile );
      if ( saveNow )
        Save( profile );
    }

    public static bool IsDirty( string profile )
    {
      return dirty.Contains( profile );
    }

    /// <summary>
    /// Null when the profile was never saved.
    /// </summary>
    public static IDictionary GetProfile( string profile )
    {
      if ( !PlayerPrefs.HasKey( profile ) )
        return null;
      return Profile( profile );
    }

    public static bool Save( string profile )
    {
      PlayerPrefs.SetString( profile, Crypt.Encrypt( Json.Serialize( Profile( profile ) ) ) );
      PlayerPrefs.Save();
      dirty.Remove( profile );
      return true;
    }

    // Read from PlayerPrefs on first use; a stored blob that cannot be read starts empty.
    static Dictionary<string, object> Profile( string profile )
    {
      Dictionary<string, object> dict;
      if ( profiles.TryGetValue( profile, out dict ) )
        return dict;

      dict = null;
      string blob = PlayerPrefs.GetString( profile, string.Empty );
      if ( !string.IsNullOrEmpty( blob ) )
      {
        try
        {
          dict = Json.Deserialize( Crypt.Decrypt( blob ) ) as Dictionary<string, object>;
        }
        catch ( Exception e )
        {
          Altitude.Log.Warning( "SecurePrefs: profile {0} unreadable: {1}", profile, e.Message );
        }
      }
      if ( dict == null )
        dict = new Dictionary<string, object>();
      profiles[profile] = dict;
      return dict;
    }
  }
}
