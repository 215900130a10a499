/*
 * Lets the user pick a colour and an icon, and stores each on the page's view model. The colour
 * picker's change event writes ViewModel.Color directly. The icon popup is built once in the
 * constructor and pushed again on each button click. Choosing an icon in the popup writes
 * ViewModel.Icon, clears the selection and closes the popup.
 */
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerPage : BaseContentPage<ColorPickerPageViewModel>
    {
        PopupPage popup;

        public ColorPickerPage()
        {
            InitializeComponent();

            ColorPicker.PickedColorChanged += ColorPicker_PickedColorChanged;
            // The popup is built once here, so every button click reuses the same popup instance
            // and its single SelectionChanged subscription.
            CreatePopup();
        }

        private void ColorPicker_PickedColorChanged(object sender, Color e)
        {
            ViewModel.Color = e;
        }

        /// <summary>
        /// Returning false leaves the platform's default back handling in place instead of
        /// consuming the press.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Calls the popup extension method in static form, pushing the page that CreatePopup
            // built beforehand.
            Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, popup);
        }

        public void CreatePopup()
        {
            // This is assigned inside the object initializer below, so the handler can be attached
            // once the whole tree is built.
            CollectionView collectionView;

            popup = new PopupPage
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(50, 50, 50, 50),
                    HorizontalOptions = LayoutOptions.Center,
                    Children = {
                        new Frame {
                            CornerRadius = 6f,
                            BackgroundColor = Color.White,
                            HasShadow = true,
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    (collectionView = new CollectionView
                                    {
                                        ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                                        {
                                            HorizontalItemSpacing = 20,
                                            VerticalItemSpacing = 20,
                                            Span = 4
                                        },
                                        ItemsSource = new[] { "picto_act.png", "picto_aff.png", "picto_cpy.png",
                                            "picto_dvs.png", "picto_fac.png", "picto_int.png", "picto_prd.png" },
                                        ItemTemplate = new DataTemplate(() => {
                                            // Each of the seven file names becomes a 40-by-40
                                            // circle, and a span of 4 lays them out in two rows:
                                            // four, then three.
                                            StackLayout stackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                                            // The frame's background takes the value
                                            // ViewModel.Color holds when this item view is built,
                                            // and binding "." gives the image the item itself, the
                                            // file-name string, as its source.
                                            Frame sourceFrame = new Frame
                                            {
                                                Padding = 0,
                                                    BackgroundColor = ViewModel.Color,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HeightRequest = 40,
                                                    WidthRequest = 40,
                                                    CornerRadius = 20,
                                                    Content = new Image()
                                                    .Margin(10)
                                                    .CenterHorizontal()
                                                    .CenterVertical().Bind(Image.SourceProperty, ".")
                                            };

                                            stackLayout.Children.Add(sourceFrame);

                                            return stackLayout;
                                        }),
                                        SelectionMode = SelectionMode.Single,
                                    })
                                },
                            },
                        }
                    }
                }
            };

            collectionView.SelectionChanged += CollectionView_SelectionChanged;
        }

        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Single selection mode allows at most one item, and the cast yields null when the
            // selection is empty.
            var iconName = e.CurrentSelection.FirstOrDefault() as string;

            // This path is hit when the reset below clears SelectedItem, which raises
            // SelectionChanged again with nothing selected.
            if (iconName == null)
                return;

            ViewModel.Icon = iconName;
            // Cleared, so that the same icon picked on a later opening raises this event again.
            ((CollectionView)sender).SelectedItem = null;

            // Closes the topmost popup, which is the icon picker pushed by Button_Clicked.
            PopupNavigation.PopAsync();
        }
    }
}
