/*
 * Holds the patient whose card images the card view shows. It passes both optional services and
 * the name "Patient Card" to the base view model.
 */
using Lorvobex.ViewBaseModule;
using RxNavigation;
using QuabeDex.Data.Models.Accounts;
using Lorvobex.FirebaseAnalytic;

namespace QuabeDex.Modules.Account
{
    public class PatientCardViewModel : BaseViewModel
	{
		public PatientCardViewModel(Patient patient, IViewStackService viewStackService = null,
		                            IFirebaseAnalyticService firebaseAnalyticService = null)
			: base(viewStackService, firebaseAnalyticService, "Patient Card") =>
			Patient = patient;

		#region Getters

		public Patient Patient { get; }

		#endregion
	}
}
