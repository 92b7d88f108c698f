// Replacement for the app's object pool (ObjectPoolSupervise), written from its callers (ShowSupervise, DateChoiceSupervise, MimiItem, src/ObjectPoolExtensions.cs):
// each prefab keeps its idle copies, inactive under the pool's object; Spawn hands one out (or a new copy), Recycle puts it back
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[StandIn]
public sealed class ObjectPoolSupervise : MonoBehaviour
{
	private static ObjectPoolSupervise _instance;
	private readonly Dictionary<GameObject, List<GameObject>> idle = new Dictionary<GameObject, List<GameObject>> ();	// prefab -> idle copies
	private readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject> ();	// spawned copy -> its prefab

	public static ObjectPoolSupervise instance
	{
		get {
			if (_instance == null) {
				GameObject obj = new GameObject ("ObjectPool");
				DontDestroyOnLoad (obj);
				_instance = obj.AddComponent<ObjectPoolSupervise> ();
			}
			return _instance;
		}
	}

	public static void CreatePool<T> (T prefab, int initialPoolSize) where T : Component
	{
		CreatePool (prefab.gameObject, initialPoolSize);
	}

	public static void CreatePool (GameObject prefab, int initialPoolSize)
	{
		if (prefab == null || instance.idle.ContainsKey (prefab)) {
			return;
		}
		List<GameObject> copies = instance.idle [prefab] = new List<GameObject> ();
		while (copies.Count < initialPoolSize) {
			copies.Add (Park ((GameObject)Instantiate (prefab)));
		}
	}

	static GameObject Park (GameObject copy)
	{
		copy.transform.parent = instance.transform;
		copy.SetActive (false);
		return copy;
	}

	public static T Spawn<T> (T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
	{
		return Spawn (prefab.gameObject, parent, position, rotation).GetComponent<T> ();
	}

	public static GameObject Spawn (GameObject prefab)
	{
		return Spawn (prefab, null, Vector3.zero, Quaternion.identity);
	}

	// an idle copy, else a new one; a prefab without a pool gets a plain copy
	public static GameObject Spawn (GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		List<GameObject> copies;
		bool pooled = instance.idle.TryGetValue (prefab, out copies);
		copies?.RemoveAll (c => c == null);
		GameObject obj = pooled && copies.Count > 0 ? copies [0] : (GameObject)Instantiate (prefab);
		if (pooled) {
			copies.Remove (obj);
			instance.prefabOf [obj] = prefab;
		}
		obj.transform.parent = parent;
		obj.transform.localPosition = position;
		obj.transform.localRotation = rotation;
		obj.SetActive (true);
		return obj;
	}

	public static void Recycle<T> (T obj) where T : Component
	{
		Recycle (obj.gameObject);
	}

	// back to its prefab's idle copies; an object no pool spawned is destroyed
	public static void Recycle (GameObject obj)
	{
		GameObject prefab;
		if (instance.prefabOf.Remove (obj, out prefab)) {
			instance.idle [prefab].Add (Park (obj));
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
		GetSpawned (prefab, null, false).ForEach (Recycle);
	}

	public bool IsInSpawn (GameObject obj)
	{
		return prefabOf.ContainsKey (obj);
	}

	public static int CountPooled<T> (T prefab) where T : Component
	{
		return CountPooled (prefab.gameObject);
	}

	public static int CountPooled (GameObject prefab)
	{
		return GetPooled (prefab, null, false).Count;
	}

	public static int CountSpawned<T> (T prefab) where T : Component
	{
		return CountSpawned (prefab.gameObject);
	}

	public static int CountSpawned (GameObject prefab)
	{
		return GetSpawned (prefab, null, false).Count;
	}

	// the list given (emptied first unless appended to), or a new one
	static List<T> Fill<T> (List<T> list, bool appendList, IEnumerable<T> items)
	{
		list = list ?? new List<T> ();
		if (!appendList) {
			list.Clear ();
		}
		list.AddRange (items);
		return list;
	}

	public static List<GameObject> GetPooled (GameObject prefab, List<GameObject> list, bool appendList)
	{
		List<GameObject> copies;
		return Fill (list, appendList, instance.idle.TryGetValue (prefab, out copies) ? copies : Enumerable.Empty<GameObject> ());
	}

	public static List<T> GetPooled<T> (T prefab, List<T> list, bool appendList) where T : Component
	{
		return Fill (list, appendList, GetPooled (prefab.gameObject, null, false).Select (c => c.GetComponent<T> ()));
	}

	public static List<GameObject> GetSpawned (GameObject prefab, List<GameObject> list, bool appendList)
	{
		return Fill (list, appendList, instance.prefabOf.Where (kv => kv.Value == prefab).Select (kv => kv.Key));
	}

	public static List<T> GetSpawned<T> (T prefab, List<T> list, bool appendList) where T : Component
	{
		return Fill (list, appendList, GetSpawned (prefab.gameObject, null, false).Select (c => c.GetComponent<T> ()));
	}

	public static void DestroyPooled (GameObject prefab)
	{
		List<GameObject> copies;
		if (instance.idle.TryGetValue (prefab, out copies)) {
			copies.ForEach (Destroy);
			copies.Clear ();
		}
	}

	public static void DestroyAll (GameObject prefab)
	{
		RecycleAll (prefab);
		DestroyPooled (prefab);
	}
}
