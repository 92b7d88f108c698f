/*
 * Shows one points-area entry in a horizontal list: SetData fills the title, text and separator
 * line, then loads the icon, and a click opens the area's page if the user's score is high enough.
 * The icon is read from a local .mimi file unless the creation time stored in the database differs
 * from the entry's or the file is missing; in that case it is requested from the network instead.
 */
using UnityEngine;
using BestHTTP;
using MiniJSON;
using System.Text;
using System.IO;

public class AreaItem : MonoBehaviour
{

    /// <summary>
    /// 区域图标缩放
    /// </summary>
    private const string IconZoomStr = "?imageView2/2/w/256";

    #region Values

    /// <summary>
    /// 图标
    /// </summary>
    public UITexture _Tex_Icon;
    /// <summary>
    /// 标题
    /// </summary>
    public UILabel _Lab_Title;
    /// <summary>
    /// 内容
    /// </summary>
    public UILabel _Lab_Content;

    public UIButton _Btn_Item;

    public GameObject _Obj_Line;

    #endregion

    private AreaInfo AInfo;



    public void SetData(AreaInfo info, bool showline)
    {
        AInfo = info;
        // Wraps the title in an NGUI colour tag. With no TitleColor it uses 333333; otherwise it
        // drops the first character, so a value like "#1A2B3C" becomes the tag [1A2B3C].
        _Lab_Title.text = string.IsNullOrEmpty(info.TitleColor) ? "[333333]" + info.Title + "[-]" : "[" + info.TitleColor.Substring(1) + "]" + info.Title + "[-]";
        _Lab_Content.text = info.Content;
        _Obj_Line.SetActive(showline);
        LoadIcon();
        // EventDelegate.Set replaces any earlier handlers, so a reused item that is bound again
        // still has only one click handler.
        EventDelegate.Set(_Btn_Item.onClick, On_Item_Clicked);

    }


    private void LoadIcon()
    {
        if (AInfo.Icon == "0")
            return;
        StringBuilder path = new StringBuilder(MMUtils._MPath.LocalArea);
        path.Append(AInfo.ID);
        path.Append(".mimi");
        bool CheckCreateTime = false;
        DataRow row = DBHelper.Instance.GetAreaData(AInfo.ID);
        // By precedence this reads (a row exists and its createTime differs) or no row exists.
        // Either way the new time is recorded and the icon must be downloaded again.
        if (row.Count > 0 && row["createTime"].ToString() != AInfo.CreateTime || row.Count == 0)
        {
            CheckCreateTime = true;
            DBHelper.Instance.SetAreaData(AInfo.ID, AInfo.CreateTime);
        }
        if (CheckCreateTime || !File.Exists(path.ToString()))
        {
            // With no network, no load is started at all.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                Task ptask = new Task(PhotoController.Instance.LoadTexture(AInfo.Icon + IconZoomStr, MMUtils._MPath.LocalArea, AInfo.ID + ".mimi", _Tex_Icon, () => { Globe.SetUITexureStretch(_Tex_Icon, new Vector2(180, 180)); }), true);
            }
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                path.Insert(0, "file://");
            }
            else
            {
                path.Insert(0, "file:///");
            }
            // The cached file is stretched to 140×140, while a fresh download above is stretched
            // to 180×180.
            Task ptask = new Task(PhotoController.Instance.LoadTexture(path.ToString(), _Tex_Icon,
                () =>
                {
                    Globe.SetUITexureStretch(_Tex_Icon, new Vector2(140, 140));
                }), true);
        }
    }


    private void On_Item_Clicked()
    {
        // An entry whose ConstraintScore is above the user's current score shows a prompt box
        // instead of opening the area page.
        if (IntegralSupervise.GetInstance().GetIntegral(User._User.Me.ID).Score < AInfo.ConstraintScore)
        {
            ShowSupervise._Instance.ShowPromptBox(29, 67);
            return;
        }
        MainManagerController.Page.SetOriginalTitle(PageTable.Area.ToString(), AInfo.Title);
        MainManagerController.Page.NewPage(PageTable.Area.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<AreaPage>().SetData(AInfo);
    }
}
