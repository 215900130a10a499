// Stand-in for Xamarin.CommunityToolkit.Markup (not served): the fluent setters this app calls; each returns the object it set.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class ViewExtensions
    {
        /// <summary>
        /// This stub takes only a property and a path, while the toolkit's Bind also accepts a
        /// binding mode, converter and source.
        /// </summary>
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".")
            where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, path);
            return bindable;
        }

        public static TView Margin<TView>(this TView view, Thickness margin)
            where TView : View
        {
            view.Margin = margin;
            return view;
        }

        public static TView CenterHorizontal<TView>(this TView view)
            where TView : View
        {
            view.HorizontalOptions = LayoutOptions.Center;
            return view;
        }

        public static TView CenterVertical<TView>(this TView view)
            where TView : View
        {
            view.VerticalOptions = LayoutOptions.Center;
            return view;
        }
    }
}
