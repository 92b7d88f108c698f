using UnityEngine;

/// <summary>
/// A text on a model (the countdown)
/// </summary>
public class ModelText : MonoBehaviour
{
	private UILabel _Label;

	/// <summary>
	/// Makes the label
	/// </summary>
	public void Init (UIFont font)
	{
		GameObject labelObj = new GameObject ("Text");
		labelObj.layer = gameObject.layer;
		labelObj.transform.parent = transform;
		labelObj.transform.localPosition = Vector3.zero;
		labelObj.transform.localRotation = Quaternion.Euler (Vector3.zero);
		labelObj.transform.localScale = Vector3.one;
		_Label = labelObj.AddComponent<UILabel> ();
		_Label.bitmapFont = font;
	}

	/// <summary>
	/// Shows the text
	/// </summary>
	public void SetText (string text)
	{
		_Label.text = text;
	}
}
