/*
 * Builds, stores and checks a per-machine token made of the MAC address, a shuffled mix of time,
 * user name and random digits, and the user name, all Base64-encoded. The token is kept in
 * PlayerPrefs under "local_settings", encrypted with the AES class using a key derived in
 * GetPassKey. GetLocalToken loads the token, creates it if missing, then checks that the MAC
 * address and user name inside it match the current machine. Awake must run first, because it sets
 * the singleton and the AES object that loading and saving use.
 */
using UnityEngine;
using System;
using System.Text;
using System.Net.NetworkInformation;
using Zennetro;

namespace Zennetro
{
public class ZennetroTools : MonoBehaviour
{
	#region Constants
	private const string c_PassKey = "PASSKEY_16CHARS!";
	#endregion

	#region Member Fields
	private string m_Token = string.Empty;

	public string m_Version;
	private AES m_Aes;
	#endregion

	private static ZennetroTools m_Instance
		= null;
	
	#region Private MonoBehaviour overridables
	void Awake()
	{
		if(!m_Instance)
		{
			m_Instance = this;
		}

		// Built in every instance, but the static methods only use the singleton's copy.
		m_Aes = new AES(GetPassKey());
	}

	#endregion

	#region Private Methods
	/// <summary>
	/// XORs the 16 UTF-8 bytes of c_PassKey with 16 bytes of a second literal to make the 16-byte
	/// AES key; both literals must be at least 16 ASCII characters, or indexing fails.
	/// </summary>
	private byte[] GetPassKey()
	{
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(c_PassKey);
		byte[] tmp = System.Text.Encoding.UTF8.GetBytes("0123&/$%89ABCDEF");
		for(int i=0; i<16; ++i)
		{
			bytes[i] = (byte)((bytes[i] & 0xFF) ^ (tmp[i] & 0xFF));
		}
		return bytes;
	}

	#endregion


	#region Private Methods
	
	
	/// <summary>
	/// Layout before Base64: MAC + "%&amp;" + shuffled(milliseconds since 1970 + user name +
	/// 7-digit random) + "*=" + user name. IsValidToken parses it by these separators.
	/// </summary>
	private void CreateLocalToken()
	{
		// Seconds since 1970
		System.DateTime unixTimeBase = new System.DateTime(1970, 1, 1, 0,0,0, System.DateTimeKind.Utc);
		long secs = System.Convert.ToInt64((DateTime.Now.ToUniversalTime() - unixTimeBase).TotalSeconds);

		m_Token = GetMacAddress();
		m_Token += "%&" + ShuffleString((secs * 1000).ToString() + System.Environment.UserName + UnityEngine.Random.Range(1000000, 9999999));
		m_Token += "*=" + System.Environment.UserName;
		
		m_Token = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(m_Token));
	}
	
	/// <summary>
	/// On a missing key, m_Token stays empty, so GetLocalToken goes on to create a new token.
	/// </summary>
	private void LoadLocalToken()
	{
		try
		{
			if (PlayerPrefs.HasKey("local_settings"))
	    	{
				string local_settings = PlayerPrefs.GetString("local_settings");
				m_Token = m_Aes.InvCipher(local_settings);
			}
			else
			{
				Debug.LogWarning("ZennetroTools: there ain't any settings saved.");
			}
		}
		catch (PlayerPrefsException e)
		{
			Debug.LogError("ZennetroTools.LoadLocalToken(): Error " + e.Message);
		}
	}
	
	
	/// <summary>
	/// Takes the MAC as the text before the first "%&amp;" and the user name as everything after
	/// the first "*=". A token without "%&amp;" makes Substring throw, and a null or non-Base64
	/// token makes decoding throw.
	/// </summary>
	private bool IsValidToken()
	{
		string decodedToken = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(m_Token));
		string macAddr = decodedToken.Substring(0, decodedToken.IndexOf("%&"));
	    int ind = decodedToken.IndexOf("*=") + 2;
		string userName = decodedToken.Substring(ind, decodedToken.Length - ind);
		
		Debug.Log("macAddr == GetMacAddress()? " + (macAddr == GetMacAddress()) + ", userName == System.Environment.UserName? " + (userName == System.Environment.UserName));
		
		if(macAddr == GetMacAddress() && userName == System.Environment.UserName)
			return true;
			
		return false;
	}

	#endregion

	#region Publi Methods
	/// <summary>
	/// Returns the first interface whose physical address is not empty, so the result depends on
	/// the order of the interfaces; it returns null when no interface has one.
	/// </summary>
	public static string GetMacAddress()
	{
		string macAddress = string.Empty;
		NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();
		foreach( NetworkInterface i in nic)
		{
			PhysicalAddress addr = i.GetPhysicalAddress();
			if(!string.IsNullOrEmpty(addr.ToString()))
			{
				macAddress = addr.ToString();
				return macAddress;
			}
		}
		
		Debug.LogError("ZennetroTools.GetMacAddress(): Couldn't retrieve MAC Address on this system.");
		
		return null;
	}

	/// <summary>
	/// Fisher-Yates style shuffle using an XOR swap; because the integer Random.Range excludes its
	/// maximum, k is always below n and an element is never XOR-swapped with itself, which would
	/// zero it.
	/// </summary>
	public static string ShuffleString(string str)
	{
	    char[] array = str.ToCharArray();
	    int n = array.Length;
	    while (n > 1) {
	        n--;
	        int k = UnityEngine.Random.Range(0, n);
	        array[k] ^= array[n];
	        array[n] ^= array[k];
	       	array[k] ^= array[n];
	    }
		return new string(array);
	}
	#endregion

	#region Static methods
	/// <summary>
	/// Order: use the token in memory, else load it from PlayerPrefs, else create a new one, then
	/// validate it. A token that does not match clears the field to null, and the next call builds
	/// a fresh token.
	/// </summary>
	public static string GetLocalToken()
	{
		// check if exists and load from disk
		if(string.IsNullOrEmpty(m_Instance.m_Token))
		{
			m_Instance.LoadLocalToken();
			if(string.IsNullOrEmpty(m_Instance.m_Token))
			{
				Debug.Log("CREATE NEW ONE");
				m_Instance.CreateLocalToken();
			}
		}
		
		if(!m_Instance.IsValidToken())
		{
			m_Instance.m_Token = null;
			Debug.Log("INVALID!");
		}

		return m_Instance.m_Token;
	}
	
	/// <summary>
	/// Nothing is written while the token is empty or null, so an invalidated token leaves the
	/// previously stored value in place.
	/// </summary>
	public void SaveLocalToken()
	{
		if(!string.IsNullOrEmpty(m_Token))
		{
			string local_encrypt_token = m_Aes.Cipher(m_Token);
			try
			{
				PlayerPrefs.SetString ("local_settings", local_encrypt_token);
				PlayerPrefs.Save();
			}
			catch (PlayerPrefsException e)
			{
				Debug.LogError("ZennetroTools.SaveLocalToken(): Error " + e.Message);
			}
		}
	}
	
	public static string GetCurrentVersion()
	{
		return m_Instance.m_Version;
	}
	#endregion
}
}
