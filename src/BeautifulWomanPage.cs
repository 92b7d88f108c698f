/*
 * Shows a contestant's detail page. Init fills the labels from a MissAsiaInfo, prepares the local
 * album cache folder, loads the avatar and the cover thumbnails, and sets up the footer depending
 * on whether the contestant is the signed-in user. Thumbnails load one after another through
 * DPicture_Download and DPictureLoad_Finished, each into a slot that DPictureTran_Handle creates
 * or reuses; tapping a slot previews it and fetches the full image. In edit mode the owner can add
 * a cover (uploaded to Qiniu, then registered with the server) or mark several covers and delete
 * them in one request. Votes are applied locally at once, counted, and sent as one batch when the
 * page is disabled, with a refund if the send fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class BeautifulWomanPage : MonoBehaviour
{
    public UILabel _Lab_Rank, _Lab_Votes, _Lab_Name, _Lab_Info, _Lab_Declaration;
    public UITexture _Tex_Head;
    MissAsiaInfo MAInfo;
    bool IsMe;
    //foot
    public UIButton _Btn_AddDynamic, _Btn_Vote;
    public UILabel _Lab_VotesNum;

    //data
    public ScrollviewSupervise ScrollSup;
    /// <summary>
    /// Votes cast on this page since the last send. On_SendVoteToServer posts them and resets this
    /// to 0.
    /// </summary>
    int VotesCount = 0;
    UserData MUserData;
    //uploadfans
    public UIButton _Btn_Follow;

    //cowerAlbum
    public UIButton _Btn_AddAlbum, _Btn_DeleteAlbum;
    public UIButton _Btn_ConfirmDelete, _Btn_CancelDelete;
    public Transform _Tran_CAlbumParent;
    private string DisplayPreviewZoomStr = "?imageView2/2/w/150";
    private Texture NullTex;
    StringBuilder DPicturePathder;
    /// <summary>
    /// Albums marked in delete mode. Their slots are only hidden until confirm destroys them;
    /// cancel, confirm and an edit-mode Init all empty the list.
    /// </summary>
    private List<CoverAlbum> DeleteAlbumList = new List<CoverAlbum>();

    /// <summary>
    /// Edit-mode switch. DPicture_Init reads it to decide whether to show and wire the add and
    /// delete buttons.
    /// </summary>
    public bool ShowEditAlbum = false;
    /// <summary>
    /// Horizontal gap between album slots. A slot's x is the previous slot's x plus that slot's
    /// width plus this value.
    /// </summary>
    private float spacing = 20;

    public void Init(MissAsiaInfo maInfo)
    {
        MAInfo = maInfo;
        VotesCount = 0;
        if (ScrollSup)
            ScrollSup.GoToHome(false);
        // IsMe decides the footer: the owner gets the add-dynamic button, and everyone else gets
        // the vote bar and the follow button.
        IsMe = maInfo.UserID == User._User.Me.ID;
        _Lab_Rank.text = MAInfo.Rank.ToString();
        _Lab_Votes.text = MAInfo.SumVotes.ToString();
        _Lab_Votes.transform.GetChild(0).localPosition = new Vector3(-_Lab_Votes.width, 0, 0);
        _Lab_Name.text = MAInfo.Name;
        StringBuilder sb = new StringBuilder();
        sb.Append(maInfo.Area);
        sb.Append(" ");
        // The info label reads the area, a space, the birthday as yyyy-MM-dd, a newline, then the
        // B, W and H values joined by dashes, such as B86-W60-H88.
        sb.Append(maInfo.Birthday.ToString("yyyy-MM-dd"));
        sb.Append('\n');
        sb.Append('B');
        sb.Append(maInfo.Bust);
        sb.Append('-');
        sb.Append('W');
        sb.Append(maInfo.Waist);
        sb.Append('-');
        sb.Append('H');
        sb.Append(maInfo.Hips);
        _Lab_Info.text = sb.ToString();
        _Lab_Declaration.text = maInfo.Declaration;

        // DPicture_Init must run first because it sets DPicturePathder and NullTex, which the
        // download chain started by DPictureGroup_Handle uses.
        DPicture_Init();
        LoadHead();
        DPictureGroup_Handle();


        EventDelegate.Set(_Btn_AddDynamic.onClick, On_BtnAddDynamic_Clicked);
        _Btn_AddDynamic.gameObject.SetActive(IsMe);
        if (IsMe)
        {
            if (_Btn_Vote) _Btn_Vote.transform.parent.gameObject.SetActive(false);
            if (_Btn_Follow) _Btn_Follow.gameObject.SetActive(false);
        }
        else
        {
            if (_Btn_Vote)
            {
                _Btn_Vote.transform.parent.gameObject.SetActive(true);
                EventDelegate.Set(_Btn_Vote.onClick, On_BtnVote_Clicked);
                // Shows the viewer's remaining votes held by MissAsiaSupervise. On_BtnVote_Clicked
                // counts this down.
                _Lab_VotesNum.text = MissAsiaSupervise.GetInstance()._VotesNums.ToString();
            }
            // The follow button stays hidden until the FinishedCall set in Get_UserInfo shows it.
            _Btn_Follow.gameObject.SetActive(false);
            Get_UserInfo();
        }
    }

    void Get_UserInfo()
    {
        CUserParameter cup = new CUserParameter();
        cup.containertype = UserContainerType.BeautifulWoman;
        cup.type = UserType.BeautifulWoman;
        cup.userId = MAInfo.UserID;
        // The request targets this page's own object. FinishedCall later reads a UserInfoItem
        // component from this same object.
        cup.itemObj = this.gameObject;
        cup.FinishedCall = () =>
        {
            Debug.Log(GetComponent<UserInfoItem>()._ThisData.IsFollow);
            _Btn_Follow.gameObject.SetActive(true);
        };
        cup.FollowBtn = _Btn_Follow;
        User._User.CreateUserInfoItem(cup);
    }

    void OnDisable()
    {
        // Leaving the page sends pending votes and, in edit mode, undoes unconfirmed delete marks
        // so hidden slots return.
        On_SendVoteToServer();
        if (ShowEditAlbum)
            On_CancelDeleteAlbum_Clicked();
    }
    void LoadHead()
    {
        if (MAInfo.Head == "0")
            return;
        User._User.GetUserHead(MAInfo.UserID, MAInfo.Head, _Tex_Head);
    }

    #region 相册
    private void DPicture_Init()
    {
        NullTex = Resources.Load("Textures/defaultTx") as Texture;
        DPicturePathder = new StringBuilder(MMUtils._MPath.LocalMissAsia);
        DPicturePathder.Append("/Albums/");
        // Creates the album cache folder up front. CreateDirectory does nothing if the folder
        // exists, and thumbnail, original and upload files are all written here.
        Directory.CreateDirectory(DPicturePathder.ToString());

        if (ShowEditAlbum)
        {
            _Btn_DeleteAlbum.gameObject.SetActive(true);
            _Btn_AddAlbum.gameObject.SetActive(true);
            EventDelegate.Set(_Btn_DeleteAlbum.onClick, On_BtnDeleteAlbum_Clicked);
            EventDelegate.Set(_Btn_AddAlbum.onClick, On_BtnAddAlbum_Clicked);
            EventDelegate.Set(_Btn_CancelDelete.onClick, On_CancelDeleteAlbum_Clicked);
            EventDelegate.Set(_Btn_ConfirmDelete.onClick, On_ConfirmDeleteAlbum_Clicked);
            DeleteAlbumList.Clear();
        }
        else
        {
            _Btn_DeleteAlbum.gameObject.SetActive(false);
            _Btn_AddAlbum.gameObject.SetActive(false);
        }
    }
    private void DPictureGroup_Handle()
    {
        // Starts the thumbnail chain at index 0. The call returns right away, so the loop below
        // runs before later thumbnails load.
        DPicture_Download(0);
        //隐藏剩余的Item
        for (int i = MAInfo.CAlbum.Count; i < _Tran_CAlbumParent.childCount; i++)
        {
            _Tran_CAlbumParent.GetChild(i).gameObject.SetActive(false);
            _Tran_CAlbumParent.GetChild(i).name = "-1";
        }
    }
    private void On_BtnAddAlbum_Clicked()
    {
        // At most 3 cover albums are allowed; tip 71 is shown when the limit is reached.
        if (MAInfo.CAlbum.Count >= 3)
        {
            ShowSupervise._Instance.ShowTip(71);
            return;
        }
        PhotoController.Instance.ShowUploadPicMenuMM(true, null, null, (Texture2D tex) =>
        {
            // The new slot goes at index Count, right after the existing covers, and keeps that
            // index as its name until the server returns an id.
            Transform newTran = DPictureTran_Handle(MAInfo.CAlbum.Count);
            UITexture newTex = newTran.GetComponent<UITexture>();
            newTex.mainTexture = tex;
            ShowSupervise._Instance.ShowCircleLoding();
            byte[] picbytes = (newTex.mainTexture as Texture2D).EncodeToPNG();
            // The picture is written to disk as upload<Count>.mimi for the uploader to read. With
            // two covers, for example, the file is upload2.mimi.
            File.WriteAllBytes(DPicturePathder.ToString() + "upload" + MAInfo.CAlbum.Count + ".mimi", picbytes);
            //upload QiniuInterface
            QiniuInterface picQiniu = new QiniuInterface();
            picQiniu.PutFileToQiniu(DPicturePathder.ToString() + "upload" + MAInfo.CAlbum.Count + ".mimi",
                                          MimiContentType.Album.ToString(),
                                          String.Empty);
            picQiniu.UpFinished += (object sender, OnUpFinished e) =>
            {
                string url = MMUtils._MPath.Get_StorageUrl(MimiContentType.Album) + e.key;
                // Once the upload finishes, the public URL is the album storage base plus the
                // returned key, and only then is the album registered with the server.
                TranNewAlbumToSever(newTex, url);
            };
            picQiniu.UpFailure += (object sender, OnFailure e) =>
            {
                ShowSupervise._Instance.CloseCircleLoding();
                ShowSupervise._Instance.ShowTip(20);
                // On upload failure the slot made for the picture is destroyed, and CAlbum stays
                // unchanged.
                Destroy(newTran.gameObject);
            };
        });
    }
    private void TranNewAlbumToSever(UITexture newTex, string url)
    {
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.SpecialEvents + "/addAlbum"), BestHTTP.HTTPMethods.Post,
              (req, resp) =>
              {
                  bool isOk = false;
                  // A response counts as success only when the request finished, the status is a
                  // success and the body is not the literal text null.
                  if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess && resp.DataAsText != "null")
                  {
                      isOk = true;
                  }
                  ShowSupervise._Instance.CloseCircleLoding();
                  if (isOk)
                  {
                      Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
                      CoverAlbum cAlbum = new CoverAlbum();
                      // The id is read from the key "aibumId". Renaming the slot to this id lets
                      // delete and preview find the album by slot name.
                      cAlbum.ID = dictionary["aibumId"].ToString();
                      cAlbum.Url = url;

                      newTex.gameObject.name = cAlbum.ID;
                      MAInfo.CAlbum.Add(cAlbum);
                      MissAsiaSupervise.GetInstance()._MyMissAsiaInfo = MAInfo;
                      newTex.ResizeCollider();
                      // The slot's delete marker is wired only after the id is known, because
                      // On_AlbumItem_Delete looks the album up by slot name.
                      EventDelegate.Set(newTex.transform.GetChild(0).GetComponent<UIButton>().onClick, On_AlbumItem_Delete);
                  }
                  else ShowSupervise._Instance.ShowTip(4);
              });
        request.AddField("userId", MAInfo.ID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        request.AddField("albumType", "1");
        request.AddField("url", url);
        request.Send();
    }
    private void On_BtnDeleteAlbum_Clicked()
    {
        if (MAInfo.CAlbum.Count == 0) return;
        foreach (Transform tran in _Tran_CAlbumParent)
        {
            // Shows each slot's first child, which is the delete marker. Slots that are hidden
            // stay invisible because their parent is inactive.
            tran.GetChild(0).gameObject.SetActive(true);
        }
        _Btn_ConfirmDelete.gameObject.SetActive(true);
        _Btn_CancelDelete.gameObject.SetActive(true);
        _Btn_AddAlbum.gameObject.SetActive(false);
        _Btn_DeleteAlbum.gameObject.SetActive(false);
    }
    private void On_CancelDeleteAlbum_Clicked()
    {
        float distance = 0;
        for (int i = 0; i < _Tran_CAlbumParent.childCount; i++)
        {
            Transform tran = _Tran_CAlbumParent.GetChild(i);
            // Lays every slot out again from x=0, undoing the shifts made by On_AlbumItem_Delete.
            // With widths of 150 and spacing of 20, slots land at 0, 170 and 340.
            tran.localPosition = new Vector3(distance, 0, 0);
            distance += tran.GetComponent<UITexture>().width + spacing;
            //空置的格子(-1)保持隐藏
            tran.gameObject.SetActive(tran.name != "-1");
            tran.GetChild(0).gameObject.SetActive(false);
        }
        _Btn_ConfirmDelete.gameObject.SetActive(false);
        _Btn_CancelDelete.gameObject.SetActive(false);
        _Btn_AddAlbum.gameObject.SetActive(true);
        _Btn_DeleteAlbum.gameObject.SetActive(true);
        DeleteAlbumList.Clear();
    }
    private void On_ConfirmDeleteAlbum_Clicked()
    {
        // Confirming with nothing marked behaves like cancel.
        if (DeleteAlbumList.Count == 0)
        {
            On_CancelDeleteAlbum_Clicked();
            return;
        }
        string stringForAlbumkey = string.Empty;
        for (int i = 0; i < DeleteAlbumList.Count; i++)
        {
            CoverAlbum cAlbum = DeleteAlbumList[i];
            // Slots are found by name, which DPicture_Download and TranNewAlbumToSever set to the
            // album id.
            Destroy(_Tran_CAlbumParent.FindChild(cAlbum.ID).gameObject);
            MAInfo.CAlbum.Remove(cAlbum);
            // Builds a comma-separated id list for one request; ids a1 and b2 give "a1,b2".
            stringForAlbumkey += (i == 0 ? string.Empty : ",") + cAlbum.ID;
        }
        // The local list and slots are already updated at this point. A failed request only shows
        // tip 4, and nothing is restored.
        On_DeleteAlbum(stringForAlbumkey);
        _Btn_ConfirmDelete.gameObject.SetActive(false);
        _Btn_CancelDelete.gameObject.SetActive(false);
        _Btn_AddAlbum.gameObject.SetActive(true);
        _Btn_DeleteAlbum.gameObject.SetActive(true);
        DeleteAlbumList.Clear();
        //还原相册排序：删掉的相册与空置的格子已隐藏，只排显示着的
        float distance = 0;
        for (int i = 0; i < _Tran_CAlbumParent.childCount; i++)
        {
            Transform tran = _Tran_CAlbumParent.GetChild(i);
            // Destroy takes effect at the end of the frame, so deleted slots are still children
            // here. They were hidden when marked, so this check skips them.
            if (!tran.gameObject.activeSelf) continue;
            tran.localPosition = new Vector3(distance, 0, 0);
            distance += tran.GetComponent<UITexture>().width + spacing;
            tran.GetChild(0).gameObject.SetActive(false);
        }
    }
    private void On_AlbumItem_Delete()
    {
        // UIButton.current is the clicked delete marker, and its parent is the album slot.
        GameObject DeleteObj = UIButton.current.transform.parent.gameObject;
        DeleteObj.SetActive(false);
        // The album's position in CAlbum is also used as the slot's child index. This only works
        // while child order matches CAlbum order.
        int index = MAInfo.CAlbum.FindIndex(o => o.ID == DeleteObj.name);
        // Each visible slot to the right moves left by this slot's width plus spacing, closing the
        // gap; for a 150-wide slot that is 170.
        float gridwidth = DeleteObj.GetComponent<UITexture>().width + spacing;
        for (int i = index + 1; i < _Tran_CAlbumParent.childCount; i++)
        {
            if (_Tran_CAlbumParent.GetChild(i).gameObject.activeSelf)
            {
                _Tran_CAlbumParent.GetChild(i).localPosition -= new Vector3(gridwidth, 0, 0);
            }
        }
        DeleteAlbumList.Add(MAInfo.CAlbum[index]);
    }
    private void On_DeleteAlbum(string albumIds)
    {
        MissAsiaSupervise.GetInstance()._MyMissAsiaInfo = MAInfo;
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.SpecialEvents + "/deleteAlbum"), BestHTTP.HTTPMethods.Post, On_DeleteAlbum_Finsihed);
        request.AddField("albumId", albumIds);
        request.Send();
    }
    private void On_DeleteAlbum_Finsihed(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
    {
        bool isOk = false;
        if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess && resp.DataAsText != "null")
        {
            isOk = true;
        }
        if (!isOk) ShowSupervise._Instance.ShowTip(4);
    }
    private void DPicture_Download(int index)
    {
        // Ends the chain once every album has been started. With 3 albums, calls run for 0, 1 and
        // 2 and stop at 3.
        if (index >= MAInfo.CAlbum.Count) return;
        CoverAlbum cAlbum = MAInfo.CAlbum[index];
        int datacount = MAInfo.CAlbum.Count;
        Transform markerTran;
        UITexture marker;
        if (index < datacount)
        {
            markerTran = DPictureTran_Handle(index);
            markerTran.name = cAlbum.ID;
            marker = markerTran.GetComponent<UITexture>();
            // The delete marker is wired on every slot but stays hidden until delete mode shows
            // it.
            EventDelegate.Set(markerTran.GetChild(0).GetComponent<UIButton>().onClick, On_AlbumItem_Delete);
            if (!File.Exists(DPicturePathder.ToString() + cAlbum.ID + "t.mimi"))
            {
                // Both callbacks given to LoadTexture call DPictureLoad_Finished, so the next
                // thumbnail starts whichever callback fires.
                new Task(PhotoController.Instance.LoadTexture(cAlbum.Url + DisplayPreviewZoomStr, DPicturePathder.ToString(), cAlbum.ID + "t.mimi", marker,
                () => { DPictureLoad_Finished(markerTran, marker, index); },
                () => { DPictureLoad_Finished(markerTran, marker, index); },
                false));
            }
            else
                new Task(PhotoController.Instance.LoadTexture("file:///" + DPicturePathder.ToString() + cAlbum.ID + "t.mimi", marker,
                () => { DPictureLoad_Finished(markerTran, marker, index); },
                () => { DPictureLoad_Finished(markerTran, marker, index); },
                false));
        }
    }
    private void DPictureLoad_Finished(Transform markerTran, UITexture marker, int index)
    {
        Globe.SetUITexureStretch(marker, new Vector2(150, 150));
        marker.ResizeCollider();
        // The pre-increment passes index+1, so the chain continues one album at a time.
        DPicture_Download(++index);
    }
    private Transform DPictureTran_Handle(int index)
    {
        // Indexes at or beyond the child count get a new CoverAlbumItem prefab instance; lower
        // indexes reuse and re-show an existing child.
        int realcount = _Tran_CAlbumParent.childCount;
        Transform tran;
        if (index >= realcount)
        {
            tran = (Instantiate(Resources.Load("Prefabs/CoverAlbumItem")) as GameObject).transform;
            tran.name = index.ToString();
            tran.parent = _Tran_CAlbumParent;
            // Places the slot right after the previous one. A previous slot at x=170 with width
            // 150 and spacing 20 puts this one at 340; slot 0 sits at the origin.
            tran.localPosition = index == 0 ? Vector3.zero : _Tran_CAlbumParent.GetChild(index - 1).localPosition + new Vector3(spacing + _Tran_CAlbumParent.GetChild(index - 1).GetComponent<UITexture>().width, 0, 0);
            tran.localRotation = Quaternion.Euler(Vector3.zero);
            tran.localScale = Vector3.one;
        }
        else
        {
            tran = _Tran_CAlbumParent.GetChild(index);
            tran.gameObject.SetActive(true);
            tran.name = index.ToString();
            // A reused slot 0 keeps its current position.
            if (index != 0) tran.localPosition = _Tran_CAlbumParent.GetChild(index - 1).localPosition + new Vector3(spacing + _Tran_CAlbumParent.GetChild(index - 1).GetComponent<UITexture>().width, 0, 0);
        }
        EventDelegate.Set(tran.GetComponent<UIButton>().onClick, On_DPicture_Clicked);
        // Resets the slot to the placeholder texture so a reused slot does not show an old picture
        // while its own loads.
        tran.GetComponent<UITexture>().mainTexture = NullTex;
        Globe.SetUITexureStretch(tran.GetComponent<UITexture>());
        return tran;
    }
    private void On_DPicture_Clicked()
    {
        Transform tran = UIButton.current.transform;
        Vector3 position = tran.position;
        Texture tex = tran.GetComponent<UITexture>().mainTexture;
        ShowSupervise._Instance.ShowPicturePreview(tex, position);
        // The slot name is used as the album id, so this depends on the slot having already been
        // renamed to its id.
        DOriginalPicture_Download(tex, tran.name);
    }
    private void DOriginalPicture_Download(Texture tex, string id)
    {
        ShowSupervise._Instance.ShowCenterLoading(MainManagerController.GetUICamera.transform);
        CoverAlbum cAlbum = MAInfo.CAlbum.Find(o => o.ID == id);
        // Originals are fetched without the resize suffix, cached as <ID>o.mimi and loaded into
        // the preview's texture. Both callbacks close the centre loading display.
        if (!File.Exists(DPicturePathder.ToString() + cAlbum.ID + "o.mimi"))
        {
            new Task(PhotoController.Instance.LoadTexture(cAlbum.Url, DPicturePathder.ToString(), cAlbum.ID + "o.mimi", ShowSupervise._Instance._picPreviewCtrl.uitex,
                () => ShowSupervise._Instance.CloseCenterLoading(),
                () => ShowSupervise._Instance.CloseCenterLoading(),
                false));
        }
        else
            new Task(PhotoController.Instance.LoadTexture("file:///" + DPicturePathder.ToString() + cAlbum.ID + "o.mimi", ShowSupervise._Instance._picPreviewCtrl.uitex,
                () => ShowSupervise._Instance.CloseCenterLoading(),
                () => ShowSupervise._Instance.CloseCenterLoading(),
                false));
    }
    #endregion

    private void On_BtnAddDynamic_Clicked()
    {
        Instantiate(Resources.Load("Prefabs/MimiBox"));
    }
    private void On_BtnVote_Clicked()
    {
        // With no votes left, tip 69 is shown and nothing changes.
        if (MissAsiaSupervise.GetInstance()._VotesNums == 0)
        {
            ShowSupervise._Instance.ShowTip(69);
            return;
        }
        // The vote takes effect locally at once. VotesCount accumulates votes until
        // On_SendVoteToServer sends the batch.
        MAInfo.SumVotes++;
        VotesCount++;
        MissAsiaSupervise.GetInstance()._VotesNums--;
        _Lab_Votes.text = MAInfo.SumVotes.ToString();
        _Lab_VotesNum.text = MissAsiaSupervise.GetInstance()._VotesNums.ToString();
        _Lab_Votes.transform.GetChild(0).localPosition = new Vector3(-_Lab_Votes.width, 0, 0);
    }
    private void On_SendVoteToServer()
    {
        if (VotesCount == 0) return;
        //送出的票数与参赛者随请求带到回调，计数清零免得再次隐藏时重发
        int votes = VotesCount;
        MissAsiaInfo maInfo = MAInfo;
        VotesCount = 0;
        // The count and the contestant are captured so the callback refunds the right amount, even
        // if Init has since loaded another contestant.
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.SpecialEvents + "doVotes"), BestHTTP.HTTPMethods.Post, (req, resp) => On_SendVoteToServer_Finished(req, resp, maInfo, votes));
        request.AddField("mimilId", User._User.Me.ID);
        request.AddField("muid", maInfo.ID);
        request.AddField("votes", votes.ToString());
        request.Send();
    }
    private void On_SendVoteToServer_Finished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp, MissAsiaInfo maInfo, int votes)
    {
        bool isOk = false;
        if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess && resp.DataAsText != "null")
        {
            isOk = true;
        }
        Debug.Log(resp.DataAsText);
        if (isOk)
        {
            Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            // resultCode "0" accepts the votes and passes the info on with type 0, the code that
            // On_Info_Change in BeautifulWomanItem treats as a vote update.
            if (dictionary["resultCode"].ToString().Equals("0"))
            {
                MissAsiaSupervise.GetInstance().On_ChangeMissAsiaInfo(0, maInfo);
            }
            else
            {
                ShowSupervise._Instance.ShowTip(dictionary["resultMsg"].ToString());
                // A rejected send returns the votes: 3 pending votes raise the remaining count by
                // 3. The shown total is lowered only if the page still shows a contestant with the
                // same ID.
                MissAsiaSupervise.GetInstance()._VotesNums += votes;
                if (MAInfo.ID == maInfo.ID) MAInfo.SumVotes -= votes;
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(70);
            // A failed request is handled the same way as a rejection: tip 70 is shown, the votes
            // are returned, and the total is reverted only for the same contestant.
            MissAsiaSupervise.GetInstance()._VotesNums += votes;
            if (MAInfo.ID == maInfo.ID) MAInfo.SumVotes -= votes;
        }
    }
}
