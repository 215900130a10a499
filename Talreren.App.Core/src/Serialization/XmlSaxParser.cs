/*
 * Replays an XmlReader pass as push events: element starts with their attributes, then text, then
 * element ends, and finally one end-of-parse call. Text is buffered and handed over only when the
 * next element start or end arrives, so the handler gets each run of text once, joined across text
 * and CDATA nodes. Names are reduced to their local part.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace Talreren.App.Core.Serialization
{
    /// <summary>
    /// Walks an XML document and reports it to a handler element by element. The text of an
    /// element comes in one piece, and an empty element gets its end event too.
    /// </summary>
    public class XmlSaxParser
    {
        public interface ISaxHandler
        {
            void OnElementStart(string name, AttributeCollection attributes);
            void OnCharacters(string value);
            void OnElementEnd(string name);
            void OnParsingEnded();
        }

        public static void Parse(string xml, ISaxHandler handler)
        {
            Parse(new StringReader(xml), handler);
        }

        public static void Parse(TextReader input, ISaxHandler handler)
        {
            var text = new StringBuilder();
            // Comments and processing instructions are skipped, and a DTD is ignored instead of
            // rejected. Plain Whitespace nodes have no case below, so indentation never reaches
            // the handler.
            using (var reader = XmlReader.Create(input, new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true, DtdProcessing = DtdProcessing.Ignore }))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            FlushText(text, handler);
                            var attributes = new AttributeCollection();
                            // Both are read before moving onto the attributes, because there
                            // IsEmptyElement and LocalName would describe the attribute instead.
                            var isEmpty = reader.IsEmptyElement;
                            var name = reader.LocalName;
                            if (reader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    // Attributes are keyed by local name, so of two that differ
                                    // only by prefix, the last one is kept.
                                    attributes.Add(reader.LocalName, reader.Value);
                                }
                                while (reader.MoveToNextAttribute());
                                reader.MoveToElement();
                            }
                            handler.OnElementStart(name, attributes);
                            if (isEmpty)
                            {
                                // A self-closing element produces no EndElement node, so its end
                                // event is raised here.
                                handler.OnElementEnd(name);
                            }
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                        case XmlNodeType.SignificantWhitespace:
                            text.Append(reader.Value);
                            break;
                        case XmlNodeType.EndElement:
                            FlushText(text, handler);
                            handler.OnElementEnd(reader.LocalName);
                            break;
                    }
                }
            }
            // Not reached when the reader throws on malformed XML, since the XmlException leaves
            // Parse.
            handler.OnParsingEnded();
        }

        static void FlushText(StringBuilder text, ISaxHandler handler)
        {
            // An empty buffer sends nothing, so OnCharacters never gets an empty string.
            if (text.Length > 0)
            {
                handler.OnCharacters(text.ToString());
                text.Clear();
            }
        }
    }
}
