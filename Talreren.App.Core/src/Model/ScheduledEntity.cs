namespace Talreren.App.Core.Model
{
    /// <summary>
    /// Calendar settings of a record type: the ids of the fields that hold the start and end
    /// dates and times, the edition form used to reschedule, and the field whose values are the
    /// calendar's resources.
    /// </summary>
    public class ScheduledEntity
    {
        public string EntityId { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Form { get; set; }
        public string Filter { get; set; }
    }
}
