using UnityEngine;
using System.Collections.Generic;
using System;

namespace JalbeVio.Data
{
	/// <summary>
	/// This class describes the binary serialization system. will convert basic vars to bytes and from bytes to basic vars
	/// </summary>
    public static class BinarySerializer
    {
        /// <summary>
        /// Shared encoder for writing strings. The string reader builds its own UTF8Encoding with
        /// the same default settings, so both sides agree on plain UTF-8.
        /// </summary>
        private static readonly System.Text.UTF8Encoding s_Encoding = new System.Text.UTF8Encoding();

        // starting point for compression
        private const int c_Max8Bit = 63; // 2^(8-2) - 1 (first bits allow for length)
        /// <summary>
        /// The top two bits of the first byte tag the length: 00 is one byte up to 63, 01 is two
        /// bytes up to 16383, 10 is four bytes up to 1073741823, and 11 is a tag byte followed by
        /// four raw bytes. Example: 300 (0x012C) is written as 0x41 0x2C.
        /// </summary>
        private const int c_Max16Bit = 16383; // 2^(16-2) - 1 (first bits allow for length)
        /// <summary>
        /// Anything above this takes the five-byte form, including every negative int or short cast
        /// to uint. Example: -1 is written as 0xC0 0xFF 0xFF 0xFF 0xFF.
        /// </summary>
        private const int c_Max32Bit = 1073741823; // 2^(32-2) - 1 (first bits allow for length)

        #region Serializers

        /// <summary>
        /// Serializes the objects in bytes, accepted for serialization : IBinarySerializer, int, uint, bool, string, float
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>byte.List</returns>
        public static List<byte> SerializeB(this object value)
        {
            // serialize an enum (we suppose a 32 bit int)
            if (value.GetType().IsEnum)
                return ((int)value).SerializeB();
            else if (value is IBinarySerializer) // if the value is a custom serialize
                return ((IBinarySerializer)value).SerializeB();
            else if (value is bool) // if the value is a boolean
                return ((bool)value).SerializeB();
            else if (value is uint)  // if the value is an uint
                return ((uint)value).SerializeB();
            else if (value is int)  // if the value is an int
                return ((int)value).SerializeB();
            else if (value is byte)  // if the value is an byte
                return ((byte)value).SerializeB();
            else if (value is short)  // if the value is an short
                return ((short)value).SerializeB();
            else if (value is float)  // if the value is a float
                return ((float)value).SerializeB();
            else if (value is string)  // if the value is a string
                return ((string)value).SerializeB();
            else if (value is Vector2)  // if the value is a Vector2
                return ((Vector2)value).SerializeB();
            else if (value is Vector3)  // if the value is a Vector3
                return ((Vector3)value).SerializeB();
            else if (value is Color)  // if the value is a Color
                return ((Color)value).SerializeB();
			else if (value is Quaternion)  // if the value is a Quaternion
				return ((Quaternion)value).SerializeB();
            else
                throw new NotImplementedException(value.GetType().ToString());
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        /// <remarks>Byte was the only type needing a different prime-serialize</remarks>
        public static List<byte> SerializeB(this byte value)
        {
            // Written raw with no length tag, so it must be read back with the byte overload. The
            // uint reader would take bits of a value above 63 as a length tag.
            List<byte> res = new List<byte>();
            res.Add(value);
            return res;
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this short value)
        {
            // warning -> implemented unsigned serialization (the sign bit takes a place)
            return ((uint)value).SerializeB();
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this ushort value)
        {
            // A ushort is at most 65535, so this takes one, two or four bytes, never five.
            return ((uint)value).SerializeB();
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this bool value)
        {
            // Stored as the tagged value 0 or 1, which is one byte either way. The reader treats
            // any nonzero value as true.
            return (value ? 1 : 0).SerializeB();
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this int value)
        {
            // warning -> implemented unsigned serialization (the sign bit takes a place)
            return ((uint)value).SerializeB();
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this uint value)
        {
            // get the bytes values
            byte byte1 = (byte)(value >> 24);
            // Each cast keeps only the low eight bits of the shifted value, so byte1 is the most
            // significant byte and byte4 the least.
            byte byte2 = (byte)(value >> 16);
            byte byte3 = (byte)(value >> 8);
            byte byte4 = (byte)(value);
            // tells what representation we have to use
            if (value <= c_Max8Bit)
                return new List<byte>() { byte4 };
            else if (value <= c_Max16Bit)
                return new List<byte>() { (byte)(0x40 | byte3), byte4 };
            else if (value <= c_Max32Bit)
                return new List<byte>() { (byte)(0x80 | byte1), byte2, byte3, byte4 };
            else
                return new List<byte>() { (byte)(0xC0), byte1, byte2, byte3, byte4 };
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this long value)
        {
            // Written as two independently tagged uints, high half first, and the reader must use
            // the same order. Example: 5 takes two bytes (0x00 0x05), and -1 takes ten.
            List<byte> res = new List<byte>();
            res.AddRange(((uint)(value >> 32)).SerializeB());
            res.AddRange(((uint)value).SerializeB());
            return res;
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this ulong value)
        {
            // Reinterpreted bit for bit as long, so it round-trips through the long reader.
            return ((long)value).SerializeB();
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this float value)
        {
            // Four raw bytes in the machine's byte order, with no tag. The reader also uses
            // BitConverter, so both ends must share endianness.
            return new List<byte>(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this double value)
        {
            // Eight raw bytes in the machine's byte order, with no tag.
            return new List<byte>(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this string value)
        {
            // The length prefix counts UTF-8 bytes, not characters. Example: "é" is one character
            // but two bytes, so its prefix is 2.
            byte[] bytes = s_Encoding.GetBytes(value);
            var res = new List<byte>();
            // add the length to res
            res.AddRange(bytes.Length.SerializeB());
            // add the string to res
            res.AddRange(bytes);
            return res;
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this Vector2 value)
        {
            // Two raw floats in x, y order, 8 bytes in all. The reader relies on this order.
            List<byte> res = new List<byte>();
            res.AddRange(value.x.SerializeB());
            res.AddRange(value.y.SerializeB());
            return res;
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this Vector3 value)
        {
            // Three raw floats in x, y, z order, 12 bytes in all.
            List<byte> res = new List<byte>();
            res.AddRange(value.x.SerializeB());
            res.AddRange(value.y.SerializeB());
            res.AddRange(value.z.SerializeB());
            return res;
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this Vector4 value)
        {
            // Four raw floats in x, y, z, w order, 16 bytes in all.
            List<byte> res = new List<byte>();
            res.AddRange(value.x.SerializeB());
            res.AddRange(value.y.SerializeB());
            res.AddRange(value.z.SerializeB());
			res.AddRange(value.w.SerializeB());
            return res;
        }

        /// <summary>
        /// Serializes the value in a list of byte
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>Serialized value</returns>
        public static List<byte> SerializeB(this Color value)
        {
            // Four raw floats in r, g, b, a order, 16 bytes in all.
            List<byte> res = new List<byte>();
            res.AddRange(value.r.SerializeB());
            res.AddRange(value.g.SerializeB());
            res.AddRange(value.b.SerializeB());
            res.AddRange(value.a.SerializeB());
            return res;
        }

        /// <summary>
        /// Stored as Euler angles, 12 bytes instead of 16. The reader rebuilds the same rotation,
        /// but its four components may differ from the input, for example all four with flipped
        /// signs.
        /// </summary>
        public static List<byte> SerializeB(this Quaternion value)
        {
            // Euler angles are in degrees. Quaternion.Euler on the read side expects degrees too.
            return value.eulerAngles.SerializeB();
        }

        #endregion

        #region UnSerializers

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// PASS BY REF (OBLIGATORY)
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, ref object res)
        {
			// Each List overload copies the whole list into a new array on every call. idx still
			// lines up because the array keeps the list's element order.
			buffer.ToArray().UnSerializeB(ref idx, ref res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB<T>(this List<byte> buffer, ref int idx, out T res) where T : new()
        {
            // Only types implementing IBinarySerializer are actually read. Any other T logs a
            // warning and yields default(T).
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out byte res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out short res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out ushort res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out bool res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out int res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out uint res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out long res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out ulong res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out float res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out double res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out string res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out Vector2 res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out Vector3 res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out Vector4 res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        /// <summary>
        /// Unserialize a value from a bytes list.
        /// DOES NOT PASS BY REF
        /// </summary>
        /// <param name="buffer">Buffer to read</param>
        /// <param name="idx">Index to read at</param>
        /// <param name="res">Value to unserialize</param>
        public static void UnSerializeB(this List<byte> buffer, ref int idx, out Color res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }

        public static void UnSerializeB(this List<byte> buffer, ref int idx, out Quaternion res)
        {
            buffer.ToArray().UnSerializeB(ref idx, out res);
        }
		#endregion

		#region BYTE[]
		/// <summary>
		/// res must already hold an instance, because its runtime type picks the decoder. It is
		/// then either filled in place or replaced.
		/// </summary>
		public static void UnSerializeB(this byte[] buffer, ref int idx, ref object res)
		{
			// passed by ref to mek sure the value was passed
			if (res == null)
			{
				// A null res has no type to dispatch on, so this logs, pauses the editor, and
				// leaves idx unchanged.
				Logger.LogRed("Serializer::Unserialized - NullReff Passed by ref");
				Debug.Break();
				return;
			}

			System.Type type = res.GetType();

			// if the object is an enum
			if (type.IsEnum)
			{
				// Enums are read as a tagged int, and res is replaced by a boxed int rather than a
				// value of the enum type.
				int intVal = new int();
				buffer.UnSerializeB(ref idx, out intVal);
				res = intVal;
				return;
			}
			// if the object is a custom serializable
			if (res is IBinarySerializer)
				((IBinarySerializer)res).UnSerializeB(buffer, ref idx);
				// if we dont have a unserializer for the type
			else
			{
				// Only enums and IBinarySerializer are handled here. A boxed primitive passed as
				// object ends up in this branch, and idx does not move.
				Logger.LogYellow("Serializer::Unserialized - " + type + " is undefined");
				Debug.Break();
			}
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB<T>(this byte[] buffer, ref int idx, out T res) where T : new()
		{
			T buff;
			// For reference types default(T) is null, so an instance is created for the type test
			// and for UnSerializeB to fill. Value types start from default(T).
			if (default(T) == null)
				buff = new T();
			else
				buff = default(T);

			// if the object is a custom serializable
			if (buff is IBinarySerializer)
			{
				IBinarySerializer boxed = (IBinarySerializer)buff;
				boxed.UnSerializeB(buffer, ref idx);
				res = (T)boxed;
			}
			// if we dont have a unserializer for the type
			else
			{
				// For unsupported types idx is left unchanged, so the caller's position in the
				// buffer does not advance.
				Logger.LogYellow("Serializer::Unserialized - " + typeof(T) + " is undefined");
				res = default(T);
			}
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out byte res)
		{
			// Reads exactly one untagged byte. An idx past the end throws
			// IndexOutOfRangeException.
			res = buffer[idx++];
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out short res)
		{
			uint uintVal;
			buffer.UnSerializeB(ref idx, out uintVal);
			// A short written sign-extended casts back to the same value. Example: 0xFFFFFFFF
			// becomes -1.
			res = (short)uintVal;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out ushort res)
		{
			uint uintVal;
			buffer.UnSerializeB(ref idx, out uintVal);
			res = (ushort)uintVal;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out bool res)
		{
			uint intVal;
			buffer.UnSerializeB(ref idx, out intVal);
			// Any nonzero value counts as true, not only 1.
			res = (intVal != 0);
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out int res)
		{
			uint uintVal;
			buffer.UnSerializeB(ref idx, out uintVal);
			// The cast reinterprets the bits, so the five-byte form of -1 comes back as -1.
			res = (int)uintVal;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out uint res)
		{
			byte byteVal;
			uint nbBytes;
			// test the first bits
			byteVal = buffer[idx++];
			// A tag of 0 means no further bytes and 1 means one more. Tag 2 needs three more and
			// tag 3 needs four, one more than the tag value, hence the increment below.
			nbBytes = (uint)(byteVal >> 6);
			// all 2bits shifted for length are matched on any four bytes msb
			if (nbBytes > 1)
				nbBytes++;

			// create res (delete the shifted bits for length)
			res = byteVal & 0x3Fu;
			// shift res until the end
			while (nbBytes > 0)
			{
				// Remaining bytes are folded in most significant first. Example: 0x41 0x2C masks
				// to 1, then 1 << 8 | 0x2C gives 300. In the five-byte form the masked tag is 0,
				// so the four raw bytes fill all 32 bits. Running off the end throws after idx has
				// already moved.
				res <<= 8;
				res |= buffer[idx++];
				nbBytes--;
			}
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out long res)
		{
			// High half first, matching the writer. The cast to long comes before the shift so the
			// top 32 bits are not lost.
			uint uintVal;
			buffer.UnSerializeB(ref idx, out uintVal);
			res = (long)uintVal << 32;
			buffer.UnSerializeB(ref idx, out uintVal);
			// uintVal is zero-extended, so the OR leaves the high half intact.
			res |= uintVal;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out ulong res)
		{
			long longVal;
			buffer.UnSerializeB(ref idx, out longVal);
			// Reinterprets the bits, so values above long.MaxValue round-trip.
			res = (ulong)longVal;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out float res)
		{

			// Throws if fewer than four bytes remain at idx. idx only advances after a successful
			// read.
			res = BitConverter.ToSingle(buffer, idx);
			idx += 4;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out double res)
		{

			// Throws if fewer than eight bytes remain at idx.
			res = BitConverter.ToDouble(buffer, idx);
			idx += 8;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out string res)
		{
			int length;
			// length is the UTF-8 byte count written by the serializer. idx now points at the
			// first byte of the text.
			buffer.UnSerializeB(ref idx, out length);

			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			// With the default constructor, invalid byte sequences decode to replacement
			// characters instead of throwing.
			res = encoding.GetString(buffer, idx, length);

			idx += length;
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out Vector2 res)
		{
			// Fields are read in the writer's x, y order.
			buffer.UnSerializeB(ref idx, out res.x);
			buffer.UnSerializeB(ref idx, out res.y);
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out Vector3 res)
		{
			// Fields are read in the writer's x, y, z order.
			buffer.UnSerializeB(ref idx, out res.x);
			buffer.UnSerializeB(ref idx, out res.y);
			buffer.UnSerializeB(ref idx, out res.z);
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out Vector4 res)
		{
			// Fields are read in the writer's x, y, z, w order.
			buffer.UnSerializeB(ref idx, out res.x);
			buffer.UnSerializeB(ref idx, out res.y);
			buffer.UnSerializeB(ref idx, out res.z);
			buffer.UnSerializeB(ref idx, out res.w);
		}

		/// <summary>
		/// Unserialize a value from a bytes list.
		/// DOES NOT PASS BY REF
		/// </summary>
		/// <param name="buffer">Buffer to read</param>
		/// <param name="idx">Index to read at</param>
		/// <param name="res">Value to unserialize</param>
		public static void UnSerializeB(this byte[] buffer, ref int idx, out Color res)
		{
			// Fields are read in the writer's r, g, b, a order.
			buffer.UnSerializeB(ref idx, out res.r);
			buffer.UnSerializeB(ref idx, out res.g);
			buffer.UnSerializeB(ref idx, out res.b);
			buffer.UnSerializeB(ref idx, out res.a);
		}

		public static void UnSerializeB(this byte[] buffer, ref int idx, out Quaternion res)
		{
			UnityEngine.Vector3 euler;
			buffer.UnSerializeB(ref idx, out euler);
			// Rebuilt from the degrees written by the Quaternion serializer. That serializer
			// stores eulerAngles, so the rotation matches the one written.
			res = Quaternion.Euler(euler);
		}
		#endregion
	}
	//----------------------------------------------------
}
