/*
 * Listens to ARProgram_Sup.OnLBSTracked only while enabled. Every tracked event places the object
 * in front of the VR camera again, while _OnTrack fires only when the tracked state changes,
 * passing this object's name.
 */
using UnityEngine;
using System;

/// <summary>
/// LBS米米的追踪物体：到达地点后，内容显示在VR相机前方，相机随陀螺仪转动
/// </summary>
public class LBSTrackableScript : MonoBehaviour
{
	public GameObject _VRTarget;				//VR相机
	public float _Distance = 5f;				//内容与相机的距离
	public event Action<bool, string> _OnTrack;	//追踪状态变化（是否追踪到，名称）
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
	/// 将内容重新放到VR相机前方
	/// </summary>
	public void OnResetPos ()
	{
		Transform target = _VRTarget.transform;
		// Offset along the camera's forward: a camera at the origin facing +z with _Distance 5
		// puts the object at (0, 0, 5), rotated to match the camera.
		transform.position = target.position + target.rotation * Vector3.forward * _Distance;
		transform.rotation = target.rotation;
	}
}
