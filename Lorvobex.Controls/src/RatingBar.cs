/*
 * Builds five tappable Image children in the constructor, each with a command that sets
 * SelectedStarValue to that star's number. Every bindable property's change callback calls
 * UpdateStars, which repaints all stars from the current value, images and size, so the properties
 * can be set in any order. SelectedStarValue binds two-way by default, so a tap also reaches a
 * bound view model.
 */
using System.Linq;
using Xamarin.Forms;

namespace Lorvobex.Controls
{
    /// <summary>
    /// A row of five stars; tapping a star selects its value, 1 to 5, and the stars up to it show
    /// the fill image, the rest the empty one. 0 means nothing selected.
    /// </summary>
    public class RatingBar : StackLayout
    {
        const int StarCount = 5;

        /// <summary>
        /// Two-way by default so that a tap, which sets this property, writes the chosen value back
        /// to a bound source without the binding having to ask for it.
        /// </summary>
        public static readonly BindableProperty SelectedStarValueProperty =
            BindableProperty.Create(nameof(SelectedStarValue), typeof(int), typeof(RatingBar), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((RatingBar)bindable).UpdateStars());

        public static readonly BindableProperty FillStarImageProperty =
            BindableProperty.Create(nameof(FillStarImage), typeof(ImageSource), typeof(RatingBar), null,
                propertyChanged: (bindable, oldValue, newValue) => ((RatingBar)bindable).UpdateStars());

        public static readonly BindableProperty EmptyStarImageProperty =
            BindableProperty.Create(nameof(EmptyStarImage), typeof(ImageSource), typeof(RatingBar), null,
                propertyChanged: (bindable, oldValue, newValue) => ((RatingBar)bindable).UpdateStars());

        /// <summary>
        /// The default -1 is the Xamarin.Forms value for no size request, leaving each image its
        /// natural width; ImageHeight works the same way.
        /// </summary>
        public static readonly BindableProperty ImageWidthProperty =
            BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(RatingBar), -1d,
                propertyChanged: (bindable, oldValue, newValue) => ((RatingBar)bindable).UpdateStars());

        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(RatingBar), -1d,
                propertyChanged: (bindable, oldValue, newValue) => ((RatingBar)bindable).UpdateStars());

        public RatingBar()
        {
            Orientation = StackOrientation.Horizontal;
            for (var i = 1; i <= StarCount; i++)
            {
                // Copied per iteration because every lambda would otherwise share the one loop
                // variable i and, after the loop, set 6 on every tap.
                var value = i;
                var star = new Image { AutomationId = $"Star{value}" };
                star.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedStarValue = value) });
                Children.Add(star);
            }

            UpdateStars();
        }

        public int SelectedStarValue
        {
            get => (int)GetValue(SelectedStarValueProperty);
            set => SetValue(SelectedStarValueProperty, value);
        }

        public ImageSource FillStarImage
        {
            get => (ImageSource)GetValue(FillStarImageProperty);
            set => SetValue(FillStarImageProperty, value);
        }

        public ImageSource EmptyStarImage
        {
            get => (ImageSource)GetValue(EmptyStarImageProperty);
            set => SetValue(EmptyStarImageProperty, value);
        }

        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        void UpdateStars()
        {
            // Pairs each Image child with its 1-based value; with SelectedStarValue 3, stars 1 to
            // 3 get FillStarImage and 4 and 5 EmptyStarImage, while 0 leaves all five empty.
            foreach (var (star, value) in Children.OfType<Image>().Select((star, index) => (star, index + 1)))
            {
                star.Source = value <= SelectedStarValue ? FillStarImage : EmptyStarImage;
                star.WidthRequest = ImageWidth;
                star.HeightRequest = ImageHeight;
            }
        }
    }
}
