/*
 * Turns an enabled flag into a colour, looked up by key in the running application's resources, so
 * pickers and text can look greyed out when disabled.
 */
using Xamarin.Forms;

namespace QuabeDex.Extensions
{
    public static class ControlExtension
    {
        public static Color ToEnablePickerColor(this bool isEnable)
        {
            return isEnable ? (Color)Application.Current.Resources["EntryLighterGray"]
                            : (Color)Application.Current.Resources["DisableLighterGray"];
        }

        public static Color ToEnableTextColor(this bool isEnable)
        {
            return isEnable ? (Color)Application.Current.Resources["TextBlack"]
                           : (Color)Application.Current.Resources["TextLightGray"];
        }
    }
}
