using UnityEngine;



using Umeng;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using System.Text;


using BestHTTP;
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;


public class InitController : MonoBehaviour
{
		public AppType _AppType=AppType.EMimi_Official;
		public MimiPush _MimiPush;
		public UITexture _UIBgTex;
		public TweenScale _SplashTweenS;

		private AppController _Apc = new AppController ();

		private bool _HaveNewVersion = false;

		private bool _OfflineMessage = false;

		private float _LoginTime;

		private HTTPRequest request;

		void OnEnable ()
		{
				Messenger.AddListener ("loginError_0", OnOffline);
		}

		void OnDisable ()
		{
				Messenger.RemoveListener ("loginError_0", OnOffline);

		}

		void onDestroy ()
		{
				Messenger.RemoveListener ("loginError_0", OnOffline);
		}


		void Awake ()
		{
				BuglyAgent.InitWithAppId ("BUGLY_APP_ID");
				BuglyAgent.EnableExceptionHandler ();
		
				if (PlayerPrefs.HasKey ("MimiUser")) {
						BuglyAgent.SetUserId (PlayerPrefs.GetString ("MimiUser"));
				}
				DBHelper.Instance.InitDBHelper ();
		}


		// Use this for initialization
		void Start ()
		{	
				LanguageSupervise.Instance.Init ();//加载字段

				MMUtils._MApp._Type = _AppType;

				MMUtils._MApp._ViewSize = new Vector2 (_UIBgTex.width, _UIBgTex.height);

				TranAppEdition ();

		
				EventDelegate.Set (_SplashTweenS.onFinished, new EventDelegate.Callback (OnSplashLoadingFinished));


		}


		//根据版本设交互接口和分享选项

		private void TranAppEdition ()
		{	MThirdPartyPlatform _WXPlatform = null;
				MThirdPartyPlatform _QQPlatform = null;

				switch (_AppType) {
				case AppType.Mimi_Official:
						Globe.RecommendUserInterface = "getRecommendUser";
						Globe.VersionInterface = "getVersion";

						Globe.AppKey = Application.platform == RuntimePlatform.IPhonePlayer ? "UMENG_APPKEY_IOS_A" : "UMENG_APPKEY_ANDROID_A";
						_WXPlatform = new MThirdPartyPlatform (UMPlatform.WEIXIN, "WECHAT_APP_ID_1", "WECHAT_APP_SECRET_1", "0");
						_QQPlatform = new MThirdPartyPlatform (UMPlatform.QQ, "QQ_APP_ID_A", "QQ_APP_KEY_A", "1");
				
						MMUtils._MPath.Init ("http://api.example:8091/", Application.persistentDataPath);
						break;
				case AppType.EMimi_Official:	
						Globe.RecommendUserInterface = "getRecommendUser";
						Globe.VersionInterface = "getVersion";

						Globe.AppKey = Application.platform == RuntimePlatform.IPhonePlayer ? "UMENG_APPKEY_IOS_B" : "UMENG_APPKEY_ANDROID_B";
						_WXPlatform = new MThirdPartyPlatform (UMPlatform.WEIXIN, "WECHAT_APP_ID_2", "WECHAT_APP_SECRET_2", "0");		
						_QQPlatform = new MThirdPartyPlatform (UMPlatform.QQ, "QQ_APP_ID_B", "QQ_APP_KEY_B", "1");
				
						MMUtils._MPath.Init ("http://api.example:8011/", Application.persistentDataPath);
						break;
				case AppType.Mimi_Investor:
						Globe.RecommendUserInterface = "getRecommendUser2";
						Globe.VersionInterface = "getVersion2";

						Globe.AppKey = Application.platform == RuntimePlatform.IPhonePlayer ? "UMENG_APPKEY_IOS_A" : "UMENG_APPKEY_ANDROID_A";
						_WXPlatform = new MThirdPartyPlatform (UMPlatform.WEIXIN, "WECHAT_APP_ID_3", "WECHAT_APP_SECRET_3", "0");
						_QQPlatform = new MThirdPartyPlatform (UMPlatform.QQ, "QQ_APP_ID_A", "QQ_APP_KEY_A", "1");
				
						MMUtils._MPath.Init ("http://api.example:8091/", Application.persistentDataPath);
						break;
				case AppType.EMimi_Investor:
						Globe.RecommendUserInterface = "getRecommendUser2";
						Globe.VersionInterface = "getVersion2";

						Globe.AppKey = Application.platform == RuntimePlatform.IPhonePlayer ? "UMENG_APPKEY_IOS_B" : "UMENG_APPKEY_ANDROID_B";
						_WXPlatform = new MThirdPartyPlatform (UMPlatform.WEIXIN, "WECHAT_APP_ID_4", "WECHAT_APP_SECRET_4", "0");
						_QQPlatform = new MThirdPartyPlatform (UMPlatform.QQ, "QQ_APP_ID_B", "QQ_APP_KEY_B", "1");
				
						MMUtils._MPath.Init ("http://api.example:8011/", Application.persistentDataPath);
						break;
				}
				MMUtils._TPSup.Platform_Add (_WXPlatform);
				MMUtils._TPSup.Platform_Add (_QQPlatform);
		
				Social.SetAppKey (Globe.AppKey);
				Analytics.StartWithAppKeyAndChannelId (Globe.AppKey, MMUtils._MApp._ChannelCode);
		}



		public void OnSplashLoadingFinished ()
		{
				ShowSupervise._Instance.ShowCircleLoding (-1, new Vector3 (0, -150f, 0));
				OnCheckUpdateRequest ();
		}


		public void OnCheckUpdateRequest ()
		{	

				if (MMUtils._MApp._IsFormalVersion) {
						StringBuilder _SBURL = new StringBuilder (MMUtils._MPath.VersionRoot);
						_SBURL.Append (Globe.VersionInterface);
						request = new HTTPRequest (new Uri (_SBURL.ToString ()), HTTPMethods.Post, OnCheckUpdateFinised);

						request.AddField ("platform", Application.platform == RuntimePlatform.IPhonePlayer ? "2" : "1");
						request.AddField ("versionNo", MMUtils._MApp._Version);

						request.Send ();

						_SBURL = null;
				} else {
						StringBuilder _SBURL = new StringBuilder (MMUtils._MPath.CommonPath);
						_SBURL.Append ("/getCommon");
						
						request = new HTTPRequest (new Uri (_SBURL.ToString ()), HTTPMethods.Post, (req, rep) => {
								
								
								if (req.State == HTTPRequestStates.Finished && rep.IsSuccess && !string.IsNullOrEmpty (rep.DataAsText)) {
										Dictionary<string,object> _Dict = Json.Deserialize (rep.DataAsText) as Dictionary<string, object>;
										var content = _Dict ["content"].ToString ().Trim ();		
										if (int.Parse (MMUtils._MApp._VersionCode) <= int.Parse (content)) {
												PlayerPrefs.SetString ("Code", MMUtils._MApp._VersionCode);
												OnCheckUpdateRequest ();
												return;	
										}
								}
								OnCheckUserLogined ();

						});
						request.AddField ("id", "1");
						request.AddField ("type", "1");
						request.Send ();
				}
		}

		private void OnCheckUpdateFinised (HTTPRequest req, HTTPResponse resp)
		{
				bool _IsSuccess = false;
				switch (req.State) {
				case HTTPRequestStates.Finished:
						if (resp.IsSuccess) {
								_IsSuccess = true;


						}
						break;
				case HTTPRequestStates.Error:
				case HTTPRequestStates.Aborted:
				case HTTPRequestStates.ConnectionTimedOut:
				case HTTPRequestStates.TimedOut:
						break;
				}
				if (_IsSuccess) {
						
						try {
								if (resp.DataAsText != "null") {
										Dictionary<string,object> _Dict = Json.Deserialize (resp.DataAsText) as Dictionary<string, object>;
								
										if (_Dict ["Prompt"].ToString () == "1") {
												string curApkVersion = MMUtils._MApp._Version;
												if (_Dict ["versionNo"].ToString () != curApkVersion) {
														//要升级
														StringBuilder _SBText = new StringBuilder ("新版本");
														_SBText.Append (_Dict ["versionNo"].ToString ());
														_SBText.Append ("已发布，请确定更新！");
														ShowSupervise._Instance.ShowDialogBox (_SBText.ToString (), () => {
																string url = _Dict ["url"].ToString ();
																if (!url.Contains ("https://") && !url.Contains ("http://")) {
																		url = "http://" + url; 
																}	
#if UNITY_IPHONE
																Application.OpenURL (url);//Itunes
#endif
#if UNITY_ANDROID
																Application.OpenURL (url);//Android
																Application.Quit ();
#endif
														}, () => {
																if (_Dict ["must"].ToString () == "1") {
																		Application.Quit ();
																} else {
																		OnCheckUserLogined ();
																}
														
														});
														_HaveNewVersion = true;
														_SBText = null;
										
												}
												curApkVersion = null;
										}
								}
						} catch (Exception _Ex) {
								Debug.Log ("检测更新失败：" + _Ex.Message); 
						}
				}
				request = null;

				if (!_HaveNewVersion) {
						OnCheckUserLogined ();
				}
		}

		private void OnCheckUserLogined ()
		{	
				bool successLogin = false;
				if (User._User.IsUserLogined ()) {

						try {
								DataTable _DT = DBHelper.Instance.Select (string.Format ("SELECT * FROM User WHERE id = {0};", long.Parse (PlayerPrefs.GetString ("MimiUser"))));
				
								if (_DT.Rows.Count > 0) {
										User._User.SetMe (_DT.Rows [0], true);
										successLogin = true;
								} else {
										User._User.LogoutUser ();
								}
				
								_DT = null;
						} catch {
								User._User.LogoutUser ();
						}
				}


				if (successLogin) {	

						_LoginTime = Time.time;
			
			
						InvokeRepeating ("GetMimiPushID", 0, 0.03f);
				} else {
						if (MMUtils._MApp._IsFirstOpen) {
								_Apc.ToGuide ();
						} else {
								_Apc.ToLogin ();
						}

				}
		}

		private void GetMimiPushID ()
		{
				if (Time.time - _LoginTime > Globe.LoginOverTime) {
						ShowSupervise._Instance.CloseCircleLoding ();
						ShowSupervise._Instance.ShowPromptBox (29, 30, ()=>_Apc.ToLogin ());
						CancelInvoke ("GetMimiPushID");
				} else {
						
						Invoke ("OnGetOfflineDataFinished", 2f);
						CancelInvoke ("GetMimiPushID");
				}
		}

		private void OnGetOfflineDataFinished ()
		{	
				ShowSupervise._Instance.CloseCircleLoding ();
				if (_OfflineMessage) {
						return;		
				}
				_Apc.ToMain ();
		}


		private void OnOffline ()
		{
				_OfflineMessage = true;
		}




}
