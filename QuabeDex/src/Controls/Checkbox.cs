using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// An image that shows OnImage while checked and OffImage otherwise. A tap flips IsChecked
    /// only while the box is enabled and IsChangeable; otherwise the owner sets IsChecked.
    /// </summary>
    public class Checkbox : Image
    {
        /// <summary>
        /// Two-way by default, so a tap writes the new state back to the bound value.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Checkbox)b).UpdateImage());

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public static readonly BindableProperty IsChangeableProperty =
            BindableProperty.Create(nameof(IsChangeable), typeof(bool), typeof(Checkbox), true);

        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        public static readonly BindableProperty OnImageProperty =
            BindableProperty.Create(nameof(OnImage), typeof(ImageSource), typeof(Checkbox), null,
                propertyChanged: (b, o, n) => ((Checkbox)b).UpdateImage());

        public ImageSource OnImage
        {
            get => (ImageSource)GetValue(OnImageProperty);
            set => SetValue(OnImageProperty, value);
        }

        public static readonly BindableProperty OffImageProperty =
            BindableProperty.Create(nameof(OffImage), typeof(ImageSource), typeof(Checkbox), null,
                propertyChanged: (b, o, n) => ((Checkbox)b).UpdateImage());

        public ImageSource OffImage
        {
            get => (ImageSource)GetValue(OffImageProperty);
            set => SetValue(OffImageProperty, value);
        }

        public Checkbox()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (IsEnabled && IsChangeable)
                        IsChecked = !IsChecked;
                })
            });
        }

        private void UpdateImage()
        {
            Source = IsChecked ? OnImage : OffImage;
        }
    }
}
