/*
 * Lets a pooled object hand itself back to its ObjectPool; it does nothing when no pool is set.
 */
using UnityEngine;

public class ObjectPoolElem : MonoBehaviour {
	private ObjectPool pool;

	public ObjectPool Pool {
		get { return pool ; } set { pool = value ; }
	}
	
	public void ReturnToPool()
	{
		if (pool == null) {
			return;
		}
		
		pool.Return(gameObject);
	}
}
