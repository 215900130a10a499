/*
 * Scroll view that zooms its AbsoluteLayout content with a pinch. A pinch recognizer is attached
 * only on platforms other than Android and iOS. Elsewhere a caller can set AskedScale and call
 * ZoomMgmt directly. The scale is kept between 1 and MaxZoomFactor. Android resizes and pads the
 * content, and other platforms add a margin instead.
 */
using System;
using Xamarin.Forms;

namespace Talreren.App.Forms.Common
{
    public class MindMapScrollView : ScrollView
    {
        public float ZoomFactor { get; set; } = 1;
        public float MaxZoomFactor { get; set; } = 4;
        public float MinZoomFactor { get; set; } = 0.5f;
        public Point ScaleOrigin;
        public double AskedScale;
        private double startScale = 1;
        private double currentScale = 1;
        private double originWidth;
        private double originHeight;

        Thickness originPadding;

        public MindMapScrollView()
        {
            // On Android and iOS no recognizer is added, so zoom only happens through an external
            // ZoomMgmt call.
            if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
            {
                return;
            }

            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            ScaleOrigin = e.ScaleOrigin;
            // Converts the per-update scale factor into a delta, so a value of 1.05 becomes 0.05.
            AskedScale = e.Scale - 1;
            ZoomMgmt(e.Status);
        }

        public void ZoomMgmt(GestureStatus status)
        {
            // The result is discarded, but the cast still throws unless the grandparent is a
            // ContentPage. The content must likewise be an AbsoluteLayout.
            _ = (ContentPage)Parent.Parent;
            var absoluteLayout = (AbsoluteLayout)Content;

            if (status == GestureStatus.Started)
            {
                // The original size and padding are captured only while both stored sizes are zero
                // or below, normally on the first gesture.
                if (originWidth <= 0 && originHeight <= 0)
                {
                    originWidth = absoluteLayout.WidthRequest;
                    originHeight = absoluteLayout.HeightRequest;

                    originPadding = absoluteLayout.Padding;
                }


                startScale = absoluteLayout.Scale;
            }

            if (status == GestureStatus.Running)
            {
                // currentScale is a field, so it persists across gestures. For example, with
                // startScale 1, currentScale 1 and a delta of 0.05, it becomes 1.05.
                currentScale += (AskedScale) * startScale;

                // Zoom never drops below 1 nor goes past MaxZoomFactor.
                currentScale = Math.Min(MaxZoomFactor, Math.Max(1, currentScale));

                if (Device.RuntimePlatform == Device.Android)
                {
                    // Anchoring at the top-left makes the scaled content grow right and down.
                    absoluteLayout.AnchorX = 0;
                    absoluteLayout.AnchorY = 0;

                    absoluteLayout.WidthRequest = originWidth * currentScale;
                    absoluteLayout.HeightRequest = originHeight * currentScale;

                    // For example, a top padding of 10 at scale 2 gives 50 + 20 = 70 for the right
                    // and bottom padding.
                    var scaledPadding = 50 + (originPadding.Top * currentScale);

                    absoluteLayout.Padding = currentScale > 1 ? new Thickness(originPadding.Left, originPadding.Top, scaledPadding, scaledPadding) : originPadding;
                }
                else
                {
                    // For example, an origin width of 400 at scale 2 gives 160 + 200 = 360 on
                    // every side.
                    var scaledMargin = (originWidth * currentScale * 0.2) + (currentScale * 100);
                    absoluteLayout.Margin = currentScale > 1 ? new Thickness(scaledMargin) : new Thickness(0);
                }

                absoluteLayout.Scale = currentScale;

            }
        }
    }
}
