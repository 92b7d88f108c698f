/// <summary>
/// Shows an event's display pictures in a horizontal scroll strip and opens the SignUp page from
/// its button. Init stores the event and posts getMissasiaActivityInfo. The six picture URLs in the
/// response fill DisplayPicture, and DPicture_Download then loads them strictly one after another,
/// each finished load starting the next and a cached "&lt;index&gt;.mimi" file being used when
/// present. Strip children are reused or cloned and placed after the previous child's width plus
/// 20, while viewWidth accumulates to decide whether scrolling and the arrow buttons are enabled.
/// Clicking a picture previews it and loads the full-size "&lt;index&gt;o.mimi" version.
/// </summary>
public class SignUpPage : UnityEngine.MonoBehaviour
{
    public UIButton _Btn_SignUp;
    private SpecialEventsInfo SEInfo;
    public UnityEngine.Transform _DPicturerGroup;
    private UnityEngine.Texture NullTex;
    private System.Text.StringBuilder DPicturePathder;
    public UIScrollView DPicturerGroupScrollView;
    public UIButton _Btn_NextDPicture;
    public UIButton _Btn_PreDPicture;
    private SpringPanel DSpingPanel;
    private float viewWidth;

    /// <summary>
    /// Set by Init and cleared by Reset. The page never reads it itself; callers use it to decide
    /// whether Init is needed again.
    /// </summary>
    public bool Inited { get; private set; }

    private void Start()
    {
        EventDelegate.Set(this._Btn_SignUp.onClick, new EventDelegate.Callback(this.On_BtnSignUp_Clikced));
        // DPicture_Init builds the cache path from SEInfo.ID, so Init must already have been
        // called before this Start runs.
        this.DPicture_Init();
    }
    private void On_BtnSignUp_Clikced()
    {
        MainManagerController.Page.NewPage(PageTable.SignUp.ToString());
    }

    public void Reset()
    {
        this.Inited = false;
    }
    public void Init(SpecialEventsInfo seinfo)
    {
        this.SEInfo = seinfo;
        this.Inited = true;

        // The event ID is sent as missasiaActivityId, and the reply is handled by
        // Get_MissasiaActivityInfo_Finished.
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new System.Uri(MMUtils._MPath.SpecialEvents + "getMissasiaActivityInfo"), BestHTTP.HTTPMethods.Post, this.Get_MissasiaActivityInfo_Finished);
        request.AddField("missasiaActivityId", this.SEInfo.ID);
        request.Send();
    }
    private void Get_MissasiaActivityInfo_Finished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
    {
        bool opSucceed = false;
        if(req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess)
        {
            opSucceed = true;
        }

        if (opSucceed)
        {
            // The response must be a JSON object with keys picture1 to picture6. They are appended
            // in order, so list index 0 matches picture1 and index 5 matches picture6.
            System.Collections.Generic.Dictionary<string,object> dic = MiniJSON.Json.Deserialize(resp.DataAsText) as System.Collections.Generic.Dictionary<string,object>;
            this.DisplayPicture.Add(dic["picture1"].ToString());
            this.DisplayPicture.Add(dic["picture2"].ToString());
            this.DisplayPicture.Add(dic["picture3"].ToString());
            this.DisplayPicture.Add(dic["picture4"].ToString());
            this.DisplayPicture.Add(dic["picture5"].ToString());
            this.DisplayPicture.Add(dic["picture6"].ToString());

            this.DPictureGroup_Handle();
        }
        else
        {
            // On a transport failure or a non-success status, tip 4 is shown and the strip is left
            // as it was.
            ShowSupervise._Instance.ShowTip(4);
        }
    }



    private void DPicture_Init()
    {
        // Child 0's texture becomes the placeholder that every marker shows until its own picture
        // loads.
        this.NullTex = this._DPicturerGroup.GetChild(0).GetComponent<UITexture>().mainTexture;

        // Local cache directory, for example LocalSpecialEvents + "7" + "/DisplayPicture/".
        // Per-index file names are appended at each use.
        this.DPicturePathder = new System.Text.StringBuilder(MMUtils._MPath.LocalSpecialEvents);
        this.DPicturePathder.Append(this.SEInfo.ID);
        this.DPicturePathder.Append("/DisplayPicture/");

        EventDelegate.Set(this._Btn_NextDPicture.onClick, this.On_BtnNextDPicture_Clicked);
        EventDelegate.Set(this._Btn_PreDPicture.onClick, this.On_BtnPreDPicture_Clicked);

        this.DSpingPanel = this.DPicturerGroupScrollView.GetComponent<SpringPanel>();
    }
    /// <summary>
    /// Remote URLs indexed like the strip children. An entry of "0" means there is no picture for
    /// that slot.
    /// </summary>
    private System.Collections.Generic.List<string> DisplayPicture = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Appended only to thumbnail requests. DOriginalPicture_Download fetches the bare URL.
    /// </summary>
    private string DisplayPreviewZoomStr = "?imageView2/2/w/256";
    private float Bound_Left = 30f;
    /// <summary>
    /// Visible width of the strip; content wider than this turns scrolling on.
    /// </summary>
    private float Bound_Width = 950f;
    private void DPictureGroup_Handle()
    {
        // Loading starts at index 0 and chains itself. The loop then hides children beyond the URL
        // count; for example, 6 URLs and 8 children hides children 6 and 7.
        this.DPicture_Download(0);

        for (int i = this.DisplayPicture.Count; i < this._DPicturerGroup.childCount; i++)
        {
            this._DPicturerGroup.GetChild(i).gameObject.SetActive(false);
        }
    }
    private void DPicture_Download(int index)
    {
        if (index < this.DisplayPicture.Count)
        {
            // A "0" entry creates no marker and moves straight to the next index.
            if (this.DisplayPicture[index].Equals("0"))
            {
                this.DPicture_Download(++index);
                return;
            }
            UnityEngine.Transform markerTran = this.DPictureTran_Handle(index);
            UITexture marker = markerTran.GetComponent<UITexture>();
            // If the thumbnail is not cached, it is downloaded and saved as "<index>.mimi";
            // otherwise it is loaded from the file URL. Success and failure both call
            // DPictureLoad_Finished, so one bad picture does not stop the chain.
            if (!System.IO.File.Exists(this.DPicturePathder.ToString() + index + ".mimi"))
            {
                Task t = new Task(PhotoController.Instance.LoadTexture(this.DisplayPicture[index] + this.DisplayPreviewZoomStr, this.DPicturePathder.ToString(), index + ".mimi", marker, () => this.DPictureLoad_Finished(markerTran, marker, index), () => this.DPictureLoad_Finished(markerTran, marker, index)));
            }
            else
            {
                Task t = new Task(PhotoController.Instance.LoadTexture("file:///" + this.DPicturePathder.ToString() + index + ".mimi", marker, () => this.DPictureLoad_Finished(markerTran, marker, index), () => this.DPictureLoad_Finished(markerTran, marker, index)));
            }
        }
    }
    private void DPictureLoad_Finished(UnityEngine.Transform markerTran, UITexture marker, int index)
    {
        // The marker is fitted to 256x256 first, because its resulting width is read below and by
        // the next marker's placement.
        Globe.SetUITexureStretch(marker, new UnityEngine.Vector2(256, 256));
        // The next download starts here, which keeps pictures loading one at a time in index
        // order.
        this.DPicture_Download(++index);

        // The collider spans the marker width plus the 20-unit gap and is centred at half that
        // width; width 200 gives size x 220 and centre x 110.
        markerTran.GetComponent<UnityEngine.BoxCollider>().size = new UnityEngine.Vector3(marker.width + 20, 256, 0);
        markerTran.GetComponent<UnityEngine.BoxCollider>().center = new UnityEngine.Vector3(markerTran.GetComponent<UnityEngine.BoxCollider>().size.x / 2, 0f, 0f);

        // Sums width plus 20 for each loaded marker. Five markers 180 wide give 1000, which is
        // more than 950 and so enables scrolling and the arrows.
        this.viewWidth += marker.width + 20;
        if (this.viewWidth > this.Bound_Width)
        {
            this.DPicturerGroupScrollView.enabled = true;
            this._Btn_NextDPicture.enabled = true;
            this._Btn_PreDPicture.enabled = true;
        }
        else
        {
            this.DPicturerGroupScrollView.enabled = false;
            this._Btn_NextDPicture.enabled = false;
            this._Btn_PreDPicture.enabled = false;
        }
    }

    /// <summary>
    /// Returns the marker for index: an existing child is reactivated, and past the last child,
    /// child 0 is cloned and appended. Every marker after index 0 is placed at the previous child's
    /// position plus its width plus 20, while index 0 keeps its authored position.
    /// </summary>
    private UnityEngine.Transform DPictureTran_Handle(int index)
    {
        int childCount = this._DPicturerGroup.childCount;
        UnityEngine.Transform markerTran;
        float space = 20f;
        if (index >= childCount)
        {
            markerTran = UnityEngine.Object.Instantiate(this._DPicturerGroup.GetChild(0));
            // The name holds the index so that On_DPicture_Clicked can parse it back with
            // int.Parse.
            markerTran.name = index.ToString();
            markerTran.parent = this._DPicturerGroup;
            markerTran.localPosition = this._DPicturerGroup.GetChild(index - 1).localPosition + new UnityEngine.Vector3(space + this._DPicturerGroup.GetChild(index - 1).GetComponent<UITexture>().width, 0f, 0f);
            markerTran.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Vector3.zero);
            markerTran.localScale = UnityEngine.Vector3.one;
        }
        else
        {
            markerTran = this._DPicturerGroup.GetChild(index);
            markerTran.gameObject.SetActive(true);
            markerTran.name = index.ToString();

            if (index != 0)
            {
                markerTran.localPosition = this._DPicturerGroup.GetChild(index - 1).localPosition + new UnityEngine.Vector3(space + this._DPicturerGroup.GetChild(index - 1).GetComponent<UITexture>().width, 0f, 0f);
            }
        }
        EventDelegate.Set(markerTran.GetComponent<UIButton>().onClick, On_DPicture_Clicked);
        // A reused child is reset to the placeholder so it does not show an old picture while
        // loading.
        markerTran.GetComponent<UITexture>().mainTexture = this.NullTex;
        Globe.SetUITexureStretch(markerTran.GetComponent<UITexture>());

        return markerTran;
    }
    private void On_DPicture_Clicked()
    {
        // UIButton.current is the button whose click is being handled. Its thumbnail texture is
        // shown first, and the original then loads into the preview's uitex.
        UnityEngine.Transform tran = UIButton.current.transform;
        UnityEngine.Vector3 position = tran.position;

        UnityEngine.Texture tex = tran.GetComponent<UITexture>().mainTexture;
        ShowSupervise._Instance.ShowPicturePreview(tex, position);

        this.DOriginalPicture_Download(tex, int.Parse(tran.name));
    }
    private void DOriginalPicture_Download(UnityEngine.Texture tex, int index)
    {
        ShowSupervise._Instance.ShowCenterLoading(this.transform);

        // Originals are cached separately as "<index>o.mimi". The loading indicator closes on both
        // success and failure.
        if (!System.IO.File.Exists(this.DPicturePathder.ToString() + index + "o.mimi"))
        {
            Task t = new Task(PhotoController.Instance.LoadTexture(this.DisplayPicture[index], this.DPicturePathder.ToString(), index + "o.mimi", ShowSupervise._Instance._picPreviewCtrl.uitex, () => ShowSupervise._Instance.CloseCenterLoading(), () => ShowSupervise._Instance.CloseCenterLoading()));
        }
        else
        {
            Task t = new Task(PhotoController.Instance.LoadTexture("file:///" + this.DPicturePathder.ToString() + index + "o.mimi", ShowSupervise._Instance._picPreviewCtrl.uitex, () => ShowSupervise._Instance.CloseCenterLoading(), () => ShowSupervise._Instance.CloseCenterLoading()));
        }
    }

    private void On_BtnNextDPicture_Clicked()
    {
        // boundX is the leftmost scroll x; viewWidth 1400 gives -450. From x 0 the step is the
        // remaining 450, capped at 500, applied to the spring target.
        float boundX = -(this.viewWidth - this.Bound_Width);

        if (this.DPicturerGroupScrollView.transform.localPosition.x <= boundX)
            return;

        float x = UnityEngine.Mathf.Abs(boundX - this.DPicturerGroupScrollView.transform.localPosition.x);
        x = x > 500 ? 500 : x;

        this.DSpingPanel.target -= new UnityEngine.Vector3(x, 0f);
        this.DSpingPanel.enabled = true;
    }

    private void On_BtnPreDPicture_Clicked()
    {
        // The right bound is x 0, and each step is |x| capped at 500; from x -700 the first press
        // moves 500 and the second 200.
        if (this.DPicturerGroupScrollView.transform.localPosition.x >= 0)
            return;

        float x = UnityEngine.Mathf.Abs(0f - this.DPicturerGroupScrollView.transform.localPosition.x);
        x = x > 500 ? 500 : x;

        this.DSpingPanel.target += new UnityEngine.Vector3(x, 0f);
        this.DSpingPanel.enabled = true;
    }
}
