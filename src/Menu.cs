/*
 * One pull-up menu entry: its label and the action run on click.
 */
using System;

/// <summary>
/// 上拉菜单中的按钮
/// </summary>
public class Menu
{
	public string Text;
	public Action OnClick;

	public Menu (string text, Action onClick)
	{
		Text = text;
		OnClick = onClick;
	}
}
