using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// UI 后面新添加的UI统一调用此监管者
/// </summary>
public class ShowSupervise : MonoBehaviour {
    /// <summary>
    /// 单例
    /// </summary>
    public static ShowSupervise _Instance;
    #region
    /// <summary>
    /// 提示预制体
    /// </summary>
    private GameObject _TipPrefabsObj;

    /// <summary>
    /// 全局监管的UI结构及数据封装
    /// </summary>
    private TipCtrl _TipCtrl;

    /// <summary>
    /// 聚焦提示
    /// </summary>
    private FocusTip _FocusTip;

    /// <summary>
    /// 只有确认按钮的弹出框
    /// </summary>
    private PromptBox _PromptBox;

    /// <summary>
    /// 自定义确认框
    /// </summary>
    private DialogBox _DialogBox;

    /// <summary>
    /// 底部长弹窗
    /// </summary>
    private PullUpMenu _PullUpMenu;

    /// <summary>
    /// 用于导航显示的预制体
    /// </summary>
    private MoreMenu _MoreMenu;

    /// <summary>
    /// 加载中圆圈
    /// </summary>
    private loadingCtrl _loadingCtrl;

    /// <summary>
    /// 加载中矩形条
    /// </summary>
    public loadingCtrl _fillLoadingCtrl;

    /// <summary>
    /// 虚晃到第三方登陆时，出现在中间的加载
    /// </summary>
    private Transform _centerLoadingCtrl;

    /// <summary>
    /// 图片预览
    /// </summary>
    public TexturePreview _picPreviewCtrl;

    /// <summary>
    /// 区域选择 预制体
    /// </summary>
    private RegionalChoiceSupervise _rcs;

    /// <summary>
    /// 日期选择 预制体
    /// </summary>
    private DateChoiceSupervise _dcs;

    /// <summary>
    /// 区域前缀 预制体
    /// </summary>
    private AreaPrefixActivity _apa;

    /// <summary>
    /// 所有UI的提示文本
    /// </summary>
    private Dictionary<int, string> _TipDict = new Dictionary<int, string>();

    /// <summary>
    /// 可用UI类型集合
    /// 与TipStruct类型顺序表对应
    /// 有更改需要注意顺序以免类型出错
    /// </summary>
    private List<TipSTU> _TipStu = new List<TipSTU>() {
        new TipSTU(TipType.Bar,             "Prefabs/TipUI"),
        new TipSTU(TipType.Focus,           "Prefabs/FocusTip"),

        new TipSTU(TipType.Prompt,          "Prefabs/PromptBox"),
        new TipSTU(TipType.Dialog,          "Prefabs/DialogBox"),
        new TipSTU(TipType.PullUpMenu,      "Prefabs/PullUpMenu"),
        new TipSTU(TipType.MoreMenuPage,    "Prefabs/MoreMenu"),

        new TipSTU(TipType.CircleLoding,    "Prefabs/CircleLoadingObj"),
        new TipSTU(TipType.FillLoading,     "Prefabs/FillLoadingObj"),
        new TipSTU(TipType.CenterLoading,   "Prefabs/CenterLoadingObj"),
        new TipSTU(TipType.PicPreview,      "Prefabs/Preview"),
        new TipSTU(TipType.RegionalChoice,  "Prefabs/RegionalChoice"),
        new TipSTU(TipType.DateChoice,      "Prefabs/DateChoice"),
        new TipSTU(TipType.DateChoice,      "Prefabs/AreaPrefixActivity"),
    };
    #endregion

    void Awake() {
        _Instance = this;
        // The tip texts are loaded here in Awake, together with _Instance, so they are ready
        // before any Show call that looks them up by ID.
        ReadFile(); //加载本地的文本
    }

    #region 显示
    /// <summary>
    /// 显示提示UI并返回相应的监管者
    /// 此方法对于采取协程的方式设置异步加载没有效果
    /// </summary>
    /// <typeparam name="T">UI预制体对应的控制脚本</typeparam>
    /// <param name="component">返回该UI对应的控制监管者，便于调用其方法</param>
    /// <param name="StuID">在提示UI列表对应的ID</param>
    private void Show<T>(ref T component, int StuID) {
        // StuID is a position in _TipStu, not a TipType value; each Show/Close pair below
        // hard-codes its index, so the list order must not change.
        TipSTU stuValue = _TipStu[StuID];

        // Each prefab is loaded from Resources once and given a pool of one object. Later shows
        // reuse the cached Prefabs.
        if (!stuValue.Prefabs) {
            _TipPrefabsObj = Resources.Load(stuValue.Path) as GameObject;
            ObjectPoolSupervise.CreatePool(_TipPrefabsObj, 1);  //生成一个对象池
            stuValue.Prefabs = _TipPrefabsObj;
        }

        //加载UI显示
        if (stuValue.TipObj) {
            // An instance that was recycled by Close is spawned again from the pool; one that is
            // still showing is left as it is.
            if (!ObjectPoolSupervise.instance.IsInSpawn(stuValue.TipObj)) {
                ObjectPoolSupervise.Spawn(stuValue.Prefabs);
            }
        } else {
            stuValue.TipObj = ObjectPoolSupervise.Spawn(stuValue.Prefabs);
            // component is assigned only on the first spawn. Later calls rely on the caller's
            // field still holding it from that first call.
            component = stuValue.TipObj.GetComponent<T>();
        }

        // TipSTU is a struct, so stuValue is a copy; it must be written back or the cached prefab
        // and instance are lost and the prefab is loaded again next time.
        _TipStu[StuID] = stuValue;
        // This resets only the local copy; the entry written back above keeps its values.
        stuValue = TipSTU.Empty;
    }

    /// <summary>
    /// 关闭UI，回收至对象池
    /// 可以避免再次加载所造成浪费
    /// </summary>
    /// <param name="StuID">在提示UI列表对应的ID</param>
    private void Close(int StuID) {
        // Closing a UI that was never shown, or is already recycled, does nothing.
        if (_TipStu[StuID].TipObj) {
            if (ObjectPoolSupervise.instance.IsInSpawn(_TipStu[StuID].TipObj)) {
                _TipStu[StuID].TipObj.Recycle();
            }
        }
    }
    #endregion

    /// <summary>
    /// 从本地文本读取UI显示的文本
    /// </summary>
    private void ReadFile() {
        string text = Resources.Load("Xml/ShowText").ToString();
        // The file must use "\r\n" line ends. Every line, including a trailing empty one, must be
        // "id|text".
        string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        foreach (string line in lines) {
            string[] fields = line.Split(new char[] { '|' });
            // int.Parse throws on a line without a numeric id, an index error follows when there
            // is no '|', and Add throws on a duplicate id, so one bad line stops Awake.
            _TipDict.Add(int.Parse(fields[0]), fields[1]);
        }
    }

    #region 提示

    /// <summary>
    /// 提示条
    /// </summary>
    /// <param name="ID">文本提示ID</param>
    public void ShowTip(int ID) {
        Show(ref _TipCtrl, 0);
        // An ID missing from the text file throws KeyNotFoundException. The same holds for every
        // lookup by ID below.
        _TipCtrl.Show(_TipDict[ID]);
    }

    /// <summary>
    /// 提示条
    /// </summary>
    /// <param name="text">文本内容</param>
    public void ShowTip(string text) {
        Show(ref _TipCtrl, 0);
        _TipCtrl.Show(text);
    }

    public void CloseTip() {
        Close(0);
    }

    /// <summary>
    /// 显示聚焦提示
    /// </summary> 
    /// <param name="pos">将引起我注意的地方</param>
    public void ShowFocusTip(Vector2 pos) {
        Show(ref _FocusTip, 1);
        _FocusTip.Show(pos);
    }

    public void CloseFocusTip() {
        Close(1);
    }

    /// <summary>
    /// 弹出窗口  请使用者保证回调成功
    /// </summary>
    /// <param name="Title_ID">标题ID </param>
    /// <param name="Content_ID">内容ID</param>
    /// <param name="Callback">回调</param>
    public void ShowPromptBox(int Title_ID, int Content_ID, System.Action Callback = null) {
        Show(ref _PromptBox, 2);
        _PromptBox.Show(_TipDict[Title_ID], _TipDict[Content_ID], Callback);
    }

    public void ClosePromtBox() {
        Close(2);
    }

    /// <summary>
    /// 确认框
    /// </summary>
    /// <param name="Content_ID">将显示的提示文本ID</param>
    /// <param name="ConfirmCallback">确认回调</param>
    /// <param name="CancelCallback">取消回调</param>
    public void ShowDialogBox(int Content_ID, System.Action ConfirmCallback, System.Action CancelCallback = null) {
        Show(ref _DialogBox, 3);
        _DialogBox.Show(_TipDict[Content_ID], ConfirmCallback, CancelCallback);
    }

    /// <summary>
    /// 确认框
    /// </summary>
    /// <param name="Content">将显示的提示文本</param>
    /// <param name="ConfirmCallback">确认回调</param>
    /// <param name="CancelCallback">取消回调</param>
    public void ShowDialogBox(string Content, System.Action ConfirmCallback, System.Action CancelCallback = null) {
        Show(ref _DialogBox, 3);
        _DialogBox.Show(Content, ConfirmCallback, CancelCallback);
    }

    public void CloseDialogBox() {
        Close(3);
    }

    /// <summary>
    /// 显示拉动的菜单
    /// </summary>
    /// <param name="btnlist">将显示按钮文本集合</param> 
    /// <param name="CancelCallback">默认不执行返回操作</param>
    public void ShowPullUpMenu(List<Menu> btnlist, System.Action CancelCallback = null) {
        Show(ref _PullUpMenu, 4);
        _PullUpMenu.Show(btnlist, CancelCallback);
    }

    public void ClosePullUpMenu() {
        Close(4);
    }

    /// <summary>
    /// 显示更多装饰
    /// </summary>
    /// <param name="pageList">页面菜单信息集合</param>
    public void ShowMoreMenuPage(List<MoreMenuPage> pageList) {
        Show(ref _MoreMenu, 5);
        _MoreMenu.Show(pageList);
    }

    public void CloseMoreMenuPage() {
        Close(5);
    }

    /// <summary>
    /// 显示加载中
    /// </summary>
    /// <param name="Scene_ID">加载的场景ID，-1：不赋值</param>
    /// <param name="pos">将显示加载动画的位置</param>
    public void ShowCircleLoding(int Scene_ID = -1, Vector3 pos = default(Vector3)) {
        Show(ref _loadingCtrl, 6);
        // -1 passes null as the text; any other value must be a loaded ID.
        _loadingCtrl.Show(Scene_ID == -1 ? null : _TipDict[Scene_ID], pos);
    }

    public void CloseCircleLoding() {
        Close(6);
    }

    /// <summary>
    /// 显示全屏加载动态效果
    /// </summary>
    public void ShowFillLoading() {
        Show(ref _fillLoadingCtrl, 7);
        _fillLoadingCtrl.Show();
    }

    public void CloseFillLoading() {
        Close(7);
    }

    /// <summary>
    /// 显示中间加载的效果
    /// </summary>
    /// <param name="Parent">挂载的节点</param>
    public void ShowCenterLoading(Transform Parent) {
        // This relies on the CenterLoading prefab instance providing a Transform; it is reparented
        // and reset each time so it sits centred under Parent.
        Show(ref _centerLoadingCtrl, 8);

        _centerLoadingCtrl.parent = Parent;
        _centerLoadingCtrl.localPosition = Vector3.zero;
        _centerLoadingCtrl.localRotation = Quaternion.Euler(Vector3.zero);
        _centerLoadingCtrl.localScale = Vector3.one;
    }

    public void CloseCenterLoading() {
        Close(8);
    }

    /// <summary>
    /// 显示图片预览
    /// </summary>
    /// <param name="tex">预览的图片</param>
    /// <param name="pos">预览图片的位置</param>
    public void ShowPicturePreview(Texture tex, Vector3 pos) {
        Show(ref _picPreviewCtrl, 9);

        // The preview is reparented under the UI camera and its local transform reset on every
        // show, so a previous placement does not carry over.
        _picPreviewCtrl.transform.parent = MainManagerController.GetUICamera.transform;
        _picPreviewCtrl.transform.localPosition = Vector3.zero;
        _picPreviewCtrl.transform.localRotation = Quaternion.Euler(Vector3.zero);
        _picPreviewCtrl.transform.localScale = Vector3.one;

        _picPreviewCtrl.Show(tex, pos);
    }

    public void ClosePicturePreview() {
        Close(9);
    }

    /// <summary>
    /// 区域显示挑选
    /// </summary>
    /// <param name="reset">是否初始化</param>
    /// <param name="onFinished">事件处理完成后的回调</param>
    /// <param name="disableArea">禁止挑选市区，默认为false</param>
    public void ShowRegionalChoice(bool reset, System.Action<string> onFinished, bool disableArea = false) {
        Show(ref _rcs, 10);
        _rcs.Show(reset, onFinished, disableArea);
    }

    public void CloseRegionalChoice() {
        Close(10);
    }

    /// <summary>
    /// 日期显示挑选
    /// </summary>
    /// <param name="reset">是否初始化</param>
    /// <param name="onFinished">挑选完成后的回调</param>
    public void ShowDateChoice(bool reset, System.Action<string> onFinished) {
        Show(ref _dcs, 11);
        _dcs.Show(reset, onFinished);
    }

    public void CloseDateChoice() {
        Close(11);
    }

    /// <summary>
    /// 区域前缀挑选
    /// </summary>
    /// <param name="onFinished">挑选完成后的回调</param>
    public void ShowAreaPrefix(System.Action<PhonePrefixData> onFinished) {
        Show(ref _apa, 12);
        _apa.Show(onFinished);
    }

    public void CloseAreaPrefix() {
        Close(12);
    }
    #endregion

    /// <summary>
    /// 获取提示文本
    /// </summary>
    /// <param name="TID">读取的提示文本ID</param>
    /// <returns>返回提示文本</returns>
    public string GetText(int TID) {
        // Throws KeyNotFoundException for an ID that is not in the text file.
        return _TipDict[TID];
    }
}

/// <summary>
/// 文本提示类型
/// </summary>
public enum TipType {
    Bar,            //提示条
    Focus,          //聚焦提示

    Prompt,         //弹出框
    Dialog,         //确认框
    PullUpMenu,     //底部弹出菜单
    MoreMenuPage,   //一些页面光源显示类型

    CircleLoding,   //显示加载中
    FillLoading,    //显示全屏的loding
    CenterLoading,  //位于中间的loading
    PicPreview,     //图片预览
    RegionalChoice, //区域的选择控件
    DateChoice,     //日期的选择控件
    AreaPrefixActivity,//Prefix
};

/// <summary>
/// 文本提示结构对象
/// </summary>
public struct TipSTU {
    /// <summary>
    /// 空结构对象
    /// </summary>
    public static readonly TipSTU Empty;

    /// <summary>
    /// 带参构造
    /// </summary>
    /// <param name="type">文本的显示类型</param>
    /// <param name="path">预制体路径</param>
    public TipSTU(TipType type, string path) : this() {
        Type = type;
        Path = path;
    }

    /// <summary>
    /// 文本的显示类型
    /// </summary>
    public TipType Type { get; set; }

    /// <summary>
    /// 预制体路径
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// 预制体本身
    /// </summary>
    public GameObject Prefabs { get; set; }

    /// <summary>
    /// 预制体实例化对象
    /// </summary>
    public GameObject TipObj { get; set; }
}
