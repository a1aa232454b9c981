/*
 * Adds to ExtEntry a message string and a flag for showing it, both plain bindable properties with
 * no change callbacks. ExtErrorMaskedEntry inherits both.
 */
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// ExtEntry that carries a validation message; the owner decides when it shows by setting
    /// IsErrorMessageShown.
    /// </summary>
    public class ExtErrorEntry : ExtEntry
    {
        /// <summary>
        /// Defaults to empty and is kept when the flag goes false, so the owner may set the text
        /// once and only toggle the flag.
        /// </summary>
        public static readonly BindableProperty ErrorMessageProperty =
            BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(ExtErrorEntry), string.Empty);

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        /// <summary>
        /// Defaults to false, and nothing here ties it to whether ErrorMessage is empty.
        /// </summary>
        public static readonly BindableProperty IsErrorMessageShownProperty =
            BindableProperty.Create(nameof(IsErrorMessageShown), typeof(bool), typeof(ExtErrorEntry), false);

        public bool IsErrorMessageShown
        {
            get => (bool)GetValue(IsErrorMessageShownProperty);
            set => SetValue(IsErrorMessageShownProperty, value);
        }
    }
}
