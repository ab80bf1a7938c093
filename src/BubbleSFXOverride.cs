/*
 * Holds an inspector-set array of BubbleSFX entries on a GameObject.
 */
using UnityEngine;

public class BubbleSFXOverride : MonoBehaviour {
	
	public BubbleSFX[] sfx;
	
}
