// Stand-in for the OS local notifications: registering is kept and logged.
using UnityEngine;

namespace Torrobex.Game
{
	public static class LocalNotif
	{
		public static bool IsRegistered { get; private set; }

		public static void Register()
		{
			IsRegistered = true;
			Debug.Log("Local notifications registered");
		}
	}
}
