/*
 * Moves between the common UI and an AR scene object: entering shows a loading circle and spawns
 * the AR prefab one second later; returning restores the UI and destroys that object.
 */
using UnityEngine;

public class MainController : MonoBehaviour {

	//操控的进入与返回
	public GameObject _CommonUIObj;
	public GameObject _ARUIObj;
	GameObject _ARObj;

	public static MainController _MCtrl;

	void Awake()
	{
		_MCtrl = this;
	}
	// Use this for initialization
	void Start () {
		NoviceGuide._NG.ShowGuide(RStep.step0.ToString());
	}

	// Input Operation
	public void OnChangeToAR()
	{
		ShowSupervise._Instance.ShowCircleLoding(-1, Vector3.zero);
		Invoke("OnARIniting", 1);
	}
	void OnARIniting()
	{
		_ARObj = Instantiate(Resources.Load ("Prefabs/ARObj")) as GameObject;
	}
	public void OnARInitFinished()
	{
		// Scaling to zero hides the common UI without deactivating it.
		_CommonUIObj.transform.localScale = Vector3.zero;
		ShowSupervise._Instance.CloseCircleLoding();
	}
	public void OnARRetrunToMain()
	{
		_CommonUIObj.transform.localScale = Vector3.one;
		if(_ARObj)
			Destroy(_ARObj);
	}
}
