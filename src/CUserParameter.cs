/*
 * Describes one user row: the user by id or dictionary, possibly from local database data, the
 * existing widgets to fill, and callbacks for finishing and refreshing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 创建用户条目的参数：用户及显示该用户的控件
/// </summary>
public class CUserParameter
{
	public UserContainerType containertype;
	public UserType type;
	public string userId;
	public Dictionary<string, object> userDict;
	public bool FromDBData;
	public GameObject itemObj;
	public UITexture UserHeadPortrait;
	public UISprite UserSex;
	public UILabel UserNameLab;
	public UILabel RemarksLab;
	public UILabel SignatureLab;
	public UIButton FollowBtn;
	public Action FinishedCall;
	public Action RefreashCall;
}
