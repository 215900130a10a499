using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    /// <summary>
    /// First launch only: asks at once for the permissions the app uses (documents and the map),
    /// then goes on to the loading page, whatever the answers; each job asks again when it needs
    /// one that was refused.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissionPage : ContentPage
    {
        bool asked;

        public PermissionPage()
        {
            Visual = VisualMarker.Material;
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (asked)
            {
                return;
            }
            asked = true;
            await AskAsync<Permissions.StorageRead>();
            await AskAsync<Permissions.StorageWrite>();
            await AskAsync<Permissions.LocationWhenInUse>();
            Application.Current.MainPage = new LoadingPage();
        }

        static async Task AskAsync<T>() where T : Permissions.BasePermission, new()
        {
            if (await Permissions.CheckStatusAsync<T>() != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<T>();
            }
        }
    }
}
