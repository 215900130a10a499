using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    /// <summary>
    /// Pushed from the login page ("not a customer yet"); it comes back to it once the account is
    /// made.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : Common.BaseContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();
            Title = AppResources.NotACustomerYet;
            emailLabel.Text = AppResources.LoginTextBlockText;
            passwordLabel.Text = AppResources.Password;
            BindingContext = new RegisterPageViewModel { Page = this };
        }
    }
}
