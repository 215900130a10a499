/*
 * Country row view model whose selection toggles through a command and drives a highlight colour
 * and a list refresh.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    public class CountryVm : Element
    {
        bool _IsSelected;


        public string Iso { get; set; }
        public string Name { get; set; }
        public string Unicode { get; set; }
        public string Flag { get; set; }
        public bool IsSelected {
            get => _IsSelected;
            set {
                _IsSelected = value;
                // A null name notifies every property, so BackgroundColor refreshes too; the
                // static CountryListPage.instance must be set before any assignment.
                OnPropertyChanged(null);
                CountryListPage.instance.Update();
            }
        }


        public Color BackgroundColor {
            get {
                if (IsSelected)
                    return Color.LightGray;
                return Color.Transparent;
            }
        }

        public ICommand ToggleCommand {
            get {
                // A new Command is created on each read.
                return new Command(() => {
                    IsSelected = !IsSelected;
                });
            }
        }
    }
}
