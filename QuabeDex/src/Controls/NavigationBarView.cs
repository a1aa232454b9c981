/*
 * Builds a bar 50 units high as a three-column grid: a 50-wide left button, a title that takes the
 * rest of the width, and a 50-wide right button. Each bindable property's change callback writes
 * its value straight into the matching child view, so the child views hold what is shown while the
 * getters read the bindable store. The constructor builds the children first and only then sets
 * LeftCommand, whose callback moves the go-back command onto BackButton. Setting an image through
 * SetImage also shows or hides its button.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using RxNavigation;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// The bar at the top of a page: a title between a left and a right button. Each button shows
    /// only while it has an image. Unless a page gives it another LeftCommand, the left button goes
    /// back one page.
    /// </summary>
    public class NavigationBarView : ContentView
    {
        /// <summary>
        /// Xamarin runs the callback only when the value changes, so the label has no text until a
        /// title is set.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationBarView), string.Empty,
                propertyChanged: (b, o, n) => ((NavigationBarView)b)._TitleLabel.Text = (string)n);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Setting this to null hides the left button again, since SetImage makes visibility follow
        /// the source.
        /// </summary>
        public static readonly BindableProperty LeftImageSourceProperty =
            BindableProperty.Create(nameof(LeftImageSource), typeof(ImageSource), typeof(NavigationBarView), null,
                propertyChanged: (b, o, n) => SetImage(((NavigationBarView)b).BackButton, (ImageSource)n));

        public ImageSource LeftImageSource
        {
            get => (ImageSource)GetValue(LeftImageSourceProperty);
            set => SetValue(LeftImageSourceProperty, value);
        }

        public static readonly BindableProperty RightImageSourceProperty =
            BindableProperty.Create(nameof(RightImageSource), typeof(ImageSource), typeof(NavigationBarView), null,
                propertyChanged: (b, o, n) => SetImage(((NavigationBarView)b)._RightButton, (ImageSource)n));

        public ImageSource RightImageSource
        {
            get => (ImageSource)GetValue(RightImageSourceProperty);
            set => SetValue(RightImageSourceProperty, value);
        }

        /// <summary>
        /// The callback copies the command onto BackButton, so a bound command replaces the go-back
        /// one. Setting BackButton.Command directly skips this property, and LeftCommand then still
        /// returns the old command.
        /// </summary>
        public static readonly BindableProperty LeftCommandProperty =
            BindableProperty.Create(nameof(LeftCommand), typeof(ICommand), typeof(NavigationBarView), null,
                propertyChanged: (b, o, n) => ((NavigationBarView)b).BackButton.Command = (ICommand)n);

        public ICommand LeftCommand
        {
            get => (ICommand)GetValue(LeftCommandProperty);
            set => SetValue(LeftCommandProperty, value);
        }

        public static readonly BindableProperty RightCommandProperty =
            BindableProperty.Create(nameof(RightCommand), typeof(ICommand), typeof(NavigationBarView), null,
                propertyChanged: (b, o, n) => ((NavigationBarView)b)._RightButton.Command = (ICommand)n);

        public ICommand RightCommand
        {
            get => (ICommand)GetValue(RightCommandProperty);
            set => SetValue(RightCommandProperty, value);
        }

        /// <summary>
        /// True gives the right button's image more of its space, for an image that carries text.
        /// </summary>
        public static readonly BindableProperty ShouldRightToolbarBiggerProperty =
            BindableProperty.Create(nameof(ShouldRightToolbarBigger), typeof(bool), typeof(NavigationBarView), false,
                propertyChanged: (b, o, n) => ((NavigationBarView)b)._RightButton.Padding = (bool)n ? 6 : 14);

        /// <summary>
        /// The button sits in a 50-wide column, so padding 14 on each side leaves 22 for the image,
        /// while padding 6 leaves 38.
        /// </summary>
        public bool ShouldRightToolbarBigger
        {
            get => (bool)GetValue(ShouldRightToolbarBiggerProperty);
            set => SetValue(ShouldRightToolbarBiggerProperty, value);
        }

        /// <summary>
        /// The left button; a page may give it a command of its own in place of LeftCommand.
        /// </summary>
        public ImageButton BackButton { get; }

        /// <summary>
        /// Created in the constructor before any property callback can reach them. The callbacks
        /// cast the bindable object back to this class to get at them.
        /// </summary>
        private readonly ImageButton _RightButton;
        private readonly Label _TitleLabel;

        public NavigationBarView()
        {
            // Both buttons start hidden and become visible only once an image source is set.
            BackButton = new ImageButton { StyleId = "BackButton", BackgroundColor = Color.Transparent, Padding = 14, IsVisible = false };
            _RightButton = new ImageButton { StyleId = "RightButton", BackgroundColor = Color.Transparent, Padding = 14, IsVisible = false };
            _TitleLabel = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The two outer columns are fixed at 50, so the title stays centred between buttons
            // even while one of them is hidden.
            var layout = new Grid { ColumnSpacing = 0, HeightRequest = 50 };
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            // Children.Add takes the column first and then the row.
            layout.Children.Add(BackButton, 0, 0);
            layout.Children.Add(_TitleLabel, 1, 0);
            layout.Children.Add(_RightButton, 2, 0);
            Content = layout;

            // The view stack is looked up when the button is pressed, since the bar is built before
            // the app registers it.
            var goBack = ReactiveCommand.CreateFromObservable(() => Locator.Current.GetService<IViewStackService>().PopPages(1, true));
            // The subscription logs a failed pop. Without it, ReactiveUI would pass the exception
            // to its default handler.
            goBack.ThrownExceptions.Subscribe(ex => LogHost.Default.Write(ex, "NavigationBarView/GoBack", LogLevel.Error));
            // Setting the property rather than BackButton.Command keeps LeftCommand in step with
            // the command the button uses.
            LeftCommand = goBack;
        }

        /// <summary>
        /// The button is visible exactly while it has a non-null source.
        /// </summary>
        private static void SetImage(ImageButton button, ImageSource source)
        {
            button.Source = source;
            button.IsVisible = source != null;
        }
    }
}
