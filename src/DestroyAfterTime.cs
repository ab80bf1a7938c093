using UnityEngine;

public class DestroyAfterTime : MonoBehaviour {
	/// <summary>
	/// Counts down every frame; the object is destroyed once this reaches zero.
	/// </summary>
	public float lifeTimeSecs = 1f;
	// Update is called once per frame
	void Update () {
		lifeTimeSecs -= Time.deltaTime;
		if( lifeTimeSecs <= 0f ){
			Destroy( this.gameObject );
		}
	}
}
