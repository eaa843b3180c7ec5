/*
 * Round trips values through the data helpers: Hashtables through binary and JSON, vectors,
 * quaternions and numbers through the string serializer, text through the keyed scramble, and
 * plain values through the binary serializer. Each test encodes, decodes and compares, so a change
 * to either side of a format shows up here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using JalbeVio.Data;
using UnityEngine;
using Xunit;

public class DataTests
{
	[Fact]
	public void AHashtableComesBackFromItsBinaryForm()
	{
		Hashtable table = new Hashtable { { "Rev", 3 }, { "Name", "Solleria" }, { "Volume", 0.5f }, { "On", true }, { "Inner", new Hashtable { { "Value", 7 } } } };

		// Nested tables and mixed value types come back with their types intact.
		Hashtable back = table.ToBinary(false).HashtableFromBinary();

		Assert.Equal(3, (int)back["Rev"]);
		Assert.Equal("Solleria", back["Name"]);
		Assert.Equal(0.5f, (float)back["Volume"]);
		Assert.True((bool)back["On"]);
		Assert.Equal(7, (int)((Hashtable)back["Inner"])["Value"]);
	}

	[Fact]
	public void JsonThatIsNotAnObjectGivesNoHashtable()
	{
		// An array or broken text gives null as a Hashtable, while the array still parses as an
		// ArrayList.
		Assert.Null("[1, 2]".HashtableFromJson());
		Assert.Null("{ broken".HashtableFromJson());
		Assert.Equal(2, "[1, 2]".ArrayListFromJson().Count);
	}

	[Fact]
	public void VectorsAndNumbersRoundTripThroughTheStringSerializer()
	{
		string text = new Vector3(1.5f, -2f, 3.5f).SerializeS();
		int idx = 0;
		Vector3 v;
		// idx is a read cursor, moved past whatever UnSerializeS consumed.
		text.UnSerializeS(ref idx, out v);
		Assert.Equal(new Vector3(1.5f, -2f, 3.5f), v);

		// An empty string gives back the supplied default.
		Assert.Equal(Quaternion.identity, Str.FromString("", Quaternion.identity));
		Assert.Equal(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), Str.FromString(Str.ToString(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f)), Quaternion.identity));
	}

	[Fact]
	public void VectorsAndRotationsKeepTheirDecimalsThroughTheStringSerializer()
	{
		Assert.Equal(new Vector3(1.2345f, -0.0625f, 100.75f), Str.FromString(Str.ToString(new Vector3(1.2345f, -0.0625f, 100.75f)), Vector3.zero));
		Assert.Equal(new Vector2(0.125f, 3.33f), Str.FromString(Str.ToString(new Vector2(0.125f, 3.33f)), Vector2.zero));
		Quaternion turn = Quaternion.Euler(0f, 45f, 0f);
		Assert.Equal(turn, Str.FromString(Str.ToString(turn), Quaternion.identity));
	}

	[Fact]
	public void NumbersSavedUnderACommaLocaleReadBack()
	{
		CultureInfo previous = CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma. The old culture is restored in finally so later
		// tests run under it.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal(1.5f, Str.FromString(Str.ToString(1.5f), 0f));
			Assert.Equal(2.25, Str.FromString(Str.ToString(2.25), 0.0));
		}
		finally
		{
			CultureInfo.CurrentCulture = previous;
		}
	}

	[Fact]
	public void TheKeyedScrambleGivesBackAnyText()
	{
		string text = "\u00ff Fútbol 足球";
		Assert.Equal(text, Crypto.DecodeVigenere(Crypto.EncodeVigenere(text, "fenmetra"), "fenmetra"));
		// The variant with extra arguments also round trips when decoding is given the same
		// arguments.
		Assert.Equal("\u00ff", Crypto.DecodeVigenere(Crypto.EncodeVigenere("\u00ff", "fenmetra", 8, 8), "fenmetra", 8, 8));
	}

	[Fact]
	public void BinaryValuesReadBackInOrder()
	{
		List<byte> buffer = new List<byte>();
		buffer.AddRange(42.SerializeB());
		buffer.AddRange("two".SerializeB());
		int idx = 0;
		int i;
		string s;
		// Each read advances idx, so values come back in the order written and idx ends at the
		// buffer's length.
		buffer.UnSerializeB(ref idx, out i);
		buffer.UnSerializeB(ref idx, out s);
		Assert.Equal(42, i);
		Assert.Equal("two", s);
		Assert.Equal(buffer.Count, idx);
	}
}
