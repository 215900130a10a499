// Stand-in for Rg.Plugins.Popup (not served): the popup animation settings; nothing is drawn here, so they are only kept.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
    }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;

        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}
