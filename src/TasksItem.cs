/*
 * Fills one task row, either a live task through SetData or a history record through
 * SetRecordData. A task with ID "1" and TObj "1" is the sign-in task: it shows a sign button whose
 * state comes from IntegralSupervise. LoadIcon caches the icon at LocalTasks/TObj/ID.mimi. For
 * live tasks it compares the createTime stored in the database to decide whether to download
 * again, while records only download when the file is missing.
 */
using UnityEngine;
using System;
using System.Text;

public class TasksItem : MonoBehaviour
{
    /// <summary>
    /// Added to the remote icon URL only when downloading; a cached local file is loaded without
    /// it.
    /// </summary>
    private const string IconZoomStr = "?imageView2/2/w/256";

    public UITexture _Tex_Icon;
    public UILabel _Lab_Title;
    public UILabel _Lab_Content;
    public UIButton _Btn_Sign;
    public UILabel _Lab_Tip;

    private bool IsRecord = false;


    public TasksUnit Unit
    {
        get;
        private set;
    }

    public void SetData(TasksUnit tinfo)
    {
        Unit = tinfo;

        if(tinfo.ID == "1" && tinfo.TObj == "1")
        {
            _Btn_Sign.gameObject.SetActive(true);
            _Lab_Tip.gameObject.SetActive(false);
            // The button stays disabled here and only SetSignBtn can turn it back on.
            _Btn_Sign.enabled = false;
            EnableSignData();
        }
        else
        {
            _Btn_Sign.gameObject.SetActive(false);
            _Lab_Tip.gameObject.SetActive(true);
            // Live tasks prefix the score with "+", whereas records show the score text as given.
            _Lab_Tip.text = "+" + tinfo.Score;
            _Lab_Content.text = tinfo.Content;
        }
        _Lab_Title.text = tinfo.Title;

        LoadIcon();
    }

    public void SetRecordData(TasksUnit tinfo)
    {
        IsRecord = true;
        Unit = tinfo;

        _Btn_Sign.gameObject.SetActive(false);
        _Lab_Tip.gameObject.SetActive(true);

        _Lab_Tip.text = tinfo.Score;
        _Lab_Content.text = tinfo.Content;
        _Lab_Title.text = tinfo.Title;
        

        LoadIcon();
    }

    public void EnableSignData()
    {
        _Lab_Content.text = Unit.Content + "+" + IntegralSupervise.GetInstance().Get_ContinueSign_Score();
        SetSignBtn();
    }

    void On_BtnSign_Clicked()
    {
        IntegralSupervise.GetInstance().DoSign();
    }

    public void SetSignBtn()
    {
        // When signing is not available, the button keeps its sprites and stays disabled as
        // SetData left it.
        if (IntegralSupervise.GetInstance().IsEnableSign)
        {
            if (IntegralSupervise.GetInstance().IsSign())
            {
                _Btn_Sign.normalSprite = _Btn_Sign.hoverSprite = "btn_signed_normal";
                _Btn_Sign.pressedSprite = _Btn_Sign.disabledSprite = "btn_signed_normal";
                _Btn_Sign.enabled = false;
            }
            else
            {
                _Btn_Sign.normalSprite = _Btn_Sign.hoverSprite = "btn_sign_normal";
                _Btn_Sign.pressedSprite = _Btn_Sign.disabledSprite = "btn_sign_normal";
                _Btn_Sign.enabled = true;
                // EventDelegate.Set replaces earlier handlers, so calling SetSignBtn again does
                // not stack click handlers.
                EventDelegate.Set(_Btn_Sign.onClick, On_BtnSign_Clicked);
            }
        }
    }

    void LoadIcon()
    {
        // An icon of "0" means none, and whatever texture is already shown stays.
        if (Unit.Icon == "0")
        {
            return;
        }
        StringBuilder localpath = new StringBuilder(MMUtils._MPath.LocalTasks);
        localpath.Append(Unit.TObj);
        localpath.Append("/");
        localpath.Append(Unit.ID);
        localpath.Append(".mimi");

        //检查缓存
        bool isNeednew = false;
        if(!IsRecord)
        {
            DataRow taskdata = DBHelper.Instance.GetTasksData(Unit.ID, Unit.TObj);
            // No database row, or a different createTime, means the task is new or changed. The
            // new createTime is stored before the download, so a download that fails is not
            // retried on this basis, only when the file is missing.
            if (taskdata.Count == 0 || taskdata["createTime"].ToString() != Unit.CreateTime)
            {
                isNeednew = true;
            }
            if(isNeednew)
            {
                DBHelper.Instance.SetTasksData(Unit.ID, Unit.TObj, Unit.Type, Unit.CreateTime);
            }
        }
        if(isNeednew || !System.IO.File.Exists(localpath.ToString()))
        {
            // Without a network connection nothing is loaded and the texture stays as it was.
            if(Application.internetReachability != NetworkReachability.NotReachable)
            {
                Task t = new Task(PhotoController.Instance.LoadTexture(Unit.Icon + IconZoomStr, MMUtils._MPath.LocalTasks + Unit.TObj + "/", Unit.ID + ".mimi", _Tex_Icon, () =>
                {
                    Globe.SetUITexureStretch(_Tex_Icon, new Vector2(140, 140));
                }));

            }
        }
        else
        {
            // The file-scheme prefix differs by platform so the loader receives a file URL for the
            // local path.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                localpath.Insert(0, "file://");
            }
            else
            {
                localpath.Insert(0, "file:///");
            }
            
            Task t = new Task(PhotoController.Instance.LoadTexture(localpath.ToString(), _Tex_Icon, () => {
                Globe.SetUITexureStretch(_Tex_Icon, new Vector2(140, 140));
            }));
        }
    }
}
