/*
 * Interface for a bubble in a layout that carries two labels, a position, an optional start point
 * and error, disabled and favorite flags. Each Create method returns a view paired with the point
 * at which it is placed.
 */
using Talreren.App.Forms.Common.Layouts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talreren.App.Forms.CustomViews
{
    public interface IBubbleLayout
    {
        /// <summary>
        /// Null when the bubble has no start point.
        /// </summary>
        Nullable<Point> FromPoint { get; set; }


        bool HasError { get; set; }
        bool IsDisabled { get; set; }
        bool IsFavorite { get; set; }

        string Label1 { get; set; }
        string Label2 { get; set; }

        Point Point { get; set; }

        (Label label, Point point) CreateErrorIcon();
        (Image image, Point point) CreateFavIcon();
        (BoxView boxview, Point point) CreateFlowerLine();
        (BoxView boxview, Point point) CreateHorizontalLine();
        (Label label, Point point) CreateIsDisabledIcon();
        (Frame label, Point point) CreateLabel();
        (BoxView boxview, Point point) CreateVerticalLine();
    }
}
