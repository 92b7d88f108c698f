/*
 * Decides whether an AR item may be shown and reports the outcome through Finished: 1 to go ahead,
 * 0 when the item is gone or the check failed, and -1 when navigation did not end in "MimiNavi".
 * Construction reads handlers and ids from the parameter's OParm and starts work at once.
 * Location-based types first run LBS path planning and continue from its callback, while other
 * types go straight to Validate. Validate runs the validate handler, then either finishes at once
 * or, for a UID of "-1", asks the server for the item by id. Stop suppresses every later outcome,
 * and OnFinished raises Finished and destroys the component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MiniJSON;
using BestHTTP;

public class ARInit_Sup : MonoBehaviour {

    private ARMParameter _ARMParameter;
    public Action<int> Finished;

    MimiType _MimiType;
    string _MimiID;
    string _UID;
    Action _MimiDeleteHandle;
    Action<Dictionary<string, object>> _MimiUpdateHandle;
    Action _ReturnHandle;
    Action _ValidateHandle;
    bool _IsActivityMimi;

    /// <summary>
    /// Activity types read only ValidateHandle and MMID from the parameters; other types also need
    /// MimiType, UID and the delete, update and return handlers in OParm. Initialize runs last so
    /// that every field is set before any callback can fire.
    /// </summary>
    public ARInit_Sup(ARMParameter arMParm, Action<int> finished)
    {
        _ARMParameter = arMParm;
        _IsActivityMimi = MMTypeSupervise.IsActivity(_ARMParameter.MMType);
        if (!_IsActivityMimi)
        {
            _MimiType = (MimiType)_ARMParameter.OParm["MimiType"];
            _UID = _ARMParameter.OParm["UID"].ToString();
            _MimiDeleteHandle = _ARMParameter.OParm["MimiDeleteHandle"] as Action;
            _MimiUpdateHandle = _ARMParameter.OParm["MimiUpdateHandle"] as Action<Dictionary<string, object>>;
            _ReturnHandle = _ARMParameter.OParm["ReturnHandle"] as Action;
        }
        _ValidateHandle = _ARMParameter.OParm["ValidateHandle"] as Action;
        _MimiID = _ARMParameter.MMID;
        Finished = finished;
        Initialize();
    }
    /// <summary>
    /// Set by Stop. Validate and On_Validate_Finished check it and return without calling
    /// OnFinished, so Finished is not raised and the component is not destroyed.
    /// </summary>
    bool _Stop = false;
    public void Stop()
    {
        _Stop = true;
    }
    void OnFinished(int result)
    {
        if (Finished != null)
        {
            Finished(result);
        }
        Destroy(this);
    }
    void Initialize()
    {
        //开始路线规划
        if (MMTypeSupervise.IsLBS(_ARMParameter.MMType))
        {
            // The handler is subscribed before planning starts so the result cannot be missed. The
            // first content entry's latitude and longitude strings must parse as doubles.
            LBSPlugin.GetFinshedResult += On_PathNavigation_Finished;
            AddressData addressData = this._ARMParameter.MPack.Content[0].Address;
            LBSPlugin.StartPathPlanning(double.Parse(addressData.Latitude), double.Parse(addressData.Longitude));
        }
        else
        {
            Validate();
        }
    }

    void Validate()
    {
        //执行回调函数
        if (_ValidateHandle != null)
        {
            // The validate handler runs even after Stop, because the stop check comes after it.
            _ValidateHandle();
        }

        if (_Stop)
        {
            return;
        }

        if (_IsActivityMimi)
        {
            OnFinished(1);
            return;
        }
        switch (_MimiType)
        {
            case MimiType.Details:
                {
                    OnFinished(1);
                }
                break;
            default:
                {
                    // Only a UID of "-1" triggers the server lookup; any other UID finishes with 1
                    // at once.
                    if (_UID == "-1")
                    {
                        Uri url = new Uri(MMUtils._MPath.ServerRoot + "queryDynamicById");
                        HTTPRequest req = new HTTPRequest(url, HTTPMethods.Post, On_Validate_Finished);
                        req.AddField("dynamicId", this._MimiID);
                        req.Send();
                    }
                    else
                    {
                        OnFinished(1);
                    }
                }
                break;
        }
       
    }
    void On_Validate_Finished(HTTPRequest req, HTTPResponse rep)
    {
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && rep.IsSuccess)
        {
            isSuccess = true;
        }
         
        if (_Stop)
        {
            return;
        }
        
        if (isSuccess)
        {
            // An empty or literal "null" body means the server has no such item, so the delete and
            // return handlers run and the result is 0.
            if (string.IsNullOrEmpty(rep.DataAsText) || rep.DataAsText == "null")
            {
                ShowSupervise._Instance.ShowTip(3);
                if (_MimiDeleteHandle != null)
                {
                    _MimiDeleteHandle();
                }

                if (_ReturnHandle != null)
                {
                    _ReturnHandle();
                }
                OnFinished(0);
            }
            else
            {
                // A non-empty object passes the fresh data to the update handler and finishes with
                // 1. An empty object is treated like a missing item.
                Dictionary<string, object> reviewInfo = Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;
                if (reviewInfo.Count > 0)
                {
                    if (_MimiUpdateHandle != null)
                    {
                        _MimiUpdateHandle(reviewInfo);
                    }
                    OnFinished(1);
                }
                else
                {
                    ShowSupervise._Instance.ShowTip(3);
                    if (_MimiDeleteHandle != null)
                    {
                        _MimiDeleteHandle();
                    }

                    if (_ReturnHandle != null)
                    {
                        _ReturnHandle();
                    }
                    OnFinished(0);
                }
            }
        }
        else
        {
            // A network or HTTP failure shows tip 4 instead of 3 and skips the delete handler, so
            // the item is kept.
            ShowSupervise._Instance.ShowTip(4);
            if (_ReturnHandle != null)
            {
                _ReturnHandle();
            }
            OnFinished(0);
        }
    }

    void On_PathNavigation_Finished(string result)
    {
        // Unsubscribes first so that a later plugin result cannot re-enter this instance.
        LBSPlugin.GetFinshedResult -= On_PathNavigation_Finished;
        if (result == "MimiNavi")
        {
            Validate();
        }
        else
        {
            OnFinished(-1);
        }
    }
}
