/*
 * Sends Unity WWW requests through coroutines run on a MonoBehaviour the caller supplies, and adds
 * helpers for query-string parsing, IPv4 conversion and HTML entity encoding and decoding. Each
 * public CallWWW overload wraps its arguments in a WWWData subclass. CreateWWW turns that object
 * into a WWW according to its runtime type. WWWCoroutine then waits for the request, retries while
 * NbCall is above zero, and reports through the request's own Succeed or Failed delegate before
 * raising the static OnWWWSucceed or OnWWWFailed event. The HTML helpers share the s_HtmlCharacter
 * table of entity names, which is built on first use.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using UnityEngine;

namespace JalbeVio
{
	/// <summary>
	/// Web manager with single callback which can used without object instance
	/// </summary>
	public static class Web
	{
		#region CallBack

		/// <summary>
		/// Fonction prototype du callback handler Send Request
		/// </summary>
		public delegate void CallBackWWWHandler(object[] list);
		/// <summary>
		/// Per-request success callback: it receives the finished WWW and the caller's Parameters
		/// array unchanged.
		/// </summary>
		public delegate void CallBackWWWSucceed(WWW www, object[] list);
		/// <summary>
		/// Per-request failure callback: it receives the reason and the same Parameters array that
		/// was given at creation.
		/// </summary>
		public delegate void CallBackWWWFailed(Web.EError error, object[] list);

		/// <summary>
		/// Failure reasons as WWWCoroutine chooses them: URL when no WWW could be created, TimeOut
		/// when the countdown ran out first, Network once every retry has returned an error.
		/// </summary>
		public enum EError
		{
			ErrorURL,
			ErrorTimeOut,
			ErrorNetwork,
		}

		public static event CallBackWWWHandler OnWWWSucceed;
		/// <summary>
		/// Global event raised after each request's own Failed delegate, for every failure kind.
		/// The argument is null only when the request object itself was null.
		/// </summary>
		public static event CallBackWWWHandler OnWWWFailed;
		#endregion

		#region Methods

		/// <summary>
		/// Width of the window searched for ';', counted from the '&amp;' itself. An entity name
		/// can therefore be at most 8 characters long, as in "&amp;thetasym;".
		/// </summary>
		private const int c_HtmlCharacterMaxLength = 10;

		/// <summary>
		/// Maps each entity name (string) to its boxed char. It stays null until EncodeHtml or
		/// DecodeHtmlCharacter first needs it.
		/// </summary>
		private static Hashtable s_HtmlCharacter;

		/// <summary>
		/// Builds the lookup table. Keys are case-sensitive, so "Agrave" and "agrave" are separate
		/// entries. Hashtable.Add throws if a name is added twice, so each name may appear only
		/// once.
		/// </summary>
		private static void InitializeHtmlSpecialCharacter()
		{
			Hashtable table = new Hashtable();

			table.Add("quot", '\"');
			table.Add("amp", '&');
			table.Add("apos", '\'');
			table.Add("lt", '<');
			table.Add("gt", '>');
			table.Add("nbsp", '\u00A0');
			table.Add("iexcl", '¡');
			table.Add("cent", '¢');
			table.Add("pound", '£');
			table.Add("curren", '¤');
			table.Add("yen", '¥');
			table.Add("brvbar", '¦');
			table.Add("sect", '§');
			table.Add("um", '¨');
			table.Add("copy", '©');
			table.Add("ordf", 'ª');
			table.Add("laquo", '«');
			table.Add("not", '¬');
			table.Add("shy", '\u00AD');
			table.Add("reg", '®');
			table.Add("macr", '¯');
			table.Add("deg", '°');
			table.Add("plusmn", '±');
			table.Add("sup2", '²');
			table.Add("sup3", '³');
			table.Add("acute", '´');
			table.Add("micro", 'µ');
			table.Add("para", '¶');
			table.Add("middot", '·');
			table.Add("cedil", '¸');
			table.Add("sup1", '¹');
			table.Add("ordm", 'º');
			table.Add("raquo", '»');
			table.Add("frac14", '¼');
			table.Add("frac12", '½');
			table.Add("frac34", '¾');
			table.Add("iquest", '¿');
			table.Add("Agrave", 'À');
			table.Add("Aacute", 'Á');
			table.Add("Acirc", 'Â');
			table.Add("Atilde", 'Ã');
			table.Add("Auml", 'Ä');
			table.Add("Aring", 'Å');
			table.Add("AElig", 'Æ');
			table.Add("Ccedil", 'Ç');
			table.Add("Egrave", 'È');
			table.Add("Eacute", 'É');
			table.Add("Ecirc", 'Ê');
			table.Add("Euml", 'Ë');
			table.Add("Igrave", 'Ì');
			table.Add("Iacute", 'Í');
			table.Add("Icirc", 'Î');
			table.Add("Iuml", 'Ï');
			table.Add("ETH", 'Ð');
			table.Add("Ntilde", 'Ñ');
			table.Add("Ograve", 'Ò');
			table.Add("Oacute", 'Ó');
			table.Add("Ocirc", 'Ô');
			table.Add("Otilde", 'Õ');
			table.Add("Ouml", 'Ö');
			table.Add("times", '×');
			table.Add("Oslash", 'Ø');
			table.Add("Ugrave", 'Ù');
			table.Add("Uacute", 'Ú');
			table.Add("Ucirc", 'Û');
			table.Add("Uuml", 'Ü');
			table.Add("Yacute", 'Ý');
			table.Add("THORN", 'Þ');
			table.Add("szlig", 'ß');
			table.Add("agrave", 'à');
			table.Add("aacute", 'á');
			table.Add("acirc", 'â');
			table.Add("atilde", 'ã');
			table.Add("auml", 'ä');
			table.Add("aring", 'å');
			table.Add("aelig", 'æ');
			table.Add("ccedil", 'ç');
			table.Add("egrave", 'è');
			table.Add("eacute", 'é');
			table.Add("ecirc", 'ê');
			table.Add("euml", 'ë');
			table.Add("igrave", 'ì');
			table.Add("iacute", 'í');
			table.Add("icirc", 'î');
			table.Add("iuml", 'ï');
			table.Add("eth", 'ð');
			table.Add("ntilde", 'ñ');
			table.Add("ograve", 'ò');
			table.Add("oacute", 'ó');
			table.Add("ocirc", 'ô');
			table.Add("otilde", 'õ');
			table.Add("ouml", 'ö');
			table.Add("divide", '÷');
			table.Add("oslash", 'ø');
			table.Add("ugrave", 'ù');
			table.Add("uacute", 'ú');
			table.Add("ucirc", 'û');
			table.Add("uuml", 'ü');
			table.Add("yacute", 'ý');
			table.Add("thorn", 'þ');
			table.Add("yuml", 'ÿ');
			table.Add("OElig", 'Œ');
			table.Add("oelig", 'œ');
			table.Add("Scaron", 'Š');
			table.Add("scaron", 'š');
			table.Add("Yuml", 'Ÿ');
			table.Add("fnof", 'ƒ');
			table.Add("circ", 'ˆ');
			table.Add("tilde", '˜');
			table.Add("Alpha", 'Α');
			table.Add("Beta", 'Β');
			table.Add("Gamma", 'Γ');
			table.Add("Delta", 'Δ');
			table.Add("Epsilon", 'Ε');
			table.Add("Zeta", 'Ζ');
			table.Add("Eta", 'Η');
			table.Add("Theta", 'Θ');
			table.Add("Iota", 'Ι');
			table.Add("Kappa", 'Κ');
			table.Add("Lambda", 'Λ');
			table.Add("Mu", 'Μ');
			table.Add("Nu", 'Ν');
			table.Add("Xi", 'Ξ');
			table.Add("Omicron", 'Ο');
			table.Add("Pi", 'Π');
			table.Add("Rho", 'Ρ');
			table.Add("Sigma", 'Σ');
			table.Add("Tau", 'Τ');
			table.Add("Upsilon", 'Υ');
			table.Add("Phi", 'Φ');
			table.Add("Chi", 'Χ');
			table.Add("Psi", 'Ψ');
			table.Add("Omega", 'Ω');
			table.Add("alpha", 'α');
			table.Add("beta", 'β');
			table.Add("gamma", 'γ');
			table.Add("delta", 'δ');
			table.Add("epsilon", 'ε');
			table.Add("zeta", 'ζ');
			table.Add("eta", 'η');
			table.Add("theta", 'θ');
			table.Add("iota", 'ι');
			table.Add("kappa", 'κ');
			table.Add("lambda", 'λ');
			table.Add("mu", 'μ');
			table.Add("nu", 'ν');
			table.Add("xi", 'ξ');
			table.Add("omicron", 'ο');
			table.Add("pi", 'π');
			table.Add("rho", 'ρ');
			table.Add("sigmaf", 'ς');
			table.Add("sigma", 'σ');
			table.Add("tau", 'τ');
			table.Add("upsilon", 'υ');
			table.Add("phi", 'φ');
			table.Add("chi", 'χ');
			table.Add("psi", 'ψ');
			table.Add("omega", 'ω');
			table.Add("thetasym", 'ϑ');
			table.Add("upsih", 'ϒ');
			table.Add("piv", 'ϖ');
			table.Add("ensp", '\u2002');
			table.Add("emsp", '\u2003');
			table.Add("thinsp", '\u2009');
			table.Add("zwnj", '\u200C');
			table.Add("zwj", '\u200D');
			table.Add("lrm", '\u200E');
			table.Add("rlm", '\u200F');
			table.Add("ndash", '–');
			table.Add("mdash", '—');
			table.Add("lsquo", '‘');
			table.Add("rsquo", '’');
			table.Add("sbquo", '‚');
			table.Add("ldquo", '“');
			table.Add("rdquo", '”');
			table.Add("bdquo", '„');
			table.Add("dagger", '†');
			table.Add("Dagger", '‡');
			table.Add("bull", '•');
			table.Add("hellip", '…');
			table.Add("permil", '‰');
			table.Add("prime", '′');
			table.Add("Prime", '″');
			table.Add("lsaquo", '‹');
			table.Add("rsaquo", '›');
			table.Add("oline", '‾');
			table.Add("frasl", '⁄');
			table.Add("euro", '€');
			table.Add("image", 'ℑ');
			table.Add("weierp", '℘');
			table.Add("real", 'ℜ');
			table.Add("trade", '™');
			table.Add("alefsym", 'ℵ');
			table.Add("larr", '←');
			table.Add("uarr", '↑');
			table.Add("rarr", '→');
			table.Add("darr", '↓');
			table.Add("harr", '↔');
			table.Add("crarr", '↵');
			table.Add("lArr", '⇐');
			table.Add("uArr", '⇑');
			table.Add("rArr", '⇒');
			table.Add("dArr", '⇓');
			table.Add("hArr", '⇔');
			table.Add("forall", '∀');
			table.Add("part", '∂');
			table.Add("exist", '∃');
			table.Add("empty", '∅');
			table.Add("nabla", '∇');
			table.Add("isin", '∈');
			table.Add("notin", '∉');
			table.Add("ni", '∋');
			table.Add("prod", '∏');
			table.Add("sum", '∑');
			table.Add("minus", '−');
			table.Add("lowast", '∗');
			table.Add("radic", '√');
			table.Add("prop", '∝');
			table.Add("infin", '∞');
			table.Add("ang", '∠');
			table.Add("and", '∧');
			table.Add("or", '∨');
			table.Add("cap", '∩');
			table.Add("cup", '∪');
			table.Add("int", '∫');
			table.Add("there4", '∴');
			table.Add("sim", '∼');
			table.Add("cong", '≅');
			table.Add("asymp", '≈');
			table.Add("ne", '≠');
			table.Add("equiv", '≡');
			table.Add("le", '≤');
			table.Add("ge", '≥');
			table.Add("sub", '⊂');
			table.Add("sup", '⊃');
			table.Add("nsub", '⊄');
			table.Add("sube", '⊆');
			table.Add("supe", '⊇');
			table.Add("oplus", '⊕');
			table.Add("otimes", '⊗');
			table.Add("perp", '⊥');
			table.Add("sdot", '⋅');
			table.Add("lceil", '⌈');
			table.Add("rceil", '⌉');
			table.Add("lfloor", '⌊');
			table.Add("rfloor", '⌋');
			table.Add("lang", '〈');
			table.Add("rang", '〉');
			table.Add("loz", '◊');
			table.Add("spades", '♠');
			table.Add("clubs", '♣');
			table.Add("hearts", '♥');
			table.Add("diams", '♦');

			// Assigned only after every entry has been added, so the shared field is either null
			// or a complete table.
			s_HtmlCharacter = table;
		}

		/// <summary>
		/// Load data from URL in an object MonoBehaviour
		/// </summary>
		/// <param name="script">MonoBehaviour used for call www coroutine</param>
		/// <param name="url">URL for CallWWW</param>
		/// <param name="endDownload">End loading callback</param>
		/// <param name="error">Erro callback</param>
		/// <param name="list">pass params for callbacks</param>
		public static void CallWWW(MonoBehaviour script, string url, CallBackWWWSucceed endDownload, CallBackWWWFailed error, params object[] list)
		{
			// This overload uses the base defaults: NbCall 0 and TimeOut 0, so there is no retry
			// and no timeout.
			WWWDataUrl wwwDataUrl = new WWWDataUrl(url, endDownload, error, list);
			CallWWW(script, wwwDataUrl);
		}

		/// <summary>
		/// Load form data from URL in an object MonoBehaviour
		/// </summary>
		/// <param name="script">MonoBehaviour used for call www coroutine</param>
		/// <param name="url">URL for CallWWW</param>
		/// <param name="form">form sent to the request</param>
		/// <param name="endDownload">End loading callback</param>
		/// <param name="error">Erro callback</param>
		/// <param name="list">pass params for callbacks</param>
		public static void CallWWW(MonoBehaviour script, string url, WWWForm form, CallBackWWWSucceed endDownload, CallBackWWWFailed error, params object[] list)
		{
			// Same defaults as the URL overload. The form goes to WWW as a POST body.
			WWWDataForm wwwDataForm = new WWWDataForm(url, form, endDownload, error, list);
			CallWWW(script, wwwDataForm);
		}

		/// <summary>
		/// Load form header from URL in an object MonoBehaviour
		/// </summary>
		/// <param name="script">MonoBehaviour used for call www coroutine</param>
		/// <param name="url">URL for CallWWW</param>
		/// <param name="data">data send to the request</param>
		/// <param name="header">headers sent with the request</param>
		/// <param name="endDownload">End loading callback</param>
		/// <param name="error">Erro callback</param>
		/// <param name="list">pass params for callbacks</param>
		public static void CallWWW(MonoBehaviour script, string url, byte[] data, Hashtable header, CallBackWWWSucceed endDownload, CallBackWWWFailed error, params object[] list)
		{
			// Same defaults. A null header makes CreateWWW pick the WWW constructor that takes no
			// headers.
			WWWDataHeader wwwDataForm = new WWWDataHeader(url, header, data, endDownload, error, list);
			CallWWW(script, wwwDataForm);
		}

		/// <summary>
		/// Load the request described by wwwData in an object MonoBehaviour
		/// </summary>
		/// <param name="script">MonoBehaviour used for call www coroutine</param>
		/// <param name="wwwData">all datas sended for CallWWW</param>
		public static void CallWWW(MonoBehaviour script, WWWData wwwData)
		{
			// Defaults to the coroutine path, which is the only path that fires callbacks and
			// events.
			CallWWW(script, wwwData, false);
		}

		/// <summary>
		/// With noWait true the WWW is created directly and no coroutine runs, so no Succeed,
		/// Failed or Loading callbacks and no events fire, and script is not used. The URL check in
		/// CreateWWW can still throw synchronously here.
		/// </summary>
		public static void CallWWW(MonoBehaviour script, WWWData wwwData, bool noWait)
		{
			if (noWait)
				CreateWWW(wwwData);
			else
				script.StartCoroutine(WWWCoroutine(script, wwwData));
		}

		private static WWW CreateWWW(WWWData wwwData)
		{
			string url = wwwData.Url;

			RuntimePlatform platform = Application.platform;
			if (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.Android)
			{
				// http://forum.unity3d.com/threads/android-no-longer-supports-underscores-in-url.205550/
				if (string.IsNullOrEmpty(url) == false)
				{
					// The host starts after "://", or at index 0 when there is no scheme.
					int hostStart = url.IndexOf("://");
					if (hostStart < 0)
						hostStart = 0;
					else
						hostStart += 3;
					// Despite its name, port marks the end of the host part: the first '/' after
					// the host, else the first '?', else the end of the string. Any ":port" suffix
					// lies inside this range.
					int port = url.IndexOf('/', hostStart);
					if (port < 0)
					{
						port = url.IndexOf('?', hostStart);
						if (port < 0)
							port = url.Length;
					}

					int underscoreCheck = url.IndexOf('_', hostStart, port - hostStart);
					if (underscoreCheck >= 0)
						throw new System.NotSupportedException("Android Error: URL contains '_'");
				}
			}

			WWW www;
			// The exact subclass decides the HTTP shape: plain URL, form post, or raw bytes with
			// optional headers.
			if (wwwData is WWWDataUrl)
			{
				www = new WWW(url);
			}
			else if (wwwData is WWWDataForm)
			{
				WWWDataForm wwwDataForm = wwwData as WWWDataForm;
				www = new WWW(url, wwwDataForm.Form);
			}
			else if (wwwData is WWWDataHeader)
			{
				WWWDataHeader wwwDataHeader = wwwData as WWWDataHeader;
				if (wwwDataHeader.Header == null)
					www = new WWW(url, wwwDataHeader.Datas);
				else
					www = new WWW(url, wwwDataHeader.Datas, wwwDataHeader.Header);
			}
			else
			{
				// Any other WWWData subclass ends up here, so a new subclass needs its own branch
				// above.
				throw new System.NotSupportedException(wwwData.GetType() + " unknown");
			}
			return www;
		}

		/// <summary>
		/// Drives one attempt at a request. A retry runs as a new coroutine on the same script and
		/// shares the same wwwData, whose NbCall it has decremented. NbCall 2 therefore allows up
		/// to three attempts in total. Callbacks fire on the final attempt only.
		/// </summary>
		public static IEnumerator WWWCoroutine(MonoBehaviour script, WWWData wwwData)
		{
			WWW www = CreateWWW(wwwData);
			if (www == null)
			{
				if (wwwData != null && wwwData.Failed != null)
					wwwData.Failed(EError.ErrorURL, wwwData.Parameters);
				if (OnWWWFailed != null)
					if (wwwData == null)
						OnWWWFailed(null);
					else
						OnWWWFailed(wwwData.Parameters);
				yield break;
			}

			// Loading with timeout
			if (wwwData.TimeOut > 0)
			{
				// TimeOut is measured in seconds of frame time: Time.deltaTime is subtracted once
				// per frame. For example, a TimeOut of 5 at 60 fps allows about 300 frames.
				float timeOut = wwwData.TimeOut;
				while (!www.isDone && www.error == null && timeOut > 0)
				{
					timeOut -= Time.deltaTime;
					if (wwwData.Loading != null)
						wwwData.Loading(www.progress);
					yield return null;
				}
				// The loop can stop for three reasons. Completion or an error falls through to the
				// result check below; only running out of time counts as a timeout.
				if (!www.isDone && www.error == null)
				{
					if (wwwData.Failed != null)
						wwwData.Failed(EError.ErrorTimeOut, wwwData.Parameters);
					if (OnWWWFailed != null)
						OnWWWFailed(wwwData.Parameters);
					// The timed-out WWW is simply abandoned here and is not retried, even when
					// NbCall is above zero.
					yield break;
				}
			}
			else
			{
				// Loading without timeout
				yield return www;
			}

			// A null error means success.
			if (www.error == null)
			{
				if (wwwData.Succeed != null)
					wwwData.Succeed(www, wwwData.Parameters);
				if (OnWWWSucceed != null)
					OnWWWSucceed(wwwData.Parameters);
			}
			else
			{
				Logger.LogYellow(www.error);
				int number = wwwData.NbCall;
				if (number > 0)
				{
					wwwData.NbCall = number - 1;
					// The retry is a separate coroutine, so this one ends without calling any
					// failure callback.
					script.StartCoroutine(WWWCoroutine(script, wwwData));
				}
				else
				{
					if (wwwData.Failed != null)
						wwwData.Failed(EError.ErrorNetwork, wwwData.Parameters);
					if (OnWWWFailed != null)
						OnWWWFailed(wwwData.Parameters);
				}
			}
		}

		/// <summary>
		/// Convert Ipv4 to uint
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <returns></returns>
		public static uint ToNumericIp(string ipAddress)
		{
			uint num = 0;
			if (!string.IsNullOrEmpty(ipAddress) && System.Net.IPAddress.TryParse(ipAddress, out IPAddress ip))
			{
				byte[] bytes = ip.GetAddressBytes();
				num = (uint)bytes[0] << 24;
				num += (uint)bytes[1] << 16;
				num += (uint)bytes[2] << 8;
				num += (uint)bytes[3];
			}
			return num;
		}
		#endregion

		#region URL

		/// <summary>
		/// Result of ComputeUrl: the unescaped URL, which loses its query part only when Params is
		/// set.
		/// </summary>
		public struct SUrl
		{
			public string Url;
			public Hashtable Params;
		}

		/// <summary>
		/// Splits an unescaped URL into path and query pairs. Both '&amp;' and '=' act as
		/// separators, so "a.php?x=1&amp;y=2" gives ["x","1","y","2"], Url "a.php" and Params
		/// {x:"1", y:"2"}. With an odd piece count, as in "a.php?flag&amp;x=1", the full URL is
		/// kept and Params stays null.
		/// </summary>
		public static SUrl ComputeUrl(string url)
		{
			url = WWW.UnEscapeURL(url);
			SUrl su;
			su.Url = url;
			su.Params = null;
			int i = url.IndexOf('?');
			// The check is i > 0, so a '?' at index 0 is treated as having no query.
			if (i > 0)
			{
				string ps = url.Substring(i + 1);
				string[] psSplit = ps.Split(new char[]{'&', '='});
				int nb = psSplit.Length;
				if (nb % 2 == 0)
				{
					su.Url = url.Substring(0, i);
					su.Params = new Hashtable();
					for (int j = 1; j < psSplit.Length; j+=2)
					{
						su.Params.Add(psSplit[j - 1], psSplit[j]);
					}
				}
			}
			return su;
		}

		/// <summary>
		/// Looks up one query value with the same '&amp;'/'=' split as ComputeUrl, reading the even
		/// indices as names. Example: param "y" in "a?x=1&amp;y=2" returns "2". The comparison is
		/// case-sensitive, and an empty string is returned when the name is absent or there is no
		/// '?'.
		/// </summary>
		public static string FindUrlParam(string url, string param)
		{
			url = WWW.UnEscapeURL(url);
			int i = url.IndexOf('?');
			if (i > 0)
			{
				string ps = url.Substring(i + 1);
				string[] pss = ps.Split(new char[]{'&', '='});
				for (int j = 0; j + 1 < pss.Length; j+=2)
				{
					if (pss[j].Equals(param))
						return pss[j + 1];
				}
			}
			return "";
		}
		#endregion

		#region HTML

		/// <summary>
		/// Replaces every character found as a value in s_HtmlCharacter with its named entity, so
		/// '&amp;' itself becomes "&amp;amp;" and '&lt;' becomes "&amp;lt;". Characters not in the
		/// table are left unchanged.
		/// </summary>
		public static string EncodeHtml(string text)
		{
			if (s_HtmlCharacter == null)
				InitializeHtmlSpecialCharacter();

			// Walks backwards so that replacing one character with a longer entity never shifts
			// the characters still to visit. For example, 'é' becomes "&eacute;".
			for (int i = text.Length - 1; i >= 0; --i)
			{
				// A reverse lookup from character to entity name. The "" passed in is the
				// fallback, and an empty result means the character has no entity.
				string htmlChar = Misc.GetHashtableKey<string, char>(s_HtmlCharacter, text[i], "");
				if (htmlChar.Length > 0)
				{
					text = text.Remove(i, 1);
					text = text.Insert(i, "&" + htmlChar + ";");
				}
			}

			return text;
		}

		/// <summary>
		/// Decodes entities and strips tags in one backward pass, turning any tag whose text
		/// contains "br" into a newline. Example: "a&lt;br/&gt;b" becomes "a\nb".
		/// </summary>
		public static string DecodeHtml(string text)
		{
			bool eraseBalise = false;
			int balisePos = 0;
			for (int i = text.Length - 1; i >= 0 && text.Length > 0; --i)
			{
				// An entity at i is decoded first. Decoding only changes text from i onwards, so
				// the indices still to visit, which are all below i, stay valid.
				DecodeHtmlCharacter(ref text, i);
				// The bounds check is needed because decoding can shorten text and leave i past
				// the end. A '>' marks the end of a tag; the matching '<' is looked for further
				// left.
				if (i < text.Length && text[i] == '>')
				{
					eraseBalise = true;
					balisePos = i;
				}
				else if (eraseBalise && i <= text.Length - 3 && text[i] == '<')
				{
					eraseBalise = false;
					// command is the text between the brackets, for example "br/" for "<br/>". The
					// whole tag, brackets included, is removed.
					string command = text.Substring(i + 1, balisePos - i - 1);
					text = text.Remove(i, balisePos - i + 1);
					if (command.Contains("br"))
						text = text.Insert(i, "\n");
				}
			}
			return text;
		}

		/// <summary>
		/// Rewrites text in place when an entity starts at index i. Every change is a removal at i
		/// followed by an insertion at i, so characters before i never move.
		/// </summary>
		private static void DecodeHtmlCharacter(ref string text, int i)
		{
			int textLength = text.Length;

			if (text[i] != '&')
				return;

			// The hex form must be exactly 8 characters, "&#xHHHH;", read as one big-endian UTF-16
			// unit. For example, "&#x00E9;" gives bytes 0x00 and 0xE9, which is 'é'.
			if (i <= textLength - 8 && text.Substring(i + 1, 2).Equals("#x") && text[i + 7] == ';')
			{
				byte[] bytes = new byte[2];
				bytes[0] = byte.Parse(text.Substring(i + 3, 2), System.Globalization.NumberStyles.HexNumber);
				bytes[1] = byte.Parse(text.Substring(i + 5, 2), System.Globalization.NumberStyles.HexNumber);
				text = text.Remove(i, 8);
				text = text.Insert(i, Encoding.BigEndianUnicode.GetString(bytes));
				return;
			}

			// Clamps the search window so that IndexOf never reads past the end of the string near
			// its tail.
			int maxIndex = (textLength - i < c_HtmlCharacterMaxLength) ? textLength - i : c_HtmlCharacterMaxLength;
			int htmlEndChar = text.IndexOf(';', i, maxIndex);
			// Any ';' inside the window removes the span from '&' to ';' even when the name is not
			// in the table, so an unknown "&foo;" is deleted. Text such as "a & b" with no ';'
			// nearby is left unchanged.
			if (htmlEndChar >= 0)
			{
				if (s_HtmlCharacter == null)
					InitializeHtmlSpecialCharacter();

				// The name lies between '&' and ';'. For example, "&eacute;" yields "eacute",
				// which maps to 'é'.
				string commandHtml = text.Substring(i + 1, htmlEndChar - i - 1);
				text = text.Remove(i, htmlEndChar - i + 1);
				if (s_HtmlCharacter != null && s_HtmlCharacter.ContainsKey(commandHtml))
				{
					char c = (char)s_HtmlCharacter[commandHtml];
					text = text.Insert(i, c + "");
					// A decoded '&' is decoded again in place, so "&amp;lt;" ends up as "<".
					if (c == '&')
						DecodeHtmlCharacter(ref text, i);
				}
			}
		}
		#endregion

		#region Datas

		/// <summary>
		/// Datas shared by every request sent with CallWWW
		/// </summary>
		public abstract class WWWData : TalreVia
		{
			/// <summary>
			/// Every property except NbCall is set once by the constructor.
			/// </summary>
			public string Url { get; private set; }
			public float TimeOut { get; private set; }
			/// <summary>
			/// Counts the retries still allowed. It is internal set so that WWWCoroutine can
			/// decrement it.
			/// </summary>
			public int NbCall { get; internal set; }
			public CallBackWWWSucceed Succeed { get; private set; }
			public CallBackWWWFailed Failed { get; private set; }
			/// <summary>
			/// Optional per-frame progress callback. It is called only while a timeout is active.
			/// </summary>
			public Action<float> Loading { get; private set; }
			public object[] Parameters { get; private set; }

			/// <summary>
			/// The constructors chain down to the full one, filling in nbCall 0, timeOut 0 and
			/// loading null when those are not given.
			/// </summary>
			protected WWWData(string url, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters)
				: this(url, succeed, failed, parameters, 0, 0f)
			{
			}

			protected WWWData(string url, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut)
				: this(url, succeed, failed, parameters, nbCall, timeOut, null)
			{
			}

			protected WWWData(string url, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut, Action<float> loading)
			{
				Url = url;
				Parameters = parameters;
				Failed = failed;
				Succeed = succeed;
				NbCall = nbCall;
				TimeOut = timeOut;
				Loading = loading;
			}
		}

		/// <summary>
		/// Simple request on an URL
		/// </summary>
		public class WWWDataUrl : WWWData
		{
			public WWWDataUrl(string url, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters)
				: base(url, succeed, failed, parameters)
			{
			}

			public WWWDataUrl(string url, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut)
				: base(url, succeed, failed, parameters, nbCall, timeOut)
			{
			}

			public WWWDataUrl(string url, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut, Action<float> loading)
				: base(url, succeed, failed, parameters, nbCall, timeOut, loading)
			{
			}
		}

		/// <summary>
		/// Request sending a form
		/// </summary>
		public class WWWDataForm : WWWData
		{
			public WWWForm Form { get; private set; }

			public WWWDataForm(string url, WWWForm form, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters)
				: base(url, succeed, failed, parameters)
			{
				Form = form;
			}

			public WWWDataForm(string url, WWWForm form, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut)
				: base(url, succeed, failed, parameters, nbCall, timeOut)
			{
				Form = form;
			}
		}

		/// <summary>
		/// Request sending raw datas with optional headers
		/// </summary>
		public class WWWDataHeader : WWWData
		{
			public Hashtable Header { get; private set; }
			public byte[] Datas { get; private set; }

			public WWWDataHeader(string url, Hashtable header, byte[] datas, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters)
				: base(url, succeed, failed, parameters)
			{
				Header = header;
				Datas = datas;
			}

			public WWWDataHeader(string url, Hashtable header, byte[] datas, CallBackWWWSucceed succeed, CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut)
				: base(url, succeed, failed, parameters, nbCall, timeOut)
			{
				Header = header;
				Datas = datas;
			}
		}
		#endregion
	}
}
