/*
 * Shows one contestant as a list card. Fill_Item writes the name, age, area, measurements, rank
 * and vote labels, wires the card's click to open a BeautifulWomanPage, and clears the album
 * slides. Each time the card is enabled, Carousel_Init runs one second later and starts a cover
 * slideshow. Carousel advances cindex and loads that cover from the local cache or downloads it,
 * and the load callback centres the slide and schedules the next step five seconds later. Once the
 * last cover has been placed, later steps only re-centre existing slides; On_Info_Change lets
 * outside code push a new vote total.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class BeautifulWomanItem : MonoBehaviour
{
    public UIButton _Btn_Item;
    public UILabel _Lab_Name, _Lab_Age, _Lab_Area, _Lab_BWH, _Lab_Rank, _Lab_Votes;
    public UITexture _Tex_Head;
    public Transform _Tran_AlbumGrid;
    public MissAsiaInfo MAInfo { get; private set; }
    private UICenterOnChild _UCOC_Album;
    private UIGrid _Grid_Album;
    /// <summary>
    /// Template slide that Get_AlbumItem clones when cindex runs past the existing children. Start
    /// takes it from the grid's first child.
    /// </summary>
    private GameObject AlbumItem;
    private string CoverZoomStr = "?imageView2/2/w/1024";
    /// <summary>
    /// Index of the current slide. -1 means nothing has been shown yet, so the first Carousel step
    /// lands on 0.
    /// </summary>
    private int cindex = -1;
    private float DeltaTime = 5f;
    /// <summary>
    /// Set once the last cover has been placed. From then on Carousel skips loading and only
    /// re-centres.
    /// </summary>
    private bool isDownloadFinished = false;
    // Use this for initialization
    void Start()
    {
        _UCOC_Album = _Tran_AlbumGrid.GetComponent<UICenterOnChild>();
        _Grid_Album = _Tran_AlbumGrid.GetComponent<UIGrid>();
        AlbumItem = _Tran_AlbumGrid.GetChild(0).gameObject;
    }
    void OnDisable()
    {
        CancelInvoke("Carousel");
    }
    void OnEnable()
    {
        Invoke("Carousel_Init", 1f);
    }
    void OnDestroy()
    {
        CancelInvoke("Carousel");
    }
    private void On_Item_Clicked()
    {
        Dictionary<string, string> onlyKey = new Dictionary<string, string>();
        onlyKey.Add("id", MAInfo.UserID);
        MainManagerController.Page.NewPage(PageTable.BeautifulWoman.ToString(), MAInfo.Name, onlyKey);
        MainManagerController.Page.GetStackTransformPage.GetComponent<BeautifulWomanPage>().Init(MAInfo);
    }
    public void Fill_Item(MissAsiaInfo maInfo)
    {
        MAInfo = maInfo;
        _Lab_Name.text = MAInfo.Name;
        _Lab_Age.text = MAInfo.Age + "岁";
        _Lab_Area.text = maInfo.Area;
        StringBuilder sb = new StringBuilder();
        sb.Append("B");
        sb.Append(maInfo.Bust);
        sb.Append(" W");
        sb.Append(maInfo.Waist);
        sb.Append(" H");
        sb.Append(maInfo.Hips);
        _Lab_BWH.text = sb.ToString();
        _Lab_Rank.text = "NO." + MAInfo.Rank;
        _Lab_Votes.text = MAInfo.SumVotes.ToString();
        // Moves the label's first child left by the label's width so it sits just before the
        // number, whose width changes with the count.
        _Lab_Votes.transform.GetChild(0).localPosition = new Vector3(-_Lab_Votes.width, 0, 0);

        EventDelegate.Set(_Btn_Item.onClick, On_Item_Clicked);
        // Hides every slide and marks it "-1" so a refilled card shows no covers from the previous
        // contestant until the carousel places them again.
        for (int i = 0; i < _Tran_AlbumGrid.childCount; i++)
        {
            _Tran_AlbumGrid.GetChild(i).gameObject.SetActive(false);
            _Tran_AlbumGrid.GetChild(i).name = "-1";
        }
        LoadHead();
    }
    void LoadHead()
    {
        // A head value of "0" means there is no avatar to fetch, so the texture is left unchanged.
        if (MAInfo.Head == "0")
            return;
        User._User.GetUserHead(MAInfo.UserID, MAInfo.Head, _Tex_Head);
    }

    private void Carousel_Init()
    {
        cindex = -1;
        isDownloadFinished = false;
        Carousel();
    }
    private void Carousel()
    {
        if (MAInfo.CAlbum.Count == 0) return;
        // Wraps to 0 after the last cover. With 3 covers, cindex goes -1→0→1→2→0.
        cindex = cindex >= MAInfo.CAlbum.Count - 1 ? 0 : ++cindex;
        if (isDownloadFinished) On_AlbumItemDownload_Finished();
        else
        {
            CoverAlbum album = MAInfo.CAlbum[cindex];
            GameObject aitem = Get_AlbumItem();
            aitem.name = album.ID;
            aitem.SetActive(true);
            aitem.transform.parent = _Tran_AlbumGrid;
            aitem.transform.localScale = Vector3.one;
            // Slides are 1080 units apart, so slide 2 sits at x=2160 and centring on it scrolls
            // the grid there.
            aitem.transform.localPosition = new Vector3(1080 * cindex, 0);

            StringBuilder albumpath = new StringBuilder();
            albumpath.Append(MMUtils._MPath.LocalMissAsia);
            albumpath.Append("/Albums/");
            albumpath.Append(album.ID);
            albumpath.Append("p.mimi");
            // Covers are cached as <ID>p.mimi under the album folder. If the file is missing, the
            // 1024-wide cover is downloaded into that path; otherwise the file is loaded through a
            // file URL whose prefix depends on the platform.
            if (!File.Exists(albumpath.ToString()))
            {
                new Task(PhotoController.Instance.LoadTexture
                    (album.Url + CoverZoomStr,
                        MMUtils._MPath.LocalMissAsia + "/Albums/",
                        album.ID + "p.mimi",
                        aitem.GetComponent<UITexture>(),
                        () =>
                        {
                            Globe.SetUITexureStretch(aitem.GetComponent<UITexture>(), new Vector2(1080, 500));
                            On_AlbumItemDownload_Finished();
                        }));
            }
            else
            {
                string filePrefix = null;
                if (Application.platform == RuntimePlatform.IPhonePlayer ||
                    Application.platform == RuntimePlatform.Android)
                {
                    filePrefix = "file://";
                }
                else filePrefix = "file:///";
                albumpath.Insert(0, filePrefix);
                new Task(PhotoController.Instance.LoadTexture(albumpath.ToString(), aitem.GetComponent<UITexture>(), () =>
                {
                    Globe.SetUITexureStretch(aitem.GetComponent<UITexture>(), new Vector2(1080, 500));
                    On_AlbumItemDownload_Finished();
                }));
            }
            if (cindex == MAInfo.CAlbum.Count - 1)
            {
                isDownloadFinished = true;
            }
        }
    }
    private void On_AlbumItemDownload_Finished()
    {
        _UCOC_Album.CenterOn(_Tran_AlbumGrid.GetChild(cindex));
        // With fewer than two covers nothing rotates and no next step is scheduled. Otherwise the
        // next Carousel runs DeltaTime seconds after this slide finished loading.
        if (MAInfo.CAlbum.Count < 2) return;
        Invoke("Carousel", DeltaTime);
    }

    GameObject Get_AlbumItem()
    {
        // Reuses the child at cindex when one exists: with 2 children and cindex 1 it returns
        // child 1, but with cindex 2 it clones the template. Carousel then parents the clone last,
        // so child order keeps matching cindex.
        int beginIndex = cindex;
        int visibleNum = _Tran_AlbumGrid.childCount - beginIndex;
        visibleNum = visibleNum < 0 ? 0 : visibleNum;
        if (visibleNum > 0)
            return _Tran_AlbumGrid.GetChild(beginIndex).gameObject;
        else
        {
            return Instantiate(AlbumItem) as GameObject;
        }
    }
    #region 接收到消息更新信息
    public void On_Info_Change(int type, MissAsiaInfo maInfo)
    {
        switch (type)
        {
            // Type 0 carries a new vote total. Only the votes label is redrawn.
            case 0:
                MAInfo = maInfo;
                _Lab_Votes.text = MAInfo.SumVotes.ToString();
                break;
            default:
                break;
        }
    }
    #endregion
}
