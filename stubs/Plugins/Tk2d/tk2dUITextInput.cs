// Stand-in for 2D Toolkit's text input: holds its text and whether it has the focus; the host types
// into it by setting Text.
public class tk2dUITextInput : UnityEngine.MonoBehaviour
{
	string m_Text = "";

	public bool IsFocus { get; private set; }

	public string Text { get { return m_Text; } set { m_Text = value; } }

	public void ForceSelect() { IsFocus = true; }

	public void ForceUnSelect() { IsFocus = false; }
}
