// Stand-in for Xamarin.Forms.Platform.Android's view renderer (its Android build cannot load here): the native view of an element, which hears the touches on it.
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            Element = (TElement)element;
        }
    }

    public static class ContextExtensions
    {
        public static double FromPixels(this Context context, double pixels)
        {
            return pixels / Device.Info.ScalingFactor;
        }
    }
}
