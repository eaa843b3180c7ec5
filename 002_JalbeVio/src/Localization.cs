/*
 * Loads the text table for one language from an XML asset (an asset bundle first, then Resources,
 * then English as fallback), cleans each entry, and reshapes Arabic letters into joined
 * presentation forms stored in reversed order. A single lazily created instance holds the current
 * language name, the id-to-text table and a list of every character seen. Each public static
 * member calls CheckInstance before reading that state. In the Windows editor, new characters are
 * saved to a charset file under Resources and written as "chars=" ranges into .bmfc font config
 * files. Static helpers wrap text into lines by measured GUIStyle width and re-reverse Latin runs
 * in Arabic strings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using JalbeVio.Data;

namespace JalbeVio
{
	
	/// <summary>
	/// Localization class.
	/// </summary>
	public class Localization : TalreVia, SmallXmlParser.IContentHandler
	{
		/// <summary>
		/// Starts with an empty delegate so it can be invoked without a null check. LoadLanguage
		/// raises it after each successful load, once the table has been replaced and transformed.
		/// </summary>
		public static event System.Action OnLoadLanguage = delegate() {};

		public static readonly string c_DataPath = Application.persistentDataPath + "/Localization/";

		/// <summary>
		/// Read only in the constructor, so it has to be set before the first call that creates the
		/// instance. It has an effect only when running in the Windows editor.
		/// </summary>
		public static bool s_GenerateCustomCharset = false;

		// Singleton Instance
		private static Localization s_Instance = null;
		
		// Attributes
		private Hashtable m_LocalizedTexts = new Hashtable();
		/// <summary>
		/// Holds a SystemLanguage name such as "French", or "English" after a fallback.
		/// LoadLanguage sets it only when a load succeeds.
		/// </summary>
		private string m_Language = "English";
		/// <summary>
		/// Distinct characters in the order they were added, until SaveCharset sorts the list in
		/// place. CreateCharsFromCharset relies on that ascending order to build its ranges.
		/// </summary>
		private List<char> m_Charset = new List<char>();
		/// <summary>
		/// Mirrors m_Charset for fast membership tests. AddCharToCharset is the only method that
		/// adds to it, and it keeps the two collections in step.
		/// </summary>
		private Hashtable m_CharTable = new Hashtable();
		/// <summary>
		/// True only in the Windows editor. Every charset write and every .bmfc rewrite is gated on
		/// this flag, except UpdateCharset.
		/// </summary>
		private bool m_IsEditor;
		
		const string c_BMFCTextToFind = "# selected chars";
		// Constructor		
		private Localization()
		{
			// The instance is published before any loading happens. LoadLanguage →
			// TransformArabicStrings → TransformArabicString calls CheckInstance, and without this
			// assignment that call would construct another Localization, over and over.
			Localization.s_Instance = this;

			m_IsEditor = Application.platform == RuntimePlatform.WindowsEditor;

			// The saved charset is read first, so a regenerated charset still contains every
			// character that was already on file.
			LoadCharset();

			if(s_GenerateCustomCharset && m_IsEditor)
			{
				// CreateCustomCharset loads each language in turn and leaves the table in whatever
				// state its last attempt produced. The system language load below then restores
				// the proper table.
				CreateCustomCharset();
				Logger.Log("Info", "Custom charset exported");
			}
			
			// For example "German". If no asset has that name, LoadLanguage falls back to English.
			m_Language = GetLanguageInternal();
			LoadLanguage(m_Language);
		}

		/// <summary>
		/// Creates the instance on first use. All public static members go through this method.
		/// </summary>
		private static void CheckInstance()
		{
			// Instance
			if (Localization.s_Instance == null)
			{
				Localization.s_Instance = new Localization();
			}
		}

		/// <summary>
		/// Reverses the latin chars in arabic string.
		/// </summary>
		/// <returns>The latin chars in arabic string.</returns>
		/// <param name="str">String.</param>
		public static string ReverseLatinCharsInArabicString(string str)
		{
			// Applies only when the current language is "Arabic"; any other language returns the
			// input unchanged. Runs of ASCII letters and digits are emitted in reverse, and
			// brackets are swapped for their mirror, so Latin words read correctly once the
			// surrounding text is shown reversed. Example: "ab(" emits the run "ba" when it
			// reaches '(', then ')', giving "ba)".
			string strReverter = "";
			int numInEng = 0;
			int i;
			bool addedToReverse = false;
			if(GetLanguage() != "Arabic")
			{
				return str;
			}

			for(i=0;i<str.Length;i++)
			{
				// Letters a–z, A–Z and digits extend the current run; any other character closes
				// it.
				if(str[i]>='a' && str[i]<='z' || (str[i]>='A' && str[i]<='Z') || char.IsDigit(str[i]))
				{
					numInEng++;
					addedToReverse = true;
				}
				else
				{
					// Emits the pending run backwards, from i-1 down to i-numInEng, before the
					// character that ended it.
					if(numInEng>0 && addedToReverse!=false)
					{
						for(int j = i-1; j>= i-numInEng; j--)
						{
							strReverter += str[j];
						}
					}
					else
					{
						for(int j = i-numInEng; j< i; j++)
						{
							strReverter += str[j];
						}
					}
					// The run is cleared before the separator is written, so the next Latin
					// character starts a new run.
					numInEng = 0;
					addedToReverse = false;
					// The text is displayed reversed, so opening and closing brackets swap to keep
					// their visual direction. Every other separator is copied unchanged.
					switch(str[i])
					{
						case '(':
							strReverter += ')' ; break;
						case')':
							strReverter += '('; break;
						case '<':
							strReverter += '>'; break;
						case '>':
							strReverter += '<'; break;
						case '[':
							strReverter += ']'; break;
						case ']':
							strReverter += '['; break;
						case '{':
							strReverter += '}'; break;
						case '}':
							strReverter += '{'; break;
						default:
							strReverter += str[i]; break;
					}
				}
			}

			// flush the latin chars remaining at the end
			for(int j = i-1; j>= i-numInEng; j--)
			{
				strReverter += str[j];
			}

			// The loop above flushes a run that reaches the end of the string, still reversed. For
			// example, "x12" with no separator returns "21x".
			return strReverter;
		}

		/// <summary>
		/// Returns three rows. Row [0] holds the letters in joined presentation forms, [1] holds
		/// the first diacritic on each letter, and [2] holds a second diacritic; '⌂' fills any
		/// empty slot. In each row the characters of every line are reversed for left-to-right
		/// drawing. Text with no Arabic character comes back unchanged in [0], with both other rows
		/// empty.
		/// </summary>
		public static string[] TransformArabicString(string str, bool addToCharset)
		{
			int i;
			string[] ret = null;
			
			CheckInstance();
			if(s_Instance == null)
			{
				return ret;
			}

			bool containsArabicChars = false;
			// Any single character in IsArabic's range is enough to run the reshaping.
			for(i=0;i<str.Length;i++)
			{
				if(IsArabic(str[i]))
				{
					containsArabicChars = true;
					break;
				}
			}
			
			if(containsArabicChars)
			{
				ret = CheckCharPosition(str);
				
				// Reversing the whole string also reverses the order of its lines, and
				// ReverseStringLines puts the lines back in order. Example: "ab\ncd" → "dc\nba" →
				// "ba\ndc".
				for(i=0;i<3;i++)
				{
					ret[i] = ReverseStringCharacters(ret[i]);
					ret[i] = ReverseStringLines(ret[i]);
				}
			}
			else
			{
				ret = new string[3];
				ret[0] = str;
				ret[1] = "";
				ret[2] = "";
			}

			// need to update charset
			if(s_Instance.m_IsEditor)
			{
				if(addToCharset)
				{
					// The charset is extended only in the editor, and only when the caller asks.
					// Characters from all three rows are added, including the '⌂' placeholders.
					// The files are rewritten only if the count grew.
					int oldNumChars = s_Instance.m_Charset.Count;
					for(i=0; i<3; i++)
					{
						string currentStr = ret[i];
						for(int j=0;j<currentStr.Length;j++)
						{
							s_Instance.AddCharToCharset(currentStr[j]);
						}
					}

					if(oldNumChars != s_Instance.m_Charset.Count)
					{
						s_Instance.SaveCharset();
					}
				}
			}

			return ret;
		}

		// condition: need text already compacted to arabic
		public static List<string> FormatArabicString(string txt, GUIStyle style, float rectWidth, int maxChar)
		{
			// Greedy word wrap. Each paragraph split on '\n' is split again on ' ', and words are
			// appended while the style's measured width, divided by Screen.width, stays under
			// rectWidth. Example: rectWidth 0.5 becomes 0.47 after the margin, so on a 1000 px
			// screen a line breaks once it measures 470 px. A maxChar of 0 or less disables the
			// length limit. Each emitted line keeps a trailing space. A first word that overflows
			// on its own produces an empty line before it.
			int i;
			List<string> strs = new List<string>();
			List<string> tmpStrs = new List<string>();
			string tmpLine = "";
			string txtLine = "";
			string str = "";
			rectWidth -= CalcSizeMargin;

			// separate force end lines
			string[] linesArr = txt.Split('\n');
			foreach(string lines in linesArr)
			{
					// separate words in sentence
					string[] wordsArr = lines.Split(' ');
					txtLine = "";
					tmpLine = txtLine;
					// clear him
					tmpStrs.Clear();
					for(i=0; i < wordsArr.Length; i++)
					{
						// copy what we have
						tmpLine = txtLine;
						// add the full string
						txtLine = txtLine + wordsArr[i]+" ";	
						
						// how big it would be with the string
						Vector2 size = style.CalcSize(new GUIContent(txtLine)); // Approximated
						// We make it normalized
						size.x /= Screen.width;
						// Is is greater than the rect or max char number?
						if(size.x >= rectWidth || (maxChar > 0 && txtLine.Length >= maxChar))
						{
							// give back what it was
							str = tmpLine;
							// we now use what is remaining in next line
							txtLine = wordsArr[i]+" ";
							// we add to the temp list of sentences
							tmpStrs.Add(str);
						}
						
						// if we are at the end, add the rest
						if(i == wordsArr.Length-1)
						{
							str = txtLine;
							tmpStrs.Add(str);
						}
					}



					// The check covers the whole txt, not just this paragraph. Compacted Arabic is
					// stored reversed, so the first chunk wrapped holds the end of the sentence;
					// reversing the chunk order puts the sentence start first.
					if(IsArabic(txt))
					{
						tmpStrs.Reverse();
					}
					// dump all the lines into the arrays
					strs.AddRange(tmpStrs);
			}
			return strs;
		}

		/// <summary>
		/// Joins the wrapped lines with '\n' and adds no newline after the last one. Then, when the
		/// language is Arabic, it re-reverses the Latin runs. Example: ["a ", "b "] becomes "a \nb
		/// ".
		/// </summary>
		public static string FormatArabicStringAsOneString(string txt, GUIStyle style, float rectWidth, int maxChar)
		{
			int i;
			List<string> formatedStr = FormatArabicString(txt, style, rectWidth, maxChar);
			
			string ret = "";
			if(formatedStr.Count > 0)
			{
				for(i = 0; i < formatedStr.Count-1; i++)
				{
					ret += formatedStr[i] + "\n";
				}
				// The loop stops with i at Count-1, so this appends the last line without a
				// newline.
				ret += formatedStr[i];
			}

			ret = ReverseLatinCharsInArabicString(ret);

			return ret;
		}

		// Private interface
		//////////////////////////////////////////////////////////////////////
		private string GetLanguageInternal()
		{
			// The enum name of the OS language. LoadLanguage uses it directly as an asset name.
			return Application.systemLanguage.ToString();
		}

		private void AddCharToCharset(char c)
		{
			// Duplicates and '\0' are ignored, so both collections stay free of repeats.
			if(!m_CharTable.Contains(c) && c != 0)
			{
				m_Charset.Add(c);
				m_CharTable.Add(c, c);
			}
		}

		private void ExtractCharsetFromString(string str)
		{
			for(int i=0;i<str.Length;i++)
			{
				AddCharToCharset(str[i]);
			}
		}

		private void ExtractCharsetFromLocalizedTexts()
		{
			// Adds every character of every text in the current table.
			foreach(string str in m_LocalizedTexts.Values)
			{
				ExtractCharsetFromString(str);
			}
		}

		private void SaveCharset()
		{
			StringBuilder sb = new StringBuilder();
			// Sorts in place. This also fixes the order that the Charset property returns and that
			// UpdateBMFCFiles turns into ranges.
			m_Charset.Sort();
			sb.Append(m_Charset.ToArray());
			// The file holds the characters back to back, then a blank line and a count. Example:
			// 300 characters are followed by "\n\nCharCount: 300".
			sb.Append("\n\nCharCount: " + m_Charset.Count);

			IO.SaveFile(Application.dataPath + "/Resources/Localization", "CustomCharTable.xml", Encoding.UTF8.GetBytes(sb.ToString()));
			
			// File has changed
			if(IO.FileExists("..\\Documents\\Config\\FontConfigFile.bmfc"))
			{
				Logger.Log("Warning", "A single bmfc file is no longer valid. Please use ..\\Documents\\Font\\*.bmfc instead");
				IO.CreateDirectory(Application.dataPath + "/../../Documents/Font");
			}
			
			UpdateBMFCFiles();
		}

		private void LoadCharset()
		{
			string path = Application.dataPath + "/Resources/Localization/CustomCharTable.xml";
			if(IO.FileExists(path))
			{
				byte[] content = null;
				IO.LoadFile(path, out content);
				string strContent = Encoding.UTF8.GetString(content);
				// Every character in the file is added, including the newlines and the "CharCount:
				// N" text that SaveCharset appended. AddCharToCharset drops the repeats.
				for(int i=0;i<strContent.Length;i++)
				{
					AddCharToCharset(strContent[i]);
				}
			}
		}


		/// <summary>
		/// Seeds code points 1–255, then tries every SystemLanguage below Unknown without fallback
		/// and adds the characters of each one that loads. Each attempt clears m_LocalizedTexts,
		/// and each success raises OnLoadLanguage. Afterwards the table holds what the last attempt
		/// left, and m_Language names the last language that loaded.
		/// </summary>
		private void CreateCustomCharset()
		{
			for(int i=1; i< 256; i++)
			{
				AddCharToCharset((char)i);
			}

			for(SystemLanguage i = 0; i < SystemLanguage.Unknown; i++)
			{
				if(LoadLanguage(i.ToString(), false))
				{
					ExtractCharsetFromLocalizedTexts();
				}
			}
			SaveCharset();
		}

		/// <summary>
		/// Replaces each entry with row [0] of TransformArabicString and drops the diacritic rows.
		/// Entries without Arabic characters keep their text. A new Hashtable is built because
		/// changing a Hashtable while enumerating its Keys throws.
		/// </summary>
		private void TransformArabicStrings()
		{
			Hashtable reversedData = new Hashtable();

			string[] arrStr;
			foreach(string key in m_LocalizedTexts.Keys)
			{
				arrStr = TransformArabicString((string) m_LocalizedTexts[key], false);
				reversedData.Add(key, arrStr[0]);
			}
			m_LocalizedTexts = reversedData;
		}
		
		/// <summary>
		/// Plain character reversal, for example "abc" → "cba". Any newlines are reversed along
		/// with everything else.
		/// </summary>
		private static string ReverseStringCharacters(string str)
		{
			int i = 0;
			string ret = "";
			for(i = str.Length-1; i>=0; i--)
			{
				ret += str[i];
			}
			
			return ret;
		}

		/// <summary>
		/// Reverses the order of the lines without touching their contents, for example "a\nb\nc" →
		/// "c\nb\na". Split always returns at least one element, so arrStr[0] exists and is
		/// appended last with no newline.
		/// </summary>
		private static string ReverseStringLines(string str)
		{
			int i = 0;
			string ret = "";
			string[] arrStr = str.Split('\n');
			for(i=arrStr.Length-1;i>0;i-- )
			{
				ret += arrStr[i] + "\n";
			}
			ret += arrStr[i];
			return ret;
		}
		
		/// <summary>
		/// Clears the table first, so a failed load leaves it empty. Sources are tried in order:
		/// the bundle asset named after the language, then Resources
		/// "Localization/&lt;language&gt;", then, if fallback is set, "Localization/English".
		/// </summary>
		private bool LoadLanguage(string language, bool fallback)
		{
			string language_str = language.ToString();
			string buffer = null;
			m_LocalizedTexts.Clear();
			
			if(LocalizationNet.LocalizationBundle != null)
			{
				TextAsset asset = LocalizationNet.LocalizationBundle.Load(language_str) as TextAsset;
				if(asset != null)
				{
					buffer = asset.text;
				}
			}
			
			// if not loaded
			if(string.IsNullOrEmpty(buffer))
			{
				// Reached when the bundle is missing, has no such asset, or the asset's text is
				// empty.
				string path = "Localization/" + language_str;
				TextAsset asset = (TextAsset)Resources.Load(path);
				
				// invalid to read path ?
				if(asset == null)
				{
					// fallback english
					if(fallback)
					{
						language = "English";
						asset = (TextAsset)Resources.Load("Localization/" + language.ToString());
						// On fallback, the English name is recorded, so GetLanguage reports the
						// language that was actually loaded.
						m_Language = language;

						// no english ?
						if(asset == null)
						{
							Logger.Log("Errors", "Unable to find: " + path + " neither english");
							return false;
						}
						
						buffer = asset.text;
					}
					else
					{
						return false;
					}
				}
				else
				{				
					buffer = asset.text;
				}
			}
			
			SmallXmlParser parser = new SmallXmlParser();
			// The parser calls back into this object through IContentHandler. OnStartElement fills
			// m_LocalizedTexts.
			parser.Parse(new Reader(buffer), this);
			// Runs after parsing and before the event, so listeners read only reshaped text.
			TransformArabicStrings();
			m_Language = language;

			OnLoadLanguage();
			return true;
		}

		/// <summary>
		/// Rewrites each *.bmfc file in ..\Documents\Font. The freshly built "chars=" lines go
		/// where the first "chars=" line was (case-insensitive), and the other "chars=" lines are
		/// dropped. A file with no "chars=" line is written back unchanged. An empty charset yields
		/// no lines, so all "chars=" entries are removed.
		/// </summary>
		private void UpdateBMFCFiles()
		{
			bool alteredFile = false;
			List<string> charsStr = CreateCharsFromCharset();
			List<string> newFile = new List<string>();

			string[] pathes = null;
			IO.GetFilePathes("..\\Documents\\Font", "*.bmfc", out pathes);
			if(pathes != null)
			{
				for(int i=0;i<pathes.Length;i++)
				{
					string[] file = System.IO.File.ReadAllLines(pathes[i]);
					alteredFile = false;
					newFile.Clear();
				
					for(int j=0;j<file.Length;j++)
					{
						if(file[j].ToLowerInvariant().StartsWith("chars=".ToLowerInvariant()))
						{
							if(!alteredFile)
							{
								newFile.AddRange(charsStr);
								alteredFile = true;
							}
						}
						else
						{
							newFile.Add(file[j]);
						}
					}
					System.IO.File.WriteAllLines(pathes[i], newFile.ToArray());
				}
			}

			Misc.FreeMem(true);
		}

		/// <summary>
		/// Turns the sorted charset into one "chars=" line per decimal code point or consecutive
		/// range. int.MinValue marks "no value yet", and max+1 on it does not overflow. Example:
		/// [65, 66, 67, 70] gives "chars=65-67" then "chars=70". A run is pushed only when the next
		/// gap or the final element is reached.
		/// </summary>
		private List<string> CreateCharsFromCharset()
		{
			string str = "";
			int min = int.MinValue;
			int max = int.MinValue;
			List<string> strs = new List<string>();

			for(int i=0; i<m_Charset.Count; i++)
			{
				int c = m_Charset[i];

				if(min == int.MinValue)
				{
					min = c;
				}

				if(c != (max+1))
				{
					PushCharsToList(strs, ref str);
					if(min != max)
					{
						// put data
						if(max != int.MinValue)
						{
							str = str + min.ToString(System.Globalization.CultureInfo.InvariantCulture) + "-" + max.ToString(System.Globalization.CultureInfo.InvariantCulture);
							min = c;
						}
					}
					else
					{
						str += min.ToString(System.Globalization.CultureInfo.InvariantCulture);
						// put data
						min = c;
					}
				}
		
				// The final element closes the open run. If min equals c it is written as a single
				// value, otherwise as "min-c".
				if(i == (m_Charset.Count - 1) )
				{
					PushCharsToList(strs, ref str);
					if(min != c)
					{
						str = str + min.ToString(System.Globalization.CultureInfo.InvariantCulture) + "-" + c.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
					else
					{
						str += min.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
					PushCharsToList(strs, ref str);
				}
				max = c;
			}
			return strs;
		}

		private void PushCharsToList(List<string> lst, ref string str)
		{
			// An empty buffer adds nothing, so the calls made at each gap are harmless when no run
			// is pending.
			if(str.Length != 0)
			{
				lst.Add("chars="+str);			
				str = "";
			}
		}

		// Public interface
		//////////////////////////////////////////////////////////////////////
		public static SystemLanguage GetLanguageAsSystemLanguage()
		{
			CheckInstance();
			
			if(s_Instance != null)
			{
				// Enum.IsDefined with a string matches enum names exactly. Any name that does not
				// match yields Unknown.
				if(Enum.IsDefined(typeof(SystemLanguage), s_Instance.m_Language))
				{
					return (SystemLanguage) Enum.Parse(typeof(SystemLanguage), s_Instance.m_Language);
				}
			}
			return SystemLanguage.Unknown;
		}

		public static string GetLanguage()
		{
			CheckInstance();
			
			// "English" is returned when no instance exists.
			return s_Instance == null ? "English" : s_Instance.m_Language;
		}
		
		/// <summary>
		/// Returns "" for an unknown id without logging. A string argument binds to this overload
		/// rather than the object one.
		/// </summary>
		public static string GetLocalizedText(string textId)
		{
			CheckInstance();
			
			if(s_Instance != null)
			{
				if(s_Instance.m_LocalizedTexts.Contains(textId))
				{
					return (string) s_Instance.m_LocalizedTexts[textId];
				}
			}
			
			return "";
		}
		
		/// <summary>
		/// Looks up the argument's ToString(), so an enum value finds its name as the id. A missing
		/// id is logged and "" is returned.
		/// </summary>
		public static string GetLocalizedText(object textId)
		{
			CheckInstance();
			
			if(s_Instance != null)
			{
				if(s_Instance.m_LocalizedTexts.Contains(textId.ToString()))
				{
					return (string) s_Instance.m_LocalizedTexts[textId.ToString()];
				}
			}
			
			Logger.Log("Errors", "Unknown text ID : " + textId.ToString());
			return "";
		}
		
		/// <summary>
		/// Code points 1536 through 7423 (U+0600 to U+1CFF). The presentation forms that
		/// GiveMyCharBack produces lie above this range and do not count.
		/// </summary>
		public static bool IsArabic(char c)
		{
			return c >= 1536 && c < 7424;
		}
		
		public static bool IsArabic(string str)
		{
			for(int i=0;i<str.Length;i++)
			{
				if(IsArabic(str[i]))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A fraction of screen width that FormatArabicString subtracts from rectWidth before
		/// wrapping.
		/// </summary>
		public static float CalcSizeMargin
		{
			get
			{
				return 0.03f;
			}
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the instance's list. The order is sorted only
		/// after a SaveCharset.
		/// </summary>
		public static char[] Charset
		{
			get
			{
				CheckInstance();
				
				return s_Instance == null ? null : s_Instance.m_Charset.ToArray();
			}
		}

		/// <summary>
		/// Unlike PushToCharset, this is not limited to the editor. It leaves the table as
		/// CreateCustomCharset's last load attempt left it.
		/// </summary>
		public static void UpdateCharset()
		{
			CheckInstance();
			
			if(s_Instance != null)
			{
				s_Instance.CreateCustomCharset();
			}
		}

		public static bool LoadLanguage(SystemLanguage language)
		{
			return LoadLanguage(language.ToString());
		}
		
		public static bool LoadLanguage(string language)
		{
			CheckInstance();

			// Public loads always fall back to English when the requested asset is missing.
			return s_Instance == null ? false : s_Instance.LoadLanguage(language, true);
		}

		public static void PushToCharset(string[] strs)
		{
			CheckInstance();

			// Editor only. It saves on every call, even when nothing new was added.
			if(s_Instance == null || !s_Instance.m_IsEditor)
				return;
			
			for(int i=0;i<strs.Length;i++)
			{
				s_Instance.ExtractCharsetFromString(strs[i]);
			}
			s_Instance.SaveCharset();
		}

		public static void PushToCharset(char[] chars)
		{
			CheckInstance();
			if(s_Instance == null || !s_Instance.m_IsEditor)
				return;

			for(int i=0;i<chars.Length;i++)
			{
				s_Instance.AddCharToCharset(chars[i]);
			}
			s_Instance.SaveCharset();
		}

		/// <summary>
		/// The four positional shapes of an Arabic letter that GiveMyCharBack selects between.
		/// </summary>
		public enum ECharSituation
		{
			eIsolated,
			eInitial,
			eMedial,
			eFinal
		};

	

		/// <summary>
		/// The handler interface requires these callbacks; only OnStartElement does any work.
		/// </summary>
		public void OnStartParsing (SmallXmlParser parser)
		{
		}
		
		public void OnEndParsing (SmallXmlParser parser)
		{
		}
		
		/// <summary>
		/// Only "Text" elements are read. The id and the text are taken from the first and second
		/// attributes by position, not by name. A duplicate id keeps the first text and logs the
		/// repeat.
		/// </summary>
		public void OnStartElement (string name, SmallXmlParser.IAttrList attrs)
		{
			// got a text ?
			if(name == "Text")
			{
				// what are its attributes ?
				string id = attrs.GetValue(0);
				string text = attrs.GetValue(1);
				
				// are they valid ?
				if(id != null && text != null)
				{
					// may need to clean text
					text = CleanSpecialChars(text);
					// Runs before Trim, so a "§" at the very end becomes a newline and is then
					// trimmed away.
					text = ForceEndLine(text);
					text = ReplaceNonBreakableSpaces(text);
					text = Trim(text);
					
					if(!m_LocalizedTexts.Contains(id))
					{
						m_LocalizedTexts.Add(id, text);
					}
					else
					{
						Logger.Log("Errors", "You have entered the same entry twice: " + id);
					}
				}
				else
				{
					Logger.Log("Errors", "Some elements were not readable due to a Null pointer");
				}
			}
		}
		
		public void OnEndElement (string name)
		{
		}
		
		public void OnProcessingInstruction (string name, string text)
		{
		}
		
		public void OnChars (string text)
		{
		}
		
		public void OnIgnorableWhitespace (string text)
		{
		}

		/// <summary>
		/// Walks the string once. For each base letter it finds the next non-diacritic, the one
		/// after that, and the previous one. The letter links forward when the next character is
		/// not punctuation. It links backward when the previous letter is neither punctuation nor a
		/// right-joining letter, and the last emitted glyph is not an isolated hamza. Each base
		/// letter adds one glyph to the returned [0]; it also adds a '⌂' to [1] and [2] when no
		/// diacritic follows it.
		/// </summary>
		private static string[] CheckCharPosition(string coranVerse)
		{
			char[] verseArray = coranVerse.ToCharArray();
			
			string isolate = "", initial= "", final = "";
			
			for (int i = 0; i < verseArray.Length; i++)
			{
				char nextDiacritic = '\0';
				char currChar = verseArray[i];
				char nextChar = '\0';
				
				char nextChar2 = '\0';
				char prevChar = '\0';
				
				// -1 means no non-diacritic follows. The second lookahead loop skips itself in
				// that case.
				int nextAlphabeticCharIndex = -1;
				
				bool willBeLinkedWithNext = false;
				bool isLinkedWithPrevious = false;
				
				// Next non diacritic char
				for (int j = i + 1; j < verseArray.Length; j++)
				{
					if(IsDiacritic(verseArray[j]) == false)
					{
						willBeLinkedWithNext = IsPunctuation(verseArray[j]) == false;
						
						nextChar = verseArray[j];
						nextAlphabeticCharIndex = j;
						break;
					}
				}
				
				// Non diacritic char after the next one
				for (int j = nextAlphabeticCharIndex + 1; nextAlphabeticCharIndex >= 0 && j < verseArray.Length; j++)
				{
					if (IsDiacritic(verseArray[j]) == false)
					{
						nextChar2 = verseArray[j];
						break;
					}
				}
				
				// Previous
				for (int j = i - 1; j >= 0; j--)
				{
					if (IsDiacritic(verseArray[j]) == false)
					{
						isLinkedWithPrevious = IsPunctuation(verseArray[j]) == false && IsLastChar(verseArray[j]) == false;
						
						if(initial.Length > 0)
						{
							if(isLinkedWithPrevious)
							{
								// if previous is an isolated hamza, dont link it
								isLinkedWithPrevious = !(initial[initial.Length-1] == '\uFE80');
							}
						}
						
						prevChar = verseArray[j];
						break;
					}
				}
				
				if (i < (verseArray.Length - 1))
				{
					// The next raw character, which may be a letter. It is tested with IsDiacritic
					// below before it is used.
					nextDiacritic = verseArray[i + 1];
				}
				
				if (IsDiacritic(currChar))
				{
					// A diacritic goes into the middle row. A second diacritic right after it goes
					// into the last row, and i++ skips that second one.
					isolate += currChar;
					
					if (IsDiacritic(nextDiacritic))
					{
						final += nextDiacritic;
						i++;
					}
					else
					{
						final += '⌂';
					}
				}
				else
				{
					if (IsDiacritic(nextDiacritic) == false)
					{
						isolate += '⌂';
						final += '⌂';
					}
					
					if (currChar == 'ل')
					{
						// if nextChar2 == ' ' || '\n' || ... then Isolate
						bool wordEnd = false;
						// True when the lam is at a word edge, judged from the character after the
						// next letter or from the previous character.
						wordEnd = nextChar2 == ' ' || nextChar2 == '\n' || nextChar2 == '\0' || prevChar == ' ' || prevChar == '\n' || prevChar == '\0';
						
						switch (nextChar) 
						{
							case 'ا':
							{
								// The isolated ligature is chosen when the preceding letter cannot
								// join forward, is whitespace, or wordEnd holds; otherwise the
								// connected form is chosen.
								initial += LamAlef('ﻻ', IsLastChar(prevChar)  || char.IsWhiteSpace(prevChar)  || wordEnd);
								// Overwriting the alef with '\0' means the following letter sees a
								// character that IsPunctuation counts as punctuation, so it does
								// not join back onto the ligature.
								verseArray[nextAlphabeticCharIndex] = '\0';
								// Skips the alef when it directly follows the lam. The case
								// statements end in continue, so no second glyph is emitted for
								// the lam.
								i++;
								continue;
							}
							
							case 'إ':
							{
								initial += LamAlef('ﻹ', IsLastChar(prevChar) || char.IsWhiteSpace(prevChar) || wordEnd);
								verseArray[nextAlphabeticCharIndex] = '\0';
								i++;
								continue;
							}
							case 'أ':
							{
								initial += LamAlef('ﻷ', IsLastChar(prevChar) || char.IsWhiteSpace(prevChar)  || wordEnd);
								verseArray[nextAlphabeticCharIndex] = '\0';
								i++;
								continue;
							}
							case 'آ':
							{
								initial += LamAlef('ﻵ', IsLastChar(prevChar)  || char.IsWhiteSpace(prevChar)  || wordEnd);
								verseArray[nextAlphabeticCharIndex] = '\0';
								i++;
								continue;
							}
							
							default:
							{
								break;
							}
						}
					}
					
					// Both neighbours linked gives medial, next only gives initial, previous only
					// gives final, and neither gives isolated.
					if (willBeLinkedWithNext == true)
					{
						if (isLinkedWithPrevious)
						{
							initial += GiveMyCharBack(verseArray[i], ECharSituation.eMedial);
						}
						else
						{
							initial += GiveMyCharBack(verseArray[i], ECharSituation.eInitial);
						}
					}
					else if (isLinkedWithPrevious == true)
					{
						initial += GiveMyCharBack(verseArray[i], ECharSituation.eFinal);
					}
					else
					{
						initial += GiveMyCharBack(verseArray[i], ECharSituation.eIsolated);
					}
				}
			}
			
			return new string[] {initial, isolate, final};
		}

		/// <summary>
		/// In the presentation forms, the connected lam-alef ligature sits one code point after the
		/// isolated one. Example: U+FEFB gives U+FEFC.
		/// </summary>
		static private char LamAlef(char b, bool isIsolated)
		{
			if(isIsolated == true)
				return b;
			else
				return (char)(b+1);
		}

		/// <summary>
		/// Any character outside 1536–1667 counts as punctuation, including spaces, Latin letters
		/// and '\0'. Inside that range, only the Arabic comma, semicolon and question mark count.
		/// </summary>
		static private bool IsPunctuation(char c)
		{
			if (c >= 1536 && c <= 1667)  
			{  
				switch (c)   
				{  
					case '،':
					case '؛':
						return true;
					case '؟':
						return true;
				}  
			}  
			else  
			{  
				return true;  
			}  
			
			return false;
		}
		
		/// <summary>
		/// The harakat U+064B through U+0652 and the superscript alef U+0670. These never take a
		/// position of their own in the shaping.
		/// </summary>
		static private bool IsDiacritic(char c)
		{
			if (c ==  '\u064B') 
			{
				return true;
			}
			else if (c == '\u064C') 
			{
				return true;
			}
			else if (c == '\u064D') 
			{
				return true;
			}
			else if (c ==  '\u064E') 
			{
				return true;
			}
			else if (c == '\u064F') 
			{
				return true;
			}
			else if (c == '\u0650') 
			{
				return true;
			}
			else if (c == '\u0651') 
			{
				return true;
			}
			else if (c == '\u0652') 
			{
				return true;
			}
			else if (c == '\u0670') 
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Maps a base letter and its position to its presentation-form code point. A position with
		/// no distinct form, and any unlisted character, returns the input unchanged.
		/// </summary>
		static private char GiveMyCharBack(char isolateChar, ECharSituation situation)
		{
			char res = isolateChar;
			
			// Right-joining letters like this one only have a connected form. Initial and isolated
			// positions keep the base letter.
			if (isolateChar == 'آ')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺂ');
				}
			}
			
			if (isolateChar == 'أ')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺄ');
				}
			}
			
			if (isolateChar == 'ؤ')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺆ');
				}
			}
			
			if (isolateChar == 'إ')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺈ');
				}
			}
			
			if (isolateChar == 'ئ')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺋ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺌ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺊ');
				}
			}
			
			if (isolateChar == 'ا')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺎ');
				}
			}
			
			if (isolateChar == 'ب')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺑ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺒ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺐ');
				}
			}
			
			if (isolateChar == 'ة')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺔ');
				}
			}
			
			if (isolateChar == 'ت')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺗ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺘ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺖ');
				}
			}
			
			if (isolateChar == 'ث')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺛ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺜ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺚ');
				}
			}
			
			if (isolateChar == 'ج')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺟ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺠ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺞ');
				}
			}
			
			if (isolateChar == 'ح')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺣ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺤ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺢ');
				}
			}
			
			if (isolateChar == 'خ')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺧ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺨ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺦ');
				}
			}
			
			if (isolateChar == 'د')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺪ');
				}
			}
			
			if (isolateChar == 'ذ')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺬ');
				}
			}
			
			if (isolateChar == 'ر')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺮ');
				}
			}
			
			if (isolateChar == 'ز')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺰ');
				}
			}
			
			if (isolateChar == 'س')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return( 'ﺳ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺴ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺲ');
				}
			}
			
			if (isolateChar == 'ش')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return('ﺷ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺸ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺶ');
				}
			}
			
			if (isolateChar == 'ص')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺻ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﺼ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺺ');
				}
			}
			
			if (isolateChar == 'ض')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﺿ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻀ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﺾ');
				}
			}
			
			if (isolateChar == 'ط')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻃ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻄ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻂ');
				}
			}
			
			if (isolateChar == 'ظ')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻇ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻈ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻆ');
				}
			}
			
			if (isolateChar == 'ع')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻋ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻌ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻊ');
				}
			}
			
			if (isolateChar == 'غ')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻏ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻐ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻎ');
				}
			}
			
			if (isolateChar == 'ف')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return('ﻓ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻔ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻒ');
				}
			}
			
			if (isolateChar == 'ق')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻗ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻘ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻖ');
				}
			}
			
			if (isolateChar == 'ك')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻛ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻜ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻚ');
				}
				
			}
			
			if (isolateChar == 'ل')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻟ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻠ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻞ');
				}
			}
			
			if (isolateChar == 'م')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻣ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻤ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻢ');
				}
			}
			
			if (isolateChar == 'ن')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻧ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻨ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻦ');
				}
			}
			
			if (isolateChar == 'ه')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻫ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻬ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻪ');
				}
				
			}
			
			if (isolateChar == 'و')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻮ');
				}
			}
			
			if (isolateChar == 'ى')
			{
				if (situation == Localization.ECharSituation.eFinal || situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻰ');
				}
			}
			
			// Hamza returns U+FE80 when initial or isolated. CheckCharPosition looks for that code
			// point to stop the next letter from linking back.
			if (isolateChar == 'ء')
			{
				if (situation == Localization.ECharSituation.eInitial || situation == Localization.ECharSituation.eIsolated)
				{
					return ('ﺀ');
				}
			}
			
			if (isolateChar == 'ي')
			{
				if (situation == Localization.ECharSituation.eInitial)
				{
					return ('ﻳ');
				}
				else if (situation == Localization.ECharSituation.eMedial)
				{
					return ('ﻴ');
				}
				else if (situation == Localization.ECharSituation.eFinal)
				{
					return ('ﻲ');
				}
			}
			if (isolateChar == '۝')
			{
				return ('۝');
			}
			return res;
		}

		/// <summary>
		/// Letters that join only to the letter before them, in both base and final forms: alef
		/// variants, alef maqsura, ra, zay, waw, waw with hamza, ta marbuta, dal and thal. A letter
		/// after one of these starts a new connected group.
		/// </summary>
		static private bool IsLastChar(char c)
		{
			if (c == 'ا' || c == 'ﺎ' || c == 'آ' || c == 'أ' || c == 'إ' || c == '\uFE88' || c == 'ا'|| c == 'ى' || c == 'ﻰ') 
			{
				return true;
			}
			else if (c == 'ر' || c == 'ﺮ' || c == 'ز' || c == 'ﺰ') 
			{
				return true;
			}
			else if (c == 'ؤ' || c == 'ﺆ' || c == 'و' || c == 'ﻮ') 
			{
				return true;
			}
			else if (c == 'ة' || c == 'ﺔ') 
			{
				return true;
			}
			else if (c == 'د' || c == 'ﺪ' || c == 'ذ' || c == 'ﺬ') 
			{
				return true;
			}
			
			return false;
		}

		private string CleanSpecialChars(string str)
		{
			// Replaces the single-character ellipsis with three dots and the right single quote
			// with an apostrophe.
			str = str.Replace("…","...");
			str = str.Replace("’", "'");
			return str;
		}

		private string ForceEndLine(string str)
		{
			// Each § or $ becomes a newline, along with one space on either side. The longest
			// patterns are replaced first, so "a § b" becomes "a\nb". Every '$' becomes a newline,
			// so a literal dollar sign cannot appear in a text.
			str = str.Replace(" § ", "\n");
			str = str.Replace("§ ", "\n");
			str = str.Replace("§", "\n");
			str = str.Replace(" $ ", "\n");
			str = str.Replace("$ ", "\n");
			str = str.Replace("$", "\n");
			return str;
		}
		
		private string ReplaceNonBreakableSpaces(string str)
		{
			// The space before ? ! : ; and inside guillemets becomes U+00A0. FormatArabicString
			// splits only on ' ', so such punctuation stays with its word when wrapping.
			str = str.Replace(" ?", "\u00A0?");
			str = str.Replace(" !", "\u00A0!");
			str = str.Replace(" :", "\u00A0:");
			str = str.Replace(" ;", "\u00A0;");
			str = str.Replace("- ", "-\u00A0");
			str = str.Replace("« ", "«\u00A0");
			str = str.Replace(" »", "\u00A0»");
			return str;
		}

		private string Trim(string str)
		{
			// Strips only newlines, tabs and spaces at both ends. Non-breaking spaces and '\r' are
			// kept.
			return str.Trim(new char[]{'\n','\t',' '});
		}
	}
}
