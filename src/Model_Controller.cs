using UnityEngine;

/// <summary>
/// Controls a model (on the prefab in a model package): play/pause its animation, the next animation, its own GUI
/// </summary>
public class Model_Controller : MonoBehaviour
{
	public GameObject _GUI;								//the model's own GUI (when the model is previewed alone)
	public Animation _Animation;						//the model's animation
	public string[] _AnimationNames = new string[0];	//animations taken in turn

	private int _AnimationIndex = 0;

	/// <summary>
	/// Whether the model's own GUI shows
	/// </summary>
	public bool ShowGUI {
		get { return _GUI.activeSelf; }
		set { _GUI.SetActive (value); }
	}

	/// <summary>
	/// Plays (goes on from the pause)
	/// </summary>
	public void Play ()
	{
		_Animation.enabled = true;
		if (!_Animation.isPlaying && _AnimationNames.Length > 0) {
			_Animation.Play (_AnimationNames[_AnimationIndex]);
		}
	}

	/// <summary>
	/// Pauses
	/// </summary>
	public void Pause ()
	{
		_Animation.enabled = false;
	}

	/// <summary>
	/// Plays the next animation
	/// </summary>
	public void PlayNextAnimation ()
	{
		if (_AnimationNames.Length == 0) {
			return;
		}
		_AnimationIndex = (_AnimationIndex + 1) % _AnimationNames.Length;
		_Animation.enabled = true;
		_Animation.Play (_AnimationNames[_AnimationIndex]);
	}
}
