/*
 * Bindable header and text for a doctor's about section, whose flag chooses the show-more
 * template.
 */
using ReactiveUI.Fody.Helpers;

namespace QuabeDex.Modules.Doctor.Models
{
    public class DoctorAbout : ReactiveUI.ReactiveObject
    {
        [Reactive] public string Header { get; set; }
        [Reactive] public string Content { get; set; }
        [Reactive] public bool ShowMoreIsVisible { get; set; }
    }
}
