using System;
using System.IO;
using SignaturePad.Forms;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    /// <summary>
    /// The signature tile of SignCell, a transparent button over the cell's signature image. A tap
    /// (or SignIcon) opens MyPopup with an empty signature pad; Done writes the drawing as PNG
    /// base64 into the cell's ImageBase64, Cancel leaves it.
    /// </summary>
    public class InkView : ContentView
    {
        /// <summary>
        /// The current signature; the cell's Image under the tile shows it.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(InkView), null);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public InkView()
        {
            var button = new Button { BackgroundColor = Color.Transparent, BorderWidth = 0 };
            button.Clicked += InkView_Clicked;
            Content = button;
        }

        public async void InkView_Clicked(object sender, EventArgs e)
        {
            var page = ParentPage;
            if (page == null)
            {
                return;
            }

            var popup = new MyPopup();
            popup.cancel.Clicked += async (s, a) => await page.Navigation.PopModalAsync();
            popup.@checked.Clicked += async (s, a) =>
            {
                // An untouched pad keeps the signature that was there.
                if (!popup.signaturePadView.IsBlank && BindingContext is Image64CellViewModel cell)
                {
                    using (var stream = await popup.signaturePadView.GetImageStreamAsync(SignatureImageFormat.Png))
                    using (var memory = new MemoryStream())
                    {
                        await stream.CopyToAsync(memory);
                        cell.ImageBase64 = Convert.ToBase64String(memory.ToArray());
                    }
                }
                await page.Navigation.PopModalAsync();
            };
            await page.Navigation.PushModalAsync(popup);
        }

        Page ParentPage
        {
            get
            {
                Element parent = Parent;
                while (parent != null && !(parent is Page))
                {
                    parent = parent.Parent;
                }
                return parent as Page;
            }
        }
    }
}
