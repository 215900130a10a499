/*
 * Flyout main page with the Material visual, whose flyout opens as a popover over the detail.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [DesignTimeVisible(false)]
    public partial class BurgerMainPage : FlyoutPage
    {
        public BurgerMainPage()
        {
#pragma warning disable CA1416
            Visual = VisualMarker.Material;

            InitializeComponent();

            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
#pragma warning restore CA1416
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On iOS, the gesture that opens the flyout is switched off each time the page
            // appears.
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsGestureEnabled = false;
            }
        }
    }
}
