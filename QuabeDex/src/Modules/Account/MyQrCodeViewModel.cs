/*
 * Supplies the user shown on the QR code screen. On each activation, a patient passed to the
 * constructor is turned into that user directly; without one, GetMyFullProfile fetches the
 * signed-in profile and its result is assigned to User. Fetch failures are logged and handed to
 * the loading-failure interaction.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Services.Profiles;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Account
{
    public class MyQrCodeViewModel : BaseViewModel
    {
        readonly IProfileService _ProfileService;

        public MyQrCodeViewModel(
            IProfileService profileService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null,
            Patient patient = null) : base(viewStackService, firebaseAnalyticService, "My QR Code")
        {
            // A supplied service wins, otherwise the Splat locator provides one.
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();

            GetMyFullProfile = ReactiveCommand.CreateFromObservable(
                () => _ProfileService.GetMyProfile(false));
            // Subscribing here routes command errors to logging and the failure interaction
            // instead of the default ReactiveUI handler.
            GetMyFullProfile
                .ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Error(ex, $"{this.VmName}/GetMyFullProfile");

                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();
            GetMyFullProfile
                .Do(x => User = x)
                .Subscribe();
            this.WhenActivated(d =>
            {
                // Runs on every activation, so without a patient the profile is refetched each
                // time the view appears.
                if (patient == null)
                {
                    Observable.Return(Unit.Default)
                        .InvokeCommand(GetMyFullProfile);

                    return;
                }

                // If the string is not an absolute URI, qrImage stays null and the user has no QR
                // image.
                Uri.TryCreate(patient.QrImage, UriKind.Absolute, out var qrImage);
                User = new User
                {
                    FullName = patient.FirstName + " " + patient.LastName,
                    QrImage = qrImage,
                    MedicalRecord = patient.MedicalRecord,
                };
            });
        }

        public ReactiveCommand<Unit, User> GetMyFullProfile { get; }

        [Reactive]
        public User User { get; private set; }
    }
}
