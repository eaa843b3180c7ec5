/*
 * Immediate-mode GUILayout helpers for use inside OnGUI. Each draws a bare or Box-labelled control
 * and returns the edited value. The controls keep no state of their own, so callers must store the
 * result and pass it back on the next call. Sliders pair a slider with step buttons. Fields parse
 * a text box and fall back to the incoming value on bad input, clamping where bounds are given.
 * The VectorField overloads build on FloatField one component at a time, and every method works
 * through the shared static scratch fields.
 */
using UnityEngine;

namespace JalbeVio
{
public static class GUILayoutTools {
	
	/// <summary>
	/// The minus step is applied before the slider is drawn, so the slider shows it at once; the
	/// plus step is applied after, so it only shows on the next call. Steps of 0.1 can leave the
	/// range, hence the final clamp: 0.95 with max 1 plus one click gives 1.05, which is returned
	/// as 1.
	/// </summary>
	public static float DrawSlider(float value, float min, float max, float height) {
		s_Float = value;
		
		if(GUILayout.Button("-", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Float-= .1f;
		}
		
		s_Float = GUILayout.HorizontalSlider(s_Float, min, max, GUILayout.Height(height));
		
		if(GUILayout.Button("+", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Float+= .1f;
		}
		
		return Mathf.Clamp(s_Float, min, max);
	}
	
	
	/// <summary>
	/// Same as the unlabelled float slider, with a Box label drawn first.
	/// </summary>
	public static float DrawSlider(string text, float value, float min, float max, float height) {
		s_Float = value;
		
		GUILayout.Box(text);
		if(GUILayout.Button("-", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Float-= .1f;
		}
		
		s_Float = GUILayout.HorizontalSlider(s_Float, min, max, GUILayout.Height(height));
		
		if(GUILayout.Button("+", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Float+= .1f;
		}
		
		return Mathf.Clamp(s_Float, min, max);
	}
	
	/// <summary>
	/// The slider returns a float that the cast truncates toward zero, so dragging to 3.7 yields 3.
	/// The buttons step by one, and the clamp keeps those steps within min and max.
	/// </summary>
	public static int DrawSlider(int value, int min, int max, float height) {
		s_Int = value;
		
		if(GUILayout.Button("-", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Int--;
		}
		
		s_Int = (int)GUILayout.HorizontalSlider(s_Int, min, max, GUILayout.Height(height));
		
		if(GUILayout.Button("+", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Int++;
		}
		
		return Mathf.Clamp(s_Int, min, max);
	}
	
	
	/// <summary>
	/// Labelled int slider; after the Box it behaves like the unlabelled one.
	/// </summary>
	public static int DrawSlider(string text, int value, int min, int max, float height) {
		s_Int = value;
		
		GUILayout.Box(text);
		if(GUILayout.Button("-", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Int--;
		}
		
		s_Int = (int)GUILayout.HorizontalSlider(s_Int, min, max, GUILayout.Height(height));
		
		if(GUILayout.Button("+", GUILayout.Width(20), GUILayout.Height(height))) {
			s_Int++;
		}
		
		return Mathf.Clamp(s_Int, min, max);
	}
	/// <summary>
	/// The text box is refilled from value.ToString() on every call, so text that float.TryParse
	/// rejects, such as an empty box, returns the old value and the typed text is replaced on the
	/// next call.
	/// </summary>
	public static float FloatField(float value) {
		s_String = GUILayout.TextField(value.ToString());
		if(!float.TryParse(s_String, out s_Float)) {
			s_Float = value;
		}
		
		return s_Float;
	}
	
	/// <summary>
	/// The options are passed to the text box only.
	/// </summary>
	public static float FloatField(float value, params GUILayoutOption[] options) {
		s_String = GUILayout.TextField(value.ToString(), options);
		if(!float.TryParse(s_String, out s_Float)) {
			s_Float = value;
		}
		
		return s_Float;
	}
	
	public static float FloatField(string text, float value) {
		GUILayout.Box(text);
		s_String = GUILayout.TextField(value.ToString());
		if(!float.TryParse(s_String, out s_Float)) {
			s_Float = value;
		}
		
		return s_Float;
	}
	
	
	/// <summary>
	/// The label and the text box both get the same height.
	/// </summary>
	public static float FloatField(string text, float value, float height) {
		GUILayout.Box(text, GUILayout.Height(height));
		s_String = GUILayout.TextField(value.ToString(), GUILayout.Height(height));
		if(!float.TryParse(s_String, out s_Float)) {
			s_Float = value;
		}
		
		return s_Float;
	}
	
	
	/// <summary>
	/// Clamping happens after parsing, so typing 50 with max 10 returns 10, and the box shows 10
	/// once the caller passes it back.
	/// </summary>
	public static float FloatField(float value, float min, float max, params GUILayoutOption[] options) {
		s_String = GUILayout.TextField(value.ToString(), options);
		if(!float.TryParse(s_String, out s_Float)) {
			s_Float = value;
		}
		
		return Mathf.Clamp(s_Float, min, max);
	}
	
	
	public static float FloatField(string text, float value, float min, float max) {
		GUILayout.Box(text);
		s_String = GUILayout.TextField(value.ToString());
		if(!float.TryParse(s_String, out s_Float)) {
			s_Float = value;
		}
		
		return Mathf.Clamp(s_Float, min, max);
	}
	
	public static float FloatField(string text, float value, float min, float max, float height) {
		GUILayout.Box(text, GUILayout.Height(height));
		s_String = GUILayout.TextField(value.ToString(), GUILayout.Height(height));
		if(!float.TryParse(s_String, out s_Float)) {
			s_Float = value;
		}
		
		return Mathf.Clamp(s_Float, min, max);
	}
	
	
	
	/// <summary>
	/// Integer version of FloatField: text that int.TryParse rejects, including decimals such as
	/// 2.5, keeps the previous value.
	/// </summary>
	public static int IntField(int value) {
		s_String = GUILayout.TextField(value.ToString());
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return s_Int;
	}
	
	public static int IntField(int value, params GUILayoutOption[] options) {
		s_String = GUILayout.TextField(value.ToString(), options);
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return s_Int;
	}
	
	public static int IntField(string text, int value) {
		GUILayout.Box(text);
		s_String = GUILayout.TextField(value.ToString());
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return s_Int;
	}
	
	
	public static int IntField(string text, int value, float height) {
		GUILayout.Box(text, GUILayout.Height(height));
		s_String = GUILayout.TextField(value.ToString(), GUILayout.Height(height));
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return s_Int;
	}
	
	
	/// <summary>
	/// Bounds are applied after parsing; an unparseable entry clamps the previous value instead.
	/// </summary>
	public static int IntField(int value, int min, int max) {
		s_String = GUILayout.TextField(value.ToString());
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return Mathf.Clamp(s_Int, min, max);
	}
	
	
	public static int IntField(int value, int min, int max, params GUILayoutOption[] options) {
		s_String = GUILayout.TextField(value.ToString(), options);
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return Mathf.Clamp(s_Int, min, max);
	}
	
	
	public static int IntField(string text, int value, int min, int max) {
		GUILayout.Box(text);
		s_String = GUILayout.TextField(value.ToString());
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return Mathf.Clamp(s_Int, min, max);
	}
	
	public static int IntField(string text, int value, int min, int max, float height) {
		GUILayout.Box(text, GUILayout.Height(height));
		s_String = GUILayout.TextField(value.ToString(), GUILayout.Height(height));
		if(!int.TryParse(s_String, out s_Int)) {
			s_Int = value;
		}
		
		return Mathf.Clamp(s_Int, min, max);
	}
	
	
	
	/// <summary>
	/// Each component gets its own FloatField box, drawn in x then y order. The struct is returned
	/// by value, so later calls do not change a result the caller already holds.
	/// </summary>
	public static Vector2 VectorField(Vector2 value) {
		s_Vector2.x = FloatField(value.x);
		s_Vector2.y = FloatField(value.y);
		return s_Vector2;
	}
	
	public static Vector2 VectorField(string text, Vector2 value) {
		GUILayout.Box(text);
		s_Vector2.x = FloatField(value.x);
		s_Vector2.y = FloatField(value.y);
		return s_Vector2;
	}
	
	/// <summary>
	/// Each component is clamped against the matching component of min and max, for example x
	/// against min.x..max.x.
	/// </summary>
	public static Vector2 VectorField(Vector2 value, Vector2 min, Vector2 max) {
		s_Vector2.x = Mathf.Clamp(FloatField(value.x), min.x, max.x);
		s_Vector2.y = Mathf.Clamp(FloatField(value.y), min.y, max.y);
		return s_Vector2;
	}
	
	public static Vector2 VectorField(string text, Vector2 value, Vector2 min, Vector2 max) {
		GUILayout.Box(text);
		s_Vector2.x = Mathf.Clamp(FloatField(value.x), min.x, max.x);
		s_Vector2.y = Mathf.Clamp(FloatField(value.y), min.y, max.y);
		return s_Vector2;
	}
	
	
	/// <summary>
	/// Three FloatField boxes, drawn in x, y, z order.
	/// </summary>
	public static Vector3 VectorField(Vector3 value) {
		s_Vector3.x = FloatField(value.x);
		s_Vector3.y = FloatField(value.y);
		s_Vector3.z = FloatField(value.z);
		return s_Vector3;
	}
	
	public static Vector3 VectorField(string text, Vector3 value) {
		GUILayout.Box(text);
		s_Vector3.x = FloatField(value.x);
		s_Vector3.y = FloatField(value.y);
		s_Vector3.z = FloatField(value.z);
		return s_Vector3;
	}
	
	public static Vector3 VectorField(Vector3 value, Vector3 min, Vector3 max) {
		s_Vector3.x = Mathf.Clamp(FloatField(value.x), min.x, max.x);
		s_Vector3.y = Mathf.Clamp(FloatField(value.y), min.y, max.y);
		s_Vector3.z = Mathf.Clamp(FloatField(value.z), min.z, max.z);
		return s_Vector3;
	}
	
	public static Vector3 VectorField(string text, Vector3 value, Vector3 min, Vector3 max) {
		GUILayout.Box(text);
		s_Vector3.x = Mathf.Clamp(FloatField(value.x), min.x, max.x);
		s_Vector3.y = Mathf.Clamp(FloatField(value.y), min.y, max.y);
		s_Vector3.z = Mathf.Clamp(FloatField(value.z), min.z, max.z);
		return s_Vector3;
	}
	
	
	/// <summary>
	/// Four boxes in x, y, z, w order; in the clamped overloads, w is bounded by min.w and max.w.
	/// </summary>
	public static Vector4 VectorField(Vector4 value) {
		s_Vector4.x = FloatField(value.x);
		s_Vector4.y = FloatField(value.y);
		s_Vector4.z = FloatField(value.z);
		s_Vector4.w = FloatField(value.w);
		return s_Vector4;
	}
	
	public static Vector4 VectorField(string text, Vector4 value) {
		GUILayout.Box(text);
		s_Vector4.x = FloatField(value.x);
		s_Vector4.y = FloatField(value.y);
		s_Vector4.z = FloatField(value.z);
		s_Vector4.w = FloatField(value.w);
		return s_Vector4;
	}
	
	public static Vector4 VectorField(Vector4 value, Vector4 min, Vector4 max) {
		s_Vector4.x = Mathf.Clamp(FloatField(value.x), min.x, max.x);
		s_Vector4.y = Mathf.Clamp(FloatField(value.y), min.y, max.y);
		s_Vector4.z = Mathf.Clamp(FloatField(value.z), min.z, max.z);
		s_Vector4.w = Mathf.Clamp(FloatField(value.w), min.w, max.w);
		return s_Vector4;
	}
	
	public static Vector4 VectorField(string text, Vector4 value, Vector4 min, Vector4 max) {
		GUILayout.Box(text);
		s_Vector4.x = Mathf.Clamp(FloatField(value.x), min.x, max.x);
		s_Vector4.y = Mathf.Clamp(FloatField(value.y), min.y, max.y);
		s_Vector4.z = Mathf.Clamp(FloatField(value.z), min.z, max.z);
		s_Vector4.w = Mathf.Clamp(FloatField(value.w), min.w, max.w);
		return s_Vector4;
	}
	
	
	
	
	
	
	/// <summary>
	/// Scratch values shared by every method; each call overwrites them before reading them, so
	/// nothing carries over between calls.
	/// </summary>
	private static string s_String;
	private static float s_Float;
	private static int s_Int;
	private static Vector2 s_Vector2;
	private static Vector3 s_Vector3;
	private static Vector4 s_Vector4;
}
}
