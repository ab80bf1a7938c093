/*
 * Adds this bucket's score when a collider on the BubbleFree layer enters its trigger, fires the
 * placard animation, plays a sound and shows a pooled score popup. Start sets the score to 20 when
 * NemesisUtil.IsActive() is true, then builds the popup pool under this object if a prefab is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class Bucket : MonoBehaviour
{
	[SerializeField] private int score;
	[SerializeField] private Animator placard;
	[SerializeField] private GameObject fxScorePrefab;
	[SerializeField] private AudioClip sfx;
	private ObjectPool scoreFXPool;

	private void Start()
	{
		if (NemesisUtil.IsActive()) {
			score = 20;
		}
		InitScoreFX();
	}

	protected virtual void InitScoreFX() {
		var prefab = fxScorePrefab;
		if (prefab == null) {
			return;
		}

		var go = new GameObject("ScoreFXPool");
		if (go == null) {
			return;
		}

		go.transform.SetParent(transform);

		scoreFXPool = go.AddComponent<ObjectPool>();
		if (scoreFXPool == null) {
			return;
		}
		scoreFXPool.Init(prefab, 10, true);
	}

	private void OnTriggerEnter2D (Collider2D other)
	{
		if (other.gameObject == null) {
			return;
		}

		if (other.gameObject.layer != LayerMask.NameToLayer("BubbleFree")) {
			return;
		}

		// Scoring happens on every trigger enter, so a bubble that leaves and enters again scores
		// again.
		GSBubbleShoot.Instance.Score += score;
		if (placard != null) {
			placard.SetTrigger("Trigger");
		}
		AudioMgrSGX.Instance.PlaySFX(sfx);

		if (scoreFXPool == null) {
			return;
		}

		var scoreFX = scoreFXPool.Get();
		if (scoreFX == null) {
			return;
		}

		// The popup appears at the bucket's position, and the first Text found in its children
		// shows the score.
		scoreFX.SetActive(true);
		scoreFX.transform.position = transform.position;
		var scoreText = scoreFX.GetComponentInChildren<Text>();
		if (scoreText != null) {
			scoreText.text = score.ToString();
		}
	}
}
