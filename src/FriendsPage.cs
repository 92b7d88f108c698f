using UnityEngine;
using static MMUtils;

public class FriendsPage : MonoBehaviour
{
    public ToggleSupervise _ToggleS;
	void Start ()
    {
        // Toggle setup runs once when the page starts.
        _ToggleS.Init();
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
