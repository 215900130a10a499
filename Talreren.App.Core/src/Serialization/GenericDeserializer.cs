/*
 * Converts a response body into a TalrerenResult on the thread pool, choosing the reader by the
 * requested type first and by the Accept header second. Plain strings and EmptyResponse are
 * settled before the body is looked at. JSON goes through Json.NET, XML metadata through the SAX
 * handler, and XML entity data through the LINQ-to-XML readers ReadEntity and ReadNode; any other
 * XML type goes through XmlSerializer. Messages found in the body become ServerError through
 * ToErrorResponse, and DeserializeError catches its own parsing failures.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.WsModel;

namespace Talreren.App.Core.Serialization
{
    /// <summary>
    /// Turns an answer body, from the server or from the cache, into a result. With "text/xml" the
    /// structure goes through MetadataSaxHandler, entity data through the Root/Entities/Nodes
    /// reader below (the shape DataExtension.SerializeToXml writes, plus the node tree), and the
    /// other types through XmlSerializer; a string is returned as it is.
    /// </summary>
    public static class GenericDeserializer
    {
        public static Task<TalrerenResult<T>> Deserialize<T>(string content, string etag, string acceptHeader) where T : class
        {
            // An exception from any reader below is not caught here, so it faults the returned
            // task.
            return Task.Run(() =>
            {
                var result = new TalrerenResult<T> { Etag = etag };
                // The type checks come before the empty-body check, so a string result gets the
                // body even when it is blank, and an EmptyResponse is produced for any body.
                if (typeof(T) == typeof(string))
                {
                    result.Result = content as T;
                }
                else if (typeof(T) == typeof(EmptyResponse))
                {
                    // Nothing is read from the answer of a call that expects no data (a pending
                    // post resent gets the save's answer, say).
                    result.Result = (T)(object)new EmptyResponse();
                }
                else if (string.IsNullOrWhiteSpace(content))
                {
                    // A blank body of any other type gives a null Result with no ServerError,
                    // though the Etag is still set.
                    result.Result = null;
                }
                else if (acceptHeader != "text/xml")
                {
                    // Only the exact, case-sensitive header "text/xml" selects XML; any other
                    // value, null included, is read as JSON. The containers then get their
                    // references linked by UpdateReferences2, which the XML path does inside
                    // ReadDataContainer.
                    result.Result = JsonConvert.DeserializeObject<T>(content);
                    (result.Result as DataContainer)?.UpdateReferences2();
                    (result.Result as MetadataContainer)?.UpdateReferences2();
                }
                else if (typeof(T) == typeof(MetadataContainer))
                {
                    var handler = new MetadataSaxHandler();
                    XmlSaxParser.Parse(content, handler);
                    result.Result = handler.MetadataContainer as T;
                    // Errors and warnings from the handler are merged into one list, and blank
                    // ones are dropped.
                    result.ServerError = ToErrorResponse(handler.Errors.Concat(handler.Warnings));
                }
                else if (typeof(T) == typeof(DataContainer))
                {
                    var root = XDocument.Parse(content).Root;
                    result.Result = ReadDataContainer(root) as T;
                    // Only Error elements inside an Errors element directly beneath the root are
                    // read.
                    result.ServerError = ToErrorResponse(root.Elements("Errors").Elements("Error").Select(x => x.Value));
                }
                else
                {
                    // Any other type must be readable by XmlSerializer, with a root element that
                    // matches T.
                    result.Result = (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(content));
                }
                return result;
            });
        }

        public static TalrerenResult<T> DeserializeError<T>(string content, string acceptHeader) where T : class
        {
            var result = new TalrerenResult<T> { ErrorType = ErrorType.SERVER };
            try
            {
                result.ServerError = acceptHeader == "text/xml"
                    ? (ErrorResponse)new XmlSerializer(typeof(ErrorResponse)).Deserialize(new StringReader(content))
                    : JsonConvert.DeserializeObject<ErrorResponse>(content);
            }
            catch (Exception exception)
            {
                // A body that is no ErrorResponse (an HTML error page, say) is kept as the message.
                result.Exception = exception;
                // A blank body here leaves ServerError null, because ToErrorResponse drops blank
                // messages.
                result.ServerError = ToErrorResponse(new[] { content });
            }
            return result;
        }

        /// <summary>
        /// Example: the messages "", " " and "Timeout" give one WsError whose Value is "Timeout".
        /// When all are blank the result is null rather than an empty ErrorResponse, so callers can
        /// test ServerError for null.
        /// </summary>
        static ErrorResponse ToErrorResponse(System.Collections.Generic.IEnumerable<string> messages)
        {
            var errors = messages.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => new WsError { Value = x }).ToArray();
            return errors.Length == 0 ? null : new ErrorResponse { Errors = errors };
        }

        /// <summary>
        /// Entities are added in document order; the tree under Nodes is registered in pre-order
        /// by UpdateReferences2, so a node's index is its place in the document.
        /// </summary>
        static DataContainer ReadDataContainer(XElement root)
        {
            var container = new DataContainer();
            // Each Form under an Entity becomes its own Entity object, and they share the Entity's
            // id as MetaEntityId; an Entity with no Form adds nothing.
            foreach (var entity in root.Elements("Entities").Elements("Entity"))
            {
                foreach (var form in entity.Elements("Form"))
                {
                    container.AddEntity(ReadEntity(entity, form));
                }
            }
            var nodes = root.Element("Nodes");
            var rootNode = nodes?.Element("Node");
            if (rootNode != null)
            {
                container.RootNode = ReadNode(rootNode);
                // A browseToUid on the Nodes element overrides the root node's own value; without
                // it the root keeps its own.
                container.RootNode.BrowseToUid = (string)nodes.Attribute("browseToUid") ?? container.RootNode.BrowseToUid;
            }
            // Called even when there is no node tree, so the entities are linked in every case.
            container.UpdateReferences2();
            return container;
        }

        static Entity ReadEntity(XElement entity, XElement form)
        {
            // A missing attribute or element casts to null. IsFavorite defaults to false when its
            // element is absent or unreadable, and EnableOffline, which is read from
            // DisplayFavorite, defaults to true.
            var item = new Entity
            {
                MetaEntityId = (string)entity.Attribute("id"),
                Id = (string)form.Attribute("id"),
                Uid = (string)form.Attribute("uid"),
                RedirectToUid = (string)form.Attribute("redirectToUid"),
                SplitId = (string)form.Attribute("groupID"),
                HasMindmap = form.Element("MindMapForm") != null,
                IsFavorite = ReadBool(form.Element("IsFavorite"), false),
                EnableOffline = ReadBool(form.Element("DisplayFavorite"), true),
            };
            var dl = form.Element("DLForm");
            if (dl != null)
            {
                item.Document = new EntityDocument
                {
                    Url = (string)dl.Element("URL"),
                    FileName = (string)dl.Element("FileName"),
                    FileSize = int.TryParse((string)dl.Element("FileSize"), out var size) ? size : 0,
                    MimeType = (string)dl.Element("MimeType"),
                    IsDisabled = ReadBool(dl.Element("IsDisabled"), false),
                };
            }
            var geo = form.Element("GeolocForm");
            if (geo != null)
            {
                // The invariant culture reads "48.5" as 48.5 on any device. A missing or
                // non-numeric Lat or Lng throws and fails the whole deserialization.
                item.Geolocation = new EntityGeolocation
                {
                    Lat = double.Parse((string)geo.Element("Lat"), CultureInfo.InvariantCulture),
                    Lng = double.Parse((string)geo.Element("Lng"), CultureInfo.InvariantCulture),
                    mDist = (string)geo.Element("Dist"),
                    mUnit = (string)geo.Element("Unit"),
                };
            }
            foreach (var value in form.Elements("I"))
            {
                // Value joins all the text inside the element, and a repeated id is handed to
                // AddFieldValue again.
                item.AddFieldValue((string)value.Attribute("id"), value.Value);
            }
            return item;
        }

        static LogicNode ReadNode(XElement element)
        {
            // The bool? casts accept the XML boolean forms "true", "1", "false" and "0". A missing
            // attribute gives false, and an unreadable one throws.
            var node = new LogicNode
            {
                Id = (string)element.Attribute("id"),
                Uid = (string)element.Attribute("uid"),
                MetaEntityId = (string)element.Attribute("entityId"),
                Label = (string)element.Attribute("label"),
                BrowseToUid = (string)element.Attribute("browseToUid"),
                IsGroup = (bool?)element.Attribute("group") ?? false,
                IsDisabled = (bool?)element.Attribute("disabled") ?? false,
                IsIntegrated = (bool?)element.Attribute("integrated") ?? false,
                ErrorTitle = (string)element.Attribute("errorTitle"),
                ErrorMessage = (string)element.Attribute("errorMessage"),
            };
            // The recursion builds the tree depth first, with the children in document order.
            foreach (var child in element.Elements("Node"))
            {
                node.AddChild(ReadNode(child));
            }
            return node;
        }

        static bool ReadBool(XElement element, bool defaultValue)
        {
            // bool.TryParse ignores case after the trim, so " True " gives true. "1" is not
            // accepted and gives the default, unlike the node attributes read above.
            return element != null && bool.TryParse(element.Value.Trim(), out var value) ? value : defaultValue;
        }
    }
}
