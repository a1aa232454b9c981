using System;
using QuabeDex.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Extensions
{
    /// <summary>
    /// XAML's {translate:Translate KEY}: the text of KEY in AppResources, in the culture the app
    /// set there. A key the resources lack shows as the key itself.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public bool ToAllCaps { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;

            var translation = AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;

            return ToAllCaps ? translation.ToUpper(AppResources.Culture ?? System.Globalization.CultureInfo.CurrentUICulture) : translation;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
