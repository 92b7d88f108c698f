/*
 * Sizes a crop frame by swiping. _Point[0] is the top-left corner, and ResetView mirrors it
 * through the origin to place the other three corners, the four edge lines and the background
 * scale. Swipes move _Point[0] within width and height limits set in Start. When a swipe ends, the
 * on-screen rectangle between the corner markers is stored in _ViewBoxRect, along with the box
 * Width and Height.
 */
using UnityEngine;

public class CuttingBox : MonoBehaviour {

	public Transform[] _Point;

	public UITexture[] _Line;

    public Transform _Bg;

	private float MaxWidth;

	private float MinWidth;

	private float MaxHeight;

	private float MinHeight;

	public UILabel _Lab_Tip;

	public Vector2 initSize = new Vector2(600,800);

	public float Width = 800;

	public float Height = 800;

	public Rect _ViewBoxRect = new Rect();

	public float _Speed = 1;

	void OnEnable(){

		EasyTouch.On_Swipe += On_Swipe;

		EasyTouch.On_SwipeEnd += On_SwipeEnd;

		// The box starts at initSize. With 600 by 800, _Point[0] sits at (-300, 400).
		_Point[0].localPosition = new Vector3(-initSize.x/2,initSize.y/2);

		ResetView ();

        Rect topLeftRect = Globe.NGUIObjectToRect(_Point[0].gameObject);
        Rect bottomRightRect = Globe.NGUIObjectToRect(_Point[2].gameObject);

        // The inner rectangle runs from the right edge of the top-left marker to the left edge of
        // the bottom-right marker, spanning the vertical gap between them.
        _ViewBoxRect = new Rect(topLeftRect.xMax, bottomRightRect.yMax, bottomRightRect.xMin - topLeftRect.xMax, topLeftRect.yMin - bottomRightRect.yMax);
	}

	void OnDisable(){


		UnsubscribeEvent ();
	}

	void OnDestroy(){

		UnsubscribeEvent ();
	}

	void UnsubscribeEvent(){

		EasyTouch.On_Swipe -= On_Swipe;
		
		EasyTouch.On_SwipeEnd -= On_SwipeEnd;
	}

	void Start(){
		// Limits for the half-size held in _Point[0]. Its x is kept between -MaxWidth and
		// -MinWidth and its y between MinHeight and MaxHeight.
		MaxWidth = MMUtils._MApp._ViewSize.x*0.45f;
		
		MinWidth = 300;
		
		MaxHeight = MMUtils._MApp._ViewSize.y*0.4f;
		
		MinHeight = 300;
	}

	void ResetView(){

		// The other corners are mirror images of _Point[0], so the box stays centered on the
		// origin.
		_Point [1].localPosition = new Vector2 (-_Point[0].localPosition.x, _Point[0].localPosition.y);

		_Point [2].localPosition = new Vector2 (-_Point[0].localPosition.x, -_Point[0].localPosition.y);

		_Point [3].localPosition = new Vector2 (_Point[0].localPosition.x, -_Point[0].localPosition.y);

		//Top
		_Line [0].width = (int)Mathf.Abs (_Point [0].localPosition.x * 2);

		_Line [0].transform.localPosition = new Vector2 (0, _Point[0].localPosition.y);

		//Right
		_Line [1].width = (int)Mathf.Abs (_Point [1].localPosition.y*2);

		_Line [1].transform.localPosition =  new Vector2 (-_Point[0].localPosition.x, 0);

		//Bottom
		_Line [2].width = _Line[0].width;
		
		_Line [2].transform.localPosition = new Vector2 (0, -_Point[0].localPosition.y);
		
		//Left
		_Line [3].width = _Line[1].width;
		
		_Line [3].transform.localPosition = new Vector2 (_Point[0].localPosition.x, 0);

        // Scales the background relative to an 800-unit box. With a 600 by 800 box, x = 1 + (600 -
        // 800) / 800 = 0.75 and y = 1.
        _Bg.localScale = new Vector3(1 + (_Point[1].localPosition.x - _Point[0].localPosition.x - 800) / 800,
            1 +(_Point[1].localPosition.y - _Point[2].localPosition.y - 800) / 800,
            1);
	}

	void On_Swipe(Gesture gesture){

		Vector2 gesturePoint = Camera.main.WorldToScreenPoint(gesture.GetTouchToWordlPoint(5, false));

		// The swipe direction is flipped by screen half, so dragging outward on either side grows
		// the box. On the right half a rightward swipe gives a positive xOffset.
		Vector2 gestureScale = new Vector2 (gesturePoint.x > Screen.width * 0.5f ? 1 : -1, gesturePoint.y > Screen.height * 0.5f ? 1 : -1);

		float xOffset = gesture.swipeVector.x * gestureScale.x * _Speed;

		float yOffset = gesture.swipeVector.y * gestureScale.y * _Speed;

		// A positive xOffset moves _Point[0] left and widens the box. The limit is checked before
		// the move, so one step can go slightly past it.
		if ((xOffset > 0 && _Point [0].localPosition.x < -MaxWidth) || (xOffset < 0 && _Point [0].localPosition.x > -MinWidth)) {

		} else {
			_Point [0].localPosition += new Vector3 (-xOffset, 0);
		}

		if ((yOffset > 0 && _Point [0].localPosition.y > MaxHeight) || (yOffset < 0 && _Point [0].localPosition.y < MinHeight)) {
			
		} else {
			_Point [0].localPosition += new Vector3 (0, yOffset);
		}

		ResetView ();

	}

	void On_SwipeEnd(Gesture gesture){

        Rect topLeftRect = Globe.NGUIObjectToRect(_Point[0].gameObject);
        Rect bottomRightRect = Globe.NGUIObjectToRect(_Point[2].gameObject);

        _ViewBoxRect = new Rect(topLeftRect.xMax, bottomRightRect.yMax, bottomRightRect.xMin - topLeftRect.xMax, topLeftRect.yMin - bottomRightRect.yMax);

		// Width and Height are full sizes, twice the half-size. For _Point[0] at (-300, 400),
		// Width is 600 and Height is 800.
		Width = Mathf.Abs(_Point[0].localPosition.x - _Point[2].localPosition.x);

		Height = Mathf.Abs(_Point [0].localPosition.y - _Point[2].localPosition.y);

	}


	public void SetTip(string text){

		_Lab_Tip.text = text;
	}
}
