// Replacement for UnityPatterns' ObjectPool (renamed ObjectPoolSupervise by the app): pools of inactive copies of a prefab, spawned and recycled
using System.Collections.Generic;
using UnityEngine;

[StandIn]
public sealed class ObjectPoolSupervise : MonoBehaviour
{
	private static ObjectPoolSupervise _instance;
	private static readonly List<GameObject> tempList = new List<GameObject> ();

	// prefab -> its pooled (inactive) copies; spawned copy -> its prefab
	private readonly Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>> ();
	private readonly Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject> ();

	public static ObjectPoolSupervise instance
	{
		get {
			if (_instance != null) {
				return _instance;
			}
			_instance = FindObjectOfType<ObjectPoolSupervise> ();
			if (_instance != null) {
				return _instance;
			}
			var obj = new GameObject ("ObjectPool");
			DontDestroyOnLoad (obj);
			_instance = obj.AddComponent<ObjectPoolSupervise> ();
			return _instance;
		}
	}

	public static void CreatePool<T> (T prefab, int initialPoolSize) where T : Component
	{
		CreatePool (prefab.gameObject, initialPoolSize);
	}

	public static void CreatePool (GameObject prefab, int initialPoolSize)
	{
		if (prefab != null && !instance.pooledObjects.ContainsKey (prefab)) {
			var list = new List<GameObject> ();
			instance.pooledObjects.Add (prefab, list);
			if (initialPoolSize > 0) {
				bool active = prefab.activeSelf;
				prefab.SetActive (false);
				Transform parent = instance.transform;
				while (list.Count < initialPoolSize) {
					var obj = (GameObject)Instantiate (prefab);
					obj.transform.parent = parent;
					list.Add (obj);
				}
				prefab.SetActive (active);
			}
		}
	}

	public static T Spawn<T> (T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
	{
		return Spawn (prefab.gameObject, parent, position, rotation).GetComponent<T> ();
	}

	// the app calls the one-argument form directly (the original has it only as an extension method)
	public static GameObject Spawn (GameObject prefab)
	{
		return Spawn (prefab, null, Vector3.zero, Quaternion.identity);
	}

	// takes a pooled copy or makes a new one; a prefab without a pool gets a plain copy
	public static GameObject Spawn (GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		List<GameObject> list;
		GameObject obj = null;
		bool pooled = instance.pooledObjects.TryGetValue (prefab, out list);
		while (pooled && obj == null && list.Count > 0) {
			obj = list[0];
			list.RemoveAt (0);
		}
		if (obj == null) {
			obj = (GameObject)Instantiate (prefab);
		}
		Transform trans = obj.transform;
		trans.parent = parent;
		trans.localPosition = position;
		trans.localRotation = rotation;
		obj.SetActive (true);
		if (pooled) {
			instance.spawnedObjects.Add (obj, prefab);
		}
		return obj;
	}

	public static void Recycle<T> (T obj) where T : Component
	{
		Recycle (obj.gameObject);
	}

	// back to its pool, inactive; an object that was not spawned from a pool is destroyed
	public static void Recycle (GameObject obj)
	{
		GameObject prefab;
		if (instance.spawnedObjects.TryGetValue (obj, out prefab)) {
			instance.pooledObjects[prefab].Add (obj);
			instance.spawnedObjects.Remove (obj);
			obj.transform.parent = instance.transform;
			obj.SetActive (false);
		} else {
			Destroy (obj);
		}
	}

	public static void RecycleAll<T> (T prefab) where T : Component
	{
		RecycleAll (prefab.gameObject);
	}

	public static void RecycleAll (GameObject prefab)
	{
		foreach (var item in instance.spawnedObjects) {
			if (item.Value == prefab) {
				tempList.Add (item.Key);
			}
		}
		for (int i = 0; i < tempList.Count; ++i) {
			Recycle (tempList[i]);
		}
		tempList.Clear ();
	}

	// the app's name for the original's static IsSpawned
	public bool IsInSpawn (GameObject obj)
	{
		return spawnedObjects.ContainsKey (obj);
	}

	public static int CountPooled<T> (T prefab) where T : Component
	{
		return CountPooled (prefab.gameObject);
	}

	public static int CountPooled (GameObject prefab)
	{
		List<GameObject> list;
		return instance.pooledObjects.TryGetValue (prefab, out list) ? list.Count : 0;
	}

	public static int CountSpawned<T> (T prefab) where T : Component
	{
		return CountSpawned (prefab.gameObject);
	}

	public static int CountSpawned (GameObject prefab)
	{
		int count = 0;
		foreach (var instancePrefab in instance.spawnedObjects.Values) {
			if (prefab == instancePrefab) {
				++count;
			}
		}
		return count;
	}

	public static List<GameObject> GetPooled (GameObject prefab, List<GameObject> list, bool appendList)
	{
		if (list == null) {
			list = new List<GameObject> ();
		}
		if (!appendList) {
			list.Clear ();
		}
		List<GameObject> pooled;
		if (instance.pooledObjects.TryGetValue (prefab, out pooled)) {
			list.AddRange (pooled);
		}
		return list;
	}

	public static List<T> GetPooled<T> (T prefab, List<T> list, bool appendList) where T : Component
	{
		if (list == null) {
			list = new List<T> ();
		}
		if (!appendList) {
			list.Clear ();
		}
		List<GameObject> pooled;
		if (instance.pooledObjects.TryGetValue (prefab.gameObject, out pooled)) {
			for (int i = 0; i < pooled.Count; ++i) {
				list.Add (pooled[i].GetComponent<T> ());
			}
		}
		return list;
	}

	public static List<GameObject> GetSpawned (GameObject prefab, List<GameObject> list, bool appendList)
	{
		if (list == null) {
			list = new List<GameObject> ();
		}
		if (!appendList) {
			list.Clear ();
		}
		foreach (var item in instance.spawnedObjects) {
			if (item.Value == prefab) {
				list.Add (item.Key);
			}
		}
		return list;
	}

	public static List<T> GetSpawned<T> (T prefab, List<T> list, bool appendList) where T : Component
	{
		if (list == null) {
			list = new List<T> ();
		}
		if (!appendList) {
			list.Clear ();
		}
		GameObject prefabObj = prefab.gameObject;
		foreach (var item in instance.spawnedObjects) {
			if (item.Value == prefabObj) {
				list.Add (item.Key.GetComponent<T> ());
			}
		}
		return list;
	}

	public static void DestroyPooled (GameObject prefab)
	{
		List<GameObject> pooled;
		if (instance.pooledObjects.TryGetValue (prefab, out pooled)) {
			for (int i = 0; i < pooled.Count; ++i) {
				Destroy (pooled[i]);
			}
			pooled.Clear ();
		}
	}

	public static void DestroyAll (GameObject prefab)
	{
		RecycleAll (prefab);
		DestroyPooled (prefab);
	}
}
