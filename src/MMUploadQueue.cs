/*
 * Uploads a batch of files to Qiniu one at a time and reports on the whole batch. Files are queued
 * with Add, and Run starts the chain. Each successful upload records a URL, moves the item to
 * FinishedQueue and calls Upload for the next file. When UploadQueue is empty, OnFinished receives
 * FinishedQueue. The first failure calls OnFailed and stops the chain, leaving later items in
 * UploadQueue.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using BestHTTP;

#region 上传队列监管者
public class UploadQueueSupervise
{
    public long Id;
    public Queue<UploadAssetInfo> UploadQueue;
    public Queue<UploadAssetInfo> FinishedQueue;
    UploadAssetInfo CurrentAsset;
    QiniuInterface Qiniu;
    Action OnFailed;
    Action<Queue<UploadAssetInfo>> OnFinished;
    List<System.Object> RemindList = new List<System.Object>();

    public UploadQueueSupervise(Action onFailed, Action<Queue<UploadAssetInfo>> onFinished)
    {
        Id = GetMessageID();
        OnFailed = onFailed;
        OnFinished = onFinished;
        UploadQueue = new Queue<UploadAssetInfo>();
        FinishedQueue = new Queue<UploadAssetInfo>();
    }

    long GetMessageID()
    {
        // Id is the current local time as yyyyMMddHHmmss digits, so queues created in the same
        // second share an Id.
        return long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
    }

    #region 上传方法
    public void Add(UploadAssetInfo uainfo)
    {
        // Contains relies on default equality, which UploadAssetInfo doesn't override, so only the
        // same instance is skipped.
        if (!UploadQueue.Contains(uainfo))
        {
            UploadQueue.Enqueue(uainfo);
        }
    }

    public void Run()
    {
        // An empty queue returns without calling either callback.
        if (UploadQueue.Count == 0)
        {
            return;
        }

        Upload();
    }

    void Upload()
    {
        if (UploadQueue.Count == 0)
        {
            OnUploadAssetEnd(1);
            return;
        }

        UploadAssetInfo l_Info = UploadQueue.Dequeue();
        CurrentAsset = l_Info;
        UploadData(l_Info);
    }

    void UploadData(UploadAssetInfo uainfo)
    {
        CurrentAsset = uainfo;
        // A new QiniuInterface is created for each file, so the previous file's handlers stay on
        // the old instance.
        Qiniu = new QiniuInterface();
        Qiniu.PutFileToQiniu(uainfo.FileName, uainfo.Type.ToString(), string.Empty);
        Qiniu.UpFinished += OnUploadFinished;
        Qiniu.UpProgress += OnUploadProgress;
        Qiniu.GetTokenFailed += OnUploadFail;
        Qiniu.UpFailure += OnUploadFail;
    }
    #endregion

    #region 上传回调
    //上传完成
    void OnUploadFinished(object sender, OnUpFinished e)
    {
        if (String.IsNullOrEmpty(e.key))
        {
            Debug.Log("上传失败:404");
            OnUploadAssetEnd(0);
        }
        else
        {
            // The URL is the storage base for the asset's type plus the returned key.
            CurrentAsset.Url = MMUtils._MPath.Get_StorageUrl(CurrentAsset.Type) + e.key;
            FinishedQueue.Enqueue(CurrentAsset);
            Upload();
        }
    }

    //上传失败
    void OnUploadFail(object sender, OnFailure e)
    {
        Debug.Log("上传失败:" + e.StatusCode);
        OnUploadAssetEnd(0);
    }

    //获取上传凭证失败
    void OnUploadFail(string code)
    {
        Debug.Log("上传失败:" + code);
        OnUploadAssetEnd(0);
    }

    //上传进度
    void OnUploadProgress(object sender, OnUpProgress e)
    {
    }

    void OnUploadAssetEnd(int result)
    {
        // 0 means failure; any other value reports FinishedQueue through OnFinished.
        if (result == 0)
        {
            if (OnFailed != null)
            {
                OnFailed();
            }
        }
        else
        {
            if (OnFinished != null)
            {
                OnFinished(FinishedQueue);
            }
        }
    }
    #endregion
}
#endregion

#region 上传参数
public class UploadAssetInfo
{
    public UploadAssetInfo(string filename, MimiContentType type)
    {
        FileName = filename;
        Type = type;
    }

    public string FileName { get; set; }
    public MimiContentType Type { get; set; }
    /// <summary>
    /// Empty until a successful upload sets it.
    /// </summary>
    public string Url { get; set; }
}
#endregion
