/*
 * Exposes lazily cached device facts as static members: the persistent data folder, a two-way
 * screen class picked from the aspect ratio, the last recorded screen orientation, and an
 * identifier that is generated once and kept in PlayerPrefs. The static constructor seeds an empty
 * path and EResolution.None, which the getters treat as not yet computed.
 */
using UnityEngine;
using System;
using System.Text;

namespace JalbeVio {
public static class Device {
	static Device()
	{
		s_DocumentPath = "";
		s_Resolution = EResolution.None;
		LastScreenOrientation = ScreenOrientation.Portrait;
	}
	
	
	public static ScreenOrientation LastScreenOrientation { get; set; }
	
	public static string GetPersistentDataPath()
	{
		// Computed on the first call only; the editor gets a fixed path rather than
		// Application.persistentDataPath.
		if(s_DocumentPath == null || s_DocumentPath == "")
		{
			if(Application.isEditor)
			{
				s_DocumentPath = "/EmuPersistentData";
			}
			else
			{
				s_DocumentPath = Application.persistentDataPath;
			}
		}
		
		return s_DocumentPath;
	}
	
	public static EResolution GetResolution()	// Used for IPhone / IPad adaptation
	{
		if(s_Resolution == EResolution.None)
		{
			// Both ratios are tested so either orientation counts: 960x640 gives 1.5 and is
			// IPhone, while 1024x768 gives about 1.33 and falls to IPad. The result is cached, so
			// later screen changes are ignored.
			if(Mathf.Approximately((float)Screen.width/Screen.height, 3f/2f)
				|| Mathf.Approximately((float)Screen.height/Screen.width, 3f/2f))
			{
				s_Resolution = EResolution.IPhone;
			}
			else
			{
				s_Resolution = EResolution.IPad;
			}
		}
		
		return s_Resolution;
	}
	
	public static DeviceOrientation LastDeviceOrientation
	{
		get
		{
			var _ori = DeviceOrientation.Portrait;
			// Only PortraitUpsideDown is carried over; every other screen orientation reports
			// Portrait.
			if(LastScreenOrientation == ScreenOrientation.PortraitUpsideDown)
			{
				_ori = DeviceOrientation.PortraitUpsideDown;
			}
			return _ori;
		}
	}
	
	
	public static string GenerateUniqueIdentifier()
	{
		if(PlayerPrefs.HasKey("UID"))
		{ 
			return PlayerPrefs.GetString ("UID");
		}
		
		// The timestamp's 8 bytes give 16 hex characters and the random bytes give 32 more, 48 in
		// all. The result is stored under "UID", so later calls return it unchanged.
		StringBuilder _Builder = new StringBuilder();
		Byte[] _Binary = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
		for (Int32 i = 0; i < _Binary.Length; i++) _Builder.Append(_Binary[i].ToString("x2"));
		for (Int32 i = 0; i < 16; i++)
		{
			Byte _RandomByte = (Byte)UnityEngine.Random.Range(0, 255);
			_Builder.Append(_RandomByte.ToString("x2"));
		}
		
		string _UID = _Builder.ToString();
		PlayerPrefs.SetString("UID", _UID);
		return _UID;
	}
	
	
		
	private static string s_DocumentPath;
	private static EResolution s_Resolution;
}
}
