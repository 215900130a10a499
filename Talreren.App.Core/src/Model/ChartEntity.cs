/*
 * Plain data holder pairing an entity id with X and Y strings.
 */
namespace Talreren.App.Core.Model
{
    public class ChartEntity
    {
        public string EntityId { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
    }
}
