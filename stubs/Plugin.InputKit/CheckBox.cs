// Stand-in for Plugin.InputKit.Shared.Controls.CheckBox: a labelled box whose IsChecked a tap turns over.
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    /// <summary>
    /// This stub derives from a bare View and draws neither a box nor its Text, unlike InputKit's
    /// CheckBox, which lays out a box and a label itself.
    /// </summary>
    public class CheckBox : View
    {
        /// <summary>
        /// This enum has only Check here, whereas InputKit's CheckType offers several other marks,
        /// such as Box and Cross.
        /// </summary>
        public enum CheckType
        {
            Check,
        }

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CheckBox), Color.Default);

        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(CheckBox), 14d);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(CheckBox), null);

        public static readonly BindableProperty BoxSizeRequestProperty =
            BindableProperty.Create(nameof(BoxSizeRequest), typeof(double), typeof(CheckBox), -1d);

        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(CheckType), typeof(CheckBox), CheckType.Check);

        public CheckBox()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = !IsChecked) });
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double TextFontSize
        {
            get => (double)GetValue(TextFontSizeProperty);
            set => SetValue(TextFontSizeProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        /// <summary>
        /// The box's side; -1 leaves it to the text size.
        /// </summary>
        public double BoxSizeRequest
        {
            get => (double)GetValue(BoxSizeRequestProperty);
            set => SetValue(BoxSizeRequestProperty, value);
        }

        /// <summary>
        /// The mark drawn in a checked box.
        /// </summary>
        public CheckType Type
        {
            get => (CheckType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }
    }
}
