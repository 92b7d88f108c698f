/*
 * Card for a recommended or nearby user or a company: SettingData shows the distance and hands its
 * widgets to User.CreateUserInfoItem, whose finish and refresh callbacks resize the card and tell
 * the owning list how far to shift later cards. Individual users fetched from the network are
 * cached in the database, and tapping the card opens that user's page.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 推荐用户/企业卡片(附近的人、推荐好友、企业推广)
/// </summary>
public class RecommendUserItem : MonoBehaviour
{
	public UITexture _Tex_Head;
	public UISprite _Spr_Sex;
	public UILabel _Lab_Name;
	public UILabel _Lab_Signature;
	public UILabel _Lab_Distance;   //附近的人的距离
	public UIButton _Btn_Follow;

	private const float CardHeight = 565;       //卡片高度
	/// <summary>
	/// Without a signature the card is 565 - 60 = 505 units tall.
	/// </summary>
	private const float SignatureHeight = 60;   //签名的高度，没有签名时卡片缩短

	/// <summary>
	/// 卡片当前的高度
	/// </summary>
	public float lastHeight = CardHeight;

	private RecommendUser _Owner;

	void Awake ()
	{
		EventDelegate.Set (GetComponent<UIButton> ().onClick, OnShowUserInfo);
	}

	/// <summary>
	/// 设置卡片数据
	/// </summary>
	/// <param name="containertype">所在的用户容器</param>
	/// <param name="dict">用户数据</param>
	/// <param name="isUser">是否个人用户(否：企业)</param>
	/// <param name="fromDB">数据是否来自本地数据库</param>
	/// <param name="owner">卡片列表，高度变化时通知它移动下面的卡片</param>
	public void SettingData (UserContainerType containertype, Dictionary<string, object> dict, bool isUser, bool fromDB, RecommendUser owner)
	{
		_Owner = owner;

		// A distance of 120 shows as 120m; with none the label is hidden.
		string distance = dict.ContainsKey ("distance") && dict["distance"] != null ? dict["distance"].ToString () : string.Empty;
		_Lab_Distance.gameObject.SetActive (!string.IsNullOrEmpty (distance));
		_Lab_Distance.text = string.IsNullOrEmpty (distance) ? string.Empty : distance + "m";

		CUserParameter cup = new CUserParameter ();
		cup.containertype = containertype;
		cup.type = isUser ? UserType.Common : UserType.Commercial;
		cup.userDict = dict;
		cup.FromDBData = fromDB;
		cup.itemObj = gameObject;
		cup.UserHeadPortrait = _Tex_Head;
		cup.UserSex = _Spr_Sex;
		cup.UserNameLab = _Lab_Name;
		cup.SignatureLab = _Lab_Signature;
		cup.FollowBtn = _Btn_Follow;
		// Both the first fill and later refreshes recheck the height.
		cup.FinishedCall = TranHeight;
		cup.RefreashCall = TranHeight;
		User._User.CreateUserInfoItem (cup);

		//缓存推荐用户，无网络时从数据库显示
		if (!fromDB && isUser) {
			DBHelper.Instance.SetRecomend (dict["id"].ToString (), "user", string.Empty);
		}
	}

	// 没有签名时卡片缩短，通知列表移动下面的卡片
	void TranHeight ()
	{
		bool hasSignature = !string.IsNullOrEmpty (_Lab_Signature.text);
		_Lab_Signature.gameObject.SetActive (hasSignature);
		float height = hasSignature ? CardHeight : CardHeight - SignatureHeight;
		if (height != lastHeight && _Owner) {
			// Going from 565 to 505 sends 60, the amount later cards move; nothing is sent without
			// an owner.
			_Owner.OnRefreshScollListPos (name, lastHeight - height);
		}
		lastHeight = height;
	}

	void OnShowUserInfo ()
	{
		UserInfoItem item = GetComponent<UserInfoItem> ();
		// Nothing opens until a UserInfoItem with data exists on the card.
		if (!item || item._ThisData == null) {
			return;
		}
		Dictionary<string, string> _Parameter = new Dictionary<string, string>();
		_Parameter.Add ("id", item._ThisData.ID);
		MainManagerController.Page.NewPage (PageTable.OtherPeople.ToString (), _Lab_Name.text, _Parameter);
	}
}
