/*
 * Shows firstLevelToast with the text from the "message" entry of the UIHelper payload and closes
 * itself through UIMgr after secsToAutoClose seconds.
 */
using UnityEngine;
using System.Collections;
using Torrobex.Game;
using UnityEngine.UI;

public class UILevelGoalNemesis : MonoBehaviour {

    [SerializeField]
    public Text toastMessage;

    [SerializeField]
    public GameObject[] dontHide;

    [Header("First Level Toast")]
    [Tooltip("Place this in the same hierarchy as the others to be deactivated properly")]
    [SerializeField]
    private GameObject firstLevelToast;

    [SerializeField]
    public float secsToAutoClose = 2f;
    void Start () {
		firstLevelToast.SetActive(true);
		object message;
		GetComponent<Torrobex.Game.UIHelper>().GetPayload().TryGetValue("message", out message);
		toastMessage.text = message.ToString();
		// Started by name, so the coroutine method must keep the name WaitAutoCloseCR.
		StartCoroutine("WaitAutoCloseCR");
	}

    private IEnumerator WaitAutoCloseCR()
    {
        yield return new WaitForSeconds(secsToAutoClose);

        UIMgr.Close(gameObject.name);
    }

}
