namespace JalbeVio.Data {
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Text;

	using UnityEngine;

	public static class IO
	{
		/// <summary>
		/// Always throws, so the return statements after calls to it never execute.
		/// </summary>
		static void DisplayWarning()
		{
			throw new IOException("System.IO is forbidden in webplayer application");
		}
		
		/// <summary>
		/// Tests if file or PlayerPrefs exists depending on app. environment
		/// </summary>
		/// <returns>true if file or PlayerPrefs exists</returns>
		/// <param name="path">Path.</param>
		public static bool FileExists(string path)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				// On web players the "file" is a PlayerPrefs key equal to the full path.
				return PlayerPrefs.HasKey(path);
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				return File.Exists(path);
			}
		}
		
		/// <summary>
		/// Creates the directories in path if they don't exist
		/// </summary>
		/// <param name="path">Path.</param>
		public static void CreateDirectory(string path)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				DisplayWarning();
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				// path is read as a file path, so its file name is removed first. For example,
				// "a/b/c.txt" creates "a/b/". A path that ends in a separator is created whole.
				string fileName = Path.GetFileName(path);
				string dirname = path.Substring(0, path.Length - fileName.Length);
				var info = new DirectoryInfo(dirname);
				if(!info.Exists)
					info.Create();
				return;
			}
		}
		
		public static void LoadAllFiles(string path, string searchPattern, out string[] content)
		{
			string[] filespaths;
			LoadAllFiles(path, searchPattern, out content, out filespaths);
		}
		
		public static void LoadAllFiles(string path, string searchPattern, out string[] content, out string[] filespaths)
		{
			content = null;
			filespaths = null;
			
			if(Application.isWebPlayer)
			{
				DisplayWarning();
				return;
			}
			
			// A missing directory is created and the method returns with content and filespaths
			// both null. An empty directory leaves content null and filespaths empty.
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
				return;
			}
			
			filespaths = Directory.GetFiles(path, searchPattern);
			if(filespaths.Length < 1)
				return;

			content = new string[filespaths.Length];
			
			for(int i = 0; i < filespaths.Length; i++)
			{
				LoadFile(filespaths[i], out content[i]);
			}
		}

		public static void GetFilePathes(string path, string searchPattern, out string[] filespaths)
		{
			filespaths = null;
			
			if(Application.isWebPlayer)
			{
				DisplayWarning();
				return;
			}
			
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
				return;
			}
			
			filespaths = Directory.GetFiles(path, searchPattern);
		}

		public static void LoadAllFiles(string path, string searchPattern, out List<byte[]> contents)
		{
			contents = null;
			
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				DisplayWarning();
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				// Unlike the other overloads, a missing directory is not created here. An empty
				// match leaves contents null.
				string[] files = Directory.GetFiles(path, searchPattern);
				
				if(files.Length < 1)
					return;
				
				contents = new List<byte[]>();
				
				for(int i = 0; i < files.Length; i++)
				{
					byte[] fileContent = null;
					LoadFile(files[i], out fileContent);
					contents.Add(fileContent);
				}
				return;
			}
		}
		
		/// <summary>
		/// Loads the file at path.
		/// </summary>
		/// <param name="path">The path to the file to load.</param>
		/// <param name="content">Gets the content of the file at path as a Texture2D.</param>
		public static void LoadFile(string path, out Texture2D content)
		{
			// The 4x4 texture is only a placeholder. LoadImage replaces its size with the size of
			// the decoded image.
			content = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			byte[] rawTextureData;
			// reads the content of file at path as raw binary and store it in rawTextureData
			LoadFile(path, out rawTextureData);
			// loads rawTextureData as an image and overrides content size
			content.LoadImage(rawTextureData);
		}
		
		/// <summary>
		/// Loads the file at path.
		/// </summary>
		/// <param name="path">The path to the file to load.</param>
		/// <param name="content">Gets the content of the file at path as a string.</param>
		public static void LoadFile(string path, out string content)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				if(!PlayerPrefs.HasKey(path))
				{
					throw new FileNotFoundException(path + " not found");
				}
				content = PlayerPrefs.GetString(path);
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				// reads file content as binary
				byte[] contentBytes;
				LoadFile(path, out contentBytes);
				// decodes content as UTF-8
				content = Encoding.UTF8.GetString(contentBytes);
				return;
			}
		}
		
		/// <summary>
		/// Loads the file at path.
		/// </summary>
		/// <param name="path">The path to the file to load.</param>
		/// <param name="content">Gets the content of the file at path as an array of byte.</param>
		public static void LoadFile(string path, out byte[] content)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				// [WebPlayer] Handles the content as a string
				string contentString;
				// reads content of file at path as a string
				LoadFile(path, out contentString);
				// encodes content into an array of byte using ASCII encoding
				content = Encoding.ASCII.GetBytes(contentString);
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				// [WindowsPlayer || WindowsEditor] Handles the content as an array of byte
				FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
				try
				{
					// The cast limits files to int.MaxValue bytes.
					int length = (int)fs.Length;
					content = new byte[length];
					int count;
					int offset = 0;
					do
					{
						// Read may return fewer bytes than asked for, so the loop continues until
						// Read returns 0. Once offset reaches length, the request is for 0 bytes
						// and ends the loop.
						count = fs.Read(content, offset, length - offset);
						offset += count;
					}
					while (count > 0);
					fs.Close();
				}
				finally
				{
					if (fs != null)
					{
						((IDisposable)fs).Dispose();
					}
				}
				return;
			}
		}
		
		/// <summary>
		/// Writes the content of a file using PlayerPrefs or System.IO depending on platform.
		/// </summary>
		/// <param name="path">The path of the file to create.</param>
		/// <param name="fileName">The name of the file to create.</param>
		/// <param name="texture">A texture to write into file as PNG.</param>
		public static void SaveFile(string path, string fileName, Texture2D texture)
		{
			SaveFile(path, fileName, texture.EncodeToPNG());
		}
		
		/// <summary>
		/// Writes the content of a file using PlayerPrefs or System.IO depending on platform.
		/// </summary>
		/// <param name="path">The path of the file to create.</param>
		/// <param name="fileName">The name of the file to create.</param>
		/// <param name="content">An array of byte to write into the file.</param>
		public static void SaveFile(string path, string fileName, byte[] content)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				// [WebPlayer] Saves as PlayerPrefs from an encoded string for ASCII type
				SaveFile(path, fileName, System.Text.Encoding.ASCII.GetString(content));
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				// [WindowsPlayer || WindowsEditor] Saves the array of byte to the file at path
				SaveFile(path, fileName, content, SeekOrigin.Begin);
				return;
			}
		}
		
		/// <summary>
		/// Writes the content of a file using PlayerPrefs or System.IO depending on platform.
		/// </summary>
		/// <param name="path">The path of the file to create.</param>
		/// <param name="fileName">The name of the file to create.</param>
		/// <param name="content">A string to write into the file.</param>
		public static void SaveFile(string path, string fileName, string content)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				// [WebPlayer] Saves as PlayerPrefs
				PlayerPrefs.SetString(path + fileName, content);
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				// [WindowsPlayer || WindowsEditor] Saves as File with Encoding
				SaveFile(path, fileName, Encoding.ASCII.GetBytes(content), SeekOrigin.Begin);
				return;
			}
		}
		
		/// <summary>
		/// Writes the content of a file using PlayerPrefs or System.IO depending on platform.
		/// </summary>
		/// <param name="path">The path of the file to create.</param>
		/// <param name="fileName">The name of the file to create.</param>
		/// <param name="content">A string to write into the file.</param>
		/// <param name="seek">Where to seek into the file before the write (start or end).</param>
		public static void SaveFile(string path, string fileName, string content, SeekOrigin seek)
		{
			SaveFile(path, fileName, Encoding.UTF8.GetBytes(content), seek);
		}
		
		/// <summary>
		/// Writes the content of a file using System.IO.
		/// </summary>
		/// <param name="path">The path of the file to create.</param>
		/// <param name="fileName">The name of the file to create.</param>
		/// <param name="content">An array of byte to write into the file.</param>
		/// <param name="seek">Where to seek into the file before the write (start or end).</param>
		public static void SaveFile(string path, string fileName, byte[] content, SeekOrigin seek)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				DisplayWarning();
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				DirectoryInfo info = new DirectoryInfo(path);
				if(!info.Exists)
					info.Create();
				
				path = Path.Combine(path, fileName);
				// SeekOrigin.End opens the existing file and appends to it. Any other origin uses
				// FileMode.Create, which truncates the file and writes from the start.
				FileStream fs = new FileStream(path, seek == SeekOrigin.End ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
				try
				{
					fs.Seek(0, seek);
					fs.Write(content, 0, content.Length);
					fs.Close();
				}
				finally
				{
					if (fs != null)
					{
						((IDisposable)fs).Dispose();
					}
				}
				return;
			}
		}

		/// <summary>
		/// Deletes the file at path.
		/// </summary>
		/// <param name="path">The file to remove.</param>
		public static void DeleteFile(string path)
		{
			switch(Application.platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				DisplayWarning();
				return;
				
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			default:
				FileInfo info = new FileInfo(path);
				// A missing file is ignored.
				if(info.Exists)
					info.Delete();
				return;
			}
		}
	}
}
