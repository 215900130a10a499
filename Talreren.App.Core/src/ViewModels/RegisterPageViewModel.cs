using System.Windows.Input;
using Talreren.App.Core.PlatformSpecific;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A new account: the fields of ApiClient.RegisterAsync. A refusal is shown; an account made
    /// goes back to the login page.
    /// </summary>
    public class RegisterPageViewModel : TalrerenPageViewModelBase
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Civility { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }

        public ICommand RegisterCommand => new Command(async () =>
        {
            if (LoaderVisibility)
            {
                return;
            }
            var result = await LoadingAndDisplayPopupIfErrorAsync(
                AllServices.MainService.RegisterAsync(Email, Password, Civility, LastName, FirstName, Phone, Company),
                () => LoaderVisibility);
            if (result.IsSuccess)
            {
                await PopToRootAsync();
            }
        });
    }
}
