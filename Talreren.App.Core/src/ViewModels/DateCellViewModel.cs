using System;
using System.Globalization;
using Talreren.App.Core.Model;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A day, stored as "yyyy-MM-dd". A stored date and time gives its day as written. A picker
    /// that sends back the date it shows changes nothing, so the stored text keeps its form.
    /// </summary>
    public class DateCellViewModel : FormCellViewModel
    {
        public DateCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
        }

        public DateTime? Date
        {
            get { return Parse(); }
            set
            {
                if (value == Parse())
                {
                    return;
                }
                Value = value.HasValue ? Format(value.Value) : null;
                RaisePropertyChanged(nameof(Date));
                RaisePropertyChanged("NullableDateTime");
                RaisePropertyChanged("NullableTime");
            }
        }

        protected virtual DateTime? Parse()
        {
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d))
            {
                return d.DateTime.Date;
            }
            return null;
        }

        protected virtual string Format(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
