using UnityEngine;

//This class sets the "Trigger" animator trigger for the bucket when anything enters the trigger collider.
[RequireComponent (typeof(Animator))]
[RequireComponent (typeof(Collider2D))]
public class BucketAnimator : MonoBehaviour
{
    Animator animator;

	// Use this for initialization
	void Start ()
    {
        animator = GetComponent<Animator>();	
	}
	
    void OnTriggerEnter2D(Collider2D col)
    {
        // Skips a missing or destroyed Animator; the trigger stays set until a transition consumes
        // it.
        if (animator != null)
            animator.SetTrigger("Trigger");
    }
}
