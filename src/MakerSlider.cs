using UnityEngine;

/// <summary>
/// Marker quality bar
/// </summary>
public class MakerSlider : MonoBehaviour
{
	public UISprite _Fill;		//the bar

	private float _Value = 0f;

	/// <summary>
	/// Current value (0..1)
	/// </summary>
	public float Value {
		get { return _Value; }
	}

	/// <summary>
	/// Sets the quality: the bar's length is the value; gray when the quality is 0 (not usable as a marker)
	/// </summary>
	/// <param name="value">0..1</param>
	/// <param name="quality">quality 0..3</param>
	public void SetValue (float value, int quality)
	{
		_Value = value;
		_Fill.fillAmount = value;
		_Fill.color = (quality == 0) ? Globe.AppNGrayColor : Globe.AppGreenColor;
	}
}
