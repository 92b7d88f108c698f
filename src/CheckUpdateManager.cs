using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using MiniJSON;//WWWForm还不支持HTTPForm.Fields类型。需要设置不用byte[]而是string。

/// <summary>
/// 功能： 检查更新 
/// </summary>
public class CheckUpdateManager : MonoBehaviour {
	private XmlDocument xmlDoc;
	private XmlElement root;
	private XmlNodeList nodelist;
	private XmlNode _Node;
	
	void Start(){
		xmlDoc = new XmlDocument();
		// _Node is read in the response handler, so Start must have loaded the bundled AppData XML
		// before a reply arrives.
		xmlDoc.LoadXml(Resources.Load("Xml/AppData").ToString());
		_Node = xmlDoc.SelectSingleNode ("//AppVersion");
	}
	
	/// <summary>
	/// 检查更新请求
	/// </summary>
	public void OnCheckUpdateRequest() {
		ShowSupervise._Instance.ShowCircleLoding (-1, Vector3.zero);

		StringBuilder buff = new StringBuilder (MMUtils._MPath.VersionRoot);
		buff.Append (Globe.VersionInterface);
		HTTPRequest m_request = new HTTPRequest(new Uri(buff.ToString()), HTTPMethods.Post, OnCheckUpdateFinised);
		// iOS players send "2"; every other runtime platform sends "1".
		m_request.AddField ("platform",Application.platform==RuntimePlatform.IPhonePlayer?"2":"1");
		m_request.AddField ("versionNo", MMUtils._MApp._Version);
		m_request.Send ();
	}
	private void OnCheckUpdateFinised(HTTPRequest req, HTTPResponse resp){
		bool retValue = false;		//网络请求成功
		switch (req.State) {
			case HTTPRequestStates.Finished: // The request finished without any problem.
				if (resp.IsSuccess){
					retValue = true;
				}else{
					// Something went wrong, check resp.StatusCode and resp.Message
				}
				break;
			case HTTPRequestStates.Error: // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
				break;	
			case HTTPRequestStates.Aborted: // The request aborted, initiated by the user.
				break;
			case HTTPRequestStates.ConnectionTimedOut: // Connecting to the server is timed out.
				break;
			case HTTPRequestStates.TimedOut: // The request didn't finished in the given time.
				break;
		}
		
		// Closed before branching so every outcome, including the exception path, hides the
		// loading circle.
		ShowSupervise._Instance.CloseCircleLoding ();
		
		if (!retValue) {
			ShowSupervise._Instance.ShowTip((int)tipType.NetNotWork);
			OnGoOutCheckUpdate();
		}else{
			try {
				// A literal "null" body means there is no update info. It leads to the same prompt
				// box as a reply with no prompt.
				if(resp.DataAsText!="null"){
					Dictionary<string,object> dict=Json.Deserialize (resp.DataAsText) as Dictionary<string,object>;
					// Versions are compared only when Prompt is "1". The local version is the
					// "ios" or "android" child of AppVersion, compared as plain strings, so any
					// difference shows the dialog.
					if(dict["Prompt"].ToString()=="1"){
						//弹出提示请求更新
						string platformVersionText=Application.platform==RuntimePlatform.IPhonePlayer?_Node["ios"].InnerText:_Node["android"].InnerText;
						//检查服务器的版本号
						if (dict ["versionNo"].ToString () != platformVersionText) {
							StringBuilder buff = new StringBuilder ("新版本");
							buff.Append (dict ["versionNo"].ToString ());
							buff.Append ("已发布，请确定更新！");
							ShowSupervise._Instance.ShowDialogBox (buff.ToString (),()=>{
								var url=dict["url"].ToString ();
								if(!url.Contains("https://")&&!url.Contains("http://")){
									url="http://"+url;
								}
								Application.OpenURL (url);
								Application.Quit ();
							},()=>{
								// Declining quits only when "must" is "1". Otherwise the dialog
								// closes and the page stays.
								if (dict ["must"].ToString () == "1") {
									Application.Quit();
								} 
							});
						} else {
							ShowSupervise._Instance.ShowPromptBox (33, 34,OnGoOutCheckUpdate);
						}
					}else{
						ShowSupervise._Instance.ShowPromptBox (33, 34,OnGoOutCheckUpdate);
					}	
				}else{
					ShowSupervise._Instance.ShowPromptBox (33, 34,OnGoOutCheckUpdate);
				}
			} catch (Exception e) {
				Debug.Log("加载失败："+e.Message);
				ShowSupervise._Instance.ShowTip((int)tipType.NetNotWork);
				OnGoOutCheckUpdate();
			}
		}
	}

	/// <summary>
	/// 无网络状态下退出查看
	/// </summary>
	private void OnGoOutCheckUpdate(){
		Destroy (gameObject);
	}
}
