/*
 * Popup view model that holds a patient and a language, both set once at construction for the view
 * to read; it adds no commands or behaviour of its own beyond its popup base class.
 */
using Akavache;
using Humanizer;
using QuabeDex.Common;
using QuabeDex.Data.Models.Accounts;
using Lorvobex.AuthenticationService;
using Lorvobex.Controls;
using Lorvobex.Language;
using ReactiveUI;
using Rg.Plugins.Popup.Contracts;
using RxNavigation;
using RxNavigation.XamForms;
using RxNavigation.XamForms.PopupNavigation;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Essentials;

namespace QuabeDex.Modules.Appointments {
    public class DetailAppoinmentSeePatientViewModel : BasePopupViewModel {
        /// <summary>
        /// All four base constructor arguments are passed as null.
        /// </summary>
        public DetailAppoinmentSeePatientViewModel(Patient patient, Language currentLanguage) : base(null, null, null, null) {
            this.Patient = patient;
            this.CurrentLanguage = currentLanguage;
        }

        /// <summary>
        /// Read-only and stored as given, with no null check.
        /// </summary>
        public Patient Patient { get; }

        public Language CurrentLanguage { get; }
    }
}
