/*
 * Sets up its advertisement component once, when the page first starts.
 */
using UnityEngine;

/*
 * 星程马里奥页面
 * 
 * */

public class MarburyPage : MonoBehaviour
{
    public Advertisement _Advertisement;

	void Start () 
    {
        _Advertisement.Init();
	}

    
}
