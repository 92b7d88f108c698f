using System;

/// <summary>
/// A button of the pull-up menu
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
