/*
 * Holds bubble layout sizes and three int-keyed tables of sprites, prefabs and audio clips in a
 * ScriptableObject, reached as a lazily loaded singleton from Resources. Unity does not serialize
 * dictionaries, so each table is copied into parallel key and value lists before serialization and
 * rebuilt from those lists after deserialization. Get methods return null for unknown keys, and
 * Set methods insert a new key or overwrite an existing one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BubbleConfig: ScriptableObject, ISerializationCallbackReceiver {
	
	static BubbleConfig instance;
	public static BubbleConfig Instance {
		get {
			// The Resources asset named BubbleConfig is loaded on first access; if it is missing,
			// instance stays null and the load is retried on the next access.
			if(instance==null) instance=Resources.Load<BubbleConfig>("BubbleConfig");
			return instance;
		}
	}
	public GameObject bubbleBase;
	public Vector2 bubbleSize=new Vector2(32f/50f,32f/50f);
	public Vector2 bubbleSpace=new Vector2(1f/50f,1f/50f);
	/// <summary>
	/// Each K list pairs index by index with its V list, forming the serialized form of the
	/// matching dictionary below.
	/// </summary>
	[SerializeField] List<int> previewK=new List<int>();
	[SerializeField] List<Sprite> previewV=new List<Sprite>();
	[SerializeField] List<int> prefabK=new List<int>();
	[SerializeField] List<GameObject> prefabV=new List<GameObject>();
	[SerializeField] List<int> clipsK=new List<int>();
	[SerializeField] List<AudioClip> clipsV=new List<AudioClip>();
	Dictionary<int,Sprite> previewD=new Dictionary<int, Sprite>();
	Dictionary<int,GameObject> prefabD=new Dictionary<int, GameObject>();
	Dictionary<int,AudioClip> clipsD=new Dictionary<int, AudioClip>();
	
	/// <summary>
	/// Coroutine alternative to Instance that loads without blocking, and does nothing if an
	/// instance is already cached.
	/// </summary>
	public static IEnumerator LoadAsyncCR()
	{
		if(instance!=null) yield break;
		ResourceRequest req=Resources.LoadAsync("BubbleConfig");
		yield return req;
		instance=(BubbleConfig)req.asset;
	}

	public Sprite GetPreview(int key) {
		if(previewD.ContainsKey(key)) return previewD[key];
		return null;
	}
	
	public void SetPreview(int key,Sprite spr) {
		if(previewD.ContainsKey(key)) previewD[key]=spr;
		else previewD.Add(key, spr);
	}
	
	public GameObject GetPrefab(int key) {
		if(prefabD.ContainsKey(key)) return prefabD[key];
		return null;
	}
	
	public void SetPrefab(int key,GameObject spr) {
		if(prefabD.ContainsKey(key)) prefabD[key]=spr;
		else prefabD.Add(key, spr);
	}
	
	public AudioClip GetClip(int key) {
		if(clipsD.ContainsKey(key)) return clipsD[key];
		return null;
	}
	
	public void SetClip(int key,AudioClip c) {
		if(clipsD.ContainsKey(key)) clipsD[key]=c;
		else clipsD.Add(key, c);
	}
	
	/// <summary>
	/// Rebuilds every list from its dictionary, so the saved data always matches the current
	/// tables.
	/// </summary>
	public void OnBeforeSerialize() {
		previewK.Clear();
		previewV.Clear();
		foreach(KeyValuePair<int,Sprite> kv in previewD) {
			previewK.Add(kv.Key);
			previewV.Add(kv.Value);
		}
		prefabK.Clear();
		prefabV.Clear();
		foreach(KeyValuePair<int,GameObject> kv in prefabD) {
			prefabK.Add(kv.Key);
			prefabV.Add(kv.Value);
		}
		
		clipsK.Clear();
		clipsV.Clear();
		foreach(KeyValuePair<int,AudioClip> kv in clipsD) {
			clipsK.Add(kv.Key);
			clipsV.Add(kv.Value);
		}
	}
	
	public void OnAfterDeserialize() {
		previewD=new Dictionary<int, Sprite>();
		// Pairs are read only up to the shorter list, so unmatched extra keys or values are
		// dropped, and a repeated key makes Add throw.
		for(int i=0;i!=Mathf.Min(previewK.Count,previewV.Count);i++) {
			previewD.Add(previewK[i], previewV[i]);
		}
		prefabD=new Dictionary<int, GameObject>();
		for(int i=0;i!=Mathf.Min(prefabK.Count,prefabV.Count);i++) {
			prefabD.Add(prefabK[i], prefabV[i]);
		}
		clipsD=new Dictionary<int, AudioClip>();
		for(int i=0;i!=Mathf.Min(clipsK.Count,clipsV.Count);i++) {
			clipsD.Add(clipsK[i], clipsV[i]);
		}
	}

}
