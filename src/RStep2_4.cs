/*
 * Places the chosen item under this step's UI so the user can position it, optionally with a voice
 * clip. The item is either the model GameObject from RStepAssistant._Model or a carve image built
 * from RStepAssistant._CarveImage. MoveTo builds it, preferring the model when both are set.
 * BackTo reuses the existing object if it still matches the assistant's current choice, and
 * rebuilds it otherwise. Return destroys the object and clears the matching assistant field.
 * OnFinished requires one of the two to exist, always goes to step2_5, and caches any audio under
 * this step.
 */
using System;
using UnityEngine;

/// <summary>
/// 展板上勾选出符合自己理想寒假的模型或图片
/// </summary>
public class RStep2_4 : RStepSupervise
{
    /// <summary>
    /// Either the assistant's own model object or an instantiated carve-image prefab; Return
    /// destroys it.
    /// </summary>
    private GameObject _ModelObj;
    public Transform _ModelTran;
    public UIButton _Btn_Reset;
    public UIButton _Btn_Model;

    private byte[] _audioByte = null;

    public Transform _UIObjParent;
    /// <summary>
    /// Records which source built _ModelObj, so Return clears the matching assistant field.
    /// </summary>
    private MType _MType;
    protected void Start()
    {
        base.Start();
    }

    //类似Awake()供外部调用
    public override void Init()
    {
        base.Init();
        EventDelegate.Set(_Btn_Reset.onClick, On_BtnReset_Clicked);
        EventDelegate.Set(_Btn_Model.onClick, On_BtnModel_Clicked);

        NoviceGuide._NG.ShowGuide(_RStepData.STEP.ToString());
    }

    protected void OnEnable()
    {
        base.OnEnable();
    }

    public override void Refresh()
    {
        base.Refresh();
        RStepAssistant._Instance._AudioTran.RecordFinsihed += OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete += OnRecordAudioDelete;
    }

    public override void MoveTo()
    {
        base.MoveTo();
        //Init
        if (RStepAssistant._Instance._Model)
        {
            _MType = MType.model;
            Init_Model();
        }
        else if (RStepAssistant._Instance._CarveImage.HasValue)
        {
            _MType = MType.carveImage;
            Init_CarveImage();
        }
    }

    public override void BackTo()
    {
        base.BackTo();
        //Init
        if (RStepAssistant._Instance._Model)
        {
            _MType = MType.model;
            // When it is the same model, it is reparented and its transform is reset instead of
            // rebuilt. A different model means the choice changed, so Init_Model runs again.
            if (_ModelObj.Equals(RStepAssistant._Instance._Model))
            {
                _ModelObj.SetActive(true);
                _ModelObj.transform.parent = _UIObjParent;
                _ModelObj.transform.localPosition = Vector3.zero;
                _ModelObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                _ModelObj.transform.localScale = Vector3.one;
            }
            else
            {
                Init_Model();
            }
        }
        else if (RStepAssistant._Instance._CarveImage.HasValue)
        {
            _MType = MType.carveImage;
            // Compared with Obj, which Init_CarveImage wrote back into the assistant's value.
            if (_ModelObj.Equals(RStepAssistant._Instance._CarveImage.Value.Obj))
            {
                _ModelObj.SetActive(true);
            }
            else
            {
                Init_CarveImage();
            }
        }
    }

    private void OnDisable()
    {
        if (_ModelObj)
        {
            // Hidden rather than destroyed, so BackTo can show the same object again.
            _ModelObj.SetActive(false);
        }
        RStepAssistant._Instance._AudioTran.RecordFinsihed -= OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete -= OnRecordAudioDelete;
    }

    public override void Return()
    {
        if (_ModelObj)
        {
            if (_MType == MType.carveImage)
            {
                RStepAssistant._Instance._CarveImage = null;
            }
            else
            {
                RStepAssistant._Instance._Model = null;
            }
            // Unity's Destroy completes after the current frame.
            Destroy(_ModelObj);
        }
        base.Return();
    }

    public override void OnFinished()
    {
        if (!RStepAssistant._Instance._Model
            && !RStepAssistant._Instance._CarveImage.HasValue)
        {
            return;
        }
        // The next step is forced to step2_5 regardless of the step's configured next.
        _RStepData.NextStep = RStep.step2_5;
        if (_audioByte != null)
        {
            // Cached under this step's own STEP key, unlike RStep2 and RStep2_1, which cache under
            // step2.
            RStepAssistant._Instance.Add_CacheData(_RStepData.STEP, "Audio", _audioByte);
        }

        base.OnFinished();
    }

    private void OnFinished(RStep tostep)
    {
        _RStepData.NextStep = tostep;
        base.OnFinished();
    }

    public override void Recovery()
    {
        base.Recovery();
        // The clip is dropped on Recovery, so a later visit starts without one.
        _audioByte = null;
    }

    private void Init_Model()
    {
        // The assistant's model is used directly, so the transform, flags and added component
        // below stay on that shared object.
        _ModelObj = RStepAssistant._Instance._Model;
        _ModelObj.transform.localPosition = Vector3.zero;
        _ModelObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        _ModelObj.transform.localScale = Vector3.one;
        _ModelObj.GetComponent<Model_Controller>().ShowGUI = false;
        TranObjCtrl _TranObjCtrl = _ModelObj.AddComponent<TranObjCtrl>();
        _TranObjCtrl._RModelCamera = _ModelTran.parent.GetComponent<Camera>();
        _TranObjCtrl._Type = MimiContentType.RModel;
        _TranObjCtrl.SetTrigger(true);
        // GetComponentsInChildren includes _ModelTran itself. Only objects already under
        // _ModelTran take its layer, so the model is relayered only if it is parented there.
        Transform[] tranChilds = _ModelTran.GetComponentsInChildren<Transform>();
        foreach (Transform child in tranChilds)
        {
            child.gameObject.layer = _ModelTran.gameObject.layer;
        }
    }

    private void Init_CarveImage()
    {
        // Loaded from Resources by path. The as cast gives null if the asset is not a GameObject.
        _ModelObj = Instantiate(Resources.Load("Prefabs/Release/carveImage")) as GameObject;
        _ModelObj.transform.parent = _UIObjParent;
        _ModelObj.transform.localPosition = Vector3.zero;
        _ModelObj.transform.localScale = Vector3.one;
        _ModelObj.transform.localRotation = Quaternion.Euler(Vector3.zero);

        MCarveImage mcarve = (MCarveImage)RStepAssistant._Instance._CarveImage;
        _ModelObj.GetComponentInChildren<AudioSource>().clip = mcarve.Audio;
        MMT.MobileMovieTexture texture = _ModelObj.GetComponentInChildren<MMT.MobileMovieTexture>();
        // A new material instance is assigned to both the renderer and the movie texture, so the
        // loaded material asset itself is not changed.
        Material m = Instantiate(Resources.Load("Materials/MovieSplitAlphaQueue")) as Material;
        texture.GetComponent<MeshRenderer>().material = m;
        texture.MovieMaterial = new Material[] { m };
        texture.Path = mcarve.Video;

        // _CarveImage is a nullable struct, so mcarve is a copy. Setting Obj takes effect only
        // after the write-back below, which BackTo relies on to recognize _ModelObj.
        mcarve.Obj = _ModelObj;
        RStepAssistant._Instance._CarveImage = mcarve;
    }

    private void On_BtnReset_Clicked()
    {
		// Returns the item to the parent's origin with no rotation and unit scale.
		_ModelObj.transform.localPosition = Vector3.zero;
		_ModelObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
		_ModelObj.transform.localScale = Vector3.one;
    }

    private void On_BtnModel_Clicked()
    {
        // Goes back through Return, which destroys the placed item and clears the assistant's
        // selection.
        Return();
    }

    private void OnRecordAudioEnd()
    {
        // A finished clip is only stored; finishing depends on a model or carve image, not on
        // audio.
        _audioByte = MicroPhoneInput.getInstance().GetClipData();
    }

    private void OnRecordAudioDelete()
    {
        _audioByte = null;
    }
}
