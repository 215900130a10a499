/*
 * Modal page where a slider sets the shared LocalSettings.Compression percentage, saving it on
 * every change and echoing it in a label with a percent sign.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talreren.App.Core.Resx;
using Talreren.App.Core.PlatformSpecific;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadImageSizePage : ContentPage
    {
        public UploadImageSizePage()
        {
            Visual = VisualMarker.Material;
            InitializeComponent();

            cancelToolbarItem.Text = AppResources.Ok;
            titleLable.Text = AppResources.SelectCompression;
            slider.Value = LocalSettings.Compression;
            sliderValue.Text = LocalSettings.Compression + "%";
        }

        async void cancelToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Closing only dismisses the page, since each slider change has already saved the
            // setting.
            await Navigation.PopModalAsync();
        }

        void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The cast truncates, so a slider at 42.7 stores 42 and the label reads "42%".
            LocalSettings.Compression = (int)slider.Value;
            sliderValue.Text = LocalSettings.Compression +"%";
        }
    }
}
