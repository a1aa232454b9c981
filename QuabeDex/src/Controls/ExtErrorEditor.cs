/*
 * Adds to ExtEditor a message string and a flag for showing it, both plain bindable properties
 * with no change callbacks.
 */
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// ExtEditor that carries a validation message; the owner decides when it shows by setting
    /// IsErrorMessageShown.
    /// </summary>
    public class ExtErrorEditor : ExtEditor
    {
        /// <summary>
        /// Defaults to empty and is kept when the flag goes false, so the owner may set the text
        /// once and only toggle the flag.
        /// </summary>
        public static readonly BindableProperty ErrorMessageProperty =
            BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(ExtErrorEditor), string.Empty);

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        /// <summary>
        /// Defaults to false, and nothing here ties it to whether ErrorMessage is empty.
        /// </summary>
        public static readonly BindableProperty IsErrorMessageShownProperty =
            BindableProperty.Create(nameof(IsErrorMessageShown), typeof(bool), typeof(ExtErrorEditor), false);

        public bool IsErrorMessageShown
        {
            get => (bool)GetValue(IsErrorMessageShownProperty);
            set => SetValue(IsErrorMessageShownProperty, value);
        }
    }
}
