#if UNITY_IOS
#else
	#if UNITY_ANDROID
	#else
	#endif
#endif

namespace JalbeVio.Data
{
    public interface IStringSerializer
	{	
		string SerializeS();
		void UnSerializeS(string buffer, ref int idx);
	}
}
