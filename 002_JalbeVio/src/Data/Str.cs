namespace JalbeVio.Data
{
	/// <summary>
	/// One value to and from a string, in StringSerializer's format. An empty string reads as the
	/// given default, as for a key that was never stored.
	/// </summary>
	public static class Str
	{
		public static string ToString(object value)
		{
			return value.SerializeS();
		}

		public static T FromString<T>(string buffer, T defaultValue) where T : new()
		{
			if (string.IsNullOrEmpty(buffer))
				return defaultValue;
			int idx = 0;
			T res;
			buffer.UnSerializeS(ref idx, out res);
			return res;
		}
	}
}
