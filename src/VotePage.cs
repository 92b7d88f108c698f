/// <summary>
/// Vote ranking list with paged loading and a name search. Two parents hold the two views:
/// _AllParent for the full ranking in _BeautifulWoman, and _SearchParent for results in
/// _SearchBeautifulWoman, with BeautifulWomanType and Parent selecting which one a response fills.
/// On_GetData asks getMissasiaTop for the next ShowNumber entries after those already loaded, while
/// a search sends only the name. Get_MissasiaTop_Finished turns each entry into a MissAsiaInfo and
/// places an item one ItemHeight below the previous one, reusing leftover children. IsGetingData
/// blocks overlapping requests, and change notifications from MissAsiaSupervise update matching
/// items in both lists.
/// </summary>
public class VotePage : UnityEngine.MonoBehaviour
{
    public UnityEngine.Transform _AllParent;
    public UnityEngine.Transform _SearchParent;
    private UnityEngine.Transform Parent;
    public ScrollviewSupervise _ScrollviewSuperviseCtrl;
    private System.Collections.Generic.List<BeautifulWomanItem> _BeautifulWoman = new System.Collections.Generic.List<BeautifulWomanItem>();
    private System.Collections.Generic.List<BeautifulWomanItem> _SearchBeautifulWoman = new System.Collections.Generic.List<BeautifulWomanItem>();
    /// <summary>
    /// Vertical spacing between items: item n sits at y = -670 * n.
    /// </summary>
    private int ItemHeight = 670;
    private int CurrentIndex;
    /// <summary>
    /// Serves both as the page size of each request and as the half-width of the active window in
    /// ReSetScollList.
    /// </summary>
    private int ShowNumber = 5;
    /// <summary>
    /// Set when a request is sent and cleared by the response handler. Both fetch paths return
    /// early while it is set.
    /// </summary>
    private bool IsGetingData;

    public UIInput _Input_Search;
    /// <summary>
    /// 当前显示类型
    /// </summary>
    private int BeautifulWomanType;//0=所有种展示,1=搜索结果展示
    public bool Inited { get; private set; }
    private void Start()
    {
        this._ScrollviewSuperviseCtrl.pullUp += new System.Action(this.PullUp);
        this._ScrollviewSuperviseCtrl.pullDown += new System.Action(this.PullDown);
        this._ScrollviewSuperviseCtrl.pulling += new System.Action<int>(this.ReSetScollList);
        
        this.GetComponent<SpringPanel>().enabled = false;

        EventDelegate.Add(this._Input_Search.onSubmit, new EventDelegate.Callback(this.On_InputSearch_Submit));
        // Registered under key 1, and OnDestroy removes the same key.
        MissAsiaSupervise.GetInstance().On_MissAsiaChangeAction_Add(1, this.On_MissAsia_Change);
    }

    private void OnDestroy()
    {
        // Removing a freshly created delegate works because delegate removal compares target and
        // method, not the delegate instance.
        this._ScrollviewSuperviseCtrl.pullUp -= new System.Action(this.PullUp);
        this._ScrollviewSuperviseCtrl.pullDown -= new System.Action(this.PullDown);
        this._ScrollviewSuperviseCtrl.pulling -= new System.Action<int>(this.ReSetScollList);

        MissAsiaSupervise.GetInstance().On_MissAsiaChangeAction_Remove(1);
    }

    private void PullUp()
    {
        // Paging and refresh only act in the full-ranking view; pulls are ignored while search
        // results are shown.
        if (this._AllParent.gameObject.activeSelf)
        {
            this.On_GetData();
        }
    }
    private void PullDown()
    {
        if (this._AllParent.gameObject.activeSelf)
        {
            this.Init();
        }
    }
    private void OnPullActionEnd()
    {
        this._ScrollviewSuperviseCtrl.OnPullActionEnd();
    }
    public void ReSetScollList(int index)
    {
        // Skips the update when index has moved less than 1.5 items (0.3 of 5) since the last
        // update, or when there are 5 items or fewer. Otherwise only items within 5 of index stay
        // active; index 12 keeps items 7 to 17. The search list is not touched.
        if (UnityEngine.Mathf.Abs(index - this.CurrentIndex) < this.ShowNumber * 0.3f
            || this._BeautifulWoman.Count <= this.ShowNumber)
            return;

        this.CurrentIndex = index;
        int count = this._BeautifulWoman.Count;
        for (int i = 0; i < count; i++)
        {
            this._BeautifulWoman[i].gameObject.SetActive(!(i < index - this.ShowNumber || i > index + this.ShowNumber));
        }
    }

    public void Reset()
    {
        if (this.Inited)
        {
            // Scrolling back home happens only if the list was initialized.
            this._ScrollviewSuperviseCtrl.GoToHome(false);
        }
        this.Inited = false;
    }

    public void Init()
    {
        // Items are hidden and renamed "-1" rather than destroyed, so Get_Item can reuse them.
        // Clearing the lists also makes the next request start from maxTop 1.
        for (int i = 0; i < this._BeautifulWoman.Count; i++)
        {
            this._BeautifulWoman[i].gameObject.SetActive(false);
            this._BeautifulWoman[i].name = "-1";
        }
        for (int i = 0; i < this._SearchBeautifulWoman.Count; i++)
        {
            this._SearchBeautifulWoman[i].gameObject.SetActive(false);
            this._SearchBeautifulWoman[i].name = "-1";
        }
        this._BeautifulWoman.Clear();
        this._SearchBeautifulWoman.Clear();

        this._AllParent.gameObject.SetActive(true);
        this._SearchParent.gameObject.SetActive(false);
        this.Parent = this._AllParent;

        this.BeautifulWomanType = 0;
        this.Inited = true;
        this.On_GetData();
    }
    private void On_GetData()
    {
        if (this.IsGetingData)
            return;
        this.IsGetingData = true;

        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new System.Uri(MMUtils._MPath.SpecialEvents + "getMissasiaTop"), BestHTTP.HTTPMethods.Post, this.Get_MissasiaTop_Finished);
        // maxTop is the 1-based position after the last loaded item; with 10 loaded it sends "11"
        // along with number "5".
        request.AddField("maxTop", (this._BeautifulWoman.Count + 1).ToString());
        request.AddField("number", this.ShowNumber.ToString());
        request.Send();
    }

    private void Get_MissasiaTop_Finished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
    {
        bool opSucceed = false;
        // A body of "null" counts as a failure, just like a transport error, and leads to tip 4.
        if(req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess && resp.DataAsText != "null")
        {
            opSucceed = true;
        }
        // The flag is cleared before parsing, so the next pull or search can send a request
        // whatever the outcome.
        this.IsGetingData = false;
        if (opSucceed)
        {
            System.Collections.Generic.List<object> resList = MiniJSON.Json.Deserialize(resp.DataAsText) as System.Collections.Generic.List<object>;
            System.Collections.Generic.Dictionary<string, object> dic;
            UnityEngine.GameObject bwLine = null;
            foreach (object obj in resList)
            {
                dic = obj as System.Collections.Generic.Dictionary<string, object>;
                MissAsiaInfo maInfo = new MissAsiaInfo();
                maInfo.ID = dic["id"].ToString();
                maInfo.UserID = dic["mimilId"].ToString();
                maInfo.Name = dic["name"].ToString();
                maInfo.Birthday = System.DateTime.Parse(dic["birthday"].ToString());
                // Age is the difference in years minus one if this year's birthday has not come
                // yet. A birth year 24 years back with the birthday still ahead gives 23.
                maInfo.Age = System.DateTime.Now.Year - maInfo.Birthday.Year - (System.DateTime.Today < maInfo.Birthday.AddYears(System.DateTime.Now.Year - maInfo.Birthday.Year) ? 1 : 0);
                maInfo.Head = dic["head"].ToString();
                maInfo.Area = dic["region"].ToString();
                maInfo.Phone = dic["phone"].ToString();
                maInfo.Declaration = dic["declaration"].ToString();
                maInfo.Bust = dic["bust"].ToString();
                maInfo.Waist = dic["waist"].ToString();
                maInfo.Hips = dic["hips"].ToString();
                maInfo.SumVotes = int.Parse(dic["sumVotes"].ToString());
                maInfo.Rank = int.Parse(dic["missasiaRank"].ToString());
                maInfo.RegisterTime = dic["registerTime"].ToString();
                maInfo.CAlbum = new System.Collections.Generic.List<CoverAlbum>();
                // Each albumList entry becomes a CoverAlbum with its id and url, kept in response
                // order.
                System.Collections.Generic.List<object> alist = dic["albumList"] as System.Collections.Generic.List<object>;
                System.Collections.Generic.Dictionary<string, object> ctxtDict;
                foreach (object c in alist)
                {
                    ctxtDict = c as System.Collections.Generic.Dictionary<string, object>;
                    CoverAlbum album = new CoverAlbum();
                    album.ID = ctxtDict["id"].ToString();
                    album.Url = ctxtDict["url"].ToString();
                    maInfo.CAlbum.Add(album);
                }

                bwLine = this.Get_Item();
                bwLine.name = maInfo.ID;
                bwLine.SetActive(true);
                bwLine.transform.parent = this.Parent;
                bwLine.transform.localScale = UnityEngine.Vector3.one;
                // The y offset comes from the count of the list being filled before this add, so
                // items land at 0, -670, -1340 and so on.
                bwLine.transform.localPosition = new UnityEngine.Vector3(0, -this.ItemHeight * (BeautifulWomanType == 0 ? this._BeautifulWoman.Count : this._SearchBeautifulWoman.Count), 0);
                bwLine.GetComponent<BeautifulWomanItem>().Fill_Item(maInfo);
                if (BeautifulWomanType == 0)
                {
                    this._BeautifulWoman.Add(bwLine.GetComponent<BeautifulWomanItem>());
                }
                else
                {
                    _SearchBeautifulWoman.Add(bwLine.GetComponent<BeautifulWomanItem>());
                }
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
        // The pull action is ended after both success and failure, so the scroll view is released
        // either way.
        this.OnPullActionEnd();
    }

    private UnityEngine.GameObject Get_Item()
    {
        // Children under Parent beyond the shown count are leftovers from earlier loads and are
        // reused in order; with 12 children and 5 shown, child 5 is returned. A prefab is
        // instantiated only when no leftover remains.
        int shownCount = this.BeautifulWomanType == 0 ? this._BeautifulWoman.Count : this._SearchBeautifulWoman.Count;
        int resetCount = this.Parent.childCount - shownCount;
        resetCount = resetCount < 0 ? 0 : resetCount;
        if(resetCount > 0)
        {
            return this.Parent.GetChild(shownCount).gameObject;
        }
        else
        {
            return UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/BeautifulWomanItem")) as UnityEngine.GameObject;
        }
    }

    private void On_InputSearch_Submit()
    {
        if (this.IsGetingData)
            return;

        string value = this._Input_Search.value.Trim();
        // A blank query (after trimming) switches back from search results to the full ranking
        // without refetching. In the full view it does nothing.
        if (string.IsNullOrEmpty(value))
        {
            if (this.BeautifulWomanType == 1)
            {
                this._AllParent.gameObject.SetActive(true);
                this._SearchParent.gameObject.SetActive(false);
                this.Parent = this._AllParent;
                this.BeautifulWomanType = 0;
            }
        }
        else
        {
            // A non-empty query switches to the search parent if needed and discards the previous
            // results. It then sends a name-only request that has no paging fields.
            if (this.BeautifulWomanType == 0)
            {
                this._AllParent.gameObject.SetActive(false);
                this._SearchParent.gameObject.SetActive(true);
                this.Parent = this._SearchParent;
            }

            for (int i = 0; i < this._SearchBeautifulWoman.Count; i++)
            {
                this._SearchBeautifulWoman[i].gameObject.SetActive(false);
                this._SearchBeautifulWoman[i].name = "-1";
            }
            this._SearchBeautifulWoman.Clear();

            this.BeautifulWomanType = 1;

            this.IsGetingData = true;

            BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new System.Uri(MMUtils._MPath.SpecialEvents + "getMissasiaTop"), BestHTTP.HTTPMethods.Post, this.Get_MissasiaTop_Finished);
            request.AddField("name", value);
            request.Send();
        }
    }

    private void On_MissAsia_Change(int type, MissAsiaInfo maInfo)
    {
        // The same entrant can sit in both lists, so the change is applied to the matching ID in
        // each one.
        BeautifulWomanItem item = this._BeautifulWoman.Find(o => o.MAInfo.ID == maInfo.ID);
        if(null != item)
        {
            item.On_Info_Change(type, maInfo);
        }
        BeautifulWomanItem searchItem = this._SearchBeautifulWoman.Find(o => o.MAInfo.ID == maInfo.ID);
        if (null != searchItem)
        {
            searchItem.On_Info_Change(type, maInfo);
        }
    }
}
