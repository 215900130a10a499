/*
 * Entity record whose group id is derived from its Uid.
 */
namespace Talreren.App.Core.Model
{
    public class SEntity
    {
        public string Uid { get; set; }
        public string EntityId { get; set; }
        public string Title { get; set; }
        public string Plural { get; set; }

        /// <summary>
        /// For example, Uid "Task.g1" with EntityId "Task" yields "g1". This throws when Uid is
        /// shorter than EntityId plus one character.
        /// </summary>
        public string GroupId => Uid.Substring(EntityId.Length + 1);
    }
}
