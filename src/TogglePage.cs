/*
 * One tab's button, panel, background sprite and tip label; [Serializable] lets Unity edit them
 * inline.
 */
using System;
using UnityEngine;

/// <summary>
/// ToggleSupervise 的一个标签页：按钮及面板
/// </summary>
[Serializable]
public class TogglePage
{
	public UIButton Btn;
	public GameObject Panel;
	public UISprite BtnBg;
	public UILabel LabTip;
}
