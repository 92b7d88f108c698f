/// <summary>
/// 更多菜单某一页中的按钮
/// </summary>
public class MoreData
{
	/// <summary>
	/// Sprite name set as the button's normal sprite.
	/// </summary>
	public string Sprite;
	//按钮物体的名称（wechat, moment, qq, qqzone...）
	public string Name;
	public string Label;
	/// <summary>
	/// Run by MoreMenu after the menu closes; may be null.
	/// </summary>
	public EventDelegate.Callback OnClick;

	public MoreData (string sprite, string name, string label, EventDelegate.Callback onClick)
	{
		Sprite = sprite;
		Name = name;
		Label = label;
		OnClick = onClick;
	}
}
