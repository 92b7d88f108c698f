using UnityEngine;

/// <summary>
/// 识别图质量条
/// </summary>
public class MakerSlider : MonoBehaviour
{
	public UISprite _Fill;		//进度条

	private float _Value = 0f;

	/// <summary>
	/// 当前值（0..1）
	/// </summary>
	public float Value {
		get { return _Value; }
	}

	/// <summary>
	/// 设置质量：进度条长度即value；质量为0（不能用作识别图）时显示灰色
	/// </summary>
	/// <param name="value">取值0..1</param>
	/// <param name="quality">质量0..3</param>
	public void SetValue (float value, int quality)
	{
		_Value = value;
		_Fill.fillAmount = value;
		_Fill.color = (quality == 0) ? Globe.AppNGrayColor : Globe.AppGreenColor;
	}
}
