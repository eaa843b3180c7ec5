// Stand-in for the Unity engine: the immediate-mode GUI, GUI elements and gizmos. There is no renderer and no
// pointer: drawing calls draw nothing, buttons are not clicked and controls hand back the value they are given.
namespace UnityEngine
{
	#region Styles and content
	public class GUIContent
	{
		/// <summary>
		/// Text only: Unity's GUIContent also carries an image and a tooltip, which this one lacks.
		/// </summary>
		public GUIContent(string text) { this.text = text; }

		public string text { get; set; }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		// The stand-in's font: every character 7 pixels wide, a line 16 pixels high.
		const float c_CharWidth = 7f, c_LineHeight = 16f;

		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }

		/// <summary>
		/// Measures with the fixed font above, not with the style's font, padding or margins as
		/// Unity does: "ab", a newline and "xyz" give 3 × 7 = 21 wide and 2 × 16 = 32 high.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = (content.text ?? "").Split('\n');
			int widest = 0;
			foreach (string line in lines) widest = Mathf.Max(widest, line.Length);
			return new Vector2(widest * c_CharWidth, lines.Length * c_LineHeight);
		}
	}

	public sealed class GUILayoutOption
	{
		internal enum EType { Width, Height, ExpandWidth }

		internal readonly EType m_Type;
		internal readonly object m_Value;

		internal GUILayoutOption(EType type, object value) { m_Type = type; m_Value = value; }
	}
	#endregion

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public static class GUILayout
	{
		#region Options
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.EType.Width, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.EType.Height, height); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.EType.ExpandWidth, expand); }
		#endregion

		#region Groups
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		#endregion

		#region Controls
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, params GUILayoutOption[] options) { return selected; }
		#endregion
	}

	#region GUI elements
	public class GUIElement : Behaviour { }

	public class GUITexture : GUIElement
	{
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset { get; set; }
	}

	/// <summary>
	/// Unity's GUIText has text, font and anchor members; this one has none.
	/// </summary>
	public class GUIText : GUIElement { }
	#endregion

	// Scene-view drawing aids: nothing is drawn; the colour is kept.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
