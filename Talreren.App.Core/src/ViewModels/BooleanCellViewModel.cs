using System.Windows.Input;
using Talreren.App.Core.Model;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A check box stored as "true" or "false". A cell with no value starts as "false", since an
    /// unticked box is an answer too.
    /// </summary>
    public class BooleanCellViewModel : FormCellViewModel
    {
        public BooleanCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                originalValue = value = "false";
            }
        }

        public bool IsChecked
        {
            get { return bool.TryParse(value?.Trim(), out var b) && b; }
            set
            {
                Value = value ? "true" : "false";
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public ICommand ToggleSwitch => new Command(() => IsChecked = !IsChecked);
    }
}
