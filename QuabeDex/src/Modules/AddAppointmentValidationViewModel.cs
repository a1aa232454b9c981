/*
 * Decides what happens when a user asks to book a doctor, for pages that book appointments or
 * video consultations. MakeAppointment and MakeConsultation both run Book, which checks the
 * doctor's specialities, the login flag and the loaded patient profile. Book then pushes the
 * booking page, opens the consultation, asks for the KTP picture, asks the view to warn of an
 * incomplete profile, or shows login. CheckLoginState must run first, because it sets IsLogin and
 * loads Patient; the view calls it on activation. Each command's result is passed on to
 * OpenEditProfile.
 */
using QuabeDex.Commons;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Appointments;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.WebView;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace QuabeDex.Modules
{
    public abstract class AddAppointmentValidationViewModel : BaseViewModel
    {
        protected IProfileService ProfileService { get; }

        protected ISettings Settings { get; }

        /// <summary>
        /// Copied from Settings only in CheckLoginState, so Book acts on the login state seen at
        /// the last call.
        /// </summary>
        public bool IsLogin;

        /// <summary>
        /// Set from every result of _GetMyFullProfile; while it is null, Book loads the profile
        /// before going on.
        /// </summary>
        public Data.Models.Accounts.Patient Patient;

        /// <summary>
        /// Raised by Book for a logged-in user whose profile is not complete; the view answers it
        /// after showing its alert.
        /// </summary>
        public Interaction<Unit, Unit> ProfileNotComplete { get; }

        private readonly ReactiveCommand<Unit, Data.Models.Accounts.Patient> _GetMyFullProfile;
        private readonly ReactiveCommand<Unit, Unit> _GoEditProfile;
        private readonly ConfirmationViewModel _ConfirmationPopupViewModel;
        private readonly IOpenWebView _OpenWebView;
        private readonly IPopupViewStackService _PopupViewStackService;

        public ReactiveCommand<Data.Models.Appointments.AppointmentDoctor, ProfileState> MakeAppointment { get; }

        public ReactiveCommand<Data.Models.Appointments.AppointmentDoctor, ProfileState> MakeConsultation { get; }

        public ReactiveCommand<ProfileState, Unit> OpenEditProfile { get; }

        public AddAppointmentValidationViewModel(IProfileService profileService = null, ISettings settings = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null, string title = null, IOpenWebView openWebView = null, IPopupViewStackService popupViewStackService = null) : base(viewStackService, firebaseAnalyticService, title)
        {
            // Each dependency left null falls back to the instance registered in Splat's Locator.
            ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            Settings = settings ?? Locator.Current.GetService<ISettings>();

            ProfileNotComplete = new Interaction<Unit, Unit>();

            _OpenWebView = openWebView ?? Locator.Current.GetService<IOpenWebView>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            _GetMyFullProfile = ReactiveCommand.CreateFromObservable(() => ProfileService.GetMyFullProfileFromPatient());
            // Subscribing to ThrownExceptions keeps failures away from ReactiveUI's default
            // exception handler, so they are only logged.
            _GetMyFullProfile.ThrownExceptions.Do(ex => LogHost.Log(this).Error(ex, $"{VmName}/{nameof(_GetMyFullProfile)}")).Subscribe();
            _GetMyFullProfile.Do(x => Patient = x).Subscribe();

            _GoEditProfile = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(new EditProfileViewModel()));
            _GoEditProfile.ThrownExceptions.Do(ex => LogHost.Log(this).Error(ex, $"{VmName}/{nameof(_GoEditProfile)}")).Subscribe();

            _ConfirmationPopupViewModel = new ConfirmationViewModel(AppResources.FILL_KTP_REQUEST,
                                                                          AppResources.FILL_KTP_DESCRIPTION,
                                                                          AppResources.YES_ALL_CAPS,
                                                                          AppResources.CANCEL_ALL_CAPS);
            // Only the Yes answer on the KTP request opens profile editing; any other answer does
            // nothing here.
            _ConfirmationPopupViewModel.ConfirmationClicked
                            .Where(x => x.IsYes)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(_GoEditProfile);

            MakeAppointment = ReactiveCommand.CreateFromObservable<Data.Models.Appointments.AppointmentDoctor, ProfileState>(arg => Book(arg, BookType.Appointment));
            MakeAppointment.ThrownExceptions.Do(exc => LogHost.Log(this).Error(exc, $"{VmName}/{nameof(MakeAppointment)}")).Subscribe();

            MakeConsultation = ReactiveCommand.CreateFromObservable<Data.Models.Appointments.AppointmentDoctor, ProfileState>(arg => Book(arg, BookType.Consultation));
            MakeConsultation.ThrownExceptions.Do(exc => LogHost.Log(this).Error(exc, $"{VmName}/{nameof(MakeConsultation)}")).Subscribe();

            // Pushes the edit profile page only for PartialComplete; every other state completes
            // at once without navigation.
            OpenEditProfile = ReactiveCommand.CreateFromObservable<ProfileState, Unit>(arg =>
            {
                return arg == ProfileState.PartialComplete ?
                ViewStackService.PushPage(new EditProfileViewModel())
                : Observable.Return(Unit.Default);
            });

            // Book returns Complete, Default or NonLogin, none of which navigate here;
            // PartialComplete reaches OpenEditProfile only from the incomplete-profile branch of
            // Book.
            MakeAppointment.InvokeCommand(OpenEditProfile);
            MakeConsultation.InvokeCommand(OpenEditProfile);
        }

        public virtual void CheckLoginState()
        {
            IsLogin = Settings.IsLogin;

            if (IsLogin)
            {
                Observable.Return(Unit.Default)
                 .InvokeCommand(_GetMyFullProfile);
            }
        }

        private IObservable<ProfileState> Book(Data.Models.Appointments.AppointmentDoctor appointmentDoctor, BookType book)
        {
            // Rejects a doctor whose Doctor or Speciality is null or whose Speciality list is
            // empty; a null appointmentDoctor skips this check. Observable.StartAsync starts the
            // error alert at once, without waiting for a subscriber.
            if (appointmentDoctor != null && appointmentDoctor.Doctor?.Speciality?.Any() != true)
            {
                Observable.StartAsync(() => AlertPopup.Instance.ShowErrorAsync(AppResources.DOCTOR_APPOINTMENT_NO_AVAILABLE));
                return Observable.Return(ProfileState.Default);
            }
            if (IsLogin)
            {
                if (Patient == null)
                {
                    // The profile is not loaded yet, so it is loaded first and the booking continues after it.
                    return _GetMyFullProfile.Execute()
                        .Take(1)
                        .SelectMany(p =>
                        {
                            Patient = p;
                            // A null profile ends the booking with Default; otherwise the second
                            // call finds Patient set and goes past this branch. Example: a
                            // logged-in user with no loaded profile books a consultation, the
                            // profile arrives complete with an empty KtpPicture, and the second
                            // call pushes the KTP confirmation popup and returns Complete.
                            return p == null ? Observable.Return(ProfileState.Default) : Book(appointmentDoctor, book);
                        });
                }

                if (Patient.IsProfileComplete)
                {
                    if (book == BookType.Appointment)
                    {
                        return ViewStackService
                       .PushPage(new AddAppointmentViewModel(appointmentDoctor))
                       .Select(_ => ProfileState.Complete);
                    }

                    // Consultations need a KTP picture: with one, the video consultation opens;
                    // without one, the user is asked to add it.
                    if (!string.IsNullOrEmpty(Patient.KtpPicture))
                    {
                        return _OpenWebView.OpenVideoConsultation().Select(_ => ProfileState.Complete);
                    }
                    else
                    {
                        return _PopupViewStackService
                        .PushPopup(_ConfirmationPopupViewModel)
                        .Select(_ => ProfileState.Complete);
                    }
                }

                // The edit profile page is pushed only once the view completes the interaction,
                // that is, after the alert is dismissed; the Default returned below does not wait
                // for either.
                ProfileNotComplete.Handle(Unit.Default)
                                   .Subscribe(x => { Observable.Return(ProfileState.PartialComplete).InvokeCommand(OpenEditProfile); });
                return Observable.Return(ProfileState.Default);
            }

            // When the user is not logged in, the login page is shown modally and the result is
            // NonLogin.
            return ViewStackService.PushModal(new LoginViewModel()).Select(_ => ProfileState.NonLogin);
        }

        /// <summary>
        /// Results of Book, passed on to OpenEditProfile, which acts only on PartialComplete.
        /// </summary>
        public enum ProfileState
        {
            Complete,
            PartialComplete,
            NonLogin,
            Default
        }

        /// <summary>
        /// Tells Book whether a complete profile leads to the appointment page or to the video
        /// consultation.
        /// </summary>
        public enum BookType
        {
            Appointment,
            Consultation
        }
    }
}
