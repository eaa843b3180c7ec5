// Stand-in for the Unity engine: Debug to the console, Input as state that the host sets, Resources from the
// game's Resources folder (art as blank placeholders), PlayerPrefs and Application's data in a folder on disk.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always true here, whereas Unity gives true only in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Console.WriteLine(message); }
		/// <summary>
		/// The context object is dropped here; in Unity it lets the editor highlight that object
		/// when the message is selected.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
		/// <summary>
		/// The DrawLine and DrawRay overloads draw nothing here, whereas Unity draws the lines in
		/// the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
		/// <summary>
		/// Does nothing here, whereas Unity pauses the editor.
		/// </summary>
		public static void Break() { }
	}

	#region Input
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Keys, buttons, axes, mouse and touches are the state that the host (or a test) sets between frames.
	public static class Input
	{
		static readonly HashSet<string> s_Held = new HashSet<string>();
		static HashSet<string> s_Now = new HashSet<string>();
		static HashSet<string> s_Before = new HashSet<string>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static readonly List<Touch> s_Touches = new List<Touch>();

		public static Vector3 mousePosition { get; set; }
		public static bool anyKey { get { return s_Now.Count > 0; } }
		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }

		#region Host side
		public static void SetKey(KeyCode key, bool held) { Set("key:" + key, held); }
		public static void SetButton(string buttonName, bool held) { Set("button:" + buttonName, held); }
		public static void SetMouseButton(int button, bool held) { Set("mouse:" + button, held); }
		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
		public static void SetTouches(params Touch[] touches) { s_Touches.Clear(); s_Touches.AddRange(touches); }
		static void Set(string id, bool held) { if (held) s_Held.Add(id); else s_Held.Remove(id); }

		internal static void BeginFrame() { s_Now = new HashSet<string>(s_Held); }
		internal static void EndFrame() { s_Before = s_Now; }
		internal static void Reset()
		{
			s_Held.Clear(); s_Now.Clear(); s_Before.Clear(); s_Axes.Clear(); s_Touches.Clear();
			mousePosition = Vector3.zero;
		}
		#endregion

		static bool Held(string id) { return s_Now.Contains(id); }
		static bool Down(string id) { return s_Now.Contains(id) && !s_Before.Contains(id); }
		static bool Up(string id) { return !s_Now.Contains(id) && s_Before.Contains(id); }

		public static bool GetKey(KeyCode key) { return Held("key:" + key); }
		public static bool GetKeyDown(KeyCode key) { return Down("key:" + key); }
		public static bool GetKeyUp(KeyCode key) { return Up("key:" + key); }
		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
		public static bool GetButton(string buttonName) { return Held("button:" + buttonName); }
		public static bool GetButtonDown(string buttonName) { return Down("button:" + buttonName); }
		public static bool GetButtonUp(string buttonName) { return Up("button:" + buttonName); }
		public static bool GetMouseButton(int button) { return Held("mouse:" + button); }
		public static bool GetMouseButtonDown(int button) { return Down("mouse:" + button); }
		public static bool GetMouseButtonUp(int button) { return Up("mouse:" + button); }

		public static float GetAxis(string axisName)
		{
			float value;
			// An axis the host never set reads as 0 here, whereas Unity throws an
			// ArgumentException for an axis that is not defined in its input settings.
			return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
		}
		/// <summary>
		/// Returns exactly what GetAxis returns, because this stub never smooths; in Unity only
		/// GetAxisRaw skips the smoothing from the input settings.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

		static KeyCode KeyFromName(string name)
		{
			KeyCode key;
			// Names are matched to the enum members with spaces removed, so "left shift" gives
			// LeftShift but Unity's "up" gives None, and an unknown name reads as not held instead
			// of throwing as in Unity.
			return Enum.TryParse(name.Replace(" ", ""), true, out key) ? key : KeyCode.None;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		RightApple = 309, RightCommand = 309, LeftApple = 310, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
		JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
		JoystickButton18, JoystickButton19
	}
	#endregion

	#region Resources
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();
		// The placeholder last asked for by its type at each path.
		static readonly Dictionary<string, Object> s_Typed = new Dictionary<string, Object>();
		static string s_Root;

		// The game's Resources folder: UNITY_RESOURCES, else the nearest 001_Foosball/Resources above this program
		// or the current folder.
		public static string RootPath
		{
			get
			{
				if (s_Root != null) return s_Root;
				s_Root = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
				foreach (string start in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
					for (DirectoryInfo d = new DirectoryInfo(start); s_Root == null && d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "001_Foosball", "Resources"))) s_Root = Path.Combine(d.FullName, "001_Foosball", "Resources");
				return s_Root ?? "Resources";
			}
			set { s_Root = value; }
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = FindFile(path);
			// Any file is read as a TextAsset whatever its extension, whereas Unity only imports
			// text-like extensions such as .txt, .bytes or .json as TextAssets.
			if (file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				TextAsset asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = Path.GetFileNameWithoutExtension(file);
				return asset;
			}
			// A folder that ships holds data files: what is not there is missing, as in the engine.
			string folder = Path.GetDirectoryName(path.Replace('\\', '/'));
			if (systemTypeInstance == typeof(TextAsset) || (folder != "" && Directory.Exists(Path.Combine(RootPath, folder)))) return null;
			// Art (prefabs, materials, textures, clips) is not shipped: a blank placeholder of the asked type.
			string key = systemTypeInstance.FullName + ":" + path;
			Object placeholder;
			// Asked for no type, the asset at the path is the one there, whatever its type.
			if (systemTypeInstance == typeof(Object) && s_Typed.TryGetValue(path, out placeholder) && placeholder) return placeholder;
			if (!s_Placeholders.TryGetValue(key, out placeholder) || !placeholder)
			{
				string name = Path.GetFileName(path);
				if (systemTypeInstance.IsAssignableFrom(typeof(GameObject))) placeholder = new GameObject(name, false);
				else if (typeof(Component).IsAssignableFrom(systemTypeInstance)) placeholder = new GameObject(name, false).AddComponent(systemTypeInstance);
				else placeholder = (Object)Activator.CreateInstance(systemTypeInstance, true);
				placeholder.name = name;
				s_Placeholders[key] = placeholder;
				if (systemTypeInstance != typeof(Object)) s_Typed[path] = placeholder;
			}
			return placeholder;
		}

		static string FindFile(string path)
		{
			string full = Path.Combine(RootPath, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string stem = Path.GetFileName(full);
			foreach (string candidate in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(candidate) == stem) return candidate;
			return null;
		}

		/// <summary>
		/// Unloads nothing here and returns an operation that is already done, whereas Unity frees
		/// unreferenced assets in the background.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}
	#endregion

	#region Application and PlayerPrefs
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		static string s_PersistentDataPath;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return platform == RuntimePlatform.WindowsWebPlayer || platform == RuntimePlatform.OSXWebPlayer; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		/// <summary>
		/// Fixed at NotReachable here, whereas Unity reports the device's real network state.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
		public static string dataPath { get { return Path.GetDirectoryName(Resources.RootPath); } }

		// A folder on disk: UNITY_PERSISTENT_DATA, else a folder under the user's local data.
		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
					s_PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA")
						?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity-player");
				Directory.CreateDirectory(s_PersistentDataPath);
				return s_PersistentDataPath;
			}
			set { s_PersistentDataPath = value; }
		}

		/// <summary>
		/// Only logs here, whereas Unity closes the running player.
		/// </summary>
		public static void Quit() { Debug.Log("Application.Quit"); }
		/// <summary>
		/// Only logs the URL here, whereas Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = File.Exists(FilePath)
						? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				return s_Values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void DeleteKey(string key) { Values.Remove(key); }
		/// <summary>
		/// Values reach disk only through this call, and the Quit here writes nothing, whereas
		/// Unity also saves PlayerPrefs when the application quits.
		/// </summary>
		public static void Save() { File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values)); }
	}
	#endregion
}
