/*
 * Shows one goods entry inside a points area: SetData fills the score, text and title labels,
 * loads the icon and binds the click. A click opens the details page for that goods. The icon
 * follows the same cache rule as the area entries, but its file and its database row are keyed by
 * both the area ID and the goods ID.
 */
using BestHTTP;
using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// 显示区域样式
/// </summary>
public class AreaUnitItem : MonoBehaviour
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
    /// <summary>
    /// 文本
    /// </summary>
    public UILabel _Lab_Score;

    public UIButton _Btn_Item;

    #endregion

    private AreaUnit AUnit;

    public void SetData(AreaUnit aunit)
    {
        AUnit = aunit;
        // Every "-" is removed before 积分 is appended, so a Score of "-200" reads 200积分.
        _Lab_Score.text = AUnit.Score.Replace("-",string.Empty) + "积分";
        _Lab_Content.text = AUnit.Content;
        _Lab_Title.text = AUnit.Title;
        LoadIcon();
        EventDelegate.Set(_Btn_Item.onClick, On_Item_Clicked);
    }

    private void LoadIcon()
    {
        if(AUnit.Icon=="0") return;

        // The cache path is LocalArea + AreaID + "/" + ID + ".mimi". This keeps each area's icons
        // in their own subfolder.
        StringBuilder path = new StringBuilder(MMUtils._MPath.LocalArea);
        path.Append(AUnit.AreaID);
        path.Append("/");
        path.Append(AUnit.ID);
        path.Append(".mimi");
        bool CheckCreateTime = false;
        DataRow row = DBHelper.Instance.GetAreaItem(AUnit.ID,AUnit.AreaID);
        // A download is forced when no row exists or the stored createTime differs. The new time
        // is recorded before the download starts.
        if (row.Count > 0 && row["createTime"].ToString() != AUnit.CreateTime || row.Count == 0)
        {
            CheckCreateTime = true;
            DBHelper.Instance.SetAreaItem(AUnit.ID,AUnit.AreaID, AUnit.CreateTime);
        }
        if (CheckCreateTime || !File.Exists(path.ToString()))
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                // The download folder includes the AreaID subfolder, so it matches the path
                // checked above.
                Task ptask = new Task(PhotoController.Instance.LoadTexture(AUnit.Icon + IconZoomStr, MMUtils._MPath.LocalArea + AUnit.AreaID + "/", AUnit.ID + ".mimi", _Tex_Icon, () => { Globe.SetUITexureStretch(_Tex_Icon, new Vector2(140, 140)); }), true);
            }
        }
        else
        {
            // Local files are read through a file URL. The prefix has two slashes on iOS and
            // Android and three on every other platform.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                path.Insert(0, "file://");
            }
            else
            {
                path.Insert(0, "file:///");
            }
            Task ptask = new Task(PhotoController.Instance.LoadTexture(path.ToString(), _Tex_Icon,
                () =>
                {
                    Globe.SetUITexureStretch(_Tex_Icon, new Vector2(140, 140));
                }), true);
        }
    }

    private void On_Item_Clicked()
    {
        // No score check is made here, unlike the area entries.
        MainManagerController.Page.SetOriginalTitle(PageTable.AreaDetails.ToString(), AUnit.Title);
        MainManagerController.Page.NewPage(PageTable.AreaDetails.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<AreaDetails>().SetData(AUnit);
    }
}
