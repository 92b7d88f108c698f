/*
 * Lets a prefab call the pooling functions of ObjectPoolSupervise directly, as prefab.Spawn(...)
 * or instance.Recycle(), whether the prefab is held as a Component subtype or as a GameObject.
 * Every method forwards straight to the matching ObjectPoolSupervise call and keeps no state or
 * checks of its own. The shorter overloads only fill in defaults: an initial pool size of 0, a
 * null parent, position Vector3.zero, rotation Quaternion.identity, a null list and appendList
 * false. The generic overloads keep the caller's type T in what they return.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ObjectPoolExtensions
{
    public static void CreatePool<T>(this T prefab) where T : Component
    {
        // The overload without a size passes 0, so ObjectPoolSupervise is not asked to preallocate
        // anything; the overload below passes the caller's count through unchanged.
        ObjectPoolSupervise.CreatePool(prefab, 0);
    }

    public static void CreatePool<T>(this T prefab, int initialPoolSize) where T : Component
    {
        ObjectPoolSupervise.CreatePool(prefab, initialPoolSize);
    }

    public static void CreatePool(this GameObject prefab)
    {
        ObjectPoolSupervise.CreatePool(prefab, 0);
    }

    public static void CreatePool(this GameObject prefab, int initialPoolSize)
    {
        ObjectPoolSupervise.CreatePool(prefab, initialPoolSize);
    }

    /// <summary>
    /// This is the full Component form of Spawn. Each shorter overload below drops trailing
    /// arguments and substitutes defaults. For example, prefab.Spawn(pos) forwards (prefab, null,
    /// pos, Quaternion.identity), and prefab.Spawn() forwards (prefab, null, Vector3.zero,
    /// Quaternion.identity).
    /// </summary>
    public static T Spawn<T>(this T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
    {
        return ObjectPoolSupervise.Spawn(prefab, parent, position, rotation);
    }

    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        return ObjectPoolSupervise.Spawn(prefab, null, position, rotation);
    }

    public static T Spawn<T>(this T prefab, Transform parent, Vector3 position) where T : Component
    {
        return ObjectPoolSupervise.Spawn(prefab, parent, position, Quaternion.identity);
    }

    public static T Spawn<T>(this T prefab, Vector3 position) where T : Component
    {
        return ObjectPoolSupervise.Spawn(prefab, null, position, Quaternion.identity);
    }

    public static T Spawn<T>(this T prefab, Transform parent) where T : Component
    {
        return ObjectPoolSupervise.Spawn(prefab, parent, Vector3.zero, Quaternion.identity);
    }

    public static T Spawn<T>(this T prefab) where T : Component
    {
        return ObjectPoolSupervise.Spawn(prefab, null, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// These GameObject forms mirror the Component overloads above with the same defaults, but they
    /// return a GameObject instead of T.
    /// </summary>
    public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
    {
        return ObjectPoolSupervise.Spawn(prefab, parent, position, rotation);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return ObjectPoolSupervise.Spawn(prefab, null, position, rotation);
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position)
    {
        return ObjectPoolSupervise.Spawn(prefab, parent, position, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        return ObjectPoolSupervise.Spawn(prefab, null, position, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent)
    {
        return ObjectPoolSupervise.Spawn(prefab, parent, Vector3.zero, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab)
    {
        return ObjectPoolSupervise.Spawn(prefab, null, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Recycle forwards the object it is called on. Every other method in this class forwards the
    /// prefab it is called on.
    /// </summary>
    public static void Recycle<T>(this T obj) where T : Component
    {
        ObjectPoolSupervise.Recycle(obj);
    }

    public static void Recycle(this GameObject obj)
    {
        ObjectPoolSupervise.Recycle(obj);
    }

    public static void RecycleAll<T>(this T prefab) where T : Component
    {
        ObjectPoolSupervise.RecycleAll(prefab);
    }

    public static void RecycleAll(this GameObject prefab)
    {
        ObjectPoolSupervise.RecycleAll(prefab);
    }

    public static int CountPooled<T>(this T prefab) where T : Component
    {
        return ObjectPoolSupervise.CountPooled(prefab);
    }

    public static int CountPooled(this GameObject prefab)
    {
        return ObjectPoolSupervise.CountPooled(prefab);
    }

    public static int CountSpawned<T>(this T prefab) where T : Component
    {
        return ObjectPoolSupervise.CountSpawned(prefab);
    }

    public static int CountSpawned(this GameObject prefab)
    {
        return ObjectPoolSupervise.CountSpawned(prefab);
    }

    /// <summary>
    /// A caller that omits appendList gets false. A caller that also omits the list passes null,
    /// which leaves any list creation to ObjectPoolSupervise.GetSpawned.
    /// </summary>
    public static List<GameObject> GetSpawned(this GameObject prefab, List<GameObject> list, bool appendList)
    {
        return ObjectPoolSupervise.GetSpawned(prefab, list, appendList);
    }

    public static List<GameObject> GetSpawned(this GameObject prefab, List<GameObject> list)
    {
        return ObjectPoolSupervise.GetSpawned(prefab, list, false);
    }

    public static List<GameObject> GetSpawned(this GameObject prefab)
    {
        return ObjectPoolSupervise.GetSpawned(prefab, null, false);
    }

    /// <summary>
    /// The generic forms take and return List&lt;T&gt;, so the spawned instances come back already
    /// typed as the prefab's component.
    /// </summary>
    public static List<T> GetSpawned<T>(this T prefab, List<T> list, bool appendList) where T : Component
    {
        return ObjectPoolSupervise.GetSpawned(prefab, list, appendList);
    }

    public static List<T> GetSpawned<T>(this T prefab, List<T> list) where T : Component
    {
        return ObjectPoolSupervise.GetSpawned(prefab, list, false);
    }

    public static List<T> GetSpawned<T>(this T prefab) where T : Component
    {
        return ObjectPoolSupervise.GetSpawned(prefab, null, false);
    }

    /// <summary>
    /// GetPooled uses the same defaults as GetSpawned: a null list and appendList false.
    /// </summary>
    public static List<GameObject> GetPooled(this GameObject prefab, List<GameObject> list, bool appendList)
    {
        return ObjectPoolSupervise.GetPooled(prefab, list, appendList);
    }

    public static List<GameObject> GetPooled(this GameObject prefab, List<GameObject> list)
    {
        return ObjectPoolSupervise.GetPooled(prefab, list, false);
    }

    public static List<GameObject> GetPooled(this GameObject prefab)
    {
        return ObjectPoolSupervise.GetPooled(prefab, null, false);
    }

    public static List<T> GetPooled<T>(this T prefab, List<T> list, bool appendList) where T : Component
    {
        return ObjectPoolSupervise.GetPooled(prefab, list, appendList);
    }

    public static List<T> GetPooled<T>(this T prefab, List<T> list) where T : Component
    {
        return ObjectPoolSupervise.GetPooled(prefab, list, false);
    }

    public static List<T> GetPooled<T>(this T prefab) where T : Component
    {
        return ObjectPoolSupervise.GetPooled(prefab, null, false);
    }

    public static void DestroyPooled(this GameObject prefab)
    {
        ObjectPoolSupervise.DestroyPooled(prefab);
    }

    /// <summary>
    /// Unlike the other Component overloads, DestroyPooled and DestroyAll pass prefab.gameObject,
    /// so they reach the GameObject form of ObjectPoolSupervise. A null component fails at the
    /// .gameObject access, before anything is forwarded.
    /// </summary>
    public static void DestroyPooled<T>(this T prefab) where T : Component
    {
        ObjectPoolSupervise.DestroyPooled(prefab.gameObject);
    }

    public static void DestroyAll(this GameObject prefab)
    {
        ObjectPoolSupervise.DestroyAll(prefab);
    }

    public static void DestroyAll<T>(this T prefab) where T : Component
    {
        ObjectPoolSupervise.DestroyAll(prefab.gameObject);
    }
}
