/*
 * Runs a one-shot camera capture screen. Init adds a finish handler to the static CaptureFinished
 * event and stores a cancel action. Capture and cancel both clear the event and destroy this
 * object, so handlers do not carry over to the next capture screen. Capture hides the button group
 * and renders the AR camera after the frame ends. It then saves the texture to the gallery and
 * raises the event.
 */
using UnityEngine;
using System.Collections;

public class CaptureController : MonoBehaviour {

	public delegate void EventHandler(Texture2D tex);

	public static event EventHandler CaptureFinished;

	public ARScriptWrapper _ARCameraSWrapper;

	public GameObject _allButtonObjs;

	private Texture2D m_tex;

	public void Init(EventHandler onfinished, System.Action oncancel)
	{
		// The event is static, so each handler stays attached until a capture or cancel sets
		// CaptureFinished to null.
		CaptureFinished += onfinished;
		OnCanceled = oncancel;
	}

	public void OnCaptureBtnClicked()
	{
		StartCoroutine (BtnPhotographOnClick ());
	}
	
	public IEnumerator BtnPhotographOnClick(){		
		
		if (_allButtonObjs) {
			_allButtonObjs.SetActive (false);	
		}

		// Waiting until the end of the frame lets rendering finish, with the buttons already
		// hidden, before the camera is read.
		yield return new WaitForEndOfFrame();
		
		m_tex = PhotoController.CaptureCamera (_ARCameraSWrapper.GetComponent<Camera> (), new Rect(0,0,Screen.width,Screen.height)); // 拍照

		StartCoroutine(PhotoController.Instance.SavePictureFileToGallery(m_tex,()=>{

			if (_allButtonObjs) {
				
				_allButtonObjs.SetActive (true);	
				
			}


			if (CaptureFinished != null) {
				CaptureFinished(m_tex);	
			}

			Destroy(this.gameObject);

			// Cleared after Destroy is requested; Destroy takes effect at the end of the frame, so
			// the rest of this callback still runs.
			CaptureFinished=null;

		}));

	}

	public UIButton _ReturnBtn;

	public UIButton _FlashLampBtn;

	public void OnSwapCameraBtnClicked(){

		// While the light flag is set, OnFlashLight runs before the switch, while the back camera
		// is still active, because OnFlashLight acts only on the back camera.
		if (FlashLight.trunonAndoff) {

			OnFlashLight();

		}

		_ARCameraSWrapper.switchCamera ();

		// With the front camera active, the flash button shows its "x" sprite variant in every
		// state.
		if (!_ARCameraSWrapper.arScript.backCamera) {
			_FlashLampBtn.normalSprite = _FlashLampBtn.hoverSprite = _FlashLampBtn.pressedSprite = _FlashLampBtn.disabledSprite =  "btn_shangdengx_normal";
		}
		else{
			_FlashLampBtn.normalSprite = _FlashLampBtn.hoverSprite = _FlashLampBtn.pressedSprite = _FlashLampBtn.disabledSprite =  "btn_shangdeng_normal";
		}

	}

	System.Action OnCanceled;

	public void OnCaptureReturnClicked()
	{
		// The handlers are cleared first, so a cancelled capture never reports a texture.
		CaptureFinished = null;

		Destroy (this.gameObject);

		if (OnCanceled != null) {
			OnCanceled();
		}
	}

	void Update(){
		
		//按返回键取消拍照
		if (Input.GetKeyUp (KeyCode.Escape)) {
			OnCaptureReturnClicked();
			
		}
		
	}

	public void OnFlashLight(){

		if (_ARCameraSWrapper.arScript.backCamera) {
			FlashLight.OpenFlashLight ();
			
			_FlashLampBtn.normalSprite = _FlashLampBtn.hoverSprite = _FlashLampBtn.pressedSprite = _FlashLampBtn.disabledSprite =  FlashLight.trunonAndoff ? "btn_shangdeng_pressed" : "btn_shangdeng_normal";
		}
	}

}
