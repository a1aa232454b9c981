/*
 * Popup view model that gathers a name, email and phone number, checks them live, and posts them
 * as a promo form or a service form. On activation, a logged-in user's profile fills the fields.
 * Send only pushes a confirmation popup. A "yes" there runs _ConfirmSendForm, which logs an
 * analytics event, starts the loading interaction and posts. Success emits true on FormSent and
 * finishes loading; an error is logged and reported through LoadingDataFailed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using RxNavigation.XamForms.PopupNavigation;
using Xamarin.Forms;
using QuabeDex.Services.Articles;
using QuabeDex.Services.Informations;
using QuabeDex.Services.Profiles;
using QuabeDex.Extensions;
using QuabeDex.Commons;
using QuabeDex.Common.Enums;
using QuabeDex.Resx;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Subjects;
using Lorvobex.ReactivePopup;
using Lorvobex.ViewBaseModule;
using Lorvobex.Validations;
using System.Reactive.Threading.Tasks;
using Lorvobex.FirebaseAnalytic;
using ReactiveUI;
using Splat;

namespace QuabeDex.Modules.Popup
{
    public class FormIdentityViewModel : BasePopupViewModel
    {

        /// <summary>
        /// Set only by a successful profile load, so it stays null for a logged-out user; analytics
        /// then records an empty string, while the post gets null.
        /// </summary>
        string _PatientId;

        readonly IPromoService _PromoService;
        readonly IInformationService _InformationService;
        readonly IProfileService _ProfileService;
        readonly ISettings _Settings;
        readonly IPopupViewStackService _PopupViewStackService;

        /// <summary>
        /// One confirmation popup is created per view model and reused for every Send; its
        /// ConfirmationClicked stream is wired in WhenActivated.
        /// </summary>
        readonly ConfirmationViewModel _ConfirmationPopupViewModel;

        readonly ReactiveCommand<Unit, Unit> _GetMyProfile;
        readonly ReactiveCommand<Unit, Unit> _ConfirmSendForm;

        /// <summary>
        /// Emits true after each successful post; the shown code never emits false or completes it.
        /// </summary>
        readonly Subject<bool> _FormSent = new Subject<bool>();

        [Reactive] public int SlotAvailable { get; set; }

        [Reactive] public string FullName { get; set; }
        [ObservableAsProperty] public bool IsFullNameError { get; }

        [Reactive] public string Email { get; set; }
        [ObservableAsProperty] public (bool error, string text) IsEmailError { get; }

        [Reactive] public string PhoneNumber { get; set; }
        [ObservableAsProperty] public (bool error, string text) IsPhoneNumberError { get; }

        public ReactiveCommand<Unit, Unit> SendCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; private set; }

        public IObservable<bool> FormSent => _FormSent;

        public FormIdentityViewModel(long id, FormType formType = FormType.Service, int slotAvailable = -1)
        {
            SlotAvailable = slotAvailable;
            _PromoService = Locator.Current.GetService<IPromoService>();
            _InformationService = Locator.Current.GetService<IInformationService>();
            _ProfileService = Locator.Current.GetService<IProfileService>();
            _Settings = Locator.Current.GetService<ISettings>();
            _PopupViewStackService = PopupViewStackService;
            _ConfirmationPopupViewModel = new ConfirmationViewModel(AppResources.FORM_SEND_QUESTION_TITLE_CAPS, AppResources.FORM_SEND_QUESTION_DESC_CAPS,
                                                                    AppResources.YES_ALL_CAPS, AppResources.CANCEL_ALL_CAPS, true);

            // Null profiles are dropped, so the fields keep their values. ObserveOn moves the
            // property writes to the UI thread, because bound properties are set here.
            _GetMyProfile = ReactiveCommand.CreateFromObservable(() =>
                this._ProfileService.GetMyFullProfileFromPatient(false)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x =>
                {
                    _PatientId = x.PatientId;
                    FullName = x.FirstName.ToFullName(x.LastName);
                    Email = x.Email;
                    PhoneNumber = x.Mobile;
                    return Observable.Return(Unit.Default);
                })
            );

            // Profile load errors are logged and swallowed, so the form stays open and editable
            // with whatever it held.
            _GetMyProfile.ThrownExceptions
                .SelectMany((Exception ex) =>
                {
                    this.Log().Error(ex, $"{this.VmName}/_GetMyProfile");
                    return Observable.Return(Unit.Default);
                })
                .Subscribe();

            CancelCommand = ReactiveCommand.CreateFromObservable(() =>
                this._PopupViewStackService.PopPopup(true)
            );

            _ConfirmSendForm = ReactiveCommand.CreateFromObservable(() =>
                {

                    // The event name and id key depend on formType. FormType.Promo gives
                    // send_form_promo with promo_id; every other type, including the default
                    // Service, gives send_form_survey with survey_id.
                    FirebaseAnalyticService.SendEvent(formType == FormType.Promo ? "send_form_promo" : "send_form_survey",
                        new System.Collections.Generic.Dictionary<string, string> {
                        { formType == FormType.Promo ? "promo_id" : "survey_id", id.ToString() },
                        { "patient_id",  _PatientId ?? string.Empty}
                    });

                    // Loading starts before the post and is ended by either the success or the
                    // failure handler below.
                    Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();

                    // Both service calls are mapped to Unit so the command has one result type
                    // whichever branch runs.
                    return (formType == FormType.Promo
                    ? _PromoService.PostFormPromo(id, FullName, Email, PhoneNumber, _PatientId)
                    : _InformationService.PostFormService(id, FullName, Email, PhoneNumber, _PatientId))
                    .Select(x => Unit.Default);

                }
            );

            // Runs once per successful post. FormSent fires before LoadingDataFinished is handled.
            _ConfirmSendForm
                .SelectMany(x =>
                {
                    this._FormSent.OnNext(true);
                    return Interactions.LoadingDataFinished.Handle(Unit.Default);
                })
                .Subscribe();

            // A failed post arrives here instead of ending the command, so later sends still work;
            // LoadingDataFailed closes out the loading state started above.
            _ConfirmSendForm.ThrownExceptions
                .SelectMany((Exception ex) =>
                {
                    this.Log().Error(ex, $"{this.VmName}/_ConfirmSendForm");
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();


            var fullnameValidation = this.WhenAnyValue(x => x.FullName)
                .Select(x => string.IsNullOrWhiteSpace(x));

            // Empty is checked before format, so "" gives (true, INSERT_EMAIL), while text that
            // IsEmailValid rejects gives (true, INSERT_VALID_EMAIL), and a valid address gives
            // (false, null).
            var emailValidation = this.WhenAnyValue(x => x.Email)
                .Select(x =>

                    string.IsNullOrWhiteSpace(x) ? (true, AppResources.INSERT_EMAIL) :
                        !ValidationHelper.IsEmailValid(x) ? (true, AppResources.INSERT_VALID_EMAIL) : (false, (string)null)
                );

            var phoneValidation = this.WhenAnyValue(x => x.PhoneNumber)
                .Select(x =>

                    string.IsNullOrWhiteSpace(x) ? (true, AppResources.INSERT_MOBILE_NUMBER) :
                        !ValidationHelper.IsPhoneNumberValid(x) ? (true, AppResources.INSERT_VALID_MOBILE_NUMBER) : (false, (string)null)
                );

            // WhenAnyValue emits the current value at once, so a fresh form with null fields shows
            // its errors before any typing.
            fullnameValidation.ToPropertyEx(this, x => x.IsFullNameError);

            emailValidation.ToPropertyEx(this, x => x.IsEmailError);

            phoneValidation.ToPropertyEx(this, x => x.IsPhoneNumberError);

            // Example: FullName "Ann", a valid email and an empty phone make phoneNumber.error
            // true, so this yields false and SendCommand is disabled.
            var isFormValid = this.WhenAnyValue(x => x.IsFullNameError,
                                                x => x.IsEmailError,
                                                x => x.IsPhoneNumberError, (fullName, email, phoneNumber) =>
                                                !fullName && !email.error && !phoneNumber.error);

            // Sending only shows the confirmation popup. The form is posted by _ConfirmSendForm
            // after the user picks yes. It can run only while every field passes.
            SendCommand = ReactiveCommand.CreateFromObservable(() =>
             
                this._PopupViewStackService.PushPopup(_ConfirmationPopupViewModel, default, true),
                isFormValid
            );

            // Both subscriptions are disposed on deactivation. IsLogin is read at each activation,
            // and a reload overwrites any edits made to the fields.
            this.WhenActivated(d =>
            {
                Observable.Return(Unit.Default).Where(_ => _Settings.IsLogin).InvokeCommand(_GetMyProfile).DisposeWith(d);

                // Only yes answers post the form; any other answer leaves the form popup open and
                // sends nothing.
                _ConfirmationPopupViewModel.ConfirmationClicked.Where(x => x.IsYes).Select(a => Unit.Default).InvokeCommand(_ConfirmSendForm).DisposeWith(d);
            });

        }
    }
}
