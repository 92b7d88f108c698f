// Replacement for NGUI: the controls (UIButton, UIToggle, UIInput, UIEventTrigger); they keep their values and call their delegates.
using System.Collections.Generic;
using UnityEngine;

/// A button. A tap (the player) sets current and runs onClick; disabled (enabled false) it takes no taps.
[StandIn]
public class UIButton : MonoBehaviour
{
	static public UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate> ();
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public Color defaultColor = Color.white;
	public Color hover = Color.white;
	public Color pressed = Color.white;
	public Color disabledColor = Color.white;
}

/// A check box; toggles of the same non-zero group are exclusive.
[StandIn]
public class UIToggle : MonoBehaviour
{
	static public UIToggle current;
	static List<UIToggle> list = new List<UIToggle> ();

	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate> ();

	bool mIsActive;

	public bool value
	{
		get { return mIsActive; }
		// Unlike NGUI's UIToggle, which has optionCanBeNone, a grouped toggle here can never be
		// unchecked through value.
		set {
			// In a group the checked toggle stays checked until another one is
			if (group == 0 || value) Set (value);
		}
	}

	void OnEnable ()
	{
		list.Add (this);
	}

	void OnDisable ()
	{
		list.Remove (this);
	}

	/// The click message a tap sends: flip the toggle.
	void OnClick ()
	{
		if (enabled) value = !value;
	}

	public void Set (bool state)
	{
		if (mIsActive == state) return;
		if (group != 0 && state) {
			foreach (UIToggle other in list.ToArray ()) {
				if (other != this && other.group == group) other.Set (false);
			}
		}
		mIsActive = state;
		// A change made by an onChange callback does not call onChange again
		if (current != null) return;
		current = this;
		try {
			EventDelegate.Execute (onChange);
		} finally {
			current = null;
		}
	}
}

/// A text field; setting value runs onChange, Submit runs onSubmit.
[StandIn]
public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate> ();
	public List<EventDelegate> onSubmit = new List<EventDelegate> ();
	public bool isSelected;

	string mValue = "";

	public string value
	{
		get { return mValue; }
		set {
			if (value == null) value = "";
			if (mValue == value) return;
			mValue = value;
			EventDelegate.Execute (onChange);
		}
	}

	/// What the keyboard's return key does.
	public void Submit ()
	{
		EventDelegate.Execute (onSubmit);
	}
}

/// Runs its lists on the press, release and double-click messages a touch sends.
[StandIn]
public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate> ();
	public List<EventDelegate> onRelease = new List<EventDelegate> ();
	public List<EventDelegate> onDoubleClick = new List<EventDelegate> ();

	void OnPress (bool pressed)
	{
		EventDelegate.Execute (pressed ? onPress : onRelease);
	}

	void OnDoubleClick ()
	{
		EventDelegate.Execute (onDoubleClick);
	}
}
