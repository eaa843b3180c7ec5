// Stand-in for 2D Toolkit's text mesh: holds its text, color, scale, anchor and length limit; Commit
// has no mesh to build, so the values set are what it shows.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public TextAnchor anchor = TextAnchor.LowerLeft;
	public int maxChars = 16;

	public void Commit()
	{
	}
}
