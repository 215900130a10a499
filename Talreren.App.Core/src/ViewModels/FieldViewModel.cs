using System;
using System.Windows.Input;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// One field of a record (its label and value), or a section header of the field reorder page.
    /// </summary>
    public class FieldViewModel : TalrerenViewModelBase
    {
        const int MaxShownLength = 140;
        readonly MetadataContainer metadata;
        readonly DataContainer data;
        readonly string entityId;
        readonly MetaField def;
        readonly bool removeValueLineReturn;
        string rawValue;
        string categoryName;

        public FieldViewModel(string headerName)
        {
            IsHeader = true;
            HeaderName = headerName;
        }

        public FieldViewModel(MetadataContainer metadata, DataContainer data, string entityId, MetaField def, FieldValue value, bool removeValueLineReturn)
        {
            this.metadata = metadata;
            this.data = data;
            this.entityId = entityId;
            this.def = def;
            this.removeValueLineReturn = removeValueLineReturn;
            rawValue = value?.Value;
        }

        public bool IsHeader { get; }

        public string HeaderName { get; }

        public string Id => def?.Id;

        public string Label => IsHeader ? HeaderName : def?.DisplayName;

        /// <summary>
        /// The value as the server sent it (base64 data for an image).
        /// </summary>
        public string RawValue
        {
            get => rawValue;
            set
            {
                rawValue = value;
                RaiseAllPropertyChanged();
            }
        }

        /// <summary>
        /// The value as shown: formatted for its type, never null.
        /// </summary>
        public string Value => IsHeader || rawValue == null ? string.Empty
            : metadata.GetLabel(data, entityId, def, new FieldValue { id = def?.Id, Value = rawValue }, removeValueLineReturn) ?? string.Empty;

        public string TruncatedValue => FieldHelper.Truncate(Value, MaxShownLength);

        MetaField.EType FieldType => Enum.TryParse<MetaField.EType>(def?.Type, true, out var type) ? type : MetaField.EType.UNKNOWN;

        public bool IsImage => FieldType == MetaField.EType.IMAGE;

        public TextType TextType => FieldType == MetaField.EType.HTML ? TextType.Html : TextType.Text;

        public Xamarin.Forms.Color BackgroundColor => IsHeader ? Xamarin.Forms.Color.LightGray : Xamarin.Forms.Color.Transparent;

        public string Icon { get; set; }

        public string Color { get; set; }

        public bool IconVisible => !string.IsNullOrEmpty(Icon);

        /// <summary>
        /// The section (labels, fields or others) the row stands in; only the others are left out
        /// of the record's layout.
        /// </summary>
        public string CategoryName
        {
            get => categoryName;
            set
            {
                categoryName = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsActive));
            }
        }

        public bool IsActive => CategoryName != Resx.AppResources.Others;

        /// <summary>
        /// A phone number is called, a mobile number gets a text message, an e-mail address a mail,
        /// a link is opened and an image is shown full size.
        /// </summary>
        public ICommand ActionCommand => new Command(async () =>
        {
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return;
            }
            switch (FieldType)
            {
                case MetaField.EType.PHONE:
                    AllServices.Res.ShowPhoneCallUI(rawValue);
                    break;
                case MetaField.EType.MOBILE:
                    AllServices.Res.ShowPhoneSmsUI(rawValue);
                    break;
                case MetaField.EType.EMAIL:
                    await AllServices.Res.LaunchEmailAsync(rawValue);
                    break;
                case MetaField.EType.URL:
                    if (Uri.TryCreate(rawValue, UriKind.Absolute, out var uri))
                    {
                        await AllServices.Res.LaunchUriAsync(uri);
                    }
                    break;
                case MetaField.EType.IMAGE:
                    await Nav.PushPopupAsync(Page, EPopupPage.ImagePage, rawValue);
                    break;
            }
        });
    }
}
