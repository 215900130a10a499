/*
 * Shows the string held in the static NextValue: LoadState copies it into Value, turns the loader
 * on and raises change for every property.
 */
namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Represents the document viewer.
    /// </summary>
    public class WebPageViewModel : TalrerenPageViewModelBase
    {
        public override void LoadState(LoadStateEventArgs args)
        {
            LoaderVisibility = true;
            Value = NextValue;

            RaiseAllPropertyChanged();
        }

        public string Value { get; private set; }
        public static string NextValue { get; set; }
    }

}
