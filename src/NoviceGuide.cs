/*
 * Shows each guide key at most once: a lazily created singleton that survives scene loads records
 * shown keys in PlayerPrefs, and keeps its label and button hidden until ShowGuide meets an unseen
 * key.
 */
using UnityEngine;

/// <summary>
/// 新手引导：每个引导(GuideStep/RStep 名称)只显示一次
/// </summary>
public class NoviceGuide : MonoBehaviour
{
	public UILabel _Lab_Guide;      //引导内容
	public UIButton _Btn_Know;      //知道了

	private static NoviceGuide _NoviceGuide;

	public static NoviceGuide _NG
	{
		get
		{
			// Awake runs during Instantiate and stores the new instance, so the return below sees
			// it.
			if (!_NoviceGuide) {
				// 从预制体创建(带引导文本和按钮)
				Instantiate (Resources.Load ("Prefabs/NoviceGuide"));
			}
			return _NoviceGuide;
		}
	}

	void Awake ()
	{
		_NoviceGuide = this;
		DontDestroyOnLoad (gameObject);
		EventDelegate.Set (_Btn_Know.onClick, OnKnowBtnClicked);
		OnKnowBtnClicked ();
	}

	/// <summary>
	/// 是否需要显示引导(还未显示过)
	/// </summary>
	public bool IsNeedShowGuide (string key)
	{
		return PlayerPrefs.GetInt ("NoviceGuide_" + key, 0) == 0;
	}

	/// <summary>
	/// 显示引导，已显示过的不再显示
	/// </summary>
	public void ShowGuide (string key)
	{
		if (!IsNeedShowGuide (key)) {
			return;
		}
		// The key is saved before display, so a guide counts as shown even if it is never
		// dismissed.
		PlayerPrefs.SetInt ("NoviceGuide_" + key, 1);
		PlayerPrefs.Save ();

		_Lab_Guide.text = key;
		_Lab_Guide.gameObject.SetActive (true);
		_Btn_Know.gameObject.SetActive (true);
	}

	public void OnKnowBtnClicked ()
	{
		_Lab_Guide.gameObject.SetActive (false);
		_Btn_Know.gameObject.SetActive (false);
	}
}
