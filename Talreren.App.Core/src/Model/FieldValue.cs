namespace Talreren.App.Core.Model
{
    /// <summary>
    /// Field map with the components to fill
    /// </summary>
    public class FieldValue
    {
        /// <summary>
        /// HTML UID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// value to set
        /// </summary>
        public string Value { get; set; }
    }
}
