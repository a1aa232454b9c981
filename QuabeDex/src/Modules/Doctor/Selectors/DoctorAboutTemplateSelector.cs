/*
 * Chooses ShowMoreTemplate for DoctorAbout items whose ShowMoreIsVisible is true and Template
 * otherwise; both templates are supplied through the settable properties.
 */
using QuabeDex.Modules.Doctor.Models;
using Xamarin.Forms;

namespace QuabeDex.Modules.Doctor.Selectors
{
    public class DoctorAboutTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Template { get; set; }
        public DataTemplate ShowMoreTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return (item as DoctorAbout).ShowMoreIsVisible ? ShowMoreTemplate : Template;
        }
    }
}
