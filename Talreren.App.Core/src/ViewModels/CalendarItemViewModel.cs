/*
 * Builds calendar appointments from records. Each item reads its start and end from the record's
 * date and time fields and falls back on defaults when they are missing. Its colour comes from its
 * matched resource, or else from the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talreren.App.Core.Model;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// One record as a calendar appointment: its start and end come from the fields the calendar
    /// settings name, its resource from the value of the filter field.
    /// </summary>
    public class CalendarItemViewModel
    {
        public EntityViewModel entityViewModel;

        public CalendarItemViewModel(EntityViewModel entity, ScheduledEntity schedule, CalendarResourceItemViewModel[] resources)
        {
            entityViewModel = entity;
            // An unreadable start gives today at midnight, and an unreadable end gives one hour
            // after the start.
            StartTime = ReadDate(entity, schedule.StartDate, schedule.StartTime) ?? DateTime.Today;
            EndTime = ReadDate(entity, schedule.EndDate, schedule.EndTime) ?? StartTime.AddHours(1);
            // A record with no filter value is matched against an empty id. When no resource
            // matches, Resource is null.
            Resource = resources.FirstOrDefault(x => x.Id == (entity.Model.GetFieldValue(schedule.Filter) ?? string.Empty));
        }

        static DateTime? ReadDate(EntityViewModel entity, string dateField, string timeField)
        {
            // The date is parsed in the current culture, and a failure means the field is ignored.
            if (!DateTimeOffset.TryParse(entity.Model.GetFieldValue(dateField), out var date))
            {
                return null;
            }
            // A separate time field is used only when it differs from the date field and parses.
            // With "14:30", the result is the date's own calendar day at 14:30, taken without
            // time-zone conversion; otherwise the parsed value is converted to the device's local
            // time.
            if (timeField != null && timeField != dateField && TimeSpan.TryParse(entity.Model.GetFieldValue(timeField), out var time))
            {
                return date.Date + time;
            }
            return date.LocalDateTime;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject => entityViewModel.Title;
        public CalendarResourceItemViewModel Resource { get; }
        public Color Color => Resource?.Color ?? (string.IsNullOrEmpty(entityViewModel.Color) ? Color.Default : Color.FromHex(entityViewModel.Color));
    }

    /// <summary>
    /// A calendar resource: one value of the filter field, with its colour.
    /// </summary>
    public class CalendarResourceItemViewModel
    {
        public static readonly List<Color> colorCollection = new List<Color>
        {
            Color.FromHex("#2196F3"), Color.FromHex("#4CAF50"), Color.FromHex("#FF9800"), Color.FromHex("#9C27B0"),
            Color.FromHex("#F44336"), Color.FromHex("#009688"), Color.FromHex("#795548"), Color.FromHex("#607D8B"),
        };

        public CalendarResourceItemViewModel(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public Color Color { get; set; }
    }
}
