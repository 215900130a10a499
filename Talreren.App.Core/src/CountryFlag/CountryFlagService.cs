/*
 * Loads the list of countries once from a JSON resource embedded in this assembly. Countries
 * starts as an empty array, and Init replaces it with the deserialized list, which is what Init
 * later checks to skip a second load.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Talreren.App.Core.CountryFlag
{
    /// <summary>
    /// The ISO 3166-1 countries with their flags, read once from the embedded countries.json.
    /// </summary>
    public static class CountryFlagService
    {
        public const string ResourceName = "Talreren.App.Core.CountryFlag.countries.json";

        public static IEnumerable<Country> Countries { get; private set; } = new Country[0];

        public static async Task Init()
        {
            // The starting value is an array, not a List, so this test passes only after a load
            // has replaced it.
            if (Countries is List<Country>)
                return;

            // The name must match the embedded resource exactly, including the folder path.
            using var stream = typeof(CountryFlagService).Assembly.GetManifestResourceStream(ResourceName);
            using var reader = new StreamReader(stream);
            var json = await reader.ReadToEndAsync().ConfigureAwait(false);
            Countries = JsonConvert.DeserializeObject<List<Country>>(json);
        }
    }
}
