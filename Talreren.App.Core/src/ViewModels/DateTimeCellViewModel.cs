/*
 * Reads the stored text into the device's time zone and writes it back with the device's offset,
 * so the inherited Date setter, which compares with Parse(), counts a changed time as a change.
 */
using System;
using System.Globalization;
using Talreren.App.Core.Model;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A date and time, shown in the device's time zone and stored with its offset, e.g.
    /// "2026-12-14T09:00:00+01:00".
    /// </summary>
    public class DateTimeCellViewModel : DateCellViewModel
    {
        public DateTimeCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
        }

        public DateTime? NullableDateTime
        {
            get { return Date; }
            set { Date = value; }
        }

        protected override DateTime? Parse()
        {
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d))
            {
                // E.g. "2026-12-14T09:00:00+01:00" gives 08:00 on a device at UTC+0; text with no
                // offset is taken as local.
                return d.LocalDateTime;
            }
            return null;
        }

        protected override string Format(DateTime date)
        {
            // SpecifyKind(Local) gives the device's offset, which zzz writes as "+01:00".
            return new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Local)).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }
    }
}
