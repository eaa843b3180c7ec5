// Stand-in for 2D Toolkit's UI item: raises its click event when the host or a test calls SimulateClick.
public class tk2dUIItem : UnityEngine.MonoBehaviour
{
	public event System.Action<tk2dUIItem> OnClickUIItem;

	public void SimulateClick()
	{
		if (OnClickUIItem != null)
			OnClickUIItem(this);
	}
}
