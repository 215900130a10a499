/*
 * Holds one choice as a string value paired with its string id.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talreren.App.Core.Model
{
    public class Choice
    {
        public string Value
        {
            get;
            set;
        }

        public string Id
        {
            get;
            set;
        }
    }
}
