using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds inactive clones parented under this object. free holds clones ready to hand out, and used
/// holds those handed out.
/// </summary>
public class ObjectPool : MonoBehaviour {
	private List<GameObject> free = new List<GameObject>();
	private List<GameObject> used = new List<GameObject>();

	// Use this for initialization
	void Start () {
		// Pooled children follow this transform, so moving it far off keeps them out of view.
		transform.position = new Vector3(1000f, 0f, 0f); // far away from the scene !!
	}

	// staggered: avoid blow up the frame, so spread over several frames
	public void Init(GameObject prefab, int count, bool staggered)
	{
		// A null prefab or a count of zero or less creates nothing.
		if (prefab == null || count <= 0) {

			return;
		}

		StartCoroutine (InitCR (prefab, count, staggered));
	}

	IEnumerator InitCR(GameObject prefab, int count, bool staggered)
	{
		for (int i = 0; i < count; ++i) {
			// create clone
			GameObject clone = Instantiate(prefab);
			if (clone == null) {
				continue; // with next element
			}
			
			// set pool component
			ObjectPoolElem e = clone.GetComponent<ObjectPoolElem>();
			if (e == null) {
				e = clone.AddComponent<ObjectPoolElem>();
			}
			if (e != null) {
				e.Pool = this; // inform him from its pool!!
			}
			
			// setup clone for pooling
			clone.SetActive(false);
			clone.transform.SetParent(transform); // pool (this)
			free.Add(clone);
			
			// Creates one clone per frame, so Get may return null until creation finishes.
			if (staggered) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Returns null when the pool is empty. The object stays inactive, so the caller must activate
	/// it.
	/// </summary>
	public GameObject Get()
	{
		if (free.Count <= 0) {
			return null;
		}
		
		GameObject go = free[free.Count-1]; // take tail elem
		if (go == null) {
			free.RemoveAt(free.Count-1); // drop the destroyed elem, try the next
			return Get();
		}
		
		free.RemoveAt(free.Count-1); // pop free elem
		used.Add(go); // push busy elem
		return go;
	}
	
	public void Return(GameObject go)
	{
		if (go == null) {
			return;
		}
		
		go.SetActive(false);
		
		bool found = false;
		int index = -1 ;
		foreach (GameObject u in used) {
			++index;
			if (u == go) {
				// Removing during the foreach works only because the loop breaks right after.
				used.RemoveAt(index);
				found = true;
				break;
			}
		}
		
		// Objects not handed out by this pool are destroyed instead of pooled.
		if (!found) {
			Destroy(go);
			return;
		}
		
		free.Add(go);
	}

}
