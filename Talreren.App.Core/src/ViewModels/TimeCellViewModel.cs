using System;
using System.Globalization;
using Talreren.App.Core.Model;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A time of day (Format "Hours"), stored as "HH:mm". A stored date and time gives its time.
    /// </summary>
    public class TimeCellViewModel : DateTimeCellViewModel
    {
        public TimeCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
        }

        /// <summary>
        /// The time alone, as the time picker edits it.
        /// </summary>
        public TimeSpan? NullableTime
        {
            get { return Date?.TimeOfDay; }
            set { Date = value.HasValue ? DateTime.Today.Add(value.Value) : (DateTime?)null; }
        }

        protected override DateTime? Parse()
        {
            if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var time))
            {
                return DateTime.Today.Add(time);
            }
            return base.Parse();
        }

        protected override string Format(DateTime date)
        {
            return date.ToString("HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
