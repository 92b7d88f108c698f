// Replacement for NGUI: the widgets (UIRect, UIWidget, UILabel, UITexture, UISprite), UIPanel and UIFont; they keep their values and draw nothing.
using System.Text.RegularExpressions;
using UnityEngine;

[StandIn]
public abstract class UIRect : MonoBehaviour
{
	/// The rectangle of the parent object. NGUI takes the nearest one above; the scenes that would hold it are not
	/// written, so the parent object is taken as the panel it stands for and gets one when it has none.
	public UIRect parent
	{
		get
		{
			Transform up = transform.parent;
			if (up == null) return null;
			UIRect[] rects = up.GetComponents<UIRect> ();
			return rects.Length > 0 ? rects[0] : up.gameObject.AddComponent<UIPanel> ();
		}
	}
}

[StandIn]
public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public int width = 100;
	public int height = 100;
	public int depth;
	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;

	public void SetDimensions (int w, int h)
	{
		width = w;
		height = h;
	}

	/// Fit the object's box collider to the widget's rectangle.
	public void ResizeCollider ()
	{
		BoxCollider box = GetComponent<BoxCollider> ();
		box.center = (localMin + localMax) * 0.5f;
		box.size = new Vector3 (width, height, 0f);
	}

	/// Bottom-left corner of the rectangle in the widget's own space (the pivot is the origin).
	internal Vector3 localMin
	{
		get
		{
			int p = (int)pivot;
			float px = (p % 3) * 0.5f;
			float py = 1f - (p / 3) * 0.5f;
			return new Vector3 (-px * width, -py * height, 0f);
		}
	}

	internal Vector3 localMax
	{
		get { return localMin + new Vector3 (width, height, 0f); }
	}

	/// The corners in world space: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] worldCorners
	{
		get
		{
			Vector3 a = localMin;
			Vector3 b = localMax;
			return new Vector3[] {
				transform.TransformPoint (new Vector3 (a.x, a.y, 0f)),
				transform.TransformPoint (new Vector3 (a.x, b.y, 0f)),
				transform.TransformPoint (new Vector3 (b.x, b.y, 0f)),
				transform.TransformPoint (new Vector3 (b.x, a.y, 0f)),
			};
		}
	}
}

[StandIn]
public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public string text = "";
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public UIFont bitmapFont;

	static readonly Regex UrlTag = new Regex (@"\[url=([^\]]*)\](.*?)\[/url\]");
	static readonly Regex Symbol = new Regex (@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[biusc]|/?sub|/?sup)\]");

	/// The app's addition to NGUI: the link under the touch, as its url followed by its shown text
	/// ("[url=12][8c1edd]@nick[-][/url]" gives "12@nick"). Nothing is laid out here, so the first link of the text.
	public string GetMimiUrlAtPosition (Vector3 worldPos)
	{
		if (string.IsNullOrEmpty (text)) return null;
		Match link = UrlTag.Match (text);
		if (!link.Success) return null;
		return link.Groups[1].Value + Symbol.Replace (link.Groups[2].Value, "");
	}
}

[StandIn]
public class UITexture : UIWidget
{
	public Texture mainTexture;
	public float fillAmount = 1f;
}

[StandIn]
public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;
}

/// A panel clips its widgets to a rectangle; here it keeps that rectangle for the constraint arithmetic.
[StandIn]
public class UIPanel : UIRect
{
	public float alpha = 1f;
	public Vector2 clipOffset;

	Vector2 mClipCenter;
	Vector2 mClipSize;
	bool mClipSet;

	public void SetRect (float x, float y, float width, float height)
	{
		mClipCenter = new Vector2 (Mathf.Floor (x + 0.5f), Mathf.Floor (y + 0.5f));
		mClipSize = new Vector2 (Mathf.Max (2f, Mathf.Floor (width + 0.5f)), Mathf.Max (2f, Mathf.Floor (height + 0.5f)));
		mClipSet = true;
	}

	/// The middle of the clip rectangle, in the panel's space.
	internal Vector2 clipCenter
	{
		get { return new Vector2 (mClipCenter.x + clipOffset.x, mClipCenter.y + clipOffset.y); }
	}

	/// How far content spanning [min, max] must move to lie within the clip rectangle (the screen until SetRect).
	public Vector3 CalculateConstrainOffset (Vector2 min, Vector2 max)
	{
		Vector2 size = mClipSet ? mClipSize : new Vector2 (Screen.width, Screen.height);
		Vector2 c = clipCenter;
		Vector2 minArea = new Vector2 (c.x - size.x * 0.5f, c.y - size.y * 0.5f);
		Vector2 maxArea = new Vector2 (c.x + size.x * 0.5f, c.y + size.y * 0.5f);
		Vector2 offset = ConstrainRect (min, max, minArea, maxArea);
		return new Vector3 (offset.x, offset.y, 0f);
	}

	/// Offset that brings the rectangle [minRect, maxRect] inside [minArea, maxArea] (NGUIMath.ConstrainRect).
	static Vector2 ConstrainRect (Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x;
		float contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x;
		float areaY = maxArea.y - minArea.y;
		if (contentX > areaX) {
			float diff = contentX - areaX;
			minArea.x -= diff;
			maxArea.x += diff;
		}
		if (contentY > areaY) {
			float diff = contentY - areaY;
			minArea.y -= diff;
			maxArea.y += diff;
		}
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}
}

[StandIn]
public class UIFont : MonoBehaviour
{
	public Font dynamicFont;
}
