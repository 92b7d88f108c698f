/// <summary>
/// A button of a page of the more menu
/// </summary>
public class MoreData
{
	public string Sprite;
	//Name of the button object (wechat, moment, qq, qqzone...)
	public string Name;
	public string Label;
	public EventDelegate.Callback OnClick;

	public MoreData (string sprite, string name, string label, EventDelegate.Callback onClick)
	{
		Sprite = sprite;
		Name = name;
		Label = label;
		OnClick = onClick;
	}
}
