/*
 * Static helpers for the page system: fixed editor asset paths, the platform's streaming-assets
 * location, reading the page JSON from Resources, and instantiating prefabs under a parent with
 * their local transform reset.
 */
using System;
using System.Runtime;
using UnityEngine;

public class Units
{

    /// <summary>
    /// 配置文件路径
    /// </summary>
    public const string setting_path = "Assets/MimiPage/Resources/json_settings.asset";

    /// <summary>
    /// 页面表文件路径
    /// </summary>
    public const string tablepath = "Assets/MimiPage/Scripts/PageTable.cs";

    /// <summary>
    /// 页面程序的路径
    /// </summary>
    public const string prebpath = "Assets/MimiPage/Resources/Pager/";

    public static string AppResourcesPath
    {
        get
        {
            string _path = string.Empty;
            // Android returns and logs a jar:file URL into the package's assets; iOS uses the Raw
            // folder under the data path; every other platform uses StreamingAssets under it.
            switch (Application.platform)
            {
                //安卓平台
                case RuntimePlatform.Android:
                    _path = "jar:file://" + Application.dataPath + "!/assets/";
                    NGUIDebug.Log(_path);
                    break;
                //苹果平台
                case RuntimePlatform.IPhonePlayer:
                    _path = Application.dataPath + "/Raw/";
                    break;

                default:
                    _path = Application.dataPath + "/StreamingAssets/";
                    break;
            }
            return _path;
        }
    }

    /// <summary>
    /// 读取JSON文件
    /// </summary>
    /// <returns></returns>
    public static string ReadJosnFile()
    {
        // Loads the TextAsset named page from any Resources folder; a missing asset yields an
        // empty string rather than null.
        TextAsset text = Resources.Load("page", typeof(TextAsset)) as TextAsset;

        if (text != null)
        {
            return text.text;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// 加载预设体
    /// </summary>
    public static GameObject LoadPreb(string name, Transform transform)
    {
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load(name, typeof(GameObject))) as GameObject;
        // Parenting before resetting the local values places the clone exactly at the parent's
        // origin, with no rotation and unit scale.
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go;
    }

    /// <summary>
    /// 加载预设体
    /// </summary>
    public static GameObject LoadPreb(String path,string name, Transform transform)
    {
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load(path, typeof(GameObject))) as GameObject;
        // Loads from path and renames the clone to name, so it does not keep the name Unity gives
        // instances.
        go.name = name;
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go;
    }

    /// <summary>
    /// 加载预制
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="transform"></param>
    /// <returns></returns>
    public static GameObject LoadObject(String path, string name, Transform transform)
    {
        // Returns the prefab asset itself, not an instance.
        return Resources.Load(path, typeof(GameObject)) as GameObject;
    }

    public static GameObject LoadPreb(GameObject obj, Transform transform)
    {
        // Created at the world origin and then reparented, with only scale reset, so its local
        // position and rotation depend on the parent's transform.
        GameObject objClone = UnityEngine.Object.Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
        objClone.name = obj.name;
        objClone.transform.parent = transform;
        objClone.transform.localScale = Vector3.one;
        return objClone;
    }
}
