/*
 * Plain data record for a country: iso code, name, unicode and flag.
 */
namespace Talreren.App.Core.CountryFlag
{
    public class Country
    {
        public string iso { get; set; }
        public string name { get; set; }
        public string unicode { get; set; }
        public string flag { get; set; }
    }
}
