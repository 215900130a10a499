using System.Xml.Serialization;

namespace Talreren.App.Core.WsModel
{
    /// <summary>
    /// The body of an answer that is not a success.
    /// </summary>
    public class ErrorResponse
    {
        [XmlArrayItem("Error")]
        public WsError[] Errors { get; set; }
    }

    public class WsError
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
