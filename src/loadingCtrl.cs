using UnityEngine;

/// <summary>
/// 加载中：圆圈(带提示文本和位置)或全屏进度条
/// </summary>
public class loadingCtrl : MonoBehaviour
{
	public UILabel _TipText;

	/// <summary>
	/// 进度 0..1，显示为百分比
	/// </summary>
	public float _progress
	{
		get { return progress; }
		set
		{
			progress = Mathf.Clamp01 (value);
			_TipText.text = Mathf.RoundToInt (progress * 100) + "%";
		}
	}

	private float progress;

	/// <summary>
	/// 显示加载圆圈
	/// </summary>
	/// <param name="tip">提示文本，null：不显示文本</param>
	/// <param name="pos">显示的位置</param>
	public void Show (string tip, Vector3 pos)
	{
		transform.localPosition = pos;
		_TipText.text = tip ?? string.Empty;
	}

	/// <summary>
	/// 显示全屏加载，进度从0开始
	/// </summary>
	public void Show ()
	{
		_progress = 0;
	}
}
