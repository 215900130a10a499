/*
 * Turns a data container into a response string, choosing XML or JSON from the accept header. The
 * XML path builds Root > Entities > Entity (id from MetaEntityId) > Form, where the private Entity
 * overload fills each Form, and then writes the tree out indented. The JSON path serializes the
 * whole container with camel-cased names.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Xml;
using Talreren.App.Core.Model;
using Talreren.App.Core.WsModel;
using Xamarin.Essentials;

namespace Talreren.App.Core.Serialization
{
    public static class DataExtension
    {
        public static string Serialize(this DataContainer container, string accept_header)
        {
            // Only the exact value "text/xml" selects XML, and then only container.Entities is
            // written. Any other header, including null or "application/xml", falls through to
            // JSON of the whole container.
            if (accept_header == "text/xml")
            {
                return SerializeToXml(container.Entities);
            }

            return SerializeToJson(container);
        }
        public static string SerializeToJson(this object items)
        {
            // Camel case turns a property such as MetaEntityId into metaEntityId in the output.
            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            return JsonSerializer.Serialize(items, options);
        }

        public static string SerializeToXml(this List<Entity> items)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The root carries the declaration and a version attribute. An empty list still yields
            // Root with an empty Entities element.
            xmlDoc.LoadXml("<?xml version='1.0' encoding='UTF-8' standalone='yes'?><Root version='1.0'></Root>");

            XmlElement entities = xmlDoc.CreateElement("Entities");
            xmlDoc.DocumentElement.AppendChild(entities);

            foreach (Entity item in items)
            {
                XmlElement entity = xmlDoc.CreateElement("Entity");
                entity.SetAttribute("id", item.MetaEntityId);

                // Each Entity wraps exactly one Form built by the private overload below. That
                // overload receives the same XmlDocument because a node can only be appended
                // within the document that created it.
                XmlElement form = item.Serialize(xmlDoc);
                entity.AppendChild(form);

                entities.AppendChild(entity);
            }

            StringBuilder stringBuilder = new StringBuilder();
            // Output uses two-space indentation and CRLF line breaks, and NewLineHandling.Replace
            // also turns line breaks inside text content into CRLF.
            using (var xmlWriter = XmlWriter.Create(stringBuilder,
                new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "  ",
                    NewLineChars = "\r\n",
                    NewLineHandling = NewLineHandling.Replace
                }))
            {
                xmlDoc.Save(xmlWriter);
            }

            return stringBuilder.ToString();
        }

        private static XmlElement Serialize(this Entity item, XmlDocument xmlDoc)
        {
            XmlElement form = xmlDoc.CreateElement("Form");
            form.SetAttribute("id", item.Id);
            form.SetAttribute("uid", item.Uid);

            // redirectToUid is written whenever it is non-null, even if empty. groupID below is
            // skipped for a null, empty or whitespace SplitId.
            if (item.RedirectToUid != null)
            {
                form.SetAttribute("redirectToUid", item.RedirectToUid);
            }

            if (!string.IsNullOrWhiteSpace(item.SplitId))
            {
                form.SetAttribute("groupID", item.SplitId);
            }

            if (item.Document != null)
            {
                XmlElement dlform = xmlDoc.CreateElement("DLForm");

                XmlElement url = xmlDoc.CreateElement("URL");
                url.InnerText = item.Document.Url;

                XmlElement filename = xmlDoc.CreateElement("FileName");
                filename.InnerText = item.Document.FileName;

                XmlElement filesize = xmlDoc.CreateElement("FileSize");
                filesize.InnerText = item.Document.FileSize.ToString();

                XmlElement mimetype = xmlDoc.CreateElement("MimeType");
                mimetype.InnerText = item.Document.MimeType;

                XmlElement isdisabled = xmlDoc.CreateElement("IsDisabled");
                isdisabled.InnerText = item.Document.IsDisabled.ToString();

                dlform.AppendChild(url);
                dlform.AppendChild(filename);
                dlform.AppendChild(filesize);
                dlform.AppendChild(mimetype);
                dlform.AppendChild(isdisabled);

                form.AppendChild(dlform);
            }

            if (item.HasMindmap)
            {
                // MindMapForm is an empty marker element, and its presence alone signals
                // HasMindmap.
                XmlElement mindmapform = xmlDoc.CreateElement("MindMapForm");
                form.AppendChild(mindmapform);
            }

            XmlElement isFavorite = xmlDoc.CreateElement("IsFavorite");
            isFavorite.InnerText = item.IsFavorite.ToString();
            form.AppendChild(isFavorite);

            XmlElement displayFavorite = xmlDoc.CreateElement("DisplayFavorite");
            // DisplayFavorite carries the value of EnableOffline.
            displayFavorite.InnerText = item.EnableOffline.ToString();
            form.AppendChild(displayFavorite);

            if (item.Geolocation != null)
            {
                XmlElement geolocform = xmlDoc.CreateElement("GeolocForm");

                XmlElement lng = xmlDoc.CreateElement("Lng");
                // ToString uses the current culture, so 4.5 may render as "4,5". Replacing commas
                // gives "4.5" either way.
                lng.InnerText = item.Geolocation.Lng.ToString().Replace(",", ".");

                XmlElement lat = xmlDoc.CreateElement("Lat");
                lat.InnerText = item.Geolocation.Lat.ToString().Replace(",", ".");

                geolocform.AppendChild(lng);
                geolocform.AppendChild(lat);

                form.AppendChild(geolocform);
            }

            foreach (var val in item.FieldValues)
            {
                XmlElement elem = xmlDoc.CreateElement("I");
                elem.SetAttribute("id", val.Key);
                elem.InnerText = val.Value;
                form.AppendChild(elem);
            }

            return form;
        }
    }
}
