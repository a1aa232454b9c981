/*
 * Wraps a doctor for a hospital's doctor list. It keeps the model itself together with copies of
 * its name, image and occupation, where the occupation is joined with the platform newline.
 */
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace QuabeDex.ViewCells
{
    public class DoctorInHospitalItemViewModel : ReactiveObject
    {
        public DoctorInHospitalItemViewModel(Doctor doctor)
        {
            Doctor = doctor;
            Name = doctor.Name;
            Occupation = doctor.ToOccupation(Environment.NewLine);
            ImageUri = doctor.Image;
            // Executing the command does nothing but emit a single Unit. Any real work, such as
            // opening the doctor, has to come from a subscriber that reacts to that result.
            GoToDoctor = ReactiveCommand.CreateFromObservable(()
                                                    => Observable.Return(Unit.Default));
        }

        public Doctor Doctor { get; }
        public string Name { get; }
        public string Occupation { get; }
        public Uri ImageUri { get; }

        public ReactiveCommand<Unit, Unit> GoToDoctor { get; }
    }
}
