using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// Frame whose four corners each take their own radius, e.g. CornerRadius="5,5,0,0" rounds only
    /// the top; the platform renderer draws them.
    /// </summary>
    public class ExtFrame : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(ExtFrame), default(CornerRadius));

        public new CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
