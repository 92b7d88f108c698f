/*
 * Adds a bitmap-font label under a model and lets callers change its text.
 */
using UnityEngine;

/// <summary>
/// 模型上的文字（倒计时）
/// </summary>
public class ModelText : MonoBehaviour
{
	private UILabel _Label;

	/// <summary>
	/// 创建文字标签
	/// </summary>
	public void Init (UIFont font)
	{
		GameObject labelObj = new GameObject ("Text");
		// Init must run before SetText; the label takes the parent's layer and a zeroed local
		// transform.
		labelObj.layer = gameObject.layer;
		labelObj.transform.parent = transform;
		labelObj.transform.localPosition = Vector3.zero;
		labelObj.transform.localRotation = Quaternion.Euler (Vector3.zero);
		labelObj.transform.localScale = Vector3.one;
		_Label = labelObj.AddComponent<UILabel> ();
		_Label.bitmapFont = font;
	}

	/// <summary>
	/// 显示文字
	/// </summary>
	public void SetText (string text)
	{
		_Label.text = text;
	}
}
