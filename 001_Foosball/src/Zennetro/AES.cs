/*
 * Wraps a RijndaelManaged cipher in CBC mode with no padding, keyed either by raw bytes or by the
 * UTF-8 bytes of a string, with a default size of 128 bits. Cipher pads the UTF-8 text itself,
 * encrypts it through Encrypt and ReadFully, and returns Base64. InvCipher undoes the Base64,
 * decrypts through Decrypt and ReadFully, and decodes UTF-8. The single cipher object is set up
 * once in Initialize, and every call after that reuses it.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Zennetro
{
/// 
/// Utility class that encrypts or decrypts a given string using 
/// AES/Rijndael encryption.
/// 
public class AES
{
	private RijndaelManaged cipher;
	/// <summary>
	/// Fixed IV shared by every instance, so the same key and the same text always produce the same
	/// ciphertext.
	/// </summary>
	private byte[] iv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
	public AES(byte[] keyBytes, int keySize)
	{
		Initialize(keyBytes, keySize);
	}
	public AES(byte[] keyBytes) : this (keyBytes, 128)
	{
	}
	public AES(string keyText, int keySize)
	{
		byte[] key = Encoding.UTF8.GetBytes(keyText);
		Initialize(key, keySize);
	}
	public AES(string keyText) : this(keyText, 128)
	{
	}
	/// <summary>
	/// The key byte length must match keySize, 16 bytes for the default 128; otherwise setting Key
	/// throws.
	/// </summary>
	private void Initialize (byte[] keyBytes, int keySize)
	{
		cipher = new RijndaelManaged();
		cipher.Mode = CipherMode.CBC;  
		cipher.Padding = PaddingMode.None;
		cipher.KeySize = keySize;
		cipher.BlockSize = keySize;
		cipher.Key = keyBytes;
		cipher.IV = iv;
	}
	/// <summary>
	/// PaddingMode.None requires whole 16-byte blocks, so short input is filled with spaces (byte
	/// 32). For example, 20 UTF-8 bytes get 16 - 4 = 12 spaces, giving 32 bytes.
	/// </summary>
	public string Cipher(string inputMsg)
	{
		byte[] plainBytes = Encoding.UTF8.GetBytes(inputMsg);
		byte[] inputBytes = null;
        
		if(plainBytes.Length%16==0)
		{
			inputBytes = plainBytes;
		}
		else
		{
			int padding = 16 - (plainBytes.Length%16);
			inputBytes = new byte[plainBytes.Length+padding];
			plainBytes.CopyTo(inputBytes, 0);
			for(int i=plainBytes.Length; i<inputBytes.Length; i++) 
			{
				inputBytes[i] = 32;
			}
		}
		byte[] encryptedBytes = Encrypt(inputBytes);
		string encryptedBase64 = Convert.ToBase64String(encryptedBytes);
		return encryptedBase64;
	}
	
	/// <summary>
	/// Input must be valid Base64 of a whole number of blocks, because no padding mode is set to
	/// strip or check; the spaces added by Cipher come back in the returned string.
	/// </summary>
	public string InvCipher(string inputMsg)
	{
		byte[] plainBytes = Convert.FromBase64String(inputMsg);
		byte[] inputBytes = null;
        
		inputBytes = plainBytes;
        byte[] decryptedBytes = Decrypt(inputBytes);
		return Encoding.UTF8.GetString(decryptedBytes);
		
	}
	
	private byte[] Encrypt(byte[] plainBytes)
	{
		ICryptoTransform encryptor = cipher.CreateEncryptor();
		using(MemoryStream mstream = new MemoryStream(plainBytes))
		{
			using (CryptoStream cryptoStream = 
			       new CryptoStream(mstream, encryptor, CryptoStreamMode.Read))
			{
 
				return ReadFully(cryptoStream);
			}
		}
	}
	private byte[] Decrypt(byte[] encryptedData)
	{
		ICryptoTransform decryptor = cipher.CreateDecryptor();
		using(MemoryStream mstream = new MemoryStream(encryptedData))
		{
			using (CryptoStream cryptoStream = 
			       new CryptoStream(mstream, decryptor, CryptoStreamMode.Read))
			{
				return ReadFully(cryptoStream);
  
            }
        }
	}
	/// <summary>
	/// Drains the crypto stream in chunks of up to 32768 bytes until Read returns 0, so input of
	/// any length comes back as one array.
	/// </summary>
	private static byte [] ReadFully (Stream stream)
	{
		byte[] buffer = new byte[32768];
		using (MemoryStream ms = new MemoryStream())
		{
			while (true)
			{
				int read = stream.Read (buffer, 0, buffer.Length);
				if (read <= 0)
					return ms.ToArray();
				ms.Write (buffer, 0, read);
			}
		}
    }
	
	//cast operation to determine is a valid AES (not null)
	public static implicit operator bool( AES aes)
	{
		// Lets callers write if(aes) to test for a non-null instance; there is no == overload, so
		// this is a plain reference comparison.
		return !(aes == null);
	}
}
}
