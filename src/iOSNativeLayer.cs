/*
 * Declares functions resolved from the iOS app binary through DllImport("__Internal") and holds a
 * shared static JSON parameter string.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class iOSNativeLayer : MonoBehaviour {

	public static string s_jsonParams;

	#region public API

	[DllImport( "__Internal" )]
	public static extern void setJSONStringParam( string json );

	[DllImport("__Internal")]
	public static extern void startiOSGame();
    [DllImport("__Internal")]
    public static extern void returnToNemesis();

    #endregion
}
