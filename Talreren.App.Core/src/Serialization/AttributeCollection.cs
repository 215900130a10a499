using System.Collections.Generic;

namespace Talreren.App.Core.Serialization
{
    /// <summary>
    /// The attributes of one element. Names are case-sensitive; a missing one gives null.
    /// </summary>
    public class AttributeCollection
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void Add(string name, string value)
        {
            values[name] = value;
        }

        public string this[string name]
        {
            get
            {
                values.TryGetValue(name, out var value);
                return value;
            }
        }
    }
}
