/*
 * Holds one doctor's display data for a selectable list entry. The id, name, multi-line occupation
 * and image are copied once at construction, and only the checked state can change afterwards.
 */
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;

namespace QuabeDex.ViewCells
{
    public class DoctorForAppointmentItemViewModel : ReactiveObject
    {
        public DoctorForAppointmentItemViewModel(Doctor doctor, bool isChecked)
        {
            Id = doctor.Id;
            Name = doctor.Name;
            Occupation = doctor.ToOccupation(Environment.NewLine);
            ImageUri = doctor.Image;
            IsChecked = isChecked;
        }

        public long Id { get; }
        public string Name { get; }
        public string Occupation { get; }
        public Uri ImageUri { get; }

        /// <summary>
        /// The ReactiveUI.Fody weaver turns this auto-property into one that raises property-change
        /// notifications, so bound check boxes stay in sync.
        /// </summary>
        [Reactive]
        public bool IsChecked { get; set; }
    }
}
