/*
 * Adds six bindable styling values to a content page: text colour, font family and font size, each
 * in an unselected and a selected version. The class only stores these values and does not draw
 * anything with them. Each CLR property reads and writes its static BindableProperty, so XAML,
 * styles and bindings can set the values.
 */
using System;
using Xamarin.Forms;

namespace Lorvobex.Controls
{
    public class ExtPage : ContentPage
    {
        public ExtPage() : base()
        {

        }

        public Color UnselectedTextColor
        {
            get { return (Color)GetValue(UnselectedTextColorProperty); }
            set { SetValue(UnselectedTextColorProperty, value); }
        }

        /// <summary>
        /// Defaults to gray, so unselected text starts out lighter than the black selected default.
        /// </summary>
        public static readonly BindableProperty UnselectedTextColorProperty =
            BindableProperty.Create(nameof(UnselectedTextColor), typeof(Color), typeof(ExtPage), Color.Gray);

        public String UnselectedFontFamily
        {
            get { return (String)GetValue(UnselectedFontFamilyProperty); }
            set { SetValue(UnselectedFontFamilyProperty, value); }
        }

        /// <summary>
        /// Uses Label's font family default, so an unset family behaves the same as it does on a
        /// plain Label.
        /// </summary>
        public static readonly BindableProperty UnselectedFontFamilyProperty =
            BindableProperty.Create(nameof(UnselectedFontFamily), typeof(String), typeof(ExtPage), Label.FontFamilyProperty.DefaultValue);

        /// <summary>
        /// The FontSizeConverter lets XAML give a named size as well as a number.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double UnselectedFontSize
        {
            get { return (double)GetValue(UnselectedFontSizeProperty); }
            set { SetValue(UnselectedFontSizeProperty, value); }
        }

        /// <summary>
        /// Uses Label's font size default, so an unset size matches a default Label.
        /// </summary>
        public static readonly BindableProperty UnselectedFontSizeProperty =
            BindableProperty.Create(nameof(UnselectedFontSize), typeof(double), typeof(Xamarin.Forms.Internals.IFontElement), Label.FontSizeProperty.DefaultValue);

        public Color SelectedTextColor
        {
            get { return (Color)GetValue(SelectedTextColorProperty); }
            set { SetValue(SelectedTextColorProperty, value); }
        }

        /// <summary>
        /// Defaults to black, in contrast with the gray unselected default.
        /// </summary>
        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(ExtPage), Color.Black);

        public String SelectedFontFamily
        {
            get { return (String)GetValue(SelectedFontFamilyProperty); }
            set { SetValue(SelectedFontFamilyProperty, value); }
        }

        public static readonly BindableProperty SelectedFontFamilyProperty =
            BindableProperty.Create(nameof(SelectedFontFamily), typeof(String), typeof(ExtPage), Label.FontFamilyProperty.DefaultValue);

        /// <summary>
        /// Converted in the same way as UnselectedFontSize, so XAML accepts a named size or a
        /// number.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double SelectedFontSize
        {
            get { return (double)GetValue(SelectedFontSizeProperty); }
            set { SetValue(SelectedFontSizeProperty, value); }
        }

        public static readonly BindableProperty SelectedFontSizeProperty =
            BindableProperty.Create(nameof(SelectedFontSize), typeof(double), typeof(Xamarin.Forms.Internals.IFontElement), Label.FontSizeProperty.DefaultValue);
    }
}
