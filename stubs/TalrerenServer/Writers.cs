// Stand-in for the app's remote web API (not here): the XML and PDF bodies it answers with.
//
// Data documents (GET Form...) are the entity format that the app's DataExtension.SerializeToXml
// writes (server-api.md §3.2.1), written compact, plus for a mind map the tree of §3.2.2:
//   <Nodes><Node id uid entityId>                                   a record node
//            <Node group="true" entityId label [integrated="true"] [disabled="true"]
//                  [errorTitle errorMessage]>...</Node>               a group node
//   </Nodes> then <Errors><Error>text</Error></Errors> for a non-fatal warning of the map.
// Choices where §3.2.2 leaves it open (the plainest ones):
//   - the flags group, integrated and disabled are written only when true, as "true";
//     errorTitle and errorMessage only when set; Nodes has no browseToUid attribute;
//   - the nodes are written in pre-order (the node index order), groups in the seed's order and
//     the records of a group in the order they were stored (created ones last);
//   - every group of the root record is written (empty, locked or failed ones too); deeper, only
//     groups that hold records; a locked (disabled) or failed group holds no nodes;
//   - Entities lists each record of the tree once, in the same pre-order; flat answers (shortcut,
//     pick list, search, map) have no Nodes element.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TalrerenServer
{
    public static class Writers
    {
        static readonly XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false };

        static byte[] Write(Action<XmlWriter> body)
        {
            var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartDocument(true);
                body(w);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// A WsModel object through XmlSerializer, without the xsi/xsd namespace declarations.
        /// </summary>
        public static byte[] Dto(object dto)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            return Write(w => new XmlSerializer(dto.GetType()).Serialize(w, dto, ns));
        }

        public static byte[] Element(XElement root)
        {
            return Write(w => root.WriteTo(w));
        }

        /// <summary>
        /// A DataContainer document: the records, and for a mind map its tree and warning.
        /// </summary>
        public static byte[] Data(Store store, User user, IEnumerable<Record> records, Node tree = null)
        {
            var list = tree == null ? records.ToList() : PreOrder(tree).Where(n => n.Record != null).Select(n => n.Record).Distinct().ToList();
            return Write(w =>
            {
                w.WriteStartElement("Root");
                w.WriteAttributeString("version", "1.0");
                w.WriteStartElement("Entities");
                foreach (var r in list)
                {
                    WriteRecord(w, store, user, r);
                }
                w.WriteEndElement();
                if (tree != null)
                {
                    w.WriteStartElement("Nodes");
                    WriteNode(w, tree);
                    w.WriteEndElement();
                    if (!string.IsNullOrEmpty(tree.Record.Warning))
                    {
                        w.WriteStartElement("Errors");
                        w.WriteElementString("Error", tree.Record.Warning);
                        w.WriteEndElement();
                    }
                }
                w.WriteEndElement();
            });
        }

        static IEnumerable<Node> PreOrder(Node n)
        {
            return new[] { n }.Concat(n.Children.SelectMany(PreOrder));
        }

        static void WriteRecord(XmlWriter w, Store store, User user, Record r)
        {
            w.WriteStartElement("Entity");
            w.WriteAttributeString("id", r.Entity);
            w.WriteStartElement("Form");
            w.WriteAttributeString("id", r.Id);
            w.WriteAttributeString("uid", r.Uid);
            if (r.Redirect != null)
            {
                w.WriteAttributeString("redirectToUid", r.Redirect);
            }
            var split = store.Split(r);
            if (!string.IsNullOrWhiteSpace(split))
            {
                w.WriteAttributeString("groupID", split);
            }
            if (r.Document != null)
            {
                w.WriteStartElement("DLForm");
                w.WriteElementString("URL", "Document?uid=" + r.Uid);
                w.WriteElementString("FileName", (string)r.Document.Attribute("file"));
                w.WriteElementString("FileSize", DocumentBytes(r).Length.ToString(CultureInfo.InvariantCulture));
                w.WriteElementString("MimeType", (string)r.Document.Attribute("mime"));
                w.WriteElementString("IsDisabled", store.DocumentDisabled(user, r).ToString());
                w.WriteEndElement();
            }
            w.WriteStartElement("MindMapForm");
            w.WriteEndElement();
            w.WriteElementString("IsFavorite", store.FavoritesOf(user).Contains(r.Uid).ToString());
            w.WriteElementString("DisplayFavorite", true.ToString());
            if (r.Lat != null && r.Lng != null)
            {
                w.WriteStartElement("GeolocForm");
                w.WriteElementString("Lng", r.Lng.Value.ToString(CultureInfo.InvariantCulture));
                w.WriteElementString("Lat", r.Lat.Value.ToString(CultureInfo.InvariantCulture));
                w.WriteEndElement();
            }
            foreach (var v in r.Values.Where(v => !string.IsNullOrEmpty(v.Value)))
            {
                w.WriteStartElement("I");
                w.WriteAttributeString("id", v.Key);
                w.WriteString(v.Value);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        static void WriteNode(XmlWriter w, Node n)
        {
            w.WriteStartElement("Node");
            if (n.Record != null)
            {
                w.WriteAttributeString("id", n.Record.Id);
                w.WriteAttributeString("uid", n.Record.Uid);
                w.WriteAttributeString("entityId", n.Record.Entity);
            }
            else
            {
                w.WriteAttributeString("group", "true");
                w.WriteAttributeString("entityId", (string)n.Group.Attribute("entityId"));
                w.WriteAttributeString("label", (string)n.Group.Attribute("label"));
                if ((bool?)n.Group.Attribute("integrated") == true)
                {
                    w.WriteAttributeString("integrated", "true");
                }
                if (n.Disabled)
                {
                    w.WriteAttributeString("disabled", "true");
                }
                foreach (var name in new[] { "errorTitle", "errorMessage" })
                {
                    if (n.Group.Attribute(name) != null)
                    {
                        w.WriteAttributeString(name, (string)n.Group.Attribute(name));
                    }
                }
            }
            foreach (var c in n.Children)
            {
                WriteNode(w, c);
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// The bytes of a record's document: a PDF of its text, or the text itself.
        /// </summary>
        public static byte[] DocumentBytes(Record r)
        {
            var text = r.Document.Value.Trim();
            return (string)r.Document.Attribute("mime") == "application/pdf" ? Pdf((string)r.Document.Attribute("file"), new[] { text }) : Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// A one-page PDF showing a title and lines of text.
        /// </summary>
        public static byte[] Pdf(string title, IEnumerable<string> lines)
        {
            var content = new StringBuilder("BT /F1 16 Tf 50 790 Td (" + Escape(title) + ") Tj /F1 11 Tf 16 TL T*");
            foreach (var line in lines)
            {
                content.Append(" T* (" + Escape(line) + ") Tj");
            }
            content.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// A minimal Word document (the three parts Word needs) showing a title and lines of text.
        /// </summary>
        public static byte[] Docx(string title, IEnumerable<string> lines)
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var parts = new Dictionary<string, XElement>
            {
                ["[Content_Types].xml"] = XElement.Parse("<Types xmlns='http://schemas.openxmlformats.org/package/2006/content-types'><Default Extension='rels' ContentType='application/vnd.openxmlformats-package.relationships+xml'/><Default Extension='xml' ContentType='application/xml'/><Override PartName='/word/document.xml' ContentType='application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml'/></Types>"),
                ["_rels/.rels"] = XElement.Parse("<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'><Relationship Id='rId1' Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument' Target='word/document.xml'/></Relationships>"),
                ["word/document.xml"] = new XElement(w + "document", new XElement(w + "body", new[] { title }.Concat(lines).Select(l => new XElement(w + "p", new XElement(w + "r", new XElement(w + "t", l))))))
            };
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var part in parts)
                {
                    var entry = zip.CreateEntry(part.Key);
                    entry.LastWriteTime = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (var writer = entry.Open())
                    {
                        writer.Write(Element(part.Value));
                    }
                }
            }
            return stream.ToArray();
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (var c in s.Replace("\r", "").Replace('\n', ' '))
            {
                sb.Append(c == '(' || c == ')' || c == '\\' ? "\\" + c : c > 255 ? "?" : c.ToString());
            }
            return sb.ToString();
        }
    }
}
