/*
 * Drives a model prefab's animation from a list of names: play resumes, pause freezes the
 * Animation component, next cycles through the list, and ShowGUI toggles the prefab's own GUI.
 */
using UnityEngine;

/// <summary>
/// 模型控制（挂在模型包的预制体上）：播放/暂停动画、下一个动画、模型自带GUI
/// </summary>
public class Model_Controller : MonoBehaviour
{
	public GameObject _GUI;								//模型自带的GUI（单独预览模型时）
	public Animation _Animation;						//模型动画
	public string[] _AnimationNames = new string[0];	//依次播放的动画

	private int _AnimationIndex = 0;

	/// <summary>
	/// 是否显示模型自带的GUI
	/// </summary>
	public bool ShowGUI {
		get { return _GUI.activeSelf; }
		set { _GUI.SetActive (value); }
	}

	/// <summary>
	/// 播放（从暂停处继续）
	/// </summary>
	public void Play ()
	{
		_Animation.enabled = true;
		// Disabling the component only freezes the clip, so if it is still playing, enabling it
		// resumes in place; otherwise the current clip starts again.
		if (!_Animation.isPlaying && _AnimationNames.Length > 0) {
			_Animation.Play (_AnimationNames[_AnimationIndex]);
		}
	}

	/// <summary>
	/// 暂停
	/// </summary>
	public void Pause ()
	{
		_Animation.enabled = false;
	}

	/// <summary>
	/// 播放下一个动画
	/// </summary>
	public void PlayNextAnimation ()
	{
		if (_AnimationNames.Length == 0) {
			return;
		}
		// Wraps around: with 3 names, index 2 goes back to 0.
		_AnimationIndex = (_AnimationIndex + 1) % _AnimationNames.Length;
		_Animation.enabled = true;
		_Animation.Play (_AnimationNames[_AnimationIndex]);
	}
}
