/*
 * Show page that fills the shared entry view with the user's own entry and tracks whether that was
 * done.
 */
using UnityEngine;

/*
 * 我的秀场
 * 
 * */

public class MyShowPage : MonoBehaviour
{
    public BeautifulWomanPage _BFWP;
    public Transform _ScrollSpring;

    public bool Inited { get; private set;}

    void Start()
    {
        if (_ScrollSpring)
        {
            _ScrollSpring.GetComponent<SpringPanel>().enabled = false;
        }
    }

    public void Init()
    {
        // Uses whatever entry MissAsiaSupervise holds at call time, so it must already be set.
        _BFWP.Init(MissAsiaSupervise.GetInstance()._MyMissAsiaInfo);
        Inited = true;
    }

    public void Reset()
    {
        Inited = false;
    }
}
