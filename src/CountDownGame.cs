/*
 * Runs one timed AR item on a track object. Before the start time it loads and shows a model,
 * inside the time window it shows the real content, and after the window it loads nothing. Init
 * reads its settings from the parameter dictionary and picks the phase from the clock. If the item
 * has not started, a MimiTimer fires CountDownEnd at StartTime, which removes the model's objects
 * and loads the content. LoadModel and LoadContent each store their downloader in
 * ARTrackData.DownloaderObj, and the create steps read the first download entry back from it.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

public class CountDownGame : MonoBehaviour
{
    private DownloadSupervise Download_Sup;
    private Dictionary<string, object> Parameter;
    private string ModelName;
    private string ContentName;

    private DateTime StartTime;
    private DateTime EndTime;

    private MimiContentType ContentType;

    private ARTrackObjData ARTrackData;
    private MiPackageContentList MiPackContent;
    private string _MMType;
    private bool _IsLBSMimi;


    private GameObject LoadingPanel;

    private ModelText _ModelTimeText;
    private MimiTimer _CountDownTimer;

    /// <summary>
    /// Parameter must hold ModelName, StartTime, EndTime, ContentType and MMType, plus ContentName
    /// when ContentType is Model; a missing key throws.
    /// </summary>
    public void Init(Dictionary<string, object> parm, ARTrackObjData arTrackData, MiPackageContentList miPackContent)
    {
        Parameter = parm;

        ARTrackData = arTrackData;
        MiPackContent = miPackContent;

        ModelName = (string)Parameter["ModelName"];
        StartTime = (DateTime)Parameter["StartTime"];
        EndTime = (DateTime)Parameter["EndTime"];

        // ContentName is read only for Model, so for every other type it stays null and
        // CreateContent passes it on as null.
        ContentType = (MimiContentType)(int)Parameter["ContentType"];
        if (ContentType == MimiContentType.Model)
        {
            ContentName = (string)Parameter["ContentName"];
        }
        _MMType = (string)Parameter["MMType"];
        _IsLBSMimi = MMTypeSupervise.IsLBS(_MMType);

        LoadingPanel = ARTrackData.TrackObj.transform.FindChild("LoadPanel").gameObject;

        // Only -1 and 0 load anything. Example: with StartTime at 10:00 and the clock at 9:50 the
        // result is -1, so the timer is set for 10:00 and the model loads now.
        int _InTime = MMUtils._MTime.IsExpired(MimiClock._Clock._Now, StartTime, EndTime);
        if (_InTime == -1)
        {
            _CountDownTimer = gameObject.AddComponent<MimiTimer>();
            _CountDownTimer.Run(StartTime, CountDownEnd, null);
            LoadModel();
            //尚未开始
        }
        else if (_InTime == 0)
        {
            LoadContent();
        }
        else
        {

        }

        // The slidebar is reparented in every phase, even when nothing was loaded.
        if (ARTrackData.HaveSlidebar)
        {
            ARTrackData.Slidebar.SetParent(ARTrackData.TrackObj.transform);
        }
    }

    /// <summary>
    /// Called by the countdown timer at StartTime.
    /// </summary>
    private void CountDownEnd()
    {
        Debug.Log("倒计时结束，开始");
        // Stops the model's downloader and destroys every object in DataObj, so the content is
        // built from an empty set. InitTrackDataState is reset to 0 before the new load.
        ARTrackData.DownloaderObj.Stop();
        foreach (var item in ARTrackData.DataObj)
        {
            Destroy(item.Value);
        }
        ARTrackData.DataObj.Clear();
        // Shown again because the model's finish callback hid it; LoadContent's finish callback
        // hides it once more.
        LoadingPanel.SetActive(true);
        ARTrackData.DownloaderObj = null;
        ARTrackData.InitTrackDataState = 0;
        LoadContent();
    }

    #region 加载Model

    private void LoadModel()
    {
        UISprite LoadingLogo = LoadingPanel.GetComponentInChildren<UISprite>();

        // The first callback runs on finish, the second on failure, and the third takes progress
        // values that drive the loading sprite's fill.
        DownloadSupervise ARDownloader = new DownloadSupervise(() =>
             {
                 Debug.Log("ARDownloadFinished");
                 CreateModel();
                 LoadingPanel.SetActive(false);
             }, () =>
             {
                 // Failure destroys whatever was created, marks the track with -2 and shows tip 6.
                 Debug.Log("ARDownloadFailed");
                 foreach (var item in ARTrackData.DataObj)
                 {
                     Destroy(item.Value);
                 }
                 ARTrackData.DataObj.Clear();
                 ARTrackData.InitTrackDataState = -2;
                 ShowSupervise._Instance.ShowTip(6);
             },
              (value) =>
              {
                  LoadingLogo.fillAmount = value;
              });

        // The model and the content both download from MiPackContent.Content to the same local
        // path; only the content type given to DownloaderInfo differs.
        string Path = MiPackContent.LocalContentPath + MiPackContent.LocalContentName;
        string url = MiPackContent.Content;

        ARDownloader.Add(new DownloaderInfo(url, Path, MimiContentType.Model, false, true));
        ARTrackData.DownloaderObj = ARDownloader;

        ARDownloader.Run();
    }

    private void ShowCountDownTime(string text)
    {
        // Unity's null test skips updates until CreateModel finds a ModelText, and again once it
        // is destroyed.
        if (_ModelTimeText)
        {
            _ModelTimeText.SetText(text);
        }
    }

    private void CreateModel()
    {
        // The downloader holds only the entry added in LoadModel, so index 0 is that entry.
        DownloaderInfo DInfo = ARTrackData.DownloaderObj.DownloadList[0];
        // Index is this track's position in ARSupervise's track list.
        ARObjParm parms = new ARObjParm()
        {
            Info = DInfo,
            MimiType = _MMType,
            MiPackgeType = string.Empty,
            ModelName = ModelName,
            Position = MiPackContent.Position,
            Scale = MiPackContent.Scale,
            Rotation = MiPackContent.Rostation,
            Parent = transform,
            Index = ARSupervise._Instance._ARTrackObjData.IndexOf(ARTrackData),
        };

        GameObject _ModelObj = ARSupervise._Instance.CreateObj(parms, ARTrackData);

        // Only a model with a ModelText gets a font and receives the timer's countdown text
        // through ShowCountDownTime.
        _ModelTimeText = _ModelObj.GetComponentInChildren<ModelText>();
        if (_ModelTimeText)
        {
            _ModelTimeText.Init((Resources.Load("Fonts/ProFont") as GameObject).GetComponent<UIFont>());
            _CountDownTimer.SetShowTime(ShowCountDownTime);
        }

        ARTrackData.InitTrackDataState = 1;
    }

    #endregion

    #region 加载Content

    private void LoadContent()
    {
        UISprite LoadingLogo = LoadingPanel.GetComponentInChildren<UISprite>();

        DownloadSupervise ARContent = new DownloadSupervise(() =>
        {
            Debug.Log("ARDownloadFinished");
            CreateContent();
            LoadingPanel.SetActive(false);
        }, () =>
        {
            Debug.Log("ARDownloadFailed");
            foreach (var item in ARTrackData.DataObj)
            {
                Destroy(item.Value);
            }
            ARTrackData.DataObj.Clear();
            ARTrackData.InitTrackDataState = -2;
            ShowSupervise._Instance.ShowTip(6);
        },
              (value) =>
              {
                  LoadingLogo.fillAmount = value;
              });

        string Path = MiPackContent.LocalContentPath + MiPackContent.LocalContentName;
        string url = MiPackContent.Content;

        ARContent.Add(new DownloaderInfo(url, Path, ContentType, false, true));
        ARTrackData.DownloaderObj = ARContent;

        ARContent.Run();
    }

    private void CreateContent()
    {
        DownloaderInfo DInfo = ARTrackData.DownloaderObj.DownloadList[0];
        // Unlike CreateModel, sets ObjName to "0" and passes ContentName in place of ModelName.
        ARObjParm parms = new ARObjParm()
        {
            ObjName = "0",
            Info = DInfo,
            MimiType = _MMType,
            MiPackgeType = string.Empty,
            ModelName = ContentName,
            Position = MiPackContent.Position,
            Scale = MiPackContent.Scale,
            Rotation = MiPackContent.Rostation,
            Parent = transform,
            Index = ARSupervise._Instance._ARTrackObjData.IndexOf(ARTrackData),
        };

        GameObject _ContentObj = ARSupervise._Instance.CreateObj(parms, ARTrackData);

        ARTrackData.InitTrackDataState = 1;
    }

    #endregion
}
