using System.Xml.Serialization;

namespace Talreren.App.Core.WsModel
{
    /// <summary>
    /// Body of POST Formular. It is also kept on disk as a draft or as a post waiting for the network.
    /// </summary>
    public class SaveFormRequest
    {
        public SaveFormContentRequest Content { get; set; }
    }

    public class SaveFormContentRequest
    {
        public string MetaEntityId { get; set; }
        public string FormName { get; set; }
        /// <summary>
        /// Empty when creating, else the uid of the record the form edits.
        /// </summary>
        public string Uid { get; set; }
        public SaveFormCellContentRequest[] Cells { get; set; }

        /// <summary>
        /// The same key as MetaForm.UniqueId.
        /// </summary>
        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string UniqueId => MetaEntityId + "." + FormName;
    }

    public class SaveFormCellContentRequest
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public bool Hidden { get; set; }
        public string[] Choices { get; set; }
    }

    /// <summary>
    /// What the app keeps beside a saved form; it is not sent. Key is the file name of the draft.
    /// </summary>
    public class SaveFormRequestAppContext
    {
        public string Key { get; set; }
        public bool IsDraft { get; set; }
        public string UniqueId { get; set; }
        public string RootUid { get; set; }
        public int? NodeIndex { get; set; }
    }

    public class SaveFormResponse
    {
        public string Uid { get; set; }
    }
}
