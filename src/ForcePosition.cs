using UnityEngine;
using Altitude;

/// 
/// <summary>
/// To force a position of gameobject.
/// Removal of parent could change the local position.
/// </summary>
/// 
public class ForcePosition : MonoBehaviour, ISerializationCallbackReceiver
{
	
	[HideInInspector] public Vector3 pos;
	
	
	/// <summary>
	/// Stores the world position at serialization, so it survives the transform later getting a
	/// different parent.
	/// </summary>
	public void OnBeforeSerialize(){
		pos = transform.position;
	}
	
	public void OnAfterDeserialize(){}
	
	
	void Start(){
		// Restores that world position on start, undoing any local-position change from
		// reparenting.
		transform.position = pos;
	}
}
