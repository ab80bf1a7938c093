using UnityEngine;
using UnityEngine.UI;

public class loadingIconController : MonoBehaviour {

    RectTransform rt;

	// Use this for initialization
	void OnEnable () {
        rt = GetComponent<RectTransform>();
        // Reset on every enable so each showing starts upright.
        rt.rotation = Quaternion.identity;
	}
	
	// Update is called once per frame
	void Update () {
        // Turns 5 degrees clockwise per frame, so speed follows frame rate: 300 degrees a second
        // at 60 fps.
        rt.Rotate(new Vector3(0, 0, 1), -5);
    }
}
