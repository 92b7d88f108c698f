/*
 * Shows one post whose upload failed, with its marker image, title, mentioned users and age, and
 * offers to delete it or send it again. FillData binds the data and the click handler. A click, or
 * a tap on the title outside a user link, opens a menu whose entries call DeleteMimi or
 * OnResendMimi. Resending waits half a second behind a loading indicator, then rebuilds a Release
 * from the stored content description and local files, and runs it only when every required file
 * exists. Both paths remove the row through the parent FailMimiManager and work on the
 * UploadingMimi table keyed by the post id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text;

public class FailMimiItem : MonoBehaviour
{
    public UITexture _Marker;
    public UILabel _Content;
    public UILabel _Time;

    public FailMimiData FMData;

    public void FillData(FailMimiData fmdata)
    {
        FMData = fmdata;
        // Shows the time elapsed from the creation time to now, not the date itself.
        _Time.text = MMUtils._MTime.Get_TimeInterval(DateTime.Now, FMData.CreateTime);
        // Wraps the title in an NGUI color tag so it is drawn dark grey, followed by the mentioned
        // users' text in the label's own color.
        StringBuilder builder = new StringBuilder("[333333]");
        builder.Append(FMData.Title);
        builder.Append("[-]");
        builder.Append(Globe.GetTextFromUserData(Globe.GetUserFromJsonList(FMData.RemindUser)));
        _Content.text = builder.ToString();

        // Loads the stored marker image of the failed post into the row's texture.
        Mimi._Mimi.GetUploadFailMimiMarker(FMData.ID, _Marker, null);
        EventDelegate.Add(GetComponent<UIButton>().onClick, OnItemClicked);
    }

    private void OnItemClicked()
    {
        ShowSupervise._Instance.ShowPullUpMenu(new List<Menu>() { new Menu("删除", DeleteMimi), new Menu("重新发送", OnResendMimi) });
    }

    /// <summary>
    /// Parses the value as a plain invariant-culture integer, so only a number reaches the SQL
    /// text: "0042" becomes "42", " 7 " becomes "7", and "12a" becomes NULL, which no ID comparison
    /// matches.
    /// </summary>
    private static string ToSqlNumber(string value)
    {
        long number;
        if (long.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
            return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return "NULL";
    }

    void DeleteMimi()
    {
        // The delete runs only after the user confirms the dialog.
        ShowSupervise._Instance.ShowDialogBox(40, () =>
        {
            DBHelper.Instance.ExcuteSQL("DELETE FROM UploadingMimi WHERE ID =" + ToSqlNumber(FMData.ID));
            // Removes the post from the in-memory container as well when it is held there.
            if (Mimi._Mimi.ExistThisMimi(MimiType.MiMi, "-1", FMData.ID))
                Mimi._Mimi.DeleteItemFromContainer(FMData.ID);
            GetComponentInParent<FailMimiManager>().OnDeleteItemFromList(this);
        });
    }
    /// <summary>
    /// 标题内容点击
    /// </summary>
    public void ContentClicked()
    {
        UILabel label = UIButton.current.GetComponent<UILabel>();
        if (label != null)
        {
            // A tapped link is expected as "id@nickname": the text before the @ is the user id,
            // and the text after it is the nickname.
            String url = label.GetMimiUrlAtPosition(UICamera.lastWorldPosition);
            if (!String.IsNullOrEmpty(url))
            {
                string[] parts = url.Split('@');
                OnShowUserInfo(parts[1], parts[0]);
            }
            else
            {
                // A tap outside any link behaves like a click on the whole row.
                OnItemClicked();
            }
        }
    }

    private void OnShowUserInfo(string nickname, string id)
    {
        //View user
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("id", id);
        // Opens the other user's profile page, titled with the nickname and passing the id.
        MainManagerController.Page.NewPage(PageTable.OtherPeople.ToString(), nickname, dict);
    }


    private void OnResendMimi()
    {
        ShowSupervise._Instance.ShowCircleLoding(-1);
        // Invoke finds the method by name, so renaming ToResend requires changing this string too.
        Invoke("ToResend", 0.5f);
    }

    private void ToResend()
    {
        string _CurrentID = FMData.ID;
        // Every local file is named after the post id: the marker is Marker/<id>.png, and the
        // content is Content/<id> with a type-specific extension.
        string _CurrentMarkerPath = MMUtils._MPath.LocalUploadResPath + "Marker/" + _CurrentID + ".png";
        string _CurrentContentPath = MMUtils._MPath.LocalUploadResPath + "Content/";
        // Creates the folders if they are absent; existing folders are left as they are.
        Directory.CreateDirectory(MMUtils._MPath.LocalUploadResPath + "Marker/");
        Directory.CreateDirectory(MMUtils._MPath.LocalUploadResPath + "Content/");

        Release _NRelease = new Release(_CurrentID, FMData.Title, FMData.Address, FMData.Type, FMData.RemindUser);
        Mimi._Mimi.GetXmlContent(FMData.ID, (result, nodelist) =>
            {
                // A result of 0 means the stored content description could not be read, so the
                // resend stops with a tip.
                if (result == 0)
                {
                    ShowSupervise._Instance.CloseCircleLoding();
                    ShowSupervise._Instance.ShowTip(6);
                    return;
                }
                bool AllResIsOk = true;
                for (int i = 0; i < nodelist.Count; i++)
                {
                    switch (nodelist[i]["type"].InnerText)
                    {
                        case "Picture":
                            if (!File.Exists(_CurrentContentPath + _CurrentID + ".png"))
                            {
                                AllResIsOk = false;
                                // This break leaves only the switch; the check after the switch
                                // then ends the loop.
                                break;
                            }
                            ReleaseInfo pictureInfo = new ReleaseInfo(_CurrentContentPath + _CurrentID + ".png",
                                nodelist[i]["position"].InnerText,
                                nodelist[i]["rostation"].InnerText,
                                nodelist[i]["scale"].InnerText,
                                MimiContentType.Picture);
                            _NRelease.Add(pictureInfo);
                            break;
                        case "Audio":
                            if (!File.Exists(_CurrentContentPath + _CurrentID + ".bytes"))
                            {
                                AllResIsOk = false;
                                break;
                            }
                            // Audio ignores the XML transform and gets a zero position and
                            // rotation with a unit scale.
                            ReleaseInfo audioInfo = new ReleaseInfo(_CurrentContentPath + _CurrentID + ".bytes",
                                Vector3.zero.ToString(),
                                Vector3.zero.ToString(),
                                Vector3.one.ToString(),
                                MimiContentType.Audio);
                            _NRelease.Add(audioInfo);
                            break;
                        case "Model":
                            // Models take their source from the XML content text, with no local
                            // file check.
                            ReleaseInfo modelInfo = new ReleaseInfo(nodelist[i]["content"].InnerText,
                                nodelist[i]["position"].InnerText,
                                nodelist[i]["rostation"].InnerText,
                                nodelist[i]["scale"].InnerText,
                                MimiContentType.Model);
                            _NRelease.Add(modelInfo);
                            break;
                        case "Video":
                        // Both video node types use the same .mp4 file.
                        case "IOSVideo":
                            if (!File.Exists(_CurrentContentPath + _CurrentID + ".mp4"))
                            {
                                AllResIsOk = false;
                                break;
                            }
                            ReleaseInfo videoInfo = new ReleaseInfo(_CurrentContentPath + _CurrentID + ".mp4",
                                nodelist[i]["position"].InnerText,
                                nodelist[i]["rostation"].InnerText,
                                nodelist[i]["scale"].InnerText,
                                MimiContentType.Video);
                            _NRelease.Add(videoInfo);
                            break;
                    }
                    if (!AllResIsOk)
                        break;
                }
                // The marker image is required as well; without it the release is not run.
                if (!File.Exists(_CurrentMarkerPath))
                {
                    AllResIsOk = false;
                }
                else
                {
                    ReleaseInfo markerInfo = new ReleaseInfo(_CurrentMarkerPath,
                        Vector3.zero.ToString(),
                        Vector3.zero.ToString(),
                        Vector3.one.ToString(),
                        MimiContentType.DiscernImg);
                    _NRelease.Add(markerInfo);
                }
                // The creation time is reset to now whether or not the resend can proceed.
                DBHelper.Instance.ExcuteSQL(string.Format("UPDATE UploadingMimi SET createtime = {1} WHERE id = {0}", ToSqlNumber(FMData.ID), MMUtils._MTime.Convert_DateToStamp(DateTime.Now)));
                ShowSupervise._Instance.CloseCircleLoding();
                // On success the row is removed, the release starts, the home list is flagged for
                // reset, and the current page is closed.
                if (AllResIsOk)
                {
                    GetComponentInParent<FailMimiManager>().OnDeleteItemFromList(this);
                    _NRelease.Run();
                    HomeMimiController._HomeMimiController._IsNeedToReset = true;
                    MainManagerController.Page.RemovePageFromStack();
                }
                else
                {
                    ShowSupervise._Instance.ShowTip(12);
                }
            });
    }
}
