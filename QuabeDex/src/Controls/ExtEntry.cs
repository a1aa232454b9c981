/*
 * An entry whose look (side icon, rounded border and background colours) lives in bindable
 * properties, with one behaviour of its own: the background changes with focus. On losing focus
 * with UnfocusedEntryBackgroundColor set, UpdateUnfocusedBackground saves the current
 * EntryBackgroundColor in _FocusedEntryBackgroundColor and writes the unfocused colour in its
 * place. The Focused handler writes the saved colour back and clears the field. A change to
 * UnfocusedEntryBackgroundColor runs the same method, so a new value takes effect at once while
 * the entry has no focus. ExtErrorEntry and ExtErrorMaskedEntry build on this class.
 */
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// The side of the text the icon sits on; ImageAlignmentProperty defaults to Left.
    /// </summary>
    public enum ImageAlignment
    {
        Left,
        Right
    }

    /// <summary>
    /// Entry with a rounded, bordered background and an optional side icon; a password entry gets
    /// an eye icon that shows and hides the text. The platform renderer draws these values.
    /// </summary>
    public class ExtEntry : Entry
    {
        /// <summary>
        /// Name of the drawable shown beside the text; empty shows none.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(ExtEntry), string.Empty);

        public string Image
        {
            get => (string)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public static readonly BindableProperty ImageAlignmentProperty =
            BindableProperty.Create(nameof(ImageAlignment), typeof(ImageAlignment), typeof(ExtEntry), ImageAlignment.Left);

        public ImageAlignment ImageAlignment
        {
            get => (ImageAlignment)GetValue(ImageAlignmentProperty);
            set => SetValue(ImageAlignmentProperty, value);
        }

        /// <summary>
        /// The icon is 12 by 12 by default, sized in whole units.
        /// </summary>
        public static readonly BindableProperty ImageWidthProperty =
            BindableProperty.Create(nameof(ImageWidth), typeof(int), typeof(ExtEntry), 12);

        public int ImageWidth
        {
            get => (int)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(int), typeof(ExtEntry), 12);

        public int ImageHeight
        {
            get => (int)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        /// <summary>
        /// The 5-unit default rounds the background; the border width defaults to 0 and the colour
        /// to Transparent, so no outline shows until both are set.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ExtEntry), 5f);

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(ExtEntry), 0f);

        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        /// <summary>
        /// The focus handlers overwrite this property, so while an unfocused colour is in effect,
        /// reading it gives that colour rather than the one that was set.
        /// </summary>
        public static readonly BindableProperty EntryBackgroundColorProperty =
            BindableProperty.Create(nameof(EntryBackgroundColor), typeof(Color), typeof(ExtEntry), Color.White);

        public Color EntryBackgroundColor
        {
            get => (Color)GetValue(EntryBackgroundColorProperty);
            set => SetValue(EntryBackgroundColorProperty, value);
        }

        /// <summary>
        /// The background while the entry has no focus; left at Default, the background stays
        /// EntryBackgroundColor.
        /// </summary>
        public static readonly BindableProperty UnfocusedEntryBackgroundColorProperty =
            BindableProperty.Create(nameof(UnfocusedEntryBackgroundColor), typeof(Color), typeof(ExtEntry), Color.Default,
                propertyChanged: (b, o, n) => ((ExtEntry)b).UpdateUnfocusedBackground());

        public Color UnfocusedEntryBackgroundColor
        {
            get => (Color)GetValue(UnfocusedEntryBackgroundColorProperty);
            set => SetValue(UnfocusedEntryBackgroundColorProperty, value);
        }

        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ExtEntry), default(Thickness));

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        /// <summary>
        /// The colour the unfocused one replaced, given back when focus returns; null while
        /// EntryBackgroundColor is not replaced.
        /// </summary>
        private Color? _FocusedEntryBackgroundColor;

        /// <summary>
        /// Example: EntryBackgroundColor White and UnfocusedEntryBackgroundColor LightGray. Losing
        /// focus saves White and shows LightGray. Gaining focus shows White and clears the saved
        /// value, and the next loss of focus saves White again.
        /// </summary>
        public ExtEntry()
        {
            Focused += (s, e) =>
            {
                // The field is cleared in every case, so the next loss of focus saves whatever
                // colour is current then, including one set while the entry had focus.
                if (_FocusedEntryBackgroundColor.HasValue)
                    EntryBackgroundColor = _FocusedEntryBackgroundColor.Value;
                _FocusedEntryBackgroundColor = null;
            };
            Unfocused += (s, e) => UpdateUnfocusedBackground();
        }

        private void UpdateUnfocusedBackground()
        {
            // Returns while the entry has focus, because the swap happens on the next Unfocused.
            // Default switches the swap off, but setting Default while a colour is replaced leaves
            // that colour in place until the next focus.
            if (IsFocused || UnfocusedEntryBackgroundColor == Color.Default)
                return;

            // Keeping an already saved colour matters when this runs twice without focus in
            // between, for example when the unfocused colour is changed twice. Otherwise the
            // second run would save the unfocused colour as the focused one.
            _FocusedEntryBackgroundColor = _FocusedEntryBackgroundColor ?? EntryBackgroundColor;
            EntryBackgroundColor = UnfocusedEntryBackgroundColor;
        }
    }
}
