/*
 * Holds one mimi as shown in a list, including forwarded posts through OriginalID, OriginalUser,
 * ForwardTitle and ORemindUser; the review, praise and forward counts are kept as strings.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 列表中显示的米米数据
/// </summary>
public class MimiData
{
	public string ID;
	public string OriginalID;
	//未上传米米的本地id，否则为"-1"
	public string UID;
	public string UserID;
	public RemindUserData OriginalUser;
	public string Type;
	public DateTime CreateTime;
	public string Title;
	public string ForwardTitle;
	public string Content;
	public string[] MarkerUrl;
	public bool IsPraise;
	public bool IsCollection;
	public bool IsReport;
	public string ReViewCount;
	public string PraiseCount;
	public string FowardCount;
	public bool OriginalIsExist;
	public List<RemindUserData> RemindUser;
	public List<RemindUserData> ORemindUser;
	public AddressData Address;

	/// <summary>
	/// Takes every field except IsCollection and IsReport, which stay false until assigned later;
	/// arguments are stored as given, so the markerUrl array and the user lists are shared with the
	/// caller, not copied.
	/// </summary>
	public MimiData (string id, string originalID, string uid, string userID, RemindUserData originalUser, string type, DateTime createTime,
		string title, string forwardTitle, string content, string[] markerUrl, bool isPraise, string reviewCount, string praiseCount,
		string forwardCount, bool originalIsExist, List<RemindUserData> remindUser, List<RemindUserData> oRemindUser, AddressData address)
	{
		ID = id;
		OriginalID = originalID;
		UID = uid;
		UserID = userID;
		OriginalUser = originalUser;
		Type = type;
		CreateTime = createTime;
		Title = title;
		ForwardTitle = forwardTitle;
		Content = content;
		MarkerUrl = markerUrl;
		IsPraise = isPraise;
		ReViewCount = reviewCount;
		PraiseCount = praiseCount;
		FowardCount = forwardCount;
		OriginalIsExist = originalIsExist;
		RemindUser = remindUser;
		ORemindUser = oRemindUser;
		Address = address;
	}
}
