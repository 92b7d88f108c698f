/*
 * Shows a ranking list of entries fetched from the server as a vertical column of
 * BeautifulWomanItem rows, and keeps the shown rows current through change events. Init resets the
 * scroll view, hides and renames the old rows, clears the row list and sends a POST. The response
 * callback parses the JSON array, reuses or creates a row for each entry and places it by its
 * position in the list. A callback registered under key 0 with MissAsiaSupervise passes each
 * change on to the row whose ID matches. Reset clears Inited, so the next tab selection loads the
 * data again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MiniJSON;
using BestHTTP;

/*
 * 最新动态
 * 
 * 
 * */

public class DynamicPage : MonoBehaviour
{
    public Advertisement _Advertisement;
    public GameObject _Panel_Dynamic;
    //排行 Parent
    public Transform _Parent;

    public ScrollviewSupervise DynamicScroll;

    /// <summary>
    /// Row count asked of the server, sent as the "number" field.
    /// </summary>
    private int TopNums = 5;
    /// <summary>
    /// Vertical step between rows; the row at index 2 sits at y = -1340.
    /// </summary>
    private int ItemHeight = 670;

    /// <summary>
    /// Rows filled so far, in arrival order. Its count is both the index of the next child Get_Item
    /// reuses and the slot used to place the next row.
    /// </summary>
    private List<BeautifulWomanItem>_MissAsiaInfo=new List<BeautifulWomanItem>();

    public bool Inited { get; private set; }

    void Start()
    {
        // Disabling the spring stops any leftover scroll animation on the panel.
        _Panel_Dynamic.GetComponent<SpringPanel>().enabled = false;
    
        // Key 0 is fixed, so a later registration under 0 replaces this one, and OnDestroy removes
        // whatever handler holds key 0.
        MissAsiaSupervise.GetInstance().On_MissAsiaChangeAction_Add(0, On_MissAsia_Change);
    }
    void OnDestroy() 
    {
        MissAsiaSupervise.GetInstance().On_MissAsiaChangeAction_Remove(0);
    }
    public void Reset()
    {
        Inited = false;
    }
    public void Init()
    {
        DynamicScroll.GoToHome(false);
        // Old rows are hidden and renamed so no stale entry stays visible. They remain as children
        // for Get_Item to reuse by index.
        for (int i = 0; i < _Parent.childCount; i++)
        {
            _Parent.GetChild(i).gameObject.SetActive(false);
            _Parent.GetChild(i).name = "-1";
        }
        // Clearing before the request makes Get_Item start reusing from child 0.
        _MissAsiaInfo.Clear();
        _Advertisement.Init();
        HTTPRequest req = new HTTPRequest(new Uri(MMUtils._MPath.SpecialEvents + "getMissasiaTop"),
            HTTPMethods.Post, Get_MissasiaTop_Finished);
        req.AddField("maxTop", "1");
        req.AddField("number", TopNums.ToString());

        req.Send();
        // Set once the request is sent, not when the reply arrives, so MissAsiaPage's tab handler
        // does not send it again.
        Inited = true;
    }
    private void Get_MissasiaTop_Finished(HTTPRequest req, HTTPResponse resp)
    {
        bool success = false;
        // A reply body of the literal text "null" counts as failure.
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess && resp.DataAsText != "null")
        {
            success = true;
        }
        if (success)
        {
            List<object> jlist = Json.Deserialize(resp.DataAsText) as List<object>;
            GameObject temp_itemobj = null; ;
            // Any missing key, a non-numeric vote or rank field, or a date that cannot be parsed
            // throws here and stops the rest of the list.
            foreach (object m in jlist)
            {
                Dictionary<string, object> userDict = m as Dictionary<string, object>;
                MissAsiaInfo info = new MissAsiaInfo();
                info.ID = userDict["id"].ToString();
                info.UserID = userDict["mimilId"].ToString();
                info.Name = userDict["name"].ToString();
                info.Birthday = DateTime.Parse(userDict["birthday"].ToString());
                // Subtracts one when this year's birthday is still ahead. Someone born in June,
                // seen in March 25 calendar years later, gets 25 - 1 = 24.
                info.Age = DateTime.Now.Year - info.Birthday.Year - (DateTime.Today < info.Birthday.AddYears(DateTime.Now.Year - info.Birthday.Year) ? 1 : 0);
                info.Head = userDict["head"].ToString();
                info.Area = userDict["region"].ToString();
                info.Phone = userDict["phone"].ToString();
                info.Declaration = userDict["declaration"].ToString();
                info.Bust = userDict["bust"].ToString();
                info.Waist = userDict["waist"].ToString();
                info.Hips = userDict["hips"].ToString();
                info.SumVotes = int.Parse(userDict["sumVotes"].ToString());
                info.Rank = int.Parse(userDict["missasiaRank"].ToString());
               
                info.RegisterTime = userDict["registerTime"].ToString();

                info.CAlbum = new List<CoverAlbum>();
                List<object> alist = userDict["albumList"] as List<object>;
                Dictionary<string, object> ctxtDict;
                foreach (object c in alist)
                {
                    ctxtDict = c as Dictionary<string, object>;
                    CoverAlbum album = new CoverAlbum();
                    album.ID = ctxtDict["id"].ToString();
                    album.Url = ctxtDict["url"].ToString();
                    info.CAlbum.Add(album);
                }
                // The row is placed from the count before it is added, so the first row lands at y
                // = 0 and the second at y = -670.
                temp_itemobj = Get_Item();
                temp_itemobj.name = info.ID;
                temp_itemobj.SetActive(true);
                temp_itemobj.transform.parent = _Parent;
                temp_itemobj.transform.localScale = Vector3.one;
                temp_itemobj.transform.localPosition = new Vector3(0, -ItemHeight * _MissAsiaInfo.Count, 0);

                // The row is filled first and then recorded, which keeps _MissAsiaInfo.Count in
                // step with the next free child for Get_Item.
                temp_itemobj.GetComponent<BeautifulWomanItem>().Fill_Item(info);
                _MissAsiaInfo.Add(temp_itemobj.GetComponent<BeautifulWomanItem>());

            }

        }
        else
        {
            // Tip 4 is shown for a transport failure, an HTTP error or a "null" body.
            ShowSupervise._Instance.ShowTip(4);
        }
    }
    /// <summary>
    /// Returns the child at index _MissAsiaInfo.Count when one exists; otherwise it instantiates
    /// the prefab. With 5 children and 2 rows filled, child 2 is returned. With no children, a new
    /// object is created and the caller parents it to _Parent.
    /// </summary>
    private GameObject Get_Item()
    {
        int itemChild = _MissAsiaInfo.Count;
        int hinde_childnums = _Parent.childCount - itemChild;
        // Keeps the spare count at 0 or above when more rows are tracked than there are children.
        hinde_childnums = hinde_childnums < 0 ? 0 : hinde_childnums;
        if (hinde_childnums > 0)
        {
            return _Parent.GetChild(itemChild).gameObject;
        }
        return Instantiate(Resources.Load("Prefabs/BeautifulWomanItem")) as GameObject;
    }

    /// <summary>
    /// Matches by ID among the shown rows only. An entry that is not on screen is ignored.
    /// </summary>
    private void On_MissAsia_Change(int type,MissAsiaInfo maInfo)
    {
        BeautifulWomanItem bwItem = _MissAsiaInfo.Find(o => o.MAInfo.ID == maInfo.ID);
        if (bwItem != null)
        {
            bwItem.On_Info_Change(type, maInfo);
        }
    }
}
