using System;
using UnityEngine;

/// <summary>
/// A tab of ToggleSupervise: its button and panel
/// </summary>
[Serializable]
public class TogglePage
{
	public UIButton Btn;
	public GameObject Panel;
	public UISprite BtnBg;
	public UILabel LabTip;
}
