using System;
using System.Linq;
using System.Xml.Serialization;

namespace Talreren.App.Core.WsModel
{
    /// <summary>
    /// The cached queries sent to POST Sync, and the ones the server reports as changed.
    /// </summary>
    public class ArrayOfQueryItem
    {
        [XmlElement("QueryItem")]
        public WsQueryItem[] QueryItems { get; set; }
    }

    /// <summary>
    /// One cached GET: its route (Service), its ETag (Hash) and its query string.
    /// </summary>
    [XmlType("QueryItem")]
    public class WsQueryItem
    {
        public string Service { get; set; }
        public string Hash { get; set; }

        [XmlArrayItem("QueryItemParameter")]
        public WsQueryItemParameter[] Parameters { get; set; }

        public string Get(string key)
        {
            return Parameters?.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        bool IsService(string name)
        {
            return string.Equals(Service?.Trim('/'), name, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsShortcut()
        {
            return IsService("Form") && Get("fId") != null;
        }

        public bool IsMindmap()
        {
            return IsService("Form") && Get("uid") != null;
        }

        public bool IsForm()
        {
            return IsService("Formular") || IsService("Structure");
        }

        public bool IsLayouts()
        {
            return IsService("Layout") || IsService("Structure");
        }
    }

    [XmlType("QueryItemParameter")]
    public class WsQueryItemParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
