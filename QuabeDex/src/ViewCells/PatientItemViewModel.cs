/*
 * Wraps a Patient for a list cell: it exposes the patient's display name and birth date, two flags
 * set by whoever creates it, a checkable selection state, and a command that opens that patient's
 * card page.
 */
using System;
using System.Reactive;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Extensions;
using QuabeDex.Modules.Account;
using RxNavigation;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.ViewCells
{
    public class PatientItemViewModel : ReactiveUI.ReactiveObject {
        public PatientItemViewModel(Patient patient, bool isInCheckModeObs, bool isCurrentUser,
            IViewStackService viewStackService = null) {
            Patient = patient;
            IsInCheckModeObs = isInCheckModeObs;
            IsCurrentUser = isCurrentUser;

            GoToPatientCardPage = ReactiveUI.ReactiveCommand.CreateFromObservable(() => {

                // The service is looked up only when the command first runs, not at construction.
                // It is then written back to the captured parameter, so later runs reuse it. A
                // service passed to the constructor is used as is.
                viewStackService = viewStackService ?? Splat.Locator.Current.GetService<IViewStackService>();

                return viewStackService.PushPage(new PatientCardViewModel(patient));
            });
        }

        public bool IsCurrentUser { get; }
        public Patient Patient { get; }
        public string Name => Patient.FirstName.ToFullName(Patient.LastName);

        public ReactiveUI.ReactiveCommand<Unit, Unit> GoToPatientCardPage;

        public DateTimeOffset? DateOfBirth => Patient.Dob;
        public bool IsInCheckModeObs { get; }

        /// <summary>
        /// Fody weaving makes this setter raise property-change notifications, so a bound checkbox
        /// follows it.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsChecked { get; set; }
    }
}
