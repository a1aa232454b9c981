/*
 * A date picker that holds its look as bindable properties and replaces the base DateSelected with
 * its own event. The constructor forwards the base picker's selections into the new event, and
 * InvokeDateSelectedEvent and InvokeClearDate let outside code raise the two events directly.
 * Subscribers therefore hear both kinds of report through one event. Code that holds the control
 * as a plain DatePicker subscribes to the hidden base event and never sees the reports made
 * through InvokeDateSelectedEvent.
 */
using System;
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// Date picker with a rounded, bordered background that shows Placeholder instead of a date
    /// until one is picked; the platform renderer draws these values.
    /// </summary>
    public class ExtDatePicker : DatePicker
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ExtDatePicker), string.Empty);

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(ExtDatePicker), Color.Gray);

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        /// <summary>
        /// The 5-unit default rounds the background unless this is set to 0.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ExtDatePicker), 5f);

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// The width defaults to 0 and BorderColor to Transparent, so an outline shows only once
        /// both are set.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(ExtDatePicker), 0f);

        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtDatePicker), Color.Transparent);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(ExtDatePicker), Color.Transparent);

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        /// <summary>
        /// Defaults to zero on all four sides.
        /// </summary>
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ExtDatePicker), default(Thickness));

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        /// <summary>
        /// This class never reads the value itself.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(ExtDatePicker), false);

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Raised for every date the picker reports, and also when InvokeDateSelectedEvent reports
        /// one, even if the date did not change.
        /// </summary>
        public new event EventHandler<DateChangedEventArgs> DateSelected;

        /// <summary>
        /// Asks the platform to show the placeholder again; Date keeps its value.
        /// </summary>
        public event EventHandler ClearDate;

        public ExtDatePicker()
        {
            // Passes on every date the base picker reports, with this picker as sender, so that
            // the new event also carries ordinary selections.
            base.DateSelected += (s, e) => DateSelected?.Invoke(this, e);
        }

        public void InvokeClearDate()
        {
            // With no subscribers this does nothing, and Date is never reset here.
            ClearDate?.Invoke(this, EventArgs.Empty);
        }

        public void InvokeDateSelectedEvent(DateTime oldDate, DateTime newDate)
        {
            // Builds the arguments from the two dates as given and checks neither that they differ
            // nor that they fall between MinimumDate and MaximumDate. Date itself is not changed.
            DateSelected?.Invoke(this, new DateChangedEventArgs(oldDate, newDate));
        }
    }
}
