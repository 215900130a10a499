/*
 * Maps the server's favourites list, one Favorite element per entry, and reduces it to their uids
 * in server order.
 */
using System.Linq;
using System.Xml.Serialization;

namespace Talreren.App.Core.WsModel
{
    /// <summary>
    /// The user's favourites in server order: &lt;ArrayOfFavorite&gt;&lt;Favorite&gt;&lt;Uid/&gt;...
    /// </summary>
    public class ArrayOfFavorite
    {
        [XmlElement("Favorite")]
        public WsFavorite[] Favorites { get; set; }

        public string[] GetUidArray()
        {
            // With no Favorite element the array stays null, so an empty array is returned
            // instead.
            return Favorites?.Select(x => x.Uid).ToArray() ?? new string[0];
        }
    }

    [XmlType("Favorite")]
    public class WsFavorite
    {
        public string Uid { get; set; }
    }
}
