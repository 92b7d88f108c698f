/*
 * Keeps the fields of a mimi whose upload failed so it can be stored locally; the constructor
 * stores each argument unchanged, and RemindUser stays the raw list of JSON objects rather than
 * parsed users.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 上传失败而保存在本地的米米
/// </summary>
public class FailMimiData
{
	public string ID;
	public string Title;
	public string Content;
	public string DiscernImg;
	public List<object> RemindUser;
	public AddressData Address;
	public string Type;
	public DateTime CreateTime;

	public FailMimiData (string id, string title, string content, string discernImg, List<object> remindUser, AddressData address, string type, DateTime createTime)
	{
		ID = id;
		Title = title;
		Content = content;
		DiscernImg = discernImg;
		RemindUser = remindUser;
		Address = address;
		Type = type;
		CreateTime = createTime;
	}
}
