// Stand-in for Mono's SmallXmlParser: hands the document on to System.Xml's XmlReader and passes its
// events to the content handler in document order (elements with their attributes, text, whitespace,
// processing instructions; comments and the DTD are skipped).
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

public class SmallXmlParser
{
	public interface IContentHandler
	{
		void OnStartParsing(SmallXmlParser parser);
		void OnEndParsing(SmallXmlParser parser);
		void OnStartElement(string name, IAttrList attrs);
		void OnEndElement(string name);
		void OnProcessingInstruction(string name, string text);
		void OnChars(string text);
		void OnIgnorableWhitespace(string text);
	}

	public interface IAttrList
	{
		string GetValue(int i);
	}

	class AttrList : IAttrList
	{
		public readonly List<string> m_Values = new List<string>();

		public string GetValue(int i) { return m_Values[i]; }
	}

	public void Parse(TextReader input, IContentHandler handler)
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.DtdProcessing = DtdProcessing.Ignore;
		settings.IgnoreComments = true;

		handler.OnStartParsing(this);
		using (XmlReader reader = XmlReader.Create(input, settings))
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						string name = reader.Name;
						bool isEmpty = reader.IsEmptyElement;
						AttrList attrs = new AttrList();
						while (reader.MoveToNextAttribute())
							attrs.m_Values.Add(reader.Value);
						handler.OnStartElement(name, attrs);
						if (isEmpty)
							handler.OnEndElement(name);
						break;
					case XmlNodeType.EndElement:
						handler.OnEndElement(reader.Name);
						break;
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
						handler.OnChars(reader.Value);
						break;
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:
						handler.OnIgnorableWhitespace(reader.Value);
						break;
					case XmlNodeType.XmlDeclaration:
					case XmlNodeType.ProcessingInstruction:
						handler.OnProcessingInstruction(reader.Name, reader.Value);
						break;
				}
			}
		}
		handler.OnEndParsing(this);
	}

	// The framework passes its own string reader (JalbeVio.Data.Reader: Read() gives the next char,
	// -1 at the end, as a TextReader does), a type this assembly can't name: its text is read out
	// through Read() and parsed as above.
	public void Parse(object input, IContentHandler handler)
	{
		TextReader text = input as TextReader;
		if (text == null)
		{
			dynamic reader = input;
			StringBuilder sb = new StringBuilder();
			for (int c = reader.Read(); c != -1; c = reader.Read())
				sb.Append((char)c);
			text = new StringReader(sb.ToString());
		}
		Parse(text, handler);
	}
}
