/*
 * Drives a popup where the user types a referral code. Each edit clears the usable flag, and a
 * pause in typing runs the profile service's check. A successful check sets the flag, while a
 * thrown exception clears it and exposes the exception's message. Confirm is enabled only while
 * the flag is set and no check is running. Confirm and Cancel push true or false to
 * ConfirmationClicked before closing the popup, and a background tap closes it without pushing
 * anything.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using QuabeDex.Services.Profiles;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.Modules.Popup
{
    public class InputReferralViewModel : BasePopupViewModel
    {
        /// <summary>
        /// Backing source for ConfirmationClicked, which exposes it only as an IObservable so
        /// outside code can listen but not push values.
        /// </summary>
        readonly Subject<ConfirmationEventArgs> _ConfirmationClicked;
        ReactiveCommand<string, string> _CheckReferralCode;
        ObservableAsPropertyHelper<string> _Message;

        [Reactive] public string ReferralCode { get; set; }

        [Reactive] public bool CanUseReferralCode { get; private set; }

        public string Message => _Message?.Value;

        public IObservable<ConfirmationEventArgs> ConfirmationClicked => _ConfirmationClicked;

        /// <summary>
        /// When no service is passed in, the IProfileService registered in Splat's locator is used.
        /// </summary>
        public InputReferralViewModel(IProfileService profileService = null) : base(title: "Input Referral Code")
        {
            profileService = profileService ?? Locator.Current.GetService<IProfileService>();

            // This block runs on activation, after the constructor has assigned _CheckReferralCode
            // below, and its subscription is disposed on deactivation.
            this.WhenActivated(d =>
            {
                // Skip(1) drops the current value that WhenAnyValue emits on subscribe, and
                // Throttle waits for one second with no edits, so typing A, B and C quickly checks
                // only ABC.
                this.WhenAnyValue(x => x.ReferralCode)
                    .Skip(1)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Throttle(TimeSpan.FromSeconds(1.0))
                    .InvokeCommand(_CheckReferralCode)
                    .DisposeWith(d);
            });

            // Setup check referral code command
            _CheckReferralCode = ReactiveCommand.CreateFromObservable((string arg) => profileService.CheckReferralCode(arg));

            // Any successful check marks the code usable. It stays usable until the code is
            // edited or a later check throws.
            _CheckReferralCode.SelectMany(_ =>
            {
                CanUseReferralCode = true;
                return Observable.Return(Unit.Default);
            }).Subscribe();

            this.WhenAnyValue(x => x.ReferralCode)
                .Skip(1)
                .Subscribe(_ => CanUseReferralCode = false);
            
            // Message holds the text of the most recent exception thrown by the check, after that
            // exception is logged at error level.
            _Message = _CheckReferralCode.ThrownExceptions
                .Do(exc => this.Log().Write(exc, VmName + "/_CheckReferralCode", LogLevel.Error))
                .Select(x => x.Message).ToProperty(this, x => x.Message);

            _CheckReferralCode.ThrownExceptions.SelectMany(_ =>
            {
                CanUseReferralCode = false;
                return Observable.Return(Unit.Default);
            }).Subscribe();

            // For example, a usable code with a check still running gives false, so Confirm stays
            // disabled until the check finishes.
            IObservable<bool> canConfirm = this.WhenAnyValue(x => x.CanUseReferralCode).CombineLatest(_CheckReferralCode.IsExecuting, (isValidCode, isChecking)
                                                                                                          => isValidCode && !isChecking);

            _ConfirmationClicked = new Subject<ConfirmationEventArgs>();

            Confirm = ReactiveCommand.CreateFromObservable(() =>
            {
                _ConfirmationClicked.OnNext(new ConfirmationEventArgs(true));
                return PopupViewStackService.PopPopup();
            }, canConfirm);

            Cancel = ReactiveCommand.CreateFromObservable(() =>
            {
                _ConfirmationClicked.OnNext(new ConfirmationEventArgs(false));
                return PopupViewStackService.PopPopup();
            });

            TapBackground = ReactiveCommand.CreateFromObservable(() => PopupViewStackService.PopPopup());
        }

        public ReactiveCommand<Unit, Unit> Confirm { get; }
        public ReactiveCommand<Unit, Unit> Cancel { get; }
        public ReactiveCommand<Unit, Unit> TapBackground { get; }
    }
}
