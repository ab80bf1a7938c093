using UnityEngine;
using Altitude;

/// <summary>
/// Starts a tutorial when its trigger fires and it is not done yet: its text shows in a message box
/// whose OK calls EndTutorial, which marks it done. One tutorial runs at a time.
/// </summary>
public class TutorialMgr : MonoBehaviour
{
	private static TutorialMgr instance;
	public static TutorialMgr Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("TutorialMgr");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TutorialMgr>();
			}
			return instance;
		}
	}

	public Tutorial CurrentTutorial { get; private set; }

	public void TriggerTutorial(Tutorial.Trigger trigger, string param = null)
	{
		if (CurrentTutorial != null || TutorialConfig.Instance == null)
		{
			return;
		}

		foreach (Tutorial t in TutorialConfig.Instance.tutorials)
		{
			if (t.trigger != trigger || PlayerData.IsTutorialDone(t.name))
			{
				continue;
			}
			if (!string.IsNullOrEmpty(t.param) && t.param != param)
			{
				continue;
			}
			StartTutorial(t);
			return;
		}
	}

	public void StartTutorialByName(string name, bool force)
	{
		if (TutorialConfig.Instance == null)
		{
			return;
		}

		foreach (Tutorial t in TutorialConfig.Instance.tutorials)
		{
			if (t.name != name)
			{
				continue;
			}
			if (force || !PlayerData.IsTutorialDone(t.name))
			{
				StartTutorial(t);
			}
			return;
		}
	}

	public void EndTutorial()
	{
		if (CurrentTutorial == null)
		{
			return;
		}
		Log.Debug("Tutorial done: {0}", CurrentTutorial.name);
		PlayerData.SetTutorialDone(CurrentTutorial.name);
		CurrentTutorial = null;
	}

	private void StartTutorial(Tutorial t)
	{
		Log.Debug("Tutorial start: {0}", t.name);
		CurrentTutorial = t;
		Torrobex.Game.UIMsgBoxOK.Open(t.text, EndTutorial);
	}
}
