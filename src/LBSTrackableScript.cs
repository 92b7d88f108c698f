using UnityEngine;
using System;

/// <summary>
/// Tracked object of an LBS mimi: at the place, the content appears in front of the VR camera, which turns with the gyroscope
/// </summary>
public class LBSTrackableScript : MonoBehaviour
{
	public GameObject _VRTarget;				//the VR camera
	public float _Distance = 5f;				//distance of the content from the camera
	public event Action<bool, string> _OnTrack;	//tracking changes (tracked, name)
	public bool _ThisTracking = false;

	void OnEnable ()
	{
		ARProgram_Sup.OnLBSTracked += On_LBSTracked;
	}

	void OnDisable ()
	{
		ARProgram_Sup.OnLBSTracked -= On_LBSTracked;
	}

	private void On_LBSTracked (bool isTracked)
	{
		if (isTracked) {
			OnResetPos ();
		}
		if (_ThisTracking == isTracked) {
			return;
		}
		_ThisTracking = isTracked;
		if (_OnTrack != null) {
			_OnTrack (_ThisTracking, gameObject.name);
		}
	}

	/// <summary>
	/// Puts the content back in front of the VR camera
	/// </summary>
	public void OnResetPos ()
	{
		Transform target = _VRTarget.transform;
		transform.position = target.position + target.rotation * Vector3.forward * _Distance;
		transform.rotation = target.rotation;
	}
}
