/*
 * Shows a horizontal carousel of advertisement banners, fetched from the server by type and count,
 * with one dot per banner marking the one in the center. Init posts the request, and its callback
 * reconciles the response with the existing banners by position: changed entries are refilled, new
 * ones are created and extra ones are destroyed. Each banner's image is cached on disk as
 * "<id>.mimi" under a per-type folder, and a database record's updateDate decides whether it is
 * downloaded again. A timer advances the centered banner, and every centering event restarts the
 * delay and recolors the dots.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;

/// <summary>
/// 广告中心
/// 
/// 统一位置、大小的方式显示UGC广告图片
/// </summary>
public class Advertisement : MonoBehaviour
{
    /// <summary>
    /// Appended to every picture URL before a remote download; local file loads do not use it.
    /// </summary>
    const string AdvertisementZoomStr = "?imageView2/2/w/1024";
  
    /// <summary>
    /// 广告类型
    /// </summary>
    public MAdvertisementType _Type = MAdvertisementType.Activity;
    
    /// <summary>
    /// 显示高度
    /// </summary>
    public float _ViewHeight = 400f;

    /// <summary>
    /// 保存下载的广告对象
    /// </summary>
    private List<MAdvertisement> _adverObj = new List<MAdvertisement>();
    /// <summary>
    /// 对象的父物体
    /// </summary>
    public Transform _Parent;
    /// <summary>
    /// 轮播时间
    /// </summary>
    public float _DeltaTime = 3f;
    /// <summary>
    /// 点的父物体
    /// </summary>
    public Transform _PointParent;
    /// <summary>
    /// 点与点之间的偏移量
    /// </summary>
    private float _PointDWidth = 50f;
    /// <summary>
    /// 用作统一裁剪的panel
    /// </summary>
    public UIPanel _ScrollPanel;
    /// <summary>
    /// 滚动容器
    /// </summary>
    public UIGrid _UIGrid;
    /// <summary>
    /// 居中效果
    /// </summary>
    public UICenterOnChild _UCOC;
    /// <summary>
    /// 目标数量
    /// </summary>
    public int _Numbers = 5;
    /// <summary>
    /// 是否有垂直滚动区
    /// </summary>
    public UIScrollView _VerticalScrollview;

    /// <summary>
    /// 图片保存目录，后面跟上_Type, 如“广告/活动/
    /// </summary>
    private StringBuilder pathder;
    /// <summary>
    /// 显示区域表示
    /// </summary>
    private Vector2 _ViewVec;

    /// <summary>
    /// 组件初始化
    /// </summary>
	void Awake()
    {
        // The width is fixed at 1080 while the height comes from the inspector; the same vector
        // sizes the clip panel, the grid cell width, each banner's collider and the image stretch.
        _ViewVec = new Vector2(1080f, _ViewHeight);
        _ScrollPanel.SetRect(0, 0, _ViewVec.x, _ViewVec.y);
        _UIGrid.cellWidth = _ViewVec.x;
        // Builds the cache folder once: the local advertisement root plus the type name plus "/",
        // so each type keeps its images apart.
        pathder = new StringBuilder(MMUtils._MPath.LocalAdvertisement);
        pathder.Append (_Type.ToString());
        pathder.Append ("/");
	}

    void OnEnable()
    {
        // Starts the repeating carousel on enable; later centering events replace it with one-shot
        // calls (see On_UCOC_Center).
        InvokeRepeating("Carousel", 0f, _DeltaTime);
        _UCOC.onCenter += On_UCOC_Center;
    }
    
    void OnDisable()
    {
        // Stops the timer and unsubscribes so a disabled carousel neither advances nor receives
        // centering callbacks.
        CancelInvoke("Carousel");
        _UCOC.onCenter -= On_UCOC_Center;
    }
    
    /// <summary>
    /// 初始化广告
    /// </summary>
    public void Init()
    {
        // Posts to the activity service; the reply is handled in On_GetAdvertisement_Finshed.
        HTTPRequest req = new HTTPRequest(new Uri(MMUtils._MPath.ActivityPath + "queryActivityAdvert"), HTTPMethods.Post, On_GetAdvertisement_Finshed);
        req.AddField("number", _Numbers.ToString());
        // The type is sent as its numeric enum value, not its name.
        req.AddField("type", ((Int32)_Type).ToString());
        req.Send();
    }
    /// <summary>
    /// 广告获取结束
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    private void On_GetAdvertisement_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        bool success = false;
        // Success needs both a finished request state and a successful response; anything else
        // shows tip 4 and leaves the banners as they are.
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            success = true;
        }
        if (success)
        {
            // A literal "null" body is treated as an empty list, which on a refresh deletes every
            // existing banner.
            List<object> list = resp.DataAsText == "null" ? new List<object>() : MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;
            if (_adverObj.Count > 0)
            {
                // Reconciles by position: server item i is compared with the banner at slot i, and
                // that slot is refilled only if its id or updateDate differs.
                for (int i = 0; i < list.Count; i++)
                {
                    Dictionary<string, object> itemDict = list[i] as Dictionary<string, object>;
                    //旧对象还有，重置
                    if (i < _adverObj.Count)
                    {
                        //服务器上的广告 已经变化
                        if (itemDict["id"].ToString() != _adverObj[i].ID || _adverObj[i].Date != itemDict["updateDate"].ToString())
                        {
                            ResetItem(_adverObj[i], itemDict);
                        }
                    }
                    //旧对象没有，创建
                    else
                    {
                        CreateItem(itemDict);
                    }//end if else
                }//end for
                //数据少于 已经有的
                for (int i = _adverObj.Count - 1; i >= list.Count; i--)
                {
                    DeleteItem(_adverObj[i]);
                }
            }// end if
            //第一次创建
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    CreateItem(list[i] as Dictionary<string, object>);
                }
            }// end else
            // Once the banners match the data, the dots are rebuilt for the new count and the
            // first banner is centered, which also fires On_UCOC_Center to color the dots.
            _UIGrid.enabled = true;
            CreatePoint();
            if (_adverObj.Count > 0)
            {
                _UCOC.CenterOn(_adverObj[0].Obj.transform);
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    /// <summary>
    /// 创建显示条目，从网络获取
    /// </summary>
    /// <param name="itemDict"></param>
    private void CreateItem(Dictionary<string, object> itemDict)
    {
        // Each banner is a fresh prefab instance, named after the ad id and reset to the parent's
        // origin with unit scale.
        GameObject item = Instantiate(Resources.Load("Prefabs/AdvertisementItem")) as GameObject;
      
        item.name = itemDict["id"].ToString();
        item.transform.parent = _Parent;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.Euler(Vector3.zero);
        item.transform.localScale = Vector3.one;
        // The collider covers the whole view area, so a tap anywhere on the banner reaches its
        // button.
        item.GetComponent<BoxCollider>().size = _ViewVec;

        //启动scrollview控制
        if(_VerticalScrollview != null)
        {
            // Lets a drag that starts on a banner also scroll the outer vertical scroll view.
            UIDragScrollView uidsv = item.AddComponent<UIDragScrollView>();
            uidsv.scrollView = _VerticalScrollview;
        }
        _adverObj.Add(new MAdvertisement(item, itemDict["id"].ToString(), itemDict["webPage"].ToString(), itemDict["updateDate"].ToString()));
        
        DataRow dr = DBHelper.Instance.GetAdvertisement(itemDict["id"].ToString(), _Type.ToString());
        // An update is needed when the database has no row for this id and type, or when its
        // stored updateDate differs from the server's.
        bool isNeedUpgrade = (dr.Count > 0 && dr["updateDate"].ToString() != itemDict["updateDate"].ToString()) || (dr.Count == 0);
        if (isNeedUpgrade)
        {
            DBHelper.Instance.SaveAdvertisement(_Type.ToString(), itemDict);
        }
        
        StringBuilder fileName = new StringBuilder(itemDict["id"].ToString());
        fileName.Append(".mimi");
        if (isNeedUpgrade || !System.IO.File.Exists(pathder.ToString() + fileName.ToString()))
        {
            //缓存的旧图删掉才会下载新图，下载失败时下次刷新再下
            if (System.IO.File.Exists(pathder.ToString() + fileName.ToString())) System.IO.File.Delete(pathder.ToString() + fileName.ToString());
            // On a remote load the picture is stored in the type folder as "<id>.mimi", and the
            // callback stretches the texture to the view size.
            new Task(PhotoController.Instance.LoadTexture(itemDict["picture"].ToString() + AdvertisementZoomStr, pathder.ToString(), fileName.ToString(), item.GetComponent<UITexture>(), delegate
            {
                Globe.SetUITexureStretch(item.GetComponent<UITexture>(), _ViewVec);
            }), true);
            
        }
        else
        {
            new Task(PhotoController.Instance.LoadTexture("file:///" + pathder.ToString() + fileName.ToString(), item.GetComponent<UITexture>(), delegate
            {
                Globe.SetUITexureStretch(item.GetComponent<UITexture>(), _ViewVec);
            }), true);
           
        }
        // Set replaces any earlier click handlers, so a banner never ends up with more than one.
        EventDelegate.Set(item.GetComponent<UIButton>().onClick, On_Item_Clicked);
    }

    /// <summary>
    /// 重置条目
    /// </summary>
    /// <param name="itemDict"></param>
    private void ResetItem(MAdvertisement item, Dictionary<string, object> itemDict)
    {
        item.Obj.name = itemDict["id"].ToString();
        // MAdvertisement is a struct, so the parameter is a copy; the slot is found by GameObject
        // and overwritten, or the list would keep the old id, page and date.
        int itemIndex = _adverObj.FindIndex(o => o.Obj == item.Obj);
        item = new MAdvertisement(item.Obj, itemDict["id"].ToString(), itemDict["webPage"].ToString(), itemDict["updateDate"].ToString());
        if (itemIndex >= 0)
        {
            _adverObj[itemIndex] = item;
        }
        DataRow dr = DBHelper.Instance.GetAdvertisement(itemDict["id"].ToString(), _Type.ToString());
        // Same update rule as CreateItem, so a refilled slot also refreshes its database row and,
        // if needed, its cached image.
        bool isNeedUpgrade = (dr.Count > 0 && dr["updateDate"].ToString() != itemDict["updateDate"].ToString())|| (dr.Count == 0);
        if (isNeedUpgrade)
        {
            DBHelper.Instance.SaveAdvertisement(_Type.ToString(), itemDict);
        }
        
        StringBuilder fileName = new StringBuilder(itemDict["id"].ToString());
        fileName.Append(".mimi");
        if (isNeedUpgrade || !System.IO.File.Exists(pathder.ToString() + fileName.ToString()))
        {
            //缓存的旧图删掉才会下载新图，下载失败时下次刷新再下
            if (System.IO.File.Exists(pathder.ToString() + fileName.ToString())) System.IO.File.Delete(pathder.ToString() + fileName.ToString());
            // Same load as CreateItem, plus callbacks that only log success or failure.
            new Task(PhotoController.Instance.LoadTexture(itemDict["picture"].ToString() + AdvertisementZoomStr, pathder.ToString(), fileName.ToString(), item.Obj.GetComponent<UITexture>(), delegate
            {
                Globe.SetUITexureStretch(item.Obj.GetComponent<UITexture>(), _ViewVec);
                Debug.Log("下载成功");
            }, delegate
            {
                Debug.Log("下载失败");
            }), true);
        }
        else
        {
            new Task(PhotoController.Instance.LoadTexture("file:///" + pathder.ToString() + fileName.ToString(), item.Obj.GetComponent<UITexture>(), delegate
            {
                Globe.SetUITexureStretch(item.Obj.GetComponent<UITexture>(), _ViewVec);
                Debug.Log("加载成功");
                
            }, delegate
            {
                Debug.Log("加载失败");
                
            }), true);
        }
        EventDelegate.Set(item.Obj.GetComponent<UIButton>().onClick, On_Item_Clicked);
    }

    /// <summary>
    /// 删除多余条目
    /// </summary>
    /// <param name="item"></param>
    private void DeleteItem(MAdvertisement item)
    {
        // The GameObject is destroyed and the list entry removed; Remove matches the struct by
        // comparing all of its fields.
        Destroy(item.Obj);
        _adverObj.Remove(item);
    }

    /// <summary>
    /// 创建点
    /// </summary>
    private void CreatePoint()
    {
        int showCount = _adverObj.Count;
        // With fewer than two banners no dots are shown, and existing dots are destroyed.
        if (showCount < 2)
        {
            //不足两个不显示点，删掉旧点
            for (int i = 0; i < _PointParent.childCount; i++) Destroy(_PointParent.GetChild(i).gameObject);
            return;
        }
        // Centers the row of dots on the parent. Four dots: -(4/2)*50 + 25 = -75, giving -75, -25,
        // 25, 75. Three dots: -(3/2)*50 + 0 = -50, giving -50, 0, 50.
        float posX = -(showCount / 2) * _PointDWidth + (showCount % 2 == 0 ? _PointDWidth / 2 : 0);
        int currChildCount = _PointParent.childCount;
        for (int i = 0; i < showCount; i++)
        {
            GameObject obj;
            // Existing dots are reused by index and new ones are created only past the current
            // child count.
            if (i < currChildCount)
            {
                obj = _PointParent.GetChild(i).gameObject;
            }
            else
            {
                obj = Instantiate(Resources.Load("Prefabs/point")) as GameObject;
                obj.transform.parent = _PointParent;
            }
            obj.transform.localPosition = new Vector3(posX + i * _PointDWidth, 0);
            obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
            obj.transform.localScale = Vector3.one;
        }
        //剩余的删除
        for (int i = _adverObj.Count; i < _PointParent.childCount; i++)
        {
            Destroy(_PointParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// 轮播
    /// </summary>
    private void Carousel()
    {
        if (_adverObj.Count == 0)
        {
            return;
        }
        // Finds the centered banner; if none matches, FindIndex returns -1 and the increment makes
        // it 0.
        int centeredIndex = _adverObj.FindIndex(o => o.Obj == _UCOC.centeredObject);
        // Wraps around: with 4 banners, index 3 goes back to 0 and index 1 goes to 2.
        int index = centeredIndex >= _adverObj.Count - 1 ? 0 : ++centeredIndex;
        _UCOC.CenterOn(_adverObj[index].Obj.transform);
    }

    private void On_UCOC_Center(GameObject target)
    {
        // Every centering, whether from the timer or a user drag, cancels pending carousel calls
        // and schedules one more after _DeltaTime, so the delay always restarts from the last
        // centering.
        CancelInvoke("Carousel");
        Invoke("Carousel", _DeltaTime);
        if (_adverObj.Count < 2)
        {
            return;
        }
        int pointCount = _PointParent.childCount;
        int index = _adverObj.FindIndex(o => o.Obj == target);
        for (int i = 0; i < pointCount; i++)
        {
            // Only the dot whose index equals the centered banner's index gets the app color; the
            // others are gray.
            _PointParent.GetChild(i).GetComponent<UITexture>().color = index == i ? Globe.AppColor : Globe.AppNGrayColor;
        }
    }

    /// <summary>
    /// 条目点击事件
    /// </summary>
    private void On_Item_Clicked()
    {
        // Finds the entry whose GameObject sent the click; banners with an empty page do nothing.
        string webPage = _adverObj.Find(o => o.Obj == UIButton.current.gameObject).WebPage;
        if (string.IsNullOrEmpty(webPage))
        {
            return;
        }
        if (!webPage.Contains("https://") && !webPage.Contains("http://"))
        {
            webPage = "http://" + webPage;
        }
        // Opens a web view page, then sets the URL on the page now on top of the page stack.
        MainManagerController.Page.NewPage(PageTable.WebView.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent <WebViewPage>().SetUrl(webPage, null);
    }
}
    
/// <summary>
/// 广告数据结构
/// </summary>
public struct MAdvertisement
 {
    /// <summary>
    /// Binds a banner GameObject to its ad id, target web page and server updateDate; Date is what
    /// later refreshes compare against.
    /// </summary>
    public MAdvertisement(GameObject obj, string id, string webPage, string date)
    {
        Obj = obj;
        ID = id;
        WebPage = webPage;
        Date = date;
    }
    public GameObject Obj;
    public string ID;
    public string WebPage;
    public string Date;
}
