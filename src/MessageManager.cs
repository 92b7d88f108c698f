/*
 * Hides every child of this object except the last when any button under Parent is clicked, and
 * shows the return button; returning or disabling restores them.
 */
using UnityEngine;

public class MessageManager : MonoBehaviour {
	
	public Transform Parent;
	public UIButton BtnReturn;
	string CurrentName;

	void Awake()
	{
		foreach(Transform item in Parent)
		{
			EventDelegate.Add(item.GetComponent<UIButton>().onClick, ItemClick);
		}

		EventDelegate.Add(BtnReturn.onClick, OnReturn);
		BtnReturn.gameObject.SetActive(false);
	}

	void ItemClick ()
	{
		for (int i = 0; i < transform.childCount-1; i++) {
			transform.GetChild(i).gameObject.SetActive(false);
		}
		// The button name must contain an underscore, or indexing the split throws.
		CurrentName = UIButton.current.name.Split('_') [1];
		BtnReturn.gameObject.SetActive(true);
	}

	void OnReturn ()
	{
		BtnReturn.gameObject.SetActive(false);
		for (int i = 0; i < transform.childCount-1; i++) 
		{
			transform.GetChild(i).gameObject.SetActive(true);
		}
	}

	void OnDisable()
	{
		OnReturn();
	}
}
