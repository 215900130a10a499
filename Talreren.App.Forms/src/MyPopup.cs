/*
 * Builds a signature page: a signature pad above Done and Cancel buttons, with colours that follow
 * the light or dark app theme. The pad and both buttons are public fields, and the page attaches
 * no handlers of its own.
 */
using Talreren.App.Core.Resx;
using SignaturePad.Forms;
using Xamarin.Forms;
namespace Talreren.App.Forms
{
	public class MyPopup : ContentPage
	{
		public SignaturePadView signaturePadView;
		public Button @checked;
		public Button cancel;
		public MyPopup()
		{
		    Visual = VisualMarker.Material;
		    // This fixed colour is replaced below by a theme-aware colour for the light and dark
		    // themes.
		    BackgroundColor = Color.FromHex("#dfd9d3");

			// The outer stack requests 200 units of height, of which the pad requests 100, leaving
			// room for the button row.
			Content = new StackLayout
			{
			    VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20,20,20,20),
			    HeightRequest = 200,
                HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
                    (signaturePadView = new SignaturePadView()
                    {
                        StrokeWidth = 3,
                        StrokeColor = Color.Black,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 100,
                        ClearText = AppResources.Clear,
                        CaptionText = "",
                        PromptText = ""
                    }),
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            (@checked = new Button(){ Text = AppResources.Done }),
                            new StackLayout(){ WidthRequest = 20 },
                            (cancel = new Button(){ Text = AppResources.Cancel })
                        }
                    }
                }
			};

		    this.SetAppThemeColor(ContentPage.BackgroundColorProperty, Color.FromHex("#dfd9d3"), Color.FromHex("#20262c"));

		    // In the dark theme the pad turns black with white strokes and white clear text, which
		    // replaces the black stroke set in the initializer.
		    signaturePadView.SetAppThemeColor(SignaturePadView.ClearTextColorProperty, Color.Black, Color.White);
		    signaturePadView.SetAppThemeColor(SignaturePadView.StrokeColorProperty, Color.Black, Color.White);
		    signaturePadView.SetAppThemeColor(SignaturePadView.BackgroundColorProperty, Color.White, Color.Black);

		    // Both buttons are black with white text in the light theme and inverted in the dark
		    // theme.
		    @checked.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
		    @checked.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

		    cancel.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
		    cancel.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);
        }

	}
}
