using UnityEngine;

public class TextPulse : MonoBehaviour {
	Animator animator;
	AudioSource sound;
	// Use this for initialization
	void Start () {
		animator = gameObject.GetComponent<Animator> ();
		sound = gameObject.GetComponent<AudioSource> ();
	}
	
	// Update is called once per frame
	void Update () {
		int gameTime = NemesisGameController.Instance.gameTime;

		// Between 10 and 1 seconds left, the countdown animation is switched on.
		if (gameTime <= 10 & gameTime > 0){
			animator.SetBool("startCount", true);
		}
		// Between 5 and 1 seconds left, the sound restarts whenever it stops.
		if (gameTime <= 5 & gameTime > 0 && !sound.isPlaying){
			sound.Play();
		}
	}
}
