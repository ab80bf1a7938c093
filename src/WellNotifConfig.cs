using UnityEngine;

/// <summary>
/// Praise shown after a shot that drops many bubbles: the notif of the highest dropCounts entry
/// reached is spawned.
/// </summary>
public class WellNotifConfig : ScriptableObject
{
	public int[] dropCounts = new int[0];
	public GameObject[] notifs = new GameObject[0];

	private static WellNotifConfig instance;
	public static WellNotifConfig Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<WellNotifConfig>("WellNotifConfig");
			}
			return instance;
		}
	}

	public static void CreateNotifByBubblesDropped(int dropped)
	{
		WellNotifConfig cfg = Instance;
		if (cfg == null)
		{
			return;
		}

		GameObject notif = null;
		for (int i = 0; i < cfg.dropCounts.Length && i < cfg.notifs.Length; i++)
		{
			if (dropped >= cfg.dropCounts[i])
			{
				notif = cfg.notifs[i];
			}
		}

		if (notif != null)
		{
			Instantiate<GameObject>(notif);
		}
	}
}
