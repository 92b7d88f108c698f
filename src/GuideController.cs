/*
 * Drives the swipeable guide. Start lays its pages side by side, one view width apart. Every tenth
 * frame, Update whitens the index dot whose position equals the centred page's name parsed as a
 * number. OnGotoMimi marks the app as first-opened and goes to login.
 */
using UnityEngine;
using static MMUtils;


public class GuideController : MonoBehaviour
{
    public Transform _GuiteItemTran;
    public Transform _GuiteIndexPointTran;
    UICenterOnChild _UICOC;
    UITexture[] _PointTex;
    AppController _Apc = new AppController();
    int forcount;
    int i;
    void Start()
    {
        int i=0;
        foreach(Transform t in _GuiteItemTran)
        {
            // Page i sits at i times the view width, e.g. the third page at x = 2 × width.
            t.localPosition = new Vector3(i * MMUtils._MApp._ViewSize.x, 0);
            i++;
        }
        _UICOC = _GuiteItemTran.GetComponent<UICenterOnChild>();
        _PointTex = _GuiteIndexPointTran.GetComponentsInChildren<UITexture>();
        forcount = _PointTex.Length;
    }
	
	// Update is called once per frame
	void Update ()
    {
        if(Time.frameCount%10!=0)
            return;
        
        for(i=0;i<forcount;i++)
        {
			// Page names must be integers matching dot order; unmatched dots get the fixed dark
			// colour.
			_PointTex[i].color=(int.Parse(_UICOC.centeredObject.name)==i)?Color.white:new Color(51/255f, 13/255f, 80/255f);
        }
	}

    public void OnGotoMimi()
    {
        MMUtils._MApp._IsFirstOpen = true;
		_Apc.ToLogin ();
    }
}
