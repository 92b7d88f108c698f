/*
 * Final publish step: it shows title, reminded users and address, then on release writes picture,
 * video, audio and marker files plus an Upload.xml description under the upload folder, inserts an
 * UploadingMimi row, and starts a Release with every item and the marker last. The remind button
 * instead moves to step3_1, and a picked address comes back through the
 * LBSPlugin.GetAddressFinshed event, which is hooked only while the step is enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using MiniJSON;

/// <summary>
/// 发布：标题、@好友、地址，保存为待上传的Mimi并开始上传
/// </summary>
public class RStep3 : RStepSupervise
{
    public UIInput _TitleInput;
    public UILabel _RemindLab;
    public UILabel _AddressLab;
    public UIButton _Btn_Remind;
    public UIButton _Btn_Address;
    public UIButton _Btn_Release;

    public override void Init()
    {
        base.Init();
        EventDelegate.Set(_Btn_Remind.onClick, On_BtnRemind_Clicked);
        EventDelegate.Set(_Btn_Address.onClick, On_BtnAddress_Clicked);
        EventDelegate.Set(_Btn_Release.onClick, OnFinished);
    }

    /// <summary>
    /// new hides the base OnEnable, so the base one must still be called here.
    /// </summary>
    protected new void OnEnable()
    {
        LBSPlugin.GetAddressFinshed += Get_AddressResult;
        base.OnEnable();
    }

    private void OnDisable()
    {
        LBSPlugin.GetAddressFinshed -= Get_AddressResult;
    }

    public override void MoveTo()
    {
        base.MoveTo();
        _TitleInput.value = string.Empty;
        _RemindLab.text = string.Empty;
        _AddressLab.text = RStepAssistant._Instance._Address.Details;
    }

    public override void BackTo()
    {
        base.BackTo();
        // Returning from step3_1 rebuilds the label from the assistant's current remind list,
        // empty when there is none.
        List<RemindUserData> reminds = new List<RemindUserData>();
        if (RStepAssistant._Instance._Remind != null)
        {
            foreach (UserData user in RStepAssistant._Instance._Remind)
            {
                reminds.Add(new RemindUserData(user.ID, user.NickName));
            }
        }
        _RemindLab.text = Globe.GetTextFromUserData(reminds);
    }

    /// <summary>
    /// @好友
    /// </summary>
    private void On_BtnRemind_Clicked()
    {
        _RStepData.NextStep = RStep.step3_1;
        // Calls the base OnFinished so the step advances to step3_1 instead of publishing.
        base.OnFinished();
    }

    /// <summary>
    /// 选择地址
    /// </summary>
    private void On_BtnAddress_Clicked()
    {
        // The pick is delivered later to Get_AddressResult through the GetAddressFinshed event.
        LBSPlugin.SelectAddress(0);
    }

    private void Get_AddressResult(string result)
    {
        Dictionary<string, object> dic = Json.Deserialize(result) as Dictionary<string, object>;
        // Expects city, name, Longitude and Latitude keys, and a missing one throws; Details reads
        // as city-name.
        AddressData address = new AddressData() { Details = dic["city"].ToString() + "-" + dic["name"].ToString(),
                                                  Longitude = dic["Longitude"].ToString(), Latitude = dic["Latitude"].ToString() };
        RStepAssistant._Instance._Address = address;
        _AddressLab.text = address.Details;
    }

    /// <summary>
    /// 发布：资源存到待上传目录，记入UploadingMimi，上传，回到主界面
    /// </summary>
    public override void OnFinished()
    {
        RStepAssistant assistant = RStepAssistant._Instance;
        // New local id is the largest stored one plus one, e.g. 41 gives 42; a non-numeric value
        // makes long.Parse throw.
        string uid = (long.Parse(DBHelper.Instance.GetMaxUploadMimiID()) + 1).ToString();
        string title = MMUtils._MRegex.RemoveEmoji(_TitleInput.value);
        string type = RStepAssistant._RType == RSuperviseType.normal ? "mimi" : RStepAssistant._RType.ToString();
        string markerPath = MMUtils._MPath.LocalUploadResPath + "Marker/";
        string contentPath = MMUtils._MPath.LocalUploadResPath + "Content/";
        Directory.CreateDirectory(markerPath);
        Directory.CreateDirectory(contentPath);

        // With no chosen address details, AddressData.Empty is used for both the row and the
        // release.
        AddressData address = assistant._Address.Details == null ? AddressData.Empty : assistant._Address;
        List<object> remindList = new List<object>();
        if (assistant._Remind != null)
        {
            foreach (UserData user in assistant._Remind)
            {
                remindList.Add(new Dictionary<string, object>() { { "id", user.ID }, { "nickname", user.NickName } });
            }
        }

        //内容资源，识别图放在最后
        List<ReleaseInfo> resList = new List<ReleaseInfo>();
        // Flat media get zero position and rotation and unit scale, written as vector strings.
        string zero = Vector3.zero.ToString(), one = Vector3.one.ToString();
        if (assistant._Picture)
        {
            File.WriteAllBytes(contentPath + uid + ".png", assistant._Picture.EncodeToPNG());
            resList.Add(new ReleaseInfo(contentPath + uid + ".png", zero, zero, one, MimiContentType.Picture));
        }
        if (!string.IsNullOrEmpty(assistant._Video))
        {
            // Overwrites any file left with the same id.
            File.Copy(assistant._Video, contentPath + uid + ".mp4", true);
            resList.Add(new ReleaseInfo(contentPath + uid + ".mp4", zero, zero, one, MimiContentType.Video));
        }
        if (assistant._Audio != null)
        {
            File.WriteAllBytes(contentPath + uid + ".bytes", assistant._Audio);
            resList.Add(new ReleaseInfo(contentPath + uid + ".bytes", zero, zero, one, MimiContentType.Audio));
        }
        if (assistant._Model)
        {
            Transform model = assistant._Model.transform;
            // A model is recorded by its object name with its local transform, not as a file.
            resList.Add(new ReleaseInfo(assistant._Model.name, model.localPosition.ToString(), model.localEulerAngles.ToString(), model.localScale.ToString(), MimiContentType.Model));
        }
        if (assistant._CarveImage.HasValue)
        {
            Transform carve = assistant._CarveImage.Value.Obj.transform;
            resList.Add(new ReleaseInfo(assistant._CarveImage.Value.Name, carve.localPosition.ToString(), carve.localEulerAngles.ToString(), carve.localScale.ToString(), MimiContentType.CarveImage));
        }
        // The cropped marker wins over the full photo; it is saved apart from the content and sent
        // last.
        Texture2D marker = assistant._Marker.MK != null ? assistant._Marker.MK : assistant._Marker.MP;
        File.WriteAllBytes(markerPath + uid + ".png", marker.EncodeToPNG());

        //本地内容描述(重新发送时读取)
        XmlDocument xml = new XmlDocument();
        xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
        XmlNode root = xml.AppendChild(xml.CreateElement("MiMi"));
        foreach (ReleaseInfo info in resList)
        {
            // Each resource becomes one dynamic node; these element names are the layout read back
            // from Upload.xml.
            XmlNode node = root.AppendChild(xml.CreateElement("dynamic"));
            node.AppendChild(xml.CreateElement("type")).InnerText = info.Type.ToString();
            node.AppendChild(xml.CreateElement("content")).InnerText = info.Content;
            node.AppendChild(xml.CreateElement("position")).InnerText = info.Position;
            node.AppendChild(xml.CreateElement("rostation")).InnerText = info.Rotation;
            node.AppendChild(xml.CreateElement("scale")).InnerText = info.Scale;
        }
        xml.Save(contentPath + uid + "Upload.xml");

        // Title and address details are stored encoded; the remind list goes in as JSON.
        DBHelper.Instance.Insert("UploadingMimi",
            new string[] { "ID", "userId", "type", "createtime", "title", "content", "discernImg", "remindUser", "address", "longitude", "latitude" },
            new string[] { uid, User._User.Me.ID, type, MMUtils._MTime.Convert_DateToStamp(DateTime.Now), Globe.str_Encode(title),
                           contentPath + uid + "Upload.xml", markerPath + uid + ".png", Json.Serialize(remindList),
                           Globe.str_Encode(address.Details), address.Longitude, address.Latitude });

        Release release = new Release(uid, title, address, type, remindList);
        foreach (ReleaseInfo info in resList)
        {
            release.Add(info);
        }
        // The marker is added after all content, as the DiscernImg item.
        release.Add(new ReleaseInfo(markerPath + uid + ".png", zero, zero, one, MimiContentType.DiscernImg));
        release.Run();
        // ToMain is called right after Run, with no completion callback given here.
        AppController.App.ToMain();
    }
}
