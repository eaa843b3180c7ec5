/*
 * Computes MD5 hex digests and runs a Vigenère-style cipher over UTF-16 characters. Encode adds a
 * key character to each text character modulo 2^charBitLength and decode subtracts it. Between
 * characters, both methods rebuild every key character from its own bits and the next one's. With
 * the default 16/16 widths the helpers return their first argument unchanged, so the key stays
 * fixed and repeats every key.Length characters.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace JalbeVio.Data
{
	public static class Crypto
	{
		public static string GetMd5(string input)
		{
			// 创建MD5实例
			MD5 md5 = new MD5CryptoServiceProvider();

			// 获得计算结果
			byte[] md5result = md5.ComputeHash(Encoding.ASCII.GetBytes(input));

			// 格式化计算结果
			StringBuilder output = new StringBuilder();
			for (int i = 0; i < md5result.Length; i++)
				output.Append(md5result[i].ToString("x2"));

			return output.ToString();
		}
			
		/// <summary>
		/// 验证输入字符串进行MD5加密的值是否和给定的匹配
		/// </summary>
		/// <param name="input">加密前的值</param>
		/// <param name="md5">加密后的值</param>
		/// <returns>返回真假</returns>
		public static bool VerifyMd5(string input, string md5)
		{
			// Ignoring case lets an uppercase hex digest match.
			return StringComparer.OrdinalIgnoreCase.Compare(Crypto.GetMd5(input), md5) == 0;
		}

			/// <summary>
		/// 文本用维吉利亚密码法的对称式加密(对称式的话只需反过来加密就是解密咯)
		/// </summary>
		/// <param name="text">原始字符串如：string text = "abc"XH1";</param>
		/// <param name="key">密钥，普通字符串，多个字符防止出现规律性；如：string mium = "fenmetra";</param>
		public static string EncodeVigenere(string text, string key)
		{
			return EncodeVigenere(text, key, 16, 16);
		}
		
		/// <param name="text">原始字符串如：string text = "abc"XH1";</param>
		/// <param name="key">密钥，普通字符串，多个字符防止出现规律性，如：string mium = "fenmetra";</param>
		public static string DecodeVigenere(string text, string key)
		{
			return DecodeVigenere(text, key, 16, 16);
		}
		
		/// <summary>
		/// Decoding needs the same key and the same widths, since it replays this key schedule. An
		/// empty key throws when the last key character is indexed.
		/// </summary>
		public static string EncodeVigenere(string text, string key, int lastCharBitLength, int charBitLength)
		{
			if (lastCharBitLength > charBitLength)
			{
				throw new ArgumentOutOfRangeException("lastCharBitLength", "must be less or egal to " + charBitLength);
			}
			//密钥的长度
			int keyLength = key.Length;
			//把密钥划分成单个数字
			char[] keyList = key.ToCharArray();
			//对密钥的最后一个字符特别处理，用来把密钥重新弹回密钥表的第一个
			keyList[keyLength - 1] = LeftOverlay(keyList[keyLength - 1], keyList[0], lastCharBitLength, charBitLength);
			
			//原始字符串
			StringBuilder sb = new StringBuilder(text.Length);
			//异或加密中异或的字符
			int val;
			//除以2的charBitLength次方，用来把二进制码在0-2的charBitLength次方的范围之内
			int m = 1 << charBitLength;
			//在密钥列表中纵向读取图表数字所用到的控制变量
			int keyIndex = 0;
			
			//加密运作
			for (int i = 0; i < text.Length; i++)
			{
				//如果与异或加密中异或的字符超出加密字符所能表示的范围则退回到顶端
				val = (text[i] + keyList[keyIndex]) % m;
				//把得出的数字转换为字符存储起来
				sb.Append((char)val);
				//控制变量，控制纵向读取的范围
				keyIndex = (keyIndex = keyIndex + 1) % keyLength;
				
				//准备下一次密钥移动
				for (int k = 0; k < keyLength; k++)
				{
					// Updates run in place, so the last character combines with the first one
					// already shifted this round. With bitOffset 8 and width 16, each character
					// becomes its low byte moved up, OR-ed with the next character's high byte.
					keyList[k] = LeftShift(keyList[k], keyList[(k + 1) % keyLength], lastCharBitLength, charBitLength);
				}
			}
			return sb.ToString();
		}
		
		/// <param name="text">原始字符串如：string text = "abc"XH1";</param>
		/// <param name="key">密钥，普通字符串，多个字符防止出现规律性，如：string mium = "fenmetra";</param>
		public static string DecodeVigenere(string text, string key, int lastCharBitLength, int charBitLength)
		{
			// With the default widths and key "b" (98), an encoded 195 gives ((195 - 98) % 65536 +
			// 65536) % 65536 = 97, which is 'a'. Adding m keeps negative differences in range.
			if (lastCharBitLength > charBitLength)
			{
				throw new ArgumentOutOfRangeException("lastCharBitLength", "must be less or egal to " + charBitLength);
			}
			//密钥的长度
			int keyLength = key.Length;
			//把密钥划分成单个数字
			char[] keyList = key.ToCharArray();
			//对密钥的最后一个字符特别处理，用来把密钥重新弹回密钥表的第一个
			keyList[keyLength - 1] = LeftOverlay(keyList[keyLength - 1], keyList[0], lastCharBitLength, charBitLength);
			
			//原始字符串
			StringBuilder sb = new StringBuilder( text.Length );
			//在密钥列表中纵向读取图表数字所用到的控制变量
			int keyIndex = 0;
			//除以2的charBitLength次方，用来把二进制码在0-2的charBitLength次方的范围之内
			int m = 1 << charBitLength;
			
			//解密运作
			for (int i = 0; i < text.Length; i++)
			{
				//解码
				sb.Append((char)(((text[i] - keyList[keyIndex]) % m + m) % m));
				//控制变量，控制纵向读取的范围
				keyIndex = (keyIndex = keyIndex + 1) % keyLength;
				
				//准备下一次密钥移动
				for (int k = 0; k < keyLength; k++)
				{
					// This loop must match the one in EncodeVigenere, or the keys drift apart and
					// decoding fails.
					keyList[k] = LeftShift(keyList[k], keyList[(k + 1) % keyLength], lastCharBitLength, charBitLength);
				}
			}
			return sb.ToString();
		}
		
		private static char LeftOverlay(char n1, char n2, int bitOffset, int charBitLength)
		{
			int leftBitOffset = charBitLength - bitOffset;
			return (char)( ((1 << charBitLength) - 1) & ((n2 >> bitOffset) | ((n1 >> leftBitOffset) << leftBitOffset)) );
		}
		
		private static char LeftShift(char n1, char n2, int bitOffset, int charBitLength)
		{
			int leftBitOffset = charBitLength - bitOffset;
			return (char)( ((1 << charBitLength) - 1) & ((n2 >> bitOffset) | (n1 << leftBitOffset)) );
		}
	} // Class: Crypto
} // Namespace: Data
