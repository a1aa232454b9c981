// Stand-in for Rg.Plugins.Popup's animations: the settings the popups' XAML gives (the headless host draws no motion).
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>
    /// How a popup comes in and goes out; PopupPage.Animation holds one.
    /// </summary>
    public abstract class PopupAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }

    public class FadeAnimation : PopupAnimation { }

    public class MoveAnimation : PopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
    }

    public class ScaleAnimation : MoveAnimation
    {
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
    }
}
