/*
 * Copies the patient's id and KtpPicture value into a drop-down item, and builds its title from
 * the first and last name through ToFullName.
 */
using QuabeDex.Data.Models.Accounts;
using static QuabeDex.Extensions.ParseExtension;

namespace QuabeDex.Modules.Account
{
	public class PatientDropDownItemViewModel
	{
		public PatientDropDownItemViewModel(Patient patient)
		{
			PatientId = patient.PatientId;
			Title = patient.FirstName.ToFullName(patient.LastName);
			KtpPicture = patient.KtpPicture;
		}

		#region Getters

		public string PatientId { get; }
		public string Title { get; }
		public string KtpPicture { get; set; }

		#endregion
	}
}
