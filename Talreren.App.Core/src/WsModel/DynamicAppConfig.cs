using System.Collections.Generic;

namespace Talreren.App.Core.WsModel
{
    /// <summary>
    /// The app configuration of GET AppConfig, also kept as the file Localization/config.
    /// Each language names its string file &lt;Iso&gt;.xml and the hash of its content.
    /// </summary>
    public class DynamicAppConfig
    {
        public List<Language> Languages { get; set; } = new List<Language>();
    }

    public class Language
    {
        public string Iso { get; set; }
        public string Hash { get; set; }
    }
}
