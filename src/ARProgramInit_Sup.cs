/*
 * Prepares an AR session's camera and content list, then reports the outcome once through the
 * Finished callback. The constructor creates a child GameObject, adds a fresh component to it and
 * copies the parameters into that component; Unity then calls Start on it, which runs Initialize
 * as a Task. Initialize opens the AR camera and, for non-activity types, fetches XML and fills
 * MPack.Content from it. The flags _initDone, _initXml and _initCamera are set by Initialize, the
 * XML callback and the camera callback, in whatever order those finish. Each setter calls
 * OnInitFinished, which reports success only once all three are true.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

public class ARProgramInit_Sup : MonoBehaviour
{
    /// <summary>
    /// Shared with the caller; the XML callback replaces entries of its MPack.Content in place.
    /// </summary>
    private ARMParameter _ARMParameter;

    private bool _IsLBSMimi = false;
    private bool _IsActivityMimi = false;
    private bool _IsMMCameraMimi = false;

    private GameObject _VRCameraObj;
    private Transform _parent;

    /// <summary>
    /// Completion gates for OnInitFinished; none is ever reset, so the success path runs at most
    /// once per component.
    /// </summary>
    private bool _initDone = false;
    private bool _initXml = false;
    private bool _initCamera = false;

    /// <summary>
    /// Arguments are the result (1 success, 0 failure), a result dictionary (null on failure) and
    /// an error ID (6 by default, 52 when the camera fails to open).
    /// </summary>
    public Action<int, Dictionary<string, object>, int> Finished;

    private string _MimiID;
    private string _UID;
    private string _Title;
    private int _MarkerClickedIndex;

    private string _ContentURL;

    /// <summary>
    /// Checked after the first frame and at the start of both callbacks, so later results are
    /// silently dropped.
    /// </summary>
    private bool _Stop = false;

    /// <summary>
    /// The fields are set on the added component, not on the object this constructor runs for; that
    /// component is the one whose Start drives initialization.
    /// </summary>
    public ARProgramInit_Sup(ARMParameter arMParm, Transform parent, Action<int, Dictionary<string, object>, int> finished)
    {
        GameObject arMInitObj = new GameObject();
        arMInitObj.name = "ARProgramInit_Sup";
        arMInitObj.transform.parent = parent;
        ARProgramInit_Sup arMInit = arMInitObj.AddComponent<ARProgramInit_Sup>();
        arMInit._ARMParameter = arMParm;

        // Activity types skip OParm entirely; other types must supply UID, MarkerClickedIndex and
        // ContentURL. MarkerClickedIndex must be a boxed int, since unboxing any other type throws
        // InvalidCastException.
        arMInit._IsActivityMimi = MMTypeSupervise.IsActivity(arMParm.MMType);
        if (!arMInit._IsActivityMimi)
        {
            arMInit._UID = arMParm.OParm["UID"].ToString();
            arMInit._MarkerClickedIndex = (int)arMParm.OParm["MarkerClickedIndex"];
            arMInit._ContentURL = arMParm.OParm["ContentURL"].ToString();
        }
        arMInit._MimiID = arMParm.MMID;
        arMInit._Title = arMParm.Title;
        arMInit._parent = parent;
        arMInit.Finished = finished;
    }

    public void Stop()
    {
        _Stop = true;
    }

    void Start()
    {
        new Task(Initialize(), true);
    }

    public IEnumerator Initialize()
    {
        _IsLBSMimi = MMTypeSupervise.IsLBS(_ARMParameter.MMType);
        _IsMMCameraMimi = MMTypeSupervise.IsMMCamera(_ARMParameter.MMType);
        // Waiting until the end of the first frame lets a Stop issued in that frame take effect
        // before any camera or download work begins.
        yield return new WaitForEndOfFrame();

        if (!_Stop)
        {
            //Step1: Set Camera
            try
            {
                // Only starts opening the camera; _initCamera is set later, in
                // On_ARCameraInit_Finished.
                Set_Camera();
            }
            catch
            {
                OnFinished(0, 6);
            }

            if (_IsActivityMimi)
            {
                // Activity content needs no XML, so this stage counts as done at once.
                _initXml = true;   
            }
            else
            {
                Mimi._Mimi.GetXmlContent(_MimiID, _UID, _ContentURL, (result, nodelist) =>
                {
                    if (_Stop)
                    {
                        return;
                    }

                    // A result of 0 means the download failed: show tip 6 and report failure with
                    // error 6.
                    if (result == 0)
                    {
                        ShowSupervise._Instance.ShowTip(6);
                        OnFinished(0, 6);
                        return;
                    }

                    try
                    {
                        // Business packages map node i to Content[i], one list entry each, so
                        // Content needs at least nodelist.Count entries; otherwise the index
                        // throws and the catch reports failure 6.
                        if (MMTypeSupervise.IsFromBusiness(_ARMParameter.MMType))
                        {
                            for (int i = 0; i < nodelist.Count; i++)
                            {
                                MiPackageContent item = _ARMParameter.MPack.Content[i];
                                item.CList = new List<MiPackageContentList>();

                                XmlNode webIcon = nodelist[i].SelectSingleNode("webIcon");
                                XmlNode webPage = nodelist[i].SelectSingleNode("webPage");
                                // Web page and icon are copied only when both nodes exist;
                                // otherwise the item keeps its earlier values.
                                if (webPage != null && webIcon != null)
                                {
                                    item.WebPage = nodelist[i]["webPage"].InnerText;
                                    item.WebIcon = nodelist[i]["webIcon"].InnerText;
                                }
                                item.LocalWebIcon = _ARMParameter.MMID + "_W.mimi";
                                MiPackageContentList mLs;
                                mLs = new MiPackageContentList();
                                mLs.Type = nodelist[i]["type"].InnerText;
                                mLs.FileName = nodelist[i]["fileName"].InnerText;
                                mLs.Content = Application.platform == RuntimePlatform.IPhonePlayer ? nodelist[i]["ios"].InnerText : nodelist[i]["android"].InnerText;
                                System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder(MMUtils._MPath.LocalDynamicContentPath);
                                mLs.LocalContentPath = pathBuilder.ToString();

                                // For MMID "m1" and i = 2, a video becomes "m1_2.mp4" on iOS and
                                // "m1_2.mimi" elsewhere, audio becomes "m1_2.mp3", anything else
                                // "m1_2.mimi".
                                System.Text.StringBuilder nameBuilder = new System.Text.StringBuilder(_ARMParameter.MMID);
                                nameBuilder.Append("_");
                                nameBuilder.Append(i);
                                if (MMTypeSupervise.IsVideo(mLs.Type))
                                {
                                    nameBuilder.Append(Application.platform == RuntimePlatform.IPhonePlayer ? ".mp4" : ".mimi");
                                }
                                else if (mLs.Type == "Audio")
                                {
                                    nameBuilder.Append(".mp3");
                                }
                                else
                                {
                                    nameBuilder.Append(".mimi");
                                }
                                mLs.LocalContentName = nameBuilder.ToString();

                                // Business entries carry no placement data, so they get an
                                // identity transform.
                                mLs.Position = Vector3.zero;
                                mLs.Scale = Vector3.one;
                                mLs.Rostation = Vector3.zero;

                                item.CList.Add(mLs);
                                // Writing item back keeps the change even if MiPackageContent is a
                                // value type.
                                _ARMParameter.MPack.Content[i] = item;
                            }
                        }
                        else
                        {
                            // Non-business packages put every node into Content[0], replacing its
                            // previous list.
                            MiPackageContent item = _ARMParameter.MPack.Content[0];
                            item.CList = new List<MiPackageContentList>();

                            for (int i = 0; i < nodelist.Count; i++)
                            {
                                MiPackageContentList mLs;
                                mLs = new MiPackageContentList();
                                mLs.Type = nodelist[i]["type"].InnerText;
                                mLs.Content = nodelist[i]["content"].InnerText;
                                System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder();
                                System.Text.StringBuilder nameBuilder = new System.Text.StringBuilder();
                                // A UID of "-1" selects built-in content paths; any other UID
                                // points at uploaded resources named after it.
                                if (_UID == "-1")
                                {
                                    if (mLs.Type == "Model" || mLs.Type == "CarveImage")
                                    {
                                        // Content is "folder#name": "cars#red" as a Model gives
                                        // path LocalModelPath + "model/cars/" and name "red_v" +
                                        // ModelVersion + "mod.mimi". Content without a '#' throws
                                        // on strs[1] and ends in failure 6.
                                        string[] strs = mLs.Content.Split(new char[] { '#' });

                                        pathBuilder.Append(MMUtils._MPath.LocalModelPath);
                                        pathBuilder.Append("model/");
                                        pathBuilder.Append(strs[0]);
                                        pathBuilder.Append("/");

                                        nameBuilder.Append(strs[1]);
                                        nameBuilder.Append("_v");
                                        nameBuilder.Append(Globe.ModelVersion);
                                        nameBuilder.Append(mLs.Type == "Model" ? "mod.mimi" : "car.mimi");
                                    }
                                    else
                                    {
                                        pathBuilder.Append(MMUtils._MPath.LocalDynamicContentPath);

                                        nameBuilder.Append(_ARMParameter.MMID);
                                        nameBuilder.Append("_");
                                        nameBuilder.Append(i);
                                        nameBuilder.Append(MMTypeSupervise.IsVideo(mLs.Type) ? (Application.platform == RuntimePlatform.IPhonePlayer ? ".mp4" : ".mimi") : ".mimi");
                                    }
                                }
                                else
                                {
                                    // Types not listed here leave both path and name empty.
                                    switch (mLs.Type)
                                    {
                                        case "Picture":
                                            pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
                                            pathBuilder.Append("Content/");
                                            nameBuilder.Append(_UID);
                                            nameBuilder.Append(".png");
                                            break;
                                        case "Audio":
                                            pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
                                            pathBuilder.Append("Content/");
                                            nameBuilder.Append(_UID);
                                            nameBuilder.Append(".bytes");
                                            break;
                                        case "Model":
                                        case "CarveImage":
                                            string[] strs = mLs.Content.Split(new char[] { '#' });

                                            pathBuilder.Append(MMUtils._MPath.LocalModelPath);
                                            pathBuilder.Append("model/");
                                            pathBuilder.Append(strs[0]);
                                            pathBuilder.Append("/");

                                            nameBuilder.Append(strs[1]);
                                            nameBuilder.Append("_v");
                                            nameBuilder.Append(Globe.ModelVersion);
                                            // The first three letters give "Mod" or "Car", so
                                            // "cars#red" becomes "red_v" + ModelVersion +
                                            // "Mod.mimi", capitalised unlike the "-1" branch.
                                            nameBuilder.Append(mLs.Type.Substring(0, 3));
                                            nameBuilder.Append(".mimi");
                                            break;
                                        case "Video":
                                        case "IOSVideo":
                                        case "MimiVideo":
                                            pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
                                            pathBuilder.Append("Content/");
                                            nameBuilder.Append(_UID);
                                            nameBuilder.Append(".mp4");
                                            break;
                                    }
                                }

                                mLs.LocalContentPath = pathBuilder.ToString();
                                mLs.LocalContentName = nameBuilder.ToString();

                                // Text like "(1.5,0,-2)" loses its first and last characters and
                                // splits into three parts; a missing node or fewer than three
                                // parts throws and ends in failure 6.
                                string[] tempPo = nodelist[i]["position"].InnerText.Substring(1, nodelist[i]["position"].InnerText.Length - 2).Split(new char[] { ',' });
                                string[] tempSc = nodelist[i]["scale"].InnerText.Substring(1, nodelist[i]["scale"].InnerText.Length - 2).Split(new char[] { ',' });
                                string[] tempRo = nodelist[i]["rostation"].InnerText.Substring(1, nodelist[i]["rostation"].InnerText.Length - 2).Split(new char[] { ',' });

                                // Invariant culture makes '.' the decimal separator whatever the
                                // device locale.
                                mLs.Position = new Vector3(float.Parse(tempPo[0], CultureInfo.InvariantCulture), float.Parse(tempPo[1], CultureInfo.InvariantCulture), float.Parse(tempPo[2], CultureInfo.InvariantCulture));
                                mLs.Scale = new Vector3(float.Parse(tempSc[0], CultureInfo.InvariantCulture), float.Parse(tempSc[1], CultureInfo.InvariantCulture), float.Parse(tempSc[2], CultureInfo.InvariantCulture));
                                mLs.Rostation = new Vector3(float.Parse(tempRo[0], CultureInfo.InvariantCulture), float.Parse(tempRo[1], CultureInfo.InvariantCulture), float.Parse(tempRo[2], CultureInfo.InvariantCulture));

                                item.CList.Add(mLs);
                            }

                            _ARMParameter.MPack.Content[0] = item;
                        }

                        // Business packages take the title from the clicked marker's "describe"
                        // text; an out-of-range index throws and reports failure 6.
                        if (MMTypeSupervise.IsFromBusiness(_ARMParameter.MMType))
                        {
                            _Title = nodelist[_MarkerClickedIndex]["describe"].InnerText;
                        }

                        _initXml = true;

                        // May complete initialization here if the camera is already open and
                        // Initialize has already set _initDone.
                        OnInitFinished();
                    }
                    catch
                    {
                        OnFinished(0, 6);
                    }
                });
            }

            // Set after GetXmlContent returns, so it holds whether the callback ran synchronously
            // or will run later; the call here covers the case where both other stages already
            // finished.
            _initDone = true;
            OnInitFinished();
        }
    }

    void OnInitFinished()
    {
        if (!_initDone || !_initXml || !_initCamera)
        {
            return;
        }

        OnFinished(1, 6);
    }

    void OnFinished(int result, int ErrorID = 6)
    {
        if (Finished != null)
        {
            if (result == 1)
            {
                Dictionary<string, object> arMInitResult = new Dictionary<string, object>();
                // VRCamera is included only for the types that created one in Set_Camera.
                if (_IsLBSMimi || _IsMMCameraMimi)
                {
                    arMInitResult.Add("VRCamera", _VRCameraObj);
                }

                arMInitResult.Add("Title", _Title);
                // The AR script is read from the AR camera opened by MimiCamera, so this needs
                // that camera to exist when success is reported.
                arMInitResult.Add("ARScript", MimiCamera.mimiCamera.ThisCamera.GetComponent<ARScriptWrapper>());
                Finished(1, arMInitResult, ErrorID);
            }
            else
            {
                Finished(0, null, ErrorID);
            }
        }
    }

    void Set_Camera()
    {
        // LBS and MMCamera types get a separate VR camera from the prefab, which becomes the touch
        // camera. The AR camera is opened with 15 and 32 << 10, which is 32768, the same bit as 1
        // << 15.
        if (_IsLBSMimi || _IsMMCameraMimi)
        {
            _VRCameraObj = Instantiate(Resources.Load("Prefabs/VRCamera")) as GameObject;
            _VRCameraObj.transform.parent = _parent;
            _VRCameraObj.transform.position = Vector3.zero;
            _VRCameraObj.transform.localScale = Vector3.one;
            EasyTouch.SetCamera(_VRCameraObj.GetComponent<Camera>(), false);

            MimiCamera.mimiCamera.openARCamera(new Action<int>(On_ARCameraInit_Finished), 15, 32 << 10);
        }
        else
        {
            // Other types pass the parent's layer and 1 << 10, which is 1024.
            MimiCamera.mimiCamera.openARCamera(new Action<int>(On_ARCameraInit_Finished), this._parent.gameObject.layer, 1 << 10);
        }
    }

    void On_ARCameraInit_Finished(int result)
    {
        if (_Stop)
        {
            return;
        }

        // A result of 0 means the camera failed to open; report failure with error 52.
        if (result == 0)
        {
            OnFinished(0, 52);
            return;
        }

        if (_IsLBSMimi || _IsMMCameraMimi)
        {
            // Depth -1 makes Unity render this camera before cameras at the default depth 0.
            // Removing its AudioListener leaves audio listening to any other camera in the scene.
            MimiCamera.mimiCamera.ThisCamera.depth = -1;
            Destroy(MimiCamera.mimiCamera.ThisCamera.GetComponent<AudioListener>());
        }
        else
        {
            MimiCamera.mimiCamera.ThisCamera.depth = -1;
            Destroy(MimiCamera.mimiCamera.ThisCamera.GetComponent<AudioListener>());
            // With no VR camera in this case, touch input is routed to the AR camera itself.
            EasyTouch.SetCamera(MimiCamera.mimiCamera.ThisCamera, false);
        }

        _initCamera = true;
        OnInitFinished();
    }
}
