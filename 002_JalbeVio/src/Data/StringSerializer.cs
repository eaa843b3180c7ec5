/*
 * Converts values to a compact text form and parses them back from a shared buffer using a moving
 * index. SerializeS picks a writer by runtime type: numbers become plain or invariant-culture
 * text, strings become quoted escaped literals, and vectors, quaternions and colors become
 * parenthesized comma lists. Reading is driven either by an existing value's runtime type or by a
 * generic type parameter. Each reader advances idx past what it consumed, so callers can read
 * several values in turn from one string. IStringSerializer types write and read themselves, and
 * most parse failures are logged and pause the Unity editor.
 */
using UnityEngine;
using JalbeVio;

using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace JalbeVio.Data
{
	public static class StringSerializer
	{
		//Serialize to string
		public static string SerializeS(this object value)
		{
			{	//value-types BUILTIN FIRST FOAR SPEED
				// Type tests run in a fixed order and the first match wins. Builtin value types
				// come first, then strings, Unity vector types and IStringSerializer
				// implementations; any other type throws NotImplementedException carrying the type
				// name.
				if (value is Byte) {	return Serialize((Byte)value);		}
				if (value is Int16) {	return Serialize((Int16)value);		}
				if (value is Boolean) {	return Serialize((Boolean)value);	}
				if (value is UInt32) {	return Serialize((UInt32)value);	}
				// Enums share the Int32 path, so an enum value is written as its integer and read
				// back by the same Int32 parser.
				if (value is Int32 || value.GetType().IsEnum) {	return Serialize((Int32)value);	}
				if (value is Int64) {	return Serialize((Int64)value);		}
				if (value is Single) {	return Serialize((Single)value);		}
				if (value is Double) {	return Serialize((Double)value);		}

				if (value is String) {	return Serialize((String)value);		}
			
				// The vector overloads produce "(x, y)" style text, and the vector readers further
				// down rely on its parentheses and ", " separators.
				if (value is Vector2) {	return Serialize((Vector2)value);	}
				if (value is Vector3) {	return Serialize((Vector3)value);	}
				if (value is Color) {	return Serialize((Color)value);		}
				if (value is Quaternion) {	return Serialize((Quaternion)value);		}

				// A custom type's output is inserted as-is, so its own UnSerializeS must consume
				// exactly what it wrote.
				if (value is IStringSerializer) {	return Serialize((IStringSerializer)value);		}
				throw new NotImplementedException(value.GetType().ToString());
			}
		}
		
		//Serialize to Xml
		//You assume that all nodes that this object serialize to saves in tableNode, and remove them from it if it has the nodename
		public static string SerializeS(this object value,XmlDocument xmlDoc,XmlNode tableNode)
		{
			//XMLSERIALIZERS
			
			if (value is Hashtable)		{	CollectionSerializer.ToXML((Hashtable)value,xmlDoc,tableNode);		}	//OTHERS
			
			else {	return SerializeS(value);	}
			// Reached only for a Hashtable, whose content went into tableNode as XML nodes, so the
			// returned string is empty; every other value has already returned its plain string
			// form.
			return "";
		}
		
		//SERIALIZERS
		//General data
		private static string Serialize(Byte value) {	return value.ToString();		}
		private static string Serialize(Int16 value) {	return value.ToString();		}
		private static string Serialize(Boolean value) {			return value.ToString();		}
		private static string Serialize(UInt32 value) {	return value.ToString();	}
		private static string Serialize(Int32 value) {	return value.ToString();	}
		private static string Serialize(Int64 value) {	return value.ToString();	}		
		/// <summary>
		/// Floats and doubles use the invariant culture, so the decimal mark is always '.', and the
		/// readers parse them back with the same culture.
		/// </summary>
		private static string Serialize(Single value) {	return value.ToString(System.Globalization.CultureInfo.InvariantCulture);		}
		private static string Serialize(Double value) {	return value.ToString(System.Globalization.CultureInfo.InvariantCulture);	}
		
		private static string Serialize(String value) {
			StringBuilder builder = new StringBuilder();
			builder.Append("\"");
			foreach (char c in value.ToCharArray()) {
				if (c == '"') {		builder.Append("\\\"");		}
				else if (c == '\\') {	builder.Append("\\\\");		}
				else if (c == '\b') {	builder.Append("\\b");		}
				else if (c == '\f') {	builder.Append("\\f");		}
				else if (c == '\n') {	builder.Append("\\n");		}
				else if (c == '\r') {	builder.Append("\\r");		}
				else if (c == '\t') {	builder.Append("\\t");		}
				else {
					int codepoint = Convert.ToInt32(c);
					if ((codepoint >= 32) && (codepoint <= 126)) {
						builder.Append(c);
					} else {
						builder.Append("\\u" + Convert.ToString(codepoint, 16).PadLeft(4, '0'));
					}
				}
			}
			builder.Append("\"");
			return builder.ToString();
		}
		
		//Vectors and colors
		private static string Serialize(Vector2 value) {	return "(" + Serialize(value.x) + ", " + Serialize(value.y) + ")";		}
		private static string Serialize(Vector3 value) {	return "(" + Serialize(value.x) + ", " + Serialize(value.y) + ", " + Serialize(value.z) + ")";		}
		/// <summary>
		/// Unity's Color.ToString starts with "RGBA", so dropping the first four characters leaves
		/// the parenthesized component list that the Color reader splits.
		/// </summary>
		private static string Serialize(Color value) {	return value.ToString().Substring(4);	}
		
		private static string Serialize(Quaternion value) {	return "(" + Serialize(value.x) + ", " + Serialize(value.y) + ", " + Serialize(value.z) + ", " + Serialize(value.w) + ")";		}
		
		private static string Serialize(IStringSerializer value) {	return value.SerializeS();		}

		//Unserialize from string
		public static void UnSerializeS(this string buffer,ref Int32 idx,ref object res)
		{
			// res must be non-null because its runtime type selects the reader. The parsed value
			// then replaces res, so value types come back as new boxes.
			if (res == null) {	Logger.LogRed("Serializer::Unserialized - NullReff Passed by ref");		Debug.Break();	}
			Type t = res.GetType();
			if (t == typeof(string)) {	String s;	UnSerializeS(buffer,ref idx,out s);	res = s;	}
			else if (t == typeof(Byte)) {	Byte r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Int16)) {	Int16 r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Boolean)) {	Boolean r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(UInt32)) {	UInt32 r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Int32) || t.IsEnum) {	Int32 r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Int64)) {	Int64 r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Single)) {	Single r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Double)) {	Double r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Vector2)) {	Vector2 r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Vector3)) {	Vector3 r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Color)) {	Color r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (t == typeof(Quaternion)) {	Quaternion r;	UnSerialize(buffer,ref idx,out r);	res = r;	}
			else if (res is IStringSerializer) {	((IStringSerializer)res).UnSerializeS(buffer,ref idx);	}
			else {Logger.LogYellow("Serializer::Unserialized - "+t+" is undefined");	Debug.Break();}
		}
		
		//Unserialize using template (this parse out an object from the end of a buffer at idx)
		public static void UnSerializeS<T>(this string buffer, ref Int32 idx,out T res) where T:new()
		{
			// The branch is chosen from T itself, so the caller needs no instance. String cannot
			// be T because it lacks a parameterless constructor, so strings use the String
			// overload instead.
			Type t = typeof(T);
			if (t == typeof(Boolean)) {	Boolean r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Byte)) { Byte r; UnSerialize(buffer, ref idx, out r); res = (T)(object)r; }
			else if (t == typeof(Int16)) { Int16 r; UnSerialize(buffer, ref idx, out r); res = (T)(object)r; }
			else if (t == typeof(UInt32)) {	UInt32 r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Int32) || t.IsEnum) {	Int32 r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Single)) {	Single r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Double)) {	Double r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Color)) {	Color r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Vector2)) {	Vector2 r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Vector3)) {	Vector3 r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else if (t == typeof(Quaternion)) {	Quaternion r;	UnSerialize(buffer, ref idx, out r);	res = (T)(object)r;	}
			else
			{
				// Reference types get a fresh instance from new T(), while value types keep their
				// default, so there is always an object to fill in.
				T r = (T)(default(T)==null?new T():default(T));
				// Boxing before the call lets a struct implementing IStringSerializer keep the
				// changes its UnSerializeS makes; unboxing then copies the filled value back into
				// res.
				if (r is IStringSerializer) {	object boxed = r;	((IStringSerializer)boxed).UnSerializeS(buffer, ref idx);	res = (T)boxed;	}
				else {Logger.LogYellow("Serializer::Unserialized - "+t+" is undefined");	res = default(T);	}
			}

		}
		
		
		
		//PARSING FROM A BUFFER
		
		public static void UnSerializeS(this string buffer, ref Int32 idx, out String res)
		{
			//String components
			String r = "";
			
			//Individual character
			char c;

			//Eat leading whitespace
			EatWhitespace(buffer, ref idx);
			// After skipping whitespace, the next character is consumed as the opening quote
			// without being checked, so idx must point at or before a quoted literal.
			c = buffer[idx++];
		 
			//Process characters until closing brace
			bool closed = false;
			// Each pass consumes one character. After the closing quote, idx points at whatever
			// follows the literal.
			while (!closed) {
				//Get a character with an error check
				if (idx == buffer.Length)	break;
				c = buffer[idx++];
			
				//Quote marks the end of the string
				if (c == '"') {
					closed = true;
					break;
					
				//Probably an escape character
				} else if (c == '\\') {
					//A proper escape
					if (idx == buffer.Length)	break;
					// Recognizes the escapes the writer emits, plus \/. Any other escaped
					// character is dropped and not added to r.
					c = buffer[idx++];
					if (c == '"')
						r += '"'	;
					else if (c == '\\')
						r += '\\';
					else if (c == '/')
						r += '/';
					else if (c == 'b')
						r += '\b';
					else if (c == 'f')
						r += '\f';
					else if (c == 'n')
						r += '\n';
					else if (c == 'r')
						r += '\r';
					else if (c == 't')
						r += '\t';
					else if (c == 'u') {
						//A scary one
						Int32 remainingLength = buffer.Length - idx;
						if (remainingLength < 4)	break;
						UInt32 codepoint = uint.Parse(buffer.Substring(idx, 4), System.Globalization.NumberStyles.HexNumber);
						r += (Char)codepoint;
						idx += 4;
					}
					
				//Just a normal char
				} else {
					r += c;
				}
			}
		 
			// Reached when the buffer ends before a closing quote: the caller receives an empty
			// string, idx is left at the end of the buffer, and the editor is paused.
			if (!closed) {
				res = "";
				Logger.LogRed("Error","string is invalid, please check it's loading way");
				Logger.LogRed("Error",buffer);
				UnityEngine.Debug.Break();
				return;
			}
			
			res = r;
		}
		
		
		/// <summary>
		/// Moves index past spaces, tabs and newlines only, stopping at the first other character
		/// or at the end of json.
		/// </summary>
		private static void EatWhitespace(String json, ref Int32 index)
		{
			while (index < json.Length)
			{
				if (" \t\n\r".IndexOf(json[index]) == -1)
					break;
				index++;
			}
		}
		
		
		/// <summary>
		/// Lets a custom type read itself starting at idx; the implementation is responsible for
		/// advancing idx.
		/// </summary>
		private static void UnSerialize(this string buffer,ref Int32 idx,IStringSerializer res)
		{	//NOTHING HERE THIS WOULD BE !!! DANGEROUS !!!
			res.UnSerializeS(buffer, ref idx);	
		}
		
		
		//General Data
		private static void UnSerialize(String buffer,ref Int32 idx,out Byte res)
		{
			// Every number reader takes the token from idx up to the next space, comma, semicolon
			// or parenthesis (or the buffer end) and sets idx one past that separator. For
			// example, "12,7" read from 0 parses "12" and leaves idx at 3.
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep, idx);
			if (nextSep == -1) {	nextSep = buffer.Length;	}
			// On a parse failure the out value is TryParse's zero and the token is logged, but idx
			// still moves on so reading can continue.
			if (!Byte.TryParse(buffer.Substring(idx,nextSep-idx), out res))
			{
				Logger.LogRed("Error", "byte is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep+1;
		}
		
		private static void UnSerialize(String buffer, ref Int32 idx, out Int16 res)
		{
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep, idx);
			if (nextSep == -1) { nextSep = buffer.Length; }
			if (!Int16.TryParse(buffer.Substring(idx, nextSep - idx), out res))
			{
				Logger.LogRed("Error", "short is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep + 1;
		}

		/// <summary>
		/// Boolean.TryParse accepts "True" and "False" regardless of case, which matches the
		/// writer's Boolean.ToString output.
		/// </summary>
		private static void UnSerialize(String buffer,ref Int32 idx,out Boolean res)
		{
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep,idx);
			if (nextSep == -1) {	nextSep = buffer.Length;	}
			if (!Boolean.TryParse(buffer.Substring(idx,nextSep-idx),out res))
			{
				Logger.LogRed("Error", "bool is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep+1;
		}
		
		private static void UnSerialize(String buffer,ref Int32 idx,out UInt32 res)
		{
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep,idx);
			if (nextSep == -1) {	nextSep = buffer.Length;	}
			if (!UInt32.TryParse(buffer.Substring(idx,nextSep-idx),out res))
			{
				Logger.LogRed("Error", "uint is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep+1;
		}
		
		private static void UnSerialize(String buffer,ref Int32 idx,out Int32 res)
		{
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep,idx);
			if (nextSep == -1) {	nextSep = buffer.Length;	}
			if (!Int32.TryParse(buffer.Substring(idx,nextSep-idx),out res))
			{
				Logger.LogRed("Error", "int is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep+1;
		}

		private static void UnSerialize(String buffer, ref Int32 idx, out Int64 res)
		{
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep, idx);
			if (nextSep == -1) { nextSep = buffer.Length; }
			if (!Int64.TryParse(buffer.Substring(idx, nextSep - idx), out res))
			{
				Logger.LogRed("Error", "long is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep + 1;
		}

		private static void UnSerialize(String buffer,ref Int32 idx,out Single res)
		{
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep,idx);
			if (nextSep == -1) {	nextSep = buffer.Length;	}
			// Float style and the invariant culture mirror the writer. Since ',' is already a
			// separator, a token never contains a thousands mark.
			if (!Single.TryParse(buffer.Substring(idx,nextSep-idx),System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out res))
			{
				Logger.LogRed("Error", "float is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep+1;
		}
		
		private static void UnSerialize(String buffer,ref Int32 idx,out Double res)
		{
			Char[] sep = " ,;()".ToCharArray();
			Int32 nextSep = buffer.IndexOfAny(sep,idx);
			if (nextSep == -1) {	nextSep = buffer.Length;	}
			if (!Double.TryParse(buffer.Substring(idx,nextSep-idx),System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out res))
			{
				Logger.LogRed("Error", "double is invalid, please check it's loading way");
				Logger.LogRed("Error", buffer.Substring(idx, nextSep - idx));
				UnityEngine.Debug.Break();
			}
			idx = nextSep+1;
		}
		
		//vectors and colors
		private static void UnSerialize(String buffer,ref Int32 idx,out Vector2 res)
		{
			// The pre-increment skips the opening parenthesis. Split with a count of 2 leaves the
			// rest of the buffer in the second piece, and the float reader stops that piece at its
			// ')' or next separator.
			Int32 i = 0;
			Char[] sep = " ,;(".ToCharArray();
			String[] ss = buffer.Substring(++idx).Split(sep,2,StringSplitOptions.RemoveEmptyEntries);
			UnSerialize(ss[0],ref i,out res.x);
			i = 0;
			UnSerialize(ss[1],ref i,out res.y);
			// Moves idx just past the first ')' after the opening one. For example, "(1, 2);" read
			// from 0 leaves idx at 6, on the ';'.
			idx += buffer.Substring(idx).IndexOf(')')+1;
		}
		
		private static void UnSerialize(String buffer,ref Int32 idx,out Vector3 res)
		{
			Int32 i = 0;
			Char[] sep = " ,;(".ToCharArray();
			// Same scheme with three pieces; z is read from the remainder piece.
			String[] ss = buffer.Substring(++idx).Split( sep ,3,StringSplitOptions.RemoveEmptyEntries);
			UnSerialize(ss[0],ref i,out res.x);
			i = 0;
			UnSerialize(ss[1],ref i,out res.y);
			i = 0;
			UnSerialize(ss[2],ref i,out res.z);
			idx += buffer.Substring(idx).IndexOf(')')+1;
		}
		
		private static void UnSerialize(String buffer,ref Int32 idx,out Color res)
		{
			Int32 i = 0;
			Char[] sep = " ,;(".ToCharArray();
			// Reads r, g, b and a in that order from the list left after the Color writer drops
			// "RGBA".
			String[] ss = buffer.Substring(++idx).Split( sep ,4,StringSplitOptions.RemoveEmptyEntries);
			UnSerialize(ss[0],ref i,out res.r);
			i = 0;
			UnSerialize(ss[1],ref i,out res.g);
			i = 0;
			UnSerialize(ss[2],ref i,out res.b);
			i = 0;
			UnSerialize(ss[3],ref i,out res.a);
			idx += buffer.Substring(idx).IndexOf(')')+1;
		}
		
		private static void UnSerialize(String buffer,ref Int32 idx,out Quaternion res)
		{
			Int32 i = 0;
			Char[] sep = " ,;(".ToCharArray();
			String[] ss = buffer.Substring(++idx).Split( sep ,4,StringSplitOptions.RemoveEmptyEntries);	
			UnSerialize(ss[0],ref i,out res.x);
			i = 0;
			UnSerialize(ss[1],ref i,out res.y);
			i = 0;
			UnSerialize(ss[2],ref i,out res.z);
			i = 0;
			UnSerialize(ss[3],ref i,out res.w);
			idx += buffer.Substring(idx).IndexOf(')')+1;
		}
		
		
		
	}
}
