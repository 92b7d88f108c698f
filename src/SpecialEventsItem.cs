/// <summary>
/// One list entry for a special event: SetData shows its name and loads its icon and cover. Cache
/// freshness is tracked in the database, and when no row exists or its createTime differs from
/// UpdateTime, the row is rewritten and the event's whole local folder is deleted, forcing both
/// images to download again. Otherwise the cached .mimi files are loaded through a file URL.
/// Clicking the item opens a page chosen by Category and sets the title.
/// </summary>
public class SpecialEventsItem : UnityEngine.MonoBehaviour
{
    private const string CoverZoomStr = "?imageView2/2/w/1024";
    public UITexture _Tex_Icon;
    public UILabel _Lab_Name;
    public UITexture _Tex_Display;
    private SpecialEventsInfo SEInfo;
    private float ItemHeight = 400;
    private UnityEngine.Vector2 ViewVec = new UnityEngine.Vector2(1030, 400);

    public void SetData(SpecialEventsInfo info)
    {
        this.SEInfo = info;
        this._Lab_Name.text = this.SEInfo.Name;

        this.LoadTexture();
    }
    private void LoadTexture()
    {
        // A Cover of "0" skips all image loading, the icon included.
        if (this.SEInfo.Cover == "0")
            return;

        bool isNew = false;
        DataRow row = DBHelper.Instance.GetSpecialEventsItem(this.SEInfo.ID);
        // The entry is stale when no row exists or the stored createTime differs from UpdateTime.
        if (row.Count > 0 && row["createTime"].ToString() != this.SEInfo.UpdateTime)
        {
            isNew = true;
        }
        else if (row.Count == 0)
        {
            isNew = true;
        }

        if (isNew)
        {
            // The row is updated before downloading. If a download then fails, the File.Exists
            // checks below still fetch the file again next time.
            DBHelper.Instance.SetSpecialEventsItem(this.SEInfo.ID, this.SEInfo.UpdateTime);
            if (System.IO.Directory.Exists(MMUtils._MPath.LocalSpecialEvents + this.SEInfo.ID + "/"))
            {
                System.IO.Directory.Delete(MMUtils._MPath.LocalSpecialEvents + this.SEInfo.ID + "/", true);
            }
        }

        System.Text.StringBuilder IconPath = new System.Text.StringBuilder(MMUtils._MPath.LocalSpecialEvents);
        IconPath.Append(this.SEInfo.ID);
        IconPath.Append("/icon.mimi");
        // Downloads happen only while the network is reachable; otherwise the texture keeps
        // whatever it already shows.
        if (isNew || !System.IO.File.Exists(IconPath.ToString()))
        {
            if (UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable)
            {
                // The icon uses the same size suffix as the cover and is fitted to 70x70 once
                // loaded.
                Task t = new Task(PhotoController.Instance.LoadTexture(this.SEInfo.Icon + CoverZoomStr, MMUtils._MPath.LocalSpecialEvents + this.SEInfo.ID + "/", "icon.mimi", this._Tex_Icon, () => { Globe.SetUITexureStretch(this._Tex_Icon, new UnityEngine.Vector2(70, 70)); }));
            }
        }
        else
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                IconPath.Insert(0, "file://");
            }
            else
            {
                IconPath.Insert(0, "file:///");
            }

            Task t = new Task(PhotoController.Instance.LoadTexture(IconPath.ToString(), this._Tex_Icon, () => { Globe.SetUITexureStretch(this._Tex_Icon, new UnityEngine.Vector2(70, 70)); }));
        }

        System.Text.StringBuilder CoverPath = new System.Text.StringBuilder(MMUtils._MPath.LocalSpecialEvents);
        CoverPath.Append(this.SEInfo.ID);
        CoverPath.Append("/cover.mimi");
        if (isNew || !System.IO.File.Exists(CoverPath.ToString()))
        {
            if (UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable)
            {
                // The cover is fitted to ViewVec, 1030x400.
                Task t = new Task(PhotoController.Instance.LoadTexture(this.SEInfo.Cover + CoverZoomStr, MMUtils._MPath.LocalSpecialEvents + this.SEInfo.ID + "/", "cover.mimi", this._Tex_Display, () => Globe.SetUITexureStretch(this._Tex_Display, this.ViewVec)));
            }
        }
        else
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                CoverPath.Insert(0, "file://");
            }
            else
            {
                CoverPath.Insert(0, "file:///");
            }

            Task t = new Task(PhotoController.Instance.LoadTexture(CoverPath.ToString(), this._Tex_Display, () => Globe.SetUITexureStretch(this._Tex_Display, this.ViewVec)));
        }
    }


    public void On_Item_Clicked()
    {
        // "SpecialEvent" opens a page only for ID "1", and any other ID returns before the title
        // is set. "Missasia" opens the MissAsia page and hands SEInfo to MissAsiaPage.Init. An
        // unknown category changes only the title.
        switch (this.SEInfo.Category)
        {
            case "SpecialEvent":
                switch (this.SEInfo.ID)
                {
                    case "1":
                        MainManagerController.Page.NewPage(PageTable.Marbury.ToString());
                        MainManagerController.Page.SetOriginalTitle(PageTable.Marbury.ToString(), this.SEInfo.Name);
                        break;
                    default:
                        return;
                }
                break;
            case "Missasia":
                MainManagerController.Page.NewPage(PageTable.MissAsia.ToString());
                MainManagerController.Page.GetStackTransformPage.GetComponent<MissAsiaPage>().Init(this.SEInfo);
                MainManagerController.Page.SetOriginalTitle(PageTable.MissAsia.ToString(), this.SEInfo.Name);
                break;
            default:
                break;
        }
        
        BasicPager.masterPage._Title.text = this.SEInfo.Name;
    }
}
