using UnityEngine;

/// <summary>
/// 网页页面：手机上由系统网页控件打开，这里显示网址
/// </summary>
public class WebViewPage : MonoBehaviour
{
	/// <summary>
	/// The label that shows the address passed to SetUrl.
	/// </summary>
	public UILabel _UrlLab;

	/// <summary>
	/// 打开网址
	/// </summary>
	/// <param name="url">网址</param>
	/// <param name="from">打开网页的页面(如 "AR")，null：普通页面</param>
	public void SetUrl (string url, string from)
	{
		_UrlLab.text = url;
	}
}
