/*
 * Shows a patient's name, mobile number, date of birth and address in a popup, and lets a tap
 * gesture run the view model's close command.
 */
using System.Reactive.Disposables;
using QuabeDex.Extensions;
using Lorvobex.ReactivePopup;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailAppointmentSeePatientPopupView : ReactivePopupPage<DetailAppoinmentSeePatientViewModel>
	{
        public DetailAppointmentSeePatientPopupView()
        {
			InitializeComponent ();
            
            // Values are copied into the labels each time the popup activates rather than bound,
            // so ViewModel must be set by then, and later changes to Patient don't appear until
            // the next activation.
            this.WhenActivated(disposable =>
            {
                var patient = ViewModel.Patient;
                PatientNameLabel.Text = patient.FirstName.ToFullName(patient.LastName);
                PhoneLabel.Text = patient.Mobile;
                DateOfBirthLabel.Text = patient.Dob.ToDateName(ViewModel.CurrentLanguage);
                AddressLabel.Text = patient.Address;
                ClosePopupGesture.Command = ViewModel.ClosePopup;
            });
        }
	}
}
