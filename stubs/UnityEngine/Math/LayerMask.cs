// Part of the stand-in for the Unity engine's value types: a 32-bit layer mask and the table
// of layer names (Unity's built-in layers; the others are named through SetLayerName).

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_LayerNames = CreateLayerNames();

		int m_Mask;

		public int value { get { return m_Mask; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

		// -1 when no layer has that name.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < s_LayerNames.Length; i++)
				if (s_LayerNames[i] == layerName) return i;
			return -1;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= s_LayerNames.Length) return "";
			return s_LayerNames[layer];
		}

		internal static void SetLayerName(int layer, string layerName)
		{
			s_LayerNames[layer] = layerName ?? "";
		}

		static string[] CreateLayerNames()
		{
			string[] names = new string[32];
			for (int i = 0; i < names.Length; i++) names[i] = "";
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			return names;
		}
	}
}
