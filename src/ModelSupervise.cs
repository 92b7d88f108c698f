/*
 * Builds a two-level NGUI browser: a POST fetches the categories for _MType, each becomes a
 * clickable item under _ClassParent plus a hidden, id-named container under _UnitParent, and
 * picking one fetches that category's units and builds preview items inside its container. Icons
 * are cached as local .mimi files and fetched again only when DBHelper's stored createTime differs
 * from the server's or the file is absent. Clicking a unit downloads its asset through
 * QiniuInterface unless it is already on disk, then passes it to the virtual On_Unit_Selected.
 * Init must run first, since it fetches the scroll views and sets the flag that lets scroll events
 * be registered.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using BestHTTP;
using MiniJSON;

public class ModelSupervise : MonoBehaviour
{

#region Public Fields

    /// <summary>
    /// Appended to every remote icon URL in both Init_TypeClass and Init_ClassUnit; cached local
    /// icons are loaded without it.
    /// </summary>
    private const string _IconZoomStr = "?imageView2/2/w/78";

    public MType _MType;
    public Transform _ClassParent;
    public Transform _UnitParent;
    public Transform _UnitModelObjParent;

    /// <summary>
    /// Units on screen: over this many, unit scrolling is enabled, and it sets the window size in
    /// On_UnitList_Replacement.
    /// </summary>
    public int _VisualUnitCount = 35;
    /// <summary>
    /// Batch size for Show_TypeClass.
    /// </summary>
    public int _PerLoadClassCount = 10;
    /// <summary>
    /// Batch size for the first Show_TypeClassUnit call after a category's units arrive.
    /// </summary>
    public int _PerLoadUnitCount = 10;
    public int _VisualClassCount = 5;
    /// <summary>
    /// Horizontal spacing of category items, in the parent's local units.
    /// </summary>
    public int _ClassItemSize = 200;
    public int _UnitItemSize = 200;

    [HideInInspector]
    public UIScrollView _ClassScrollView;
    [HideInInspector]
    public UIScrollView _UnitScrollView;
    /// <summary>
    /// Null until the first selection; On_TypeClass_Selected compares against it to ignore a
    /// repeated pick.
    /// </summary>
    public MTypeClass _CurrentTypeClass;

    /// <summary>
    /// Gates event (un)registration: the scroll views are only fetched in Init, so an OnEnable
    /// before Init must not touch them.
    /// </summary>
    private bool _initDone = false;
    /// <summary>
    /// Clamped "home" position of the unit scroll view, computed once in Init and reused by
    /// On_UnitScroll_ToHome.
    /// </summary>
    private Vector3 _unitScrollInitPos;

    //  当前显示的类别序列
    [HideInInspector]
    public int _currentShowClassIndex = 0;

    //  当前显示的模型单元序列
    [HideInInspector]
    public int _currentShowUnitIndex = 0;

    /// <summary>
    /// Built category items; its Count is also the start index for the next Show_TypeClass batch.
    /// </summary>
    public List<MTypeClass> _Class = new List<MTypeClass>();
    /// <summary>
    /// Raw JSON category list from the last successful queryTypes response.
    /// </summary>
    private List<object> _ClassData = new List<object>();

    [HideInInspector]
    public List<GameObject> _UnitModelObjList = new List<GameObject>();

    public UIButton _Btn_DeleteUnitModel;
    public UIButton _Btn_BgCollider;
    public UIButton _Btn_Back;

    public Action _CloseAct;
    public Action _ShowAct;

#endregion

#region Unity Methods

#region Unity Methods

    /// <summary>
    /// Re-registers scroll events when Show re-activates the object; OnDisable undoes it, keeping
    /// subscriptions balanced.
    /// </summary>
    protected void OnEnable()
    {
        RegisterEvent();
    }

    protected void OnDisable()
    {
        DestroyEvent();
    }

    private void OnDestroy()
    {
        DestroyEvent();
    }

    private void RegisterEvent()
    {
        // Before Init both scroll views are null, so nothing is subscribed.
        if(_initDone)
        {
            _ClassScrollView.onDragFinished    += On_ClassScrollDrag_Finished;
            _ClassScrollView.OnScrolling       += On_ClassScroolling;

            _UnitScrollView.onDragFinished     += On_UnitScrollDrag_Finished;
            _UnitScrollView.OnScrolling        += On_UnitScroolling;
        }
    }

    private void DestroyEvent()
    {
        if(_initDone)
        {
            _ClassScrollView.onDragFinished    -= On_ClassScrollDrag_Finished;
            _ClassScrollView.OnScrolling       -= On_ClassScroolling;

            _UnitScrollView.onDragFinished     -= On_UnitScrollDrag_Finished;
            _UnitScrollView.OnScrolling        -= On_UnitScroolling;
        }
    }

#endregion

#region Public Methods

    // Init
    public virtual void Init()
    {
        _ClassScrollView = _ClassParent.GetComponent<UIScrollView>();
        _UnitScrollView = _UnitParent.GetComponent<UIScrollView>();

        // Offset that would pull the unit content back inside the panel; added to the current
        // position to get its resting place.
        Vector3 constraintOffset = _UnitScrollView.panel.CalculateConstrainOffset(_UnitScrollView.bounds.min, _UnitScrollView.bounds.max);
        _unitScrollInitPos = _UnitScrollView.transform.localPosition + constraintOffset;

        // EventDelegate.Set replaces existing handlers, so calling Init again does not stack
        // duplicate click callbacks.
        if(_Btn_DeleteUnitModel) EventDelegate.Set(_Btn_DeleteUnitModel.onClick,  On_DeleteUModel_Event);
        if(_Btn_BgCollider) EventDelegate.Set(_Btn_BgCollider.onClick,  On_Event_Close);
        if(_Btn_Back) EventDelegate.Set(_Btn_Back.onClick, On_BtnBack_Clicked);

        // Must be set before RegisterEvent, which does nothing while the flag is false.
        _initDone = true;
        RegisterEvent();

        // Model browsing starts on the category list; other types leave panel visibility as is,
        // and their first category is selected once data arrives.
        if(_MType == MType.model) {
            _ClassParent.gameObject.SetActive(true);
            _UnitParent.gameObject.SetActive(false);
        }
    }

    public virtual void Show()
    {
        // Activating the object also fires OnEnable, which registers scroll events if Init has
        // run.
        this.gameObject.SetActive(true);
        if(_ShowAct != null)
        {
            _ShowAct();
        }
    }

    public virtual void Close()
    {
        // Deactivating fires OnDisable, removing the scroll event subscriptions.
        this.gameObject.SetActive(false);
        
        if(_CloseAct != null)
        {
            _CloseAct();
        }
    }

    /// <summary>
    /// Removes only the most recently selected model; an empty list is a no-op.
    /// </summary>
    public virtual void On_DeleteUModel_Event()
    {
        //  被选中的任务删除
        if(_UnitModelObjList.Count > 0)
        {
            Destroy(_UnitModelObjList[_UnitModelObjList.Count - 1]);
            _UnitModelObjList.RemoveAt(_UnitModelObjList.Count - 1);
        }
    }

    public void Clear()
    {
        // Destroys every displayed model, then empties the list so no destroyed references remain.
        foreach (var obj in _UnitModelObjList)
        {
            Destroy(obj);
        }
        _UnitModelObjList.Clear();
    }

    public void Reset()
    {
        foreach (var obj in _UnitModelObjList)
        {
            // Each model goes back to the origin, one unit toward the camera on z, with unit scale
            // and no rotation.
            obj.transform.localPosition = new Vector3(0f, 0f, -1f);
            //  2016-8-22 水晶球方案上线 : 模型的大小位置修改全部换到模型内部
            obj.transform.localScale = Vector3.one;
            obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }
    }

    //  返回模型类别界面
    private void On_BtnBack_Clicked()
    {
        // Already on the category list: nothing to do.
        if(_ClassParent.gameObject.activeSelf) return;

        _ClassParent.gameObject.SetActive(true);
        _UnitParent.gameObject.SetActive(false);
    }

#endregion

#region TypeClass Revelent 类别相关方法

    /// <summary>
    /// Empty hooks for subclasses; RegisterEvent wires them to the scroll views.
    /// </summary>
    public virtual void On_ClassScrollDrag_Finished()
    {

    }

    public virtual void On_ClassScroolling()
    {

    }

    /// <summary>
    /// Shows only items strictly within _VisualClassCount of index: with 5 and index 10, items 6 to
    /// 14 are active and 5 and 15 are hidden.
    /// </summary>
    public virtual void On_ClassList_Replacement(int index)
    {
        var count = _Class.Count;
        for (int i = 0; i < count; i++)
        {
            _Class[i].GObj.gameObject.SetActive((i <= index - _VisualClassCount || i >= index + _VisualClassCount) ? false : true);
        }
    }

    //  获取模型类别信息
    public virtual void Get_TypeClass()
    {
        // Posts the enum name as "types"; the response is handled asynchronously in
        // Get_TypeClass_Finished.
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.ModelPath + "queryTypes"), HTTPMethods.Post, Get_TypeClass_Finished);
        request.AddField("types", _MType.ToString());
        request.Send();
    }

    private void Get_TypeClass_Finished(HTTPRequest req, HTTPResponse rep)
    {
        bool isWin = false;
        // Success needs both a finished request and a success status; anything else shows tip 4.
        if (req.State == HTTPRequestStates.Finished && rep.IsSuccess)
        {
            isWin = true;
        }
        if (isWin)
        {
            // Replaces the whole list; building starts at _Class.Count, so items already built are
            // not created again.
            _ClassData = Json.Deserialize(rep.DataAsText) as List<object>;
            //  add method to show class 
            Show_TypeClass(_Class.Count, _PerLoadClassCount);
            // Scrolling is only enabled when there are more categories than fit on screen.
            _ClassScrollView.enabled = (_ClassData.Count > _VisualClassCount);

            //  显示类别下的单元列表
            if(_MType != MType.model && _Class.Count > 0) {
                On_TypeClass_Selected(_Class[0].ID);
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    public void Show_TypeClass(int fromIndex, int showNums)
    {
        int endIndex = -1;
        var index = fromIndex;
        var data = new List<object>();

        if (index >= _ClassData.Count)
        {
            return;
        }

        // Clamps the batch to the data: with 23 entries, fromIndex 20 and showNums 10 give
        // endIndex 23, building three items.
        endIndex = (index + showNums) > _ClassData.Count ? _ClassData.Count : (index + showNums);
        data = _ClassData.GetRange(index, endIndex - index);
        var count = data.Count;

        for (int i = 0; i < count; i++)
        {
            Init_TypeClass(data[i] as Dictionary<string, object>);
        }
    }

    /// <summary>
    /// Init item
    /// </summary>
    private void Init_TypeClass(Dictionary<string, object> dict)
    {
        // Container for this category's units; Init_ClassUnit finds it by the id name set just
        // below, and it stays hidden until selected.
        GameObject emptyObj = new GameObject("empty");
        emptyObj.transform.parent = _UnitParent;
        emptyObj.name = dict["id"].ToString();

        emptyObj.transform.localScale = Vector3.one;
        emptyObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        emptyObj.transform.localPosition = Vector3.zero;

        // Without a class parent only the container is made; no item is built or added to _Class.
        if(!_ClassParent) return;
        GameObject typeObj = (_MType == MType.model) ? (Instantiate(Resources.Load("Prefabs/Release/ModelClass")) as GameObject) : (Instantiate(Resources.Load("Prefabs/Release/class")) as GameObject);
        typeObj.transform.parent = _ClassParent;
        // Centres item n at size*(n+0.5): with size 200 the first sits at 100, the second at 300.
        typeObj.transform.localPosition = new Vector3(_ClassItemSize * (_Class.Count + 0.5f), 0f);
        typeObj.name = dict["id"].ToString();

        typeObj.transform.localScale = Vector3.one;
        typeObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        // Toggles in one NGUI group are exclusive; unit items use group 1, so the two selections
        // stay independent.
        if(_MType != MType.model) typeObj.GetComponent<UIToggle>().group = 2;

        // The handler reads the clicked button's name, which is the category id set above.
        EventDelegate.Add(typeObj.GetComponent<UIButton>().onClick, On_TypeClassItem_Clicked);

        var createTime             = DBHelper.Instance.GetModelData(dict["id"].ToString(), MType.model.ToString() + "Type");
        // Fetch again when no createTime is recorded or it differs from the server's; the new
        // value is stored immediately.
        bool downloadIconTexture   = (createTime.Count > 0 && createTime["createTime"].ToString() != dict["createTime"].ToString()) || createTime.Count == 0; 
        if(downloadIconTexture) DBHelper.Instance.SetModelData(dict["id"].ToString(), MType.model.ToString() + "Type", dict["createTime"].ToString());

        // A missing cache file also forces a fetch, even if the recorded createTime matches.
        if(downloadIconTexture || (!File.Exists(MMUtils._MPath.LocalModelPath + _MType.ToString() + "/" + dict["id"].ToString() + ".mimi")))
        {
            // When offline and a fetch is needed, no icon is loaded for this item.
            if(Application.internetReachability != NetworkReachability.NotReachable)
            {
                // Remote load gets the zoomed URL, cache directory, file name and target texture;
                // the callback re-stretches the texture once loaded.
                Task work = new Task(PhotoController.Instance.LoadTexture(dict["icon"].ToString() + _IconZoomStr
                                                                            , MMUtils._MPath.LocalModelPath + _MType.ToString() + "/"
                                                                            , dict["id"].ToString() + ".mimi"
                                                                            , typeObj.GetComponent<UITexture>()
                                                                            , () =>
                {
                    Globe.SetUITexureStretchWithoutSize(typeObj.GetComponent<UITexture>());
                }
                , null
                , false));
            }
        }
        else
        {
            string localPath = MMUtils._MPath.LocalModelPath + _MType.ToString() + "/" + dict["id"].ToString() + ".mimi";
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                localPath = "file://" + localPath;
            else
                localPath = "file:///" + localPath;
            
            Task work = new Task(PhotoController.Instance.LoadTexture(localPath, typeObj.GetComponent<UITexture>()
                                                                            , () =>
            {
                Globe.SetUITexureStretchWithoutSize(typeObj.GetComponent<UITexture>());
            }
            , null
            , false));
        }

        _Class.Add(new MTypeClass(dict["id"].ToString(), 
                                   dict["name"].ToString(), 
                                   typeObj, 
                                   emptyObj, 
                                   new List<MClassUnit>()));
        emptyObj.SetActive(false);
    }

    private void On_TypeClassItem_Clicked()
    {
        // Item names are category ids, so the clicked button's name identifies the category.
        On_TypeClass_Selected(UIButton.current.transform.name);
    }

    private void On_TypeClass_Selected(string tapID)
    {
        // Model type swaps to the unit page even when the category is re-selected below.
        if(_MType == MType.model)
        {
            _ClassParent.gameObject.SetActive(false);
            _UnitParent.gameObject.SetActive(true);
        }

        if (_CurrentTypeClass != null) 
        {
            // Re-selecting the current category changes nothing more; otherwise the previous
            // container is hidden first.
            if(_CurrentTypeClass.ID == tapID) return;

            _CurrentTypeClass.Parent.SetActive(false);
        }

        var findIndex = _Class.FindIndex(o => o.ID == tapID);

        _CurrentTypeClass = _Class[findIndex];
        _CurrentTypeClass.Parent.SetActive(true);

        // Springs the unit list back to its home position so the new category starts at its
        // beginning.
        On_UnitScroll_ToHome();

        // Units are requested once per category; the response handler sets IsLoaded, and until
        // then Data may be null, hence the check below.
        if (_CurrentTypeClass.IsLoaded == false)
        {
            Get_TypeClassUnit(tapID);
        }

        if(_CurrentTypeClass.Data != null)
        {
            _UnitScrollView.enabled = (_CurrentTypeClass.Data.Count > _VisualUnitCount);
        }

        _currentShowUnitIndex = 0;
    }

    //  类别单元相关

    public virtual void On_UnitScrollDrag_Finished()
    {

    }

    public virtual void On_UnitScroolling()
    {

    }

    /// <summary>
    /// Near the start (index below half the visible count) the first 2V units are active; otherwise
    /// those within 0.8V of index. With V 35: index 10 shows 0 to 69, index 50 shows 22 to 78.
    /// </summary>
    public virtual void On_UnitList_Replacement(int index)
    {
        var count = _CurrentTypeClass.Unit.Count;
        if(index < _VisualUnitCount / 2f)
        {
            for (int i = 0; i < count; i++)
            {
                _CurrentTypeClass.Unit[i].MObj.SetActive((i < _VisualUnitCount * 2) ? true : false);
            }
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                _CurrentTypeClass.Unit[i].MObj.SetActive((i < index - _VisualUnitCount * 0.8f || i > index + _VisualUnitCount * 0.8f) ? false : true);
            }            
        }
    }

    //  获取模型单元信息
    private void Get_TypeClassUnit(string classid)
    {
        // Posts the category id; model requests also carry Globe.ModelVersion.
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.ModelPath + "/queryByTypeModel"), HTTPMethods.Post, Get_TypeClassUnit_Finished);
        request.AddField("typeId", classid);
        if(_MType == MType.model) request.AddField("modelVersion", Globe.ModelVersion);
        request.Send();
    }

    private void Get_TypeClassUnit_Finished(HTTPRequest req, HTTPResponse rep)
    {
        bool isWin = false;
        if (req.State == HTTPRequestStates.Finished && rep.IsSuccess)
        {
            isWin = true;
        }
        if (isWin)
        {   
            // A literal "null" body means no units; IsLoaded stays false, so a later selection
            // asks again.
            if(rep.DataAsText != "null")
            {
                var tdata = Json.Deserialize(rep.DataAsText) as List<object>;
                if(tdata.Count > 0)
                {
                    var count = tdata.Count;
                    // The category comes from the first entry's typeId, since the user may have
                    // switched categories before this response arrived.
                    string typeid = (tdata[0] as Dictionary<string, object>)["typeId"].ToString();
                    var classObj = _Class.Find(o => o.ID == typeid);
                    classObj.Count = tdata.Count;
                    classObj.Data = tdata;
                    classObj.IsLoaded = true;

                    Show_TypeClassUnit(0, _PerLoadUnitCount, classObj);
                    // Scrolling is only adjusted if the loaded category is still the one on
                    // screen.
                    if(classObj == _CurrentTypeClass) _UnitScrollView.enabled = (classObj.Data.Count > _VisualUnitCount);                
                }
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    //  typeClass: 单元所属的类别，缺省为当前类别
    public void Show_TypeClassUnit(int fromIndex, int showNums, MTypeClass typeClass = null)
    {
        int endIndex = -1;
        var index = fromIndex;
        var data = new List<object>();
        // Callers may omit the category to use the current one.
        if (typeClass == null) typeClass = _CurrentTypeClass;

        if (index >= typeClass.Data.Count)
        {
            return;
        }

        // Same clamping as Show_TypeClass, against this category's Data.
        endIndex = (index + showNums) > typeClass.Data.Count ? typeClass.Data.Count : (index + showNums);
        data = typeClass.Data.GetRange(index, endIndex - index);
        var count = data.Count;

        for (int i = 0; i < count; i++)
        {
            Init_ClassUnit(data[i] as Dictionary<string, object>);
        }
    }

    private void Init_ClassUnit(Dictionary<string, object> dict)
    {
        GameObject modelObj;
        if(_MType == MType.model)
        {
            modelObj = (Instantiate(Resources.Load("Prefabs/Release/ModelPreview")) as GameObject);
        }
        else
        {
            modelObj = (Instantiate(Resources.Load("Prefabs/Release/otherPreview")) as GameObject);
            modelObj.GetComponent<UIToggle>().group = 1;
        }

        // Parents the item under the container named by typeId that Init_TypeClass created.
        modelObj.transform.parent = _UnitParent.FindChild(dict["typeId"].ToString());
        modelObj.name = dict["typeId"].ToString() + "_" + dict["id"].ToString();
        // childCount already includes the new item, so the first unit sees 1.
        var groupItemCount = _UnitParent.FindChild(dict["typeId"].ToString()).childCount;

        // For the first unit with size 200, model layout gives x 100 and other types 50+200*1 =
        // 250.
        if(_MType == MType.model) modelObj.transform.localPosition = new Vector3(_UnitItemSize * (groupItemCount - 0.5f), 0f);
        else modelObj.transform.localPosition = new Vector3(50 + 200 * groupItemCount, 0f);
        modelObj.transform.localScale = Vector3.one;
        modelObj.transform.localRotation = Quaternion.Euler(Vector3.zero);

        // On_Unit_Clicked finds the unit by comparing MObj with the clicked button's GameObject.
        EventDelegate.Add(modelObj.GetComponentInChildren<UIButton>().onClick, On_Unit_Clicked);

        var createTime  = DBHelper.Instance.GetModelData(dict["id"].ToString(), MType.model.ToString());
        // Same cache rule as for category icons: fetch when createTime is unrecorded or changed,
        // storing the new value at once.
        var downloadIconTexture   = (createTime.Count > 0 && createTime["createTime"].ToString() != dict["createTime"].ToString()) || createTime.Count == 0;
        if(downloadIconTexture) DBHelper.Instance.SetModelData(dict["id"].ToString(), MType.model.ToString(), dict["createTime"].ToString());
        
        // 查看是否已经下载了图片素材
        if (downloadIconTexture || (!File.Exists(MMUtils._MPath.LocalModelPath + _MType.ToString() + "/" + dict["typeId"].ToString() + "/" + dict["id"].ToString() + ".mimi")))
        {
            if(Application.internetReachability != NetworkReachability.NotReachable)
            {
                Task work = new Task(PhotoController.Instance.LoadTexture(dict["icon"].ToString() + _IconZoomStr
                                                                          , MMUtils._MPath.LocalModelPath + _MType.ToString() + "/" + dict["typeId"].ToString() + "/" 
                                                                          , dict["id"].ToString() + ".mimi"
                                                                          , modelObj.GetComponent<UITexture>()
                                                                          , () =>
                {
                    Globe.SetUITexureStretchWithoutSize(modelObj.GetComponent<UITexture>());
                }
                , null
                , false));
            }
        }
        else
        {
            string localPath = MMUtils._MPath.LocalModelPath + _MType.ToString() + "/" + dict["typeId"].ToString() + "/" + dict["id"].ToString() + ".mimi";
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                localPath = "file://" + localPath;
            else
                localPath = "file:///" + localPath;
            
            Task work = new Task(PhotoController.Instance.LoadTexture(localPath, modelObj.GetComponent<UITexture>()
                                                                          , () =>
            {
                Globe.SetUITexureStretchWithoutSize(modelObj.GetComponent<UITexture>());
            }
            , null
            , false));
        }

        //  Model DownlaodType
        var type = (_MType == MType.model && dict.ContainsKey("type")) ? ((MType)Enum.Parse(typeof(MType), dict["type"].ToString(), false)) : (_MType);
        
        // 1 means the asset file is on disk and the record is current, -1 means it must be
        // downloaded; 0 is set later while a download runs.
        int DownlaodType = -1;

        if(_MType != MType.model) {
            // Non-model assets are named id plus the first three letters of _MType; a changed
            // createTime forces a new download.
            DownlaodType = (!downloadIconTexture && File.Exists(MMUtils._MPath.LocalModelPath + _MType.ToString() + "/" + dict["typeId"].ToString() + "/" + dict["id"].ToString() + _MType.ToString().Substring(0, 3) +".mimi"))
                           ? 1
                           : -1;
        } else {
            // Model assets are named id, "_v", the model version and the first three letters of
            // the unit's type, matching the path On_Unit_Clicked writes.
            DownlaodType = (downloadIconTexture)
                           ? -1
                           : (File.Exists(MMUtils._MPath.LocalModelPath + _MType.ToString() + "/" + dict["typeId"].ToString() + "/" + dict["id"].ToString() + "_v" + Globe.ModelVersion + type.ToString().Substring(0, 3) + ".mimi"))
                             ? 1
                             : -1;
        }

        var classid = dict["typeId"].ToString();
        // Units join the category named by their own typeId.
        var classObj = _Class.Find(o => o.ID == classid);

        // For model type the download URL is chosen by platform (ios field on iPhone, android
        // otherwise); other types always use the android field.
        classObj.Unit.Add(new MClassUnit(dict["id"].ToString(), 
                                         classid,
                                         dict["name"].ToString(),        
                                         (_MType == MType.model) ? ((Application.platform == RuntimePlatform.IPhonePlayer) ? dict["ios"].ToString() : dict["android"].ToString())  : dict["android"].ToString(), 
                                         (_MType == MType.model) ? dict["android"].ToString() + "#" + dict["ios"].ToString() : dict["android"].ToString(),
                                         modelObj, 
                                         modelObj.transform.FindChild("circle").gameObject,
                                         modelObj.transform.FindChild("tip").gameObject,
                                         DownlaodType,
                                         false,
                                         type));
        // The tip is shown unless the asset is already downloaded; the circle starts hidden.
        modelObj.transform.FindChild("tip").gameObject.SetActive(DownlaodType != 1);
        modelObj.transform.FindChild("circle").gameObject.SetActive(false);
    }

    private void On_UnitScroll_ToHome()
    {
        // Springs toward the stored home position; strength is then lowered from 13 to 8.
        var sp = SpringPanel.Begin(_UnitScrollView.gameObject, _unitScrollInitPos, 13f);
        sp.strength = 8f;
        // Clears any completion callback left on the reused SpringPanel so nothing fires on
        // arrival.
        _UnitScrollView.GetComponent<SpringPanel>().onFinished = null;
    }

#endregion

    //  单元被选中
    private void On_Unit_Clicked()
    {
        MClassUnit mcu = _CurrentTypeClass.Unit.Find(o => o.MObj == UIButton.current.gameObject);
        //  如果已经下载过就直接尝试利用模型
        if(mcu.DownloadState == 1) {
            On_Unit_Selected(mcu);
        } else if (mcu.DownloadState == 0){
            //  正在下载中不允许查看
            return;
        } else {
            //  如果没有下载就下载
            mcu.DownloadBtn.SetActive(false);
            mcu.LoadTip.SetActive(true);
            // State 0 makes further clicks return early until the download ends.
            mcu.DownloadState = 0;

            QiniuInterface Qiniu = new QiniuInterface();

            // Writes to the same path Init_ClassUnit checks, so the asset counts as downloaded
            // after a restart; a write error resets the unit to -1 and shows the button again.
            Qiniu.DownloadFinished += (object sender, OnDownloadFinished e) => {
                try {
                    StringBuilder path = new StringBuilder(MMUtils._MPath.LocalModelPath);
                    path.Append(_MType.ToString()); path.Append("/"); path.Append(mcu.ClassID); path.Append("/"); path.Append(mcu.ID); 
                    if(_MType == MType.model) {
                        path.Append("_v"); path.Append(Globe.ModelVersion); path.Append(mcu.Type.ToString().Substring(0, 3)); path.Append(".mimi");
                    } else {
                        path.Append(_MType.ToString().Substring(0, 3)); path.Append(".mimi");
                    }

                    File.WriteAllBytes(path.ToString(), e.rawBytes);
                    mcu.LoadTip.SetActive(false);
                    mcu.DownloadState = 1;
                } catch {
                    mcu.DownloadBtn.SetActive(true);
                    mcu.LoadTip.SetActive(false);
                    mcu.DownloadState = -1;
                }
    	    };
            // Network failure also resets to -1, restoring the button so the user can retry.
            Qiniu.DownloadFailure += (object sender, OnFailure e) => {
                Debug.Log(e.Error);
                mcu.DownloadBtn.SetActive(true);
                mcu.LoadTip.SetActive(false);
                mcu.DownloadState = -1;
            };

            // Handlers are attached before the request starts so neither outcome is missed.
            Qiniu.DownloadFile(new Uri(mcu.DownloadPath));
        }
    }

    //  重载方法：当前模型单元被选中
    public virtual void On_Unit_Selected(MClassUnit mcu)
    {

    }

    //  当前模型显示
    public virtual void On_UnitModel_Selected(GameObject obj)
    {
        // Remove then Add moves the object to the end, making it the one the delete button removes
        // next.
        _UnitModelObjList.Remove(obj);
        _UnitModelObjList.Add(obj);
    }

    public virtual void On_Event_Close()
    {

    }

#endregion

}
