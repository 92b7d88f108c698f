/*
 * Start fills a local dictionary of fixed string fields keyed by name: content type, title,
 * several IDs, content and marker locations, and flags for collection, report, follow, address and
 * nickname. The dictionary lives only within Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using LitJson;
using thelab.mvc;

public class NativeAR : MonoBehaviour {

    // Use this for initialization
    void Start () {

        Dictionary<string, string> jsonList = new Dictionary<string, string>();

        jsonList.Add("Type","mimi");
        jsonList.Add("Title", "");
        jsonList.Add("ID", "228");

       
        jsonList.Add("UID", "-1");
        jsonList.Add("OID", "228");
        
        jsonList.Add("Content", "https://content.example/sample-content");
       
        jsonList.Add("ClickIndex", "0");
       
     
        jsonList.Add("IsCollection", "0");
        jsonList.Add("IsReport", "0");
        jsonList.Add("MarkerUrl", "https://content.example/sample-marker");
        jsonList.Add("Address", "0");
        jsonList.Add("NickName", "tester");
        jsonList.Add("IsFollow", "0");
        jsonList.Add("UserID", "7");
        jsonList.Add("MeID", "7");
    }
}
