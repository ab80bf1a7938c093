/*
 * Static shortcuts that compare Nemesis.Data.GameMode with each mode. IsActive is true for
 * multiplayer or practice, but not for single player.
 */
using UnityEngine;

public static class NemesisUtil
{

	public static bool IsActive(){
		return (IsMultiplayer () || IsPractice ());
	}
	public static bool IsPractice(){
		return Nemesis.Data.GameMode == Nemesis.Data.NemesisGameMode.PRACTICE;
	}
	public static bool IsSinglePlayer(){
		return Nemesis.Data.GameMode == Nemesis.Data.NemesisGameMode.SINGLEPLAYER;
	}
	public static bool IsMultiplayer(){
		return Nemesis.Data.GameMode == Nemesis.Data.NemesisGameMode.MULTIPLAYER;
	}
	public static bool IsUnset(){
		return Nemesis.Data.GameMode == Nemesis.Data.NemesisGameMode.UNSET;
	}
}
