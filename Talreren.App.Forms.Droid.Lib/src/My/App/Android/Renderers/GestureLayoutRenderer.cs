using System.Linq;
using Android.Content;
using Android.Views;
using Talreren.App.Forms.Common.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AbsoluteLayout), typeof(My.App.Android.Renderers.GestureLayoutRenderer))]
namespace My.App.Android.Renderers
{
    /// <summary>
    /// A finger put down on the layout runs the commands of its pressed gesture recognizers, and a
    /// finger moving on it those of its moved ones, with the point under the finger in the layout.
    /// </summary>
    public class GestureLayoutRenderer : VisualElementRenderer<AbsoluteLayout>
    {
        public GestureLayoutRenderer(Context context) : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var point = new Point(Context.FromPixels(e.GetX()), Context.FromPixels(e.GetY()));
            var commands = e.Action == MotionEventActions.Down ? Element.GestureRecognizers.OfType<PressedGestureRecognizer>().Select(g => g.Command)
                : e.Action == MotionEventActions.Move ? Element.GestureRecognizers.OfType<MovedGestureRecognizer>().Select(g => g.Command)
                : Enumerable.Empty<System.Windows.Input.ICommand>();
            foreach (var command in commands.Where(c => c != null).ToList())
            {
                command.Execute(point);
            }
            return Element.GestureRecognizers.Any(g => g is PressedGestureRecognizer || g is MovedGestureRecognizer) || base.OnTouchEvent(e);
        }
    }
}
