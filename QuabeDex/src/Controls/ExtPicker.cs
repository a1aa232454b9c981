using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// The app's picker; the platform draws it without the native underline.
    /// </summary>
    public class ExtPicker : Picker
    {
    }
}
