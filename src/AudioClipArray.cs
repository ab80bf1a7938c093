/*
 * Unity component holding a list of audio clips assigned in the inspector.
 */
using UnityEngine;

public class AudioClipArray : MonoBehaviour
{
	public AudioClip[] clips = null;
}
