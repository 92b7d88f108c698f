/*
 * Creates AR tracking targets by instantiating tracking prefabs from Resources under a given
 * parent. One method builds image-marker targets and the other builds location-based targets. Each
 * new object gets the requested name and an identity local pose, and its tracking component is
 * configured. An optional callback is subscribed to the component's tracking event.
 */
using UnityEngine;
using System;

public class MarkerController  {

    #region instance
    static MarkerController instance;

    /// <summary>
    /// Lazily creates the shared instance on the first call, and every later call returns that same
    /// object.
    /// </summary>
    public static MarkerController GetInstance()
    {
        if (instance == null)
            instance = new MarkerController();
        return instance;
    }
    #endregion

    public GameObject LoadMarkerToAR(SourceType SourceType, ARScriptWrapper ARScriptWrapper, Transform ParerntTran, string Name, string MarkerPath,Action<bool,string> OnTrackAct)
    {
        // The prefab must contain a TrackableScript; GetComponent on the next lines assumes it
        // does.
        GameObject result= GameObject.Instantiate(Resources.Load("Prefabs/AR/TrackObject")) as GameObject;
        result.name = Name;
        // Position, rotation and scale are reset after parenting, so the target sits exactly on
        // the parent's origin at unit scale.
        result.transform.parent = ParerntTran;
        result.transform.localPosition = Vector3.zero;
        result.transform.localRotation =Quaternion.Euler(Vector3.zero);
        result.transform.localScale = Vector3.one;
        TrackableScript script = result.GetComponent<TrackableScript>();
        script.arScript = ARScriptWrapper;
        script.type = TrackableScript.MarkerType.IMAGE_MARKER;
        script.sourceType = SourceType;
        script.markerFileOrURL = MarkerPath;
        // The component is enabled only after the AR wrapper, marker type, source type and marker
        // path are assigned, so it starts from a complete setup.
        script.enabled = true;

        // A null callback is allowed and simply subscribes nothing.
        if (OnTrackAct != null)
            script._OnTrack+=OnTrackAct;

        return result;
    }

    public GameObject LoadLBSMarkerToAR(Transform ParerntTran, string Name,GameObject vrTraget,Action<bool, string> OnTrackAct)
    {
        GameObject result = GameObject.Instantiate(Resources.Load("Prefabs/AR/LBSTrackObject")) as GameObject;
        result.name = Name;
        result.transform.parent = ParerntTran;
        result.transform.localPosition = Vector3.zero;
        result.transform.localRotation = Quaternion.Euler(Vector3.zero);
        result.transform.localScale = Vector3.one;
        LBSTrackableScript script = result.GetComponent<LBSTrackableScript>();
        
        // Only the VR target is assigned here; the LBS prefab supplies the rest of its tracking
        // setup.
        script._VRTarget = vrTraget;
       
        if (OnTrackAct != null)
            script._OnTrack += OnTrackAct;

        return result;
    }
}
