/*
 * Lazily created singleton component that holds the user's sign-up flag, vote count and own entry.
 * It also keeps a registry of change callbacks keyed by integer ID. On_SetMyMissAsiaInfo builds
 * the user's entry from a parsed JSON dictionary. On_ChangeMissAsiaInfo sends a change type and
 * entry to every registered callback. Its object is parented under NotDestroyObj._Instance.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using BestHTTP;
using MiniJSON;

/* 
 * 星程选美活动检测  主要用来检测 票数、 报名状态
 * 
 * */
public class MissAsiaSupervise : MonoBehaviour
{

    //静态变量用来保存类的唯一一个实例
    private static MissAsiaSupervise Instance = null;

    /// <summary>
    /// Components are created through AddComponent in GetInstance.
    /// </summary>
    private MissAsiaSupervise() {}

    //lock(locker)   locker必须是一个对象 且对象必须是静态的  
    private static readonly object locker = new object();
    /// <summary>
    /// Double-checked creation: the lock is taken only while Instance is null, and the inner check
    /// keeps two callers from each creating an object.
    /// </summary>
    public static MissAsiaSupervise GetInstance()
    {
        if (Instance == null)
        {
            lock (locker)
            {
                if (Instance == null)
                {
                    GameObject msObj = new GameObject("MissAsiaSupervise");
                    // Requires NotDestroyObj._Instance to exist at the first call.
                    msObj.transform.parent = NotDestroyObj._Instance.transform;

                    Instance = msObj.AddComponent<MissAsiaSupervise>();

                }
            }
        }

        return Instance;
    }

    private bool isSignedUp;


    private int votesNums;

    //我的报名信息  
    //秀场内容  个人排名  投票
    private MissAsiaInfo maInfo;

    public bool _IsSignUp {
        get
        {
            return isSignedUp;
        }
        set
        {
            isSignedUp = value;
        }
    }

    public int _VotesNums
    {
        get
        {
            return votesNums;
        }
        set
        {
            votesNums = value;
        }
    }
    public MissAsiaInfo _MyMissAsiaInfo
    {
        get
        {
            return maInfo;
        }
        set
        {
           
            maInfo = value;
        }
    }

    /// <summary>
    /// Reads the same keys as the ranking list. A missing key throws KeyNotFoundException, and a
    /// non-numeric vote or rank throws from int.Parse.
    /// </summary>
    public void On_SetMyMissAsiaInfo(Dictionary<string,object> infodict) 
    {
        MissAsiaInfo info = new MissAsiaInfo();
        info.ID = infodict["id"].ToString();
        info.UserID = infodict["mimilId"].ToString();
        info.Name = infodict["name"].ToString();
        info.Birthday = DateTime.Parse(infodict["birthday"].ToString());
        // One year less when this year's birthday has not yet come.
        info.Age = DateTime.Now.Year - info.Birthday.Year - (DateTime.Today < info.Birthday.AddYears(DateTime.Now.Year - info.Birthday.Year) ? 1 : 0);
        info.Head = infodict["head"].ToString();
        info.Area = infodict["region"].ToString();
        info.Phone = infodict["phone"].ToString();
        info.Declaration = infodict["declaration"].ToString();
        info.Bust = infodict["bust"].ToString();
        info.Waist = infodict["waist"].ToString();
        info.Hips = infodict["hips"].ToString();
        info.SumVotes = int.Parse(infodict["sumVotes"].ToString());
        info.Rank = int.Parse(infodict["missasiaRank"].ToString());
      
        info.RegisterTime = infodict["registerTime"].ToString();

        info.CAlbum = new List<CoverAlbum>();
        List<object> alist = infodict["albumList"] as List<object>;
        Dictionary<string, object> ctxtDict;
        // Each album element must be a dictionary with "id" and "url". A missing albumList makes
        // alist null, and the loop then throws.
        foreach (object c in alist)
        {
            ctxtDict = c as Dictionary<string, object>;
            CoverAlbum album = new CoverAlbum();
            album.ID = ctxtDict["id"].ToString();
            album.Url = ctxtDict["url"].ToString();
            info.CAlbum.Add(album);
        }

        // Stored on the singleton, which is the same object whenever this method is reached
        // through GetInstance.
        GetInstance()._MyMissAsiaInfo = info;
    }

    /// <summary>
    /// Calls every registered callback and skips null ones. Dictionary enumeration order is not
    /// defined, so callbacks should not rely on each other's order.
    /// </summary>
    public void On_ChangeMissAsiaInfo(int type,MissAsiaInfo mainfo)
    {
        foreach (KeyValuePair<int, Action<int, MissAsiaInfo>> kv in ChangeActionDict)
        {
            if (kv.Value != null)
            {
                kv.Value(type, mainfo);
            }
        }
    }
    /// <summary>
    /// One callback per ID. Adding again under an existing ID replaces the old callback.
    /// </summary>
    Dictionary<int, Action<int, MissAsiaInfo>> ChangeActionDict = new Dictionary<int, Action<int, MissAsiaInfo>>();

    public void On_MissAsiaChangeAction_Add(int id, Action<int, MissAsiaInfo> act)
    {
        if (ChangeActionDict.ContainsKey(id))
        {
            ChangeActionDict[id] = act;
        }
        else
        {
            ChangeActionDict.Add(id, act);
        }
    }
    /// <summary>
    /// Removing an ID that is not present does nothing.
    /// </summary>
    public void On_MissAsiaChangeAction_Remove(int id) 
    {
        ChangeActionDict.Remove(id);
    }
}
