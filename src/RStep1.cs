/*
 * Runs the first step of a flow that produces a marker image and caches it with RStepAssistant
 * under RStep.step1 and the key "Marker". In normal mode, Init wires four buttons: flash, capture,
 * camera swap and album. Refresh polls until MimiCamera's camera exists, then hands the cutting
 * box and the On_ScanMareker callback to its MarkerCamera; the callback turns frame quality into a
 * slider value and a tip. Capture crops the screen to the view box and finishes; album loads a
 * gallery texture and moves to step1_1. In the other mode, Refresh asks LBSPlugin for an address,
 * and Get_AddressResult caches an address plus a marker and moves to step2.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/***********识别图设置/捕捉***********/

public class RStep1 : RStepSupervise 
{
    public UIButton _Btn_FlashLamp;
    public UIButton _Btn_Capture;
    public UIButton _Btn_SwapCam;
    public UIButton _Btn_Album;
    public MakerSlider _Slider_MarkerQuality;
    public GameObject _CuttingBox;
    /// <summary>
    /// Filled in Init from _CuttingBox. Refresh, the scan callback and every handler read it, so
    /// Init has to run first.
    /// </summary>
    private CuttingBox _CuttingBoxComp;

	protected new void Start () 
    {
        base.Start();
	}
		
	public override void Init()
	{
        base.Init();
        _CuttingBoxComp = _CuttingBox.GetComponent<CuttingBox>();

        // Only normal mode attaches the button handlers. NGUI's EventDelegate.Set replaces the
        // existing delegates, so calling Init again does not stack handlers.
        if (RStepAssistant._RType == RSuperviseType.normal)
        {
            EventDelegate.Set(_Btn_FlashLamp.onClick, On_BtnFlashLight_Clicked);
            EventDelegate.Set(_Btn_Capture.onClick, On_BtnCaptureMarker_Clicked);
            EventDelegate.Set(_Btn_SwapCam.onClick, On_BtnSwitchCamera_Clicked);
            EventDelegate.Set(_Btn_Album.onClick, On_BtnAlbum_Clicked);

            NoviceGuide._NG.ShowGuide(GuideStep.step1.ToString());
        }
        else
        {
            NoviceGuide._NG.ShowGuide(GuideStep.step1_lbs.ToString());
        }
    }		
	
	protected new void OnEnable()
	{
        // Both LBSPlugin events feed the same handler, which tells results apart by their content.
        // OnDisable removes exactly these two subscriptions, so a disabled step stops receiving
        // results.
        LBSPlugin.GetAddressFinshed += Get_AddressResult;
        LBSPlugin.GetFinshedResult += Get_AddressResult;
        base.OnEnable();
    }
	
	private void OnDisable()
	{
        LBSPlugin.GetAddressFinshed -= Get_AddressResult;
        LBSPlugin.GetFinshedResult -= Get_AddressResult;
        // Stops the SetCamera poll if the step is disabled before the camera appears.
        CancelInvoke("SetCamera");
    }
	
	public override void Refresh()
	{
        base.Refresh();
        if (RStepAssistant._RType == RSuperviseType.normal)
        {
            // A lit flash is switched off by going through the click handler, and the button
            // sprite is then reset to the unlit icon.
            if (FlashLight.trunonAndoff)
            {
                On_BtnFlashLight_Clicked();
            }
            _Btn_FlashLamp.normalSprite = _Btn_FlashLamp.hoverSprite = _Btn_FlashLamp.pressedSprite = _Btn_FlashLamp.disabledSprite = "btn_shangdeng_normal";
            // Calls SetCamera after 0.5 s and then every 0.3 s. SetCamera cancels this repeat once
            // the camera exists.
            InvokeRepeating("SetCamera", 0.5f, 0.3f);
        }
        else
        {
            LBSPlugin.SelectAddress(1);
        }
    }
		
	public override void OnFinished()
	{
		base.OnFinished();
    }

    /// <summary>
    /// Stores the target step in _RStepData.NextStep before calling base.OnFinished. The
    /// parameterless override does not touch NextStep.
    /// </summary>
    private void OnFinished(RStep tostep)
    {
        //记录新的一步
        _RStepData.NextStep = tostep;
        base.OnFinished();
    }

    private void SetCamera()
    {
        if(MimiCamera.mimiCamera.ThisCamera)
        {
            // Registers the cutting box and the quality callback with the camera's MarkerCamera.
            // Calling this before ThisCamera exists would fail, which is why it is polled.
            MimiCamera.mimiCamera.ThisCamera.GetComponent<MarkerCamera>().SetData(_CuttingBoxComp, On_ScanMareker);
            CancelInvoke("SetCamera");
        }
    }

    private void On_ScanMareker(int frameQuality)
    {
        // Maps quality 0..3 onto the slider: 3 gives 0.97, 0 gives 0.03, and other values give
        // q/3, so 1 gives about 0.333 and 2 about 0.667. Among these mapped values, only 0.03
        // falls below the 0.1 threshold used for the tip.
        float value = (frameQuality == 3) ? 0.97f : ((frameQuality == 0) ? 0.03f : (frameQuality/3f));
        _Slider_MarkerQuality.SetValue(value, frameQuality);
        if (_Slider_MarkerQuality.Value < 0.1f)
        {
            _CuttingBoxComp.SetTip("换个地方试试");
        }
        else
        {
            _CuttingBoxComp.SetTip("对准目标物体停留一会儿");
        }
    }
    #region 利用LBS地图获取图片
    private void Get_AddressResult(string result)
    {
        // The literal result "LBSMap" leads to the main screen. Any other result is parsed as a
        // JSON object that must carry the keys city, name, Longitude and Latitude; a missing key
        // throws KeyNotFoundException.
        if (result == "LBSMap")
        {
            //进入LBS选址界面
            AppController.App.ToMain();
        }
        else
        {
            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            // Details joins city and name with a hyphen, so city "A" and name "B" give "A-B".
            AddressData address = new AddressData() { Details = dic["city"].ToString()+"-"+dic["name"].ToString(),
                                                      Longitude =dic["Longitude"].ToString(),Latitude =dic["Latitude"].ToString()};
            RStepAssistant._Instance.Add_CacheData(RStep.step1, "Address", address);
            // The LBS marker carries only the cutting-box geometry (scale, view rect and height)
            // and no MK or MP texture.
            RMarker marker = new RMarker() { MPScale = _CuttingBoxComp._Bg.localScale,
                                             MVRect = _CuttingBoxComp._ViewBoxRect,
                                             MHeight = _CuttingBoxComp.Height }; 
            RStepAssistant._Instance.Add_CacheData(RStep.step1, "Marker", marker);

            OnFinished(RStep.step2);
        }
    }
    #endregion
    void On_BtnFlashLight_Clicked()
    {
        //要限定只有在后摄像头下才能开启闪光灯
        MarkerCamera mc = MimiCamera.mimiCamera.ThisCamera.GetComponent<MarkerCamera>();
        // The toggle only happens with the back camera active. On the front camera a click changes
        // neither the flash nor the sprite.
        if (mc.arScript.backCamera)
        {
            FlashLight.OpenFlashLight();
            this._Btn_FlashLamp.normalSprite = this._Btn_FlashLamp.hoverSprite = this._Btn_FlashLamp.pressedSprite = this._Btn_FlashLamp.disabledSprite = FlashLight.trunonAndoff ? "btn_shangdeng_pressed" : "btn_shangdeng_normal";
        }
}
    void On_BtnSwitchCamera_Clicked()
    {
        //将闪光灯关闭
        if (FlashLight.trunonAndoff)
        {
            // Switches the flash off before the camera changes, so it is not left lit on the other
            // camera.
            On_BtnFlashLight_Clicked();
        }
        MimiCamera.mimiCamera.ThisCamera.GetComponent<MarkerCamera>().switchCamera();
        // The front camera shows the "btn_shangdengx_normal" sprite and the back camera shows the
        // normal one.
        if (!(MimiCamera.mimiCamera.ThisCamera.GetComponent<MarkerCamera>().arScript.backCamera))
        {
            this._Btn_FlashLamp.normalSprite = this._Btn_FlashLamp.hoverSprite = this._Btn_FlashLamp.pressedSprite = this._Btn_FlashLamp.disabledSprite = "btn_shangdengx_normal";
        }
        else
        {
            this._Btn_FlashLamp.normalSprite = this._Btn_FlashLamp.hoverSprite = this._Btn_FlashLamp.pressedSprite = this._Btn_FlashLamp.disabledSprite = "btn_shangdeng_normal";
        }
    }
    void On_BtnCaptureMarker_Clicked()
    {
        // Uses the same 0.1 threshold as the scan tip. Below it, prompt box 38/39 is shown and
        // nothing is cached.
        if (_Slider_MarkerQuality.Value < 0.1f)
        {
            ShowSupervise._Instance.ShowPromptBox(38, 39, null);
        }
        else
        {
            //获取相机视角区域的像素区域
            Texture2D tex = PhotoController.CaptureCamera(MimiCamera.mimiCamera.ThisCamera, new Rect(0, 0, Screen.width, Screen.height));

            // MK is the full-screen capture cropped to the view box rect, while MP keeps the whole
            // frame.
            RMarker marker = new RMarker()
            {
                MK = PhotoController.GetTextureFromTexture(tex, _CuttingBoxComp._ViewBoxRect),
                MP = tex,
                MPScale = _CuttingBoxComp._Bg.localScale,
                MVRect = _CuttingBoxComp._ViewBoxRect,
                MHeight = _CuttingBoxComp.Height,
                Type = MarkerSource.Caputre
            };
            RStepAssistant._Instance.Add_CacheData(RStep.step1, "Marker" , marker);

            OnFinished();
        }
    }
    void On_BtnAlbum_Clicked()
    {
        TextureSupervise._Instance.GetTexture_FromGallary(false, On_GetTexture_Finished, null);
    }
    private void On_GetTexture_Finished(Texture2D tex)
    {
        // An album marker starts with only the full picture. The crop (MK) and the geometry are
        // added later, in RStep1_1.OnFinished.
        RMarker marker = new RMarker() { MP = tex, Type = MarkerSource.Album };
        RStepAssistant._Instance.Add_CacheData(RStep.step1, "Marker", marker);

        OnFinished(RStep.step1_1);
    }
}
