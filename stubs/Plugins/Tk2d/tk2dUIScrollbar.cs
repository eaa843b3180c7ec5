// Stand-in for 2D Toolkit's scrollbar: holds its value (0 to 1) and places its thumb along the bar;
// the host moves it through Value or ScrollDirection, and clicks its bar through barUIItem.
using UnityEngine;

public class tk2dUIScrollbar : MonoBehaviour
{
	public tk2dUIItem barUIItem;
	public Transform thumbTransform;
	public float scrollBarLength = 1f;
	// Share of the bar that one step of ScrollDirection moves.
	public float buttonUpDownScrollDistance = 0.1f;

	protected float percent = 0f;

	public virtual float Value
	{
		get { return percent; }
		set
		{
			percent = Mathf.Clamp01(value);
			SetScrollThumbPosition();
		}
	}

	// As the menus call it: 1 steps left (down), -1 steps right (up).
	public void ScrollDirection(int dir)
	{
		Value = percent - dir * buttonUpDownScrollDistance;
	}

	protected void SetScrollThumbPosition()
	{
		if (thumbTransform != null)
		{
			Vector3 pos = thumbTransform.localPosition;
			thumbTransform.localPosition = new Vector3(percent * scrollBarLength, pos.y, pos.z);
		}
	}
}
