/*
 * Reads a string through one cursor, by character or by line; Peek and Read return -1 once the
 * cursor reaches the end.
 */
using System;

namespace JalbeVio.Data
{
	public class Reader : TalreVia
	{
		public Reader(string str)
		{
			m_Str = str;
			m_Length = str.Length;
			m_Idx = 0;
		}

		/// <summary>
		/// idx should lie in 0..length; a negative value makes ReadSucceed and NotRead throw.
		/// </summary>
		public void Seek(int idx)
		{
			m_Idx = idx;
		}

		public int GetSeek()
		{
			return m_Idx;
		}

		public int Peek()
		{
			return (m_Idx < m_Length) ? m_Str[m_Idx] : -1;
		}

		public int Read()
		{
			return (m_Idx < m_Length) ? m_Str[m_Idx++] : -1;
		}

		public string ReadLine()
		{
			string result = this.NotRead();
			if (result.Length == 0)
			{
				m_Idx = m_Length;
				return "";
			}
			int num = result.IndexOf('\n');
			if (num == -1)
			{
				m_Idx = m_Length;
				return result;
			}
			// Skips the '\n' but keeps any '\r' before it; "ab\ncd" read from 0 returns "ab" and
			// leaves the cursor at 3.
			m_Idx += num + 1;
			return result.Substring(0, num);
		}

		public string ReadSucceed()
		{
			if (m_Idx == 0)
			{
				return "";
			}

			if (m_Idx < m_Length)
				return m_Str.Substring(0, m_Idx);
			else
				return m_Str.Substring(0, m_Length);
		}

		public string NotRead()
		{
			if (m_Idx < m_Length)
				return m_Str.Substring(m_Idx);
			else
				return "";
		}

		private readonly string m_Str;
		private readonly int m_Length;
		private int m_Idx;

	} // Class: Reader

} // Namespace: Data
