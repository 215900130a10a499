/*
 * Data for a read-only form page: a view model with title, title colour, key, draft flag and date,
 * plus per-field items holding label, value, rating flags, checkbox state or a base64 image.
 */
using System;

namespace Talreren.App.Core.ViewModels
{
    public class ReadOnlyFormViewModel : TalrerenPageViewModelBase
    {
        /// <summary>
        /// Defaults to local time at creation, not UTC.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now;

        public string Title { get; set; }

        public string Key { get; set; }

        public string TitleColor { get; set; }

        public bool IsDraft { get; set; }
    }

    public class ReadOnlyFormItem
    {
        public string Label { get; set; }

        public string Value { get; set; }


        public string Type { get; set; }

        public bool[] Rating { get; set; }

        public bool[] HasRating { get; set; }

        public bool IsChecked { get; set; }

        public string ImageBase64 { get; set; }

        public bool IsImage { get; set; }
    }
}
