/*
 * Shows firstLevelToast with the text from the "message" entry of the UIHelper payload. It starts
 * no timer, so it stays open until something else closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelGoalNemesisModal : MonoBehaviour {

    [SerializeField]
    public Text toastMessage;

    [SerializeField]
    public GameObject[] dontHide;

    [Tooltip("Place this in the same hierarchy as the others to be deactivated properly")]
	[Header("First Level Toast")]
    [SerializeField]
    private GameObject firstLevelToast;

    void Start () {
		firstLevelToast.SetActive(true);
		object message;
		GetComponent<Torrobex.Game.UIHelper>().GetPayload().TryGetValue("message", out message);
		toastMessage.text = message.ToString();
	}

}
