/*
 * Bindable day label and hours text for one row of a doctor's schedule.
 */
using ReactiveUI.Fody.Helpers;

namespace QuabeDex.Modules.Doctor.Models
{
    public class DoctorScheduleModel : ReactiveUI.ReactiveObject
    {
        [Reactive] public string Day { get; set; }
        [Reactive] public string Hours { get; set; }
    }
}
