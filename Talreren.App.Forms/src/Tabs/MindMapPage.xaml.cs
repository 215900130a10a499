/*
 * Shows a large scrollable mind map with a minimap overlay whose drag rectangle mirrors the region
 * currently visible. Scrolling the big view moves the rectangle through RefreshDragView, while a
 * press or move on the minimap goes through DragCommand, which scrolls the big view and so, via
 * the Scrolled event, refreshes the rectangle in turn. The minimap placement cycles Left, Right,
 * Hidden, is saved to local settings and is restored when the page is built.
 */
using System;
using System.Windows.Input;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MindMapPage : TabPageBase
    {
        MiniMapPosition _radarPosition;

        public MindMapPage() : base(typeof(MindMapPageViewModel))
        {
            InitializeComponent();

            Title = Core.Resx.AppResources.MindMapButtonText;
            noDataLabel.Text = Core.Resx.AppResources.NoMindMapTextBlockText;

            miniMapLayout.BigLayout = mindMapLayout;
            mindMapLayout.MiniLayout = miniMapLayout;


            scrollViewLayout.Scrolled += (object sender, ScrolledEventArgs e) => {
                RefreshDragView();
            };

            miniMapContainer.GestureRecognizers.Add(new PressedGestureRecognizer
            {
                Command = DragCommand
            });

            miniMapContainer.GestureRecognizers.Add(new MovedGestureRecognizer
            {
                Command = DragCommand
            });

            // A missing or unparsable stored value falls back to Left.
            if (!Enum.TryParse(LocalSettings.RadarPosition, out MiniMapPosition position))
                position = MiniMapPosition.Left;
            _radarPosition = position;

            if (Device.RuntimePlatform == Device.iOS && TalrerenInfo.MainPageLayout == MainPageLayout.Horizontal)
                miniMapContainer.Margin = new Thickness(miniMapContainer.Margin.Left, miniMapContainer.Margin.Top, miniMapContainer.Margin.Right, miniMapContainer.Margin.Bottom + 60);

            // The field was set directly, bypassing the property setter, so the placement is
            // applied here without writing it back to settings.
            ApplyRadarPosition();

            radarButton.Command = CycleRadarCommand;
        }

        /// <summary>
        /// Visible/full ratios size the rectangle, and mini/big ratios scale scroll offsets into
        /// minimap coordinates; e.g. viewport 400, map 1600, minimap 200 gives a rectangle 50 wide,
        /// and ScrollX 800 maps to X 100.
        /// </summary>
        public double RatioVisbileVsFullWidth => scrollViewLayout.Width / mindMapLayout.RealWidth;
        public double RatioVisibleVsFullHheight => scrollViewLayout.Height / mindMapLayout.RealHeight;
        public double RatioMiniVsBigWidth => miniMapLayout.Width / mindMapLayout.RealWidth;
        public double RatioMiniVsBigHeight => miniMapLayout.Height / mindMapLayout.RealHeight;
        public double DragViewWidth => miniMapLayout.Width * RatioVisbileVsFullWidth;
        public double DragViewHeight => miniMapLayout.Height * RatioVisibleVsFullHheight;
        /// <summary>
        /// Caps the rectangle at the minimap size when the viewport is larger than the whole map.
        /// </summary>
        public double DragViewWidthRequest => DragViewWidth > miniMapLayout.Width ? miniMapLayout.Width : DragViewWidth;
        public double DragViewHeightRequest => DragViewHeight > miniMapLayout.Height ? miniMapLayout.Height : DragViewHeight;
        public double DragView_X => scrollViewLayout.ScrollX * RatioMiniVsBigWidth;
        public double DragView_Y => scrollViewLayout.ScrollY * RatioMiniVsBigHeight;

        public void RefreshDragView()
        {
            // These values are NaN when a size and its divisor are both still zero, such as before
            // layout, so nothing is moved then.
            if (double.IsNaN(DragViewWidthRequest) || double.IsNaN(DragViewHeightRequest) || double.IsNaN(DragView_X) || double.IsNaN(DragView_Y))
                return;
            // Trims the rectangle so it stops at the minimap edge; a width of 50 at X 180 in a
            // 200-wide minimap becomes 20.
            dragView.WidthRequest = DragViewWidthRequest + DragView_X > miniMapLayout.Width ? miniMapLayout.Width - DragView_X : DragViewWidthRequest;
            dragView.HeightRequest = DragViewHeightRequest + DragView_Y > miniMapLayout.Height ? miniMapLayout.Height - DragView_Y : DragViewHeightRequest;
            // The position is only given through Add, so the view is removed and added again to
            // move it.
            miniMapContainer.Children.Remove(dragView);
            miniMapContainer.Children.Add(dragView, new Point(DragView_X, DragView_Y));
        }

        public ICommand DragCommand => new Command<Point>(position =>
        {
            // Centres the rectangle on the touch point, then divides by the mini/big ratio to get
            // a map offset; a touch at 125 with width 50 gives 100, then 800.
            double xDragView = position.X - dragView.Width / 2;
            double yDragView = position.Y - dragView.Height / 2;
            double xScrollView = xDragView / RatioMiniVsBigWidth;
            double yScrollView = yDragView / RatioMiniVsBigHeight;

            // Scrolls without animation and without awaiting; the Scrolled handler then redraws
            // the rectangle.
            _ = scrollViewLayout.ScrollToAsync(xScrollView, yScrollView, false);
        });

        public MiniMapPosition RadarPosition
        {
            get => _radarPosition;
            set
            {
                _radarPosition = value;
                LocalSettings.RadarPosition = _radarPosition.ToString();
                ApplyRadarPosition();
            }
        }

        public ICommand CycleRadarCommand => new Command(() =>
        {
            // Steps to the next member and wraps by the member count, so Hidden (2) becomes 3 % 3
            // = 0, Left.
            RadarPosition = (MiniMapPosition)(((int) RadarPosition + 1) % Enum.GetValues(typeof(MiniMapPosition)).Length);
        });

        public void ApplyRadarPosition()
        {
            switch (RadarPosition)
            {
                case MiniMapPosition.Left:
                case MiniMapPosition.Right:
                    miniMapContainer.HorizontalOptions = RadarPosition == MiniMapPosition.Left ? LayoutOptions.Start : LayoutOptions.End;
                    // Makes the minimap visible again after leaving Hidden.
                    if(!miniMapContainer.IsVisible)
                        miniMapContainer.IsVisible = true;
                    break;
                case MiniMapPosition.Hidden:
                    miniMapContainer.IsVisible = false;
                    break;
            }
        }

        public enum MiniMapPosition
        {
            Left,
            Right,
            Hidden
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new PendingEditsPage());
        }
    }
}
