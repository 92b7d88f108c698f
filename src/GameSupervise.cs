/*
 * Turns a numeric game id into a countdown game on an AR track object. The constructor casts the
 * id to GameType and puts the start and end times, the model name and a content type into a
 * parameter dictionary. It then adds a CountDownGame component to the track object and initialises
 * it with the first content item. Unknown ids add no component. GameUtils has no members.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using BestHTTP;
using System;

public class GameSupervise
{
    private GameType _Type;

    private GameObject _Parent;
    private MiPackageContent _MiPackContent;
    private ARTrackObjData _ARTrackData;
    private string _MMType;

    /// <summary>
    /// The keys added here are the ones CountDownGame.Init reads.
    /// </summary>
    private Dictionary<string, object> _Parameter = new Dictionary<string, object>();

    /// <summary>
    /// miPackContent.CList needs at least one entry for every countdown type.
    /// </summary>
    public GameSupervise(int id, ARTrackObjData arTrackData, MiPackageContent miPackContent, string mmType)
    {
        Debug.Log("GameSupervise:" + id);
        _ARTrackData = arTrackData;
        _Parent = _ARTrackData.TrackObj;
        _MiPackContent = miPackContent;
        _MMType = mmType;
        _Type = (GameType)id;

        _Parameter.Add("MMType", _MMType);

        // The four media cases differ only in the content type they pass.
        switch (_Type)
        {
            case GameType.CountDown_CarveImage:
                _Parameter.Add("ModelName", miPackContent.CList[0].FileName);
                _Parameter.Add("StartTime", miPackContent.StartTime);
                _Parameter.Add("EndTime", miPackContent.EndTime);
                _Parameter.Add("ContentType", MimiContentType.CarveImage);

                CountDownGame _CarveCDG = _Parent.AddComponent<CountDownGame>();
                _CarveCDG.Init(_Parameter, _ARTrackData, miPackContent.CList[0]);

                break;
            case GameType.CountDown_Video:
                _Parameter.Add("ModelName", miPackContent.CList[0].FileName);
                _Parameter.Add("StartTime", miPackContent.StartTime);
                _Parameter.Add("EndTime", miPackContent.EndTime);
                _Parameter.Add("ContentType", MimiContentType.ABVideo);

                CountDownGame _VideoCDG = _Parent.AddComponent<CountDownGame>();
                _VideoCDG.Init(_Parameter, _ARTrackData, miPackContent.CList[0]);

                break;
            case GameType.CountDown_Audio:
                _Parameter.Add("ModelName", miPackContent.CList[0].FileName);
                _Parameter.Add("StartTime", miPackContent.StartTime);
                _Parameter.Add("EndTime", miPackContent.EndTime);
                _Parameter.Add("ContentType", MimiContentType.ABAudio);

                CountDownGame _AudioCDG = _Parent.AddComponent<CountDownGame>();
                _AudioCDG.Init(_Parameter, _ARTrackData, miPackContent.CList[0]);
                break;
            case GameType.CountDown_Picture:
                _Parameter.Add("ModelName", miPackContent.CList[0].FileName);
                _Parameter.Add("StartTime", miPackContent.StartTime);
                _Parameter.Add("EndTime", miPackContent.EndTime);
                _Parameter.Add("ContentType", MimiContentType.ABPicture);

                CountDownGame _PictureCDG = _Parent.AddComponent<CountDownGame>();
                _PictureCDG.Init(_Parameter, _ARTrackData, miPackContent.CList[0]);
                break;
            case GameType.CountDown_Model:
                // The file name must hold two names joined by '#': "clock#gift" gives ModelName
                // "clock" and ContentName "gift".
                string[] _MInfo = miPackContent.CList[0].FileName.Split('#');

                _Parameter.Add("ModelName", _MInfo[0]);
                _Parameter.Add("ContentName", _MInfo[1]);
                _Parameter.Add("StartTime", miPackContent.StartTime);
                _Parameter.Add("EndTime", miPackContent.EndTime);
                _Parameter.Add("ContentType", MimiContentType.Model);

                CountDownGame _ModelCDG = _Parent.AddComponent<CountDownGame>();
                _ModelCDG.Init(_Parameter, _ARTrackData, miPackContent.CList[0]);
                break;
            default:

                break;
        }

    }
}

public class GameUtils
{
    
}
