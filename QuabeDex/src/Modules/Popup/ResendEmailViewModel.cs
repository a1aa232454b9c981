/*
 * Backs a popup that resends a forgot-password verification email. The ResendEmail command calls
 * the authentication service with the current Email and shows the returned alert message on
 * success. A failed result becomes an ApiException, which reaches ThrownExceptions and is
 * forwarded to the LoadingDataFailed interaction. Meanwhile, IsExecuting raises the
 * loading-started and loading-finished interactions around each run.
 */
using System;
using System.Reactive;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.Common;
using Splat;

namespace QuabeDex.Modules.Popup
{
    public class ResendEmailViewModel : BasePopupViewModel
    {
        private readonly IAuthenticationService _AuthenticationService;

        [Reactive] public string Email { get; set; }
        [Reactive] public string Message { get; set; }

        public ReactiveCommand<Unit, Unit> ResendEmail { get; }

        public ResendEmailViewModel(
             string email,
            string message,
            IAuthenticationService authenticationService = null,
            IPopupViewStackService popupViewStackService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null,
            string title = null)
            : base(
                popupViewStackService,
                viewStackService,
                 firebaseAnalyticService,
                title)
        {
            Email = email;
            Message = message;

            // Falls back to the Splat locator when no service is injected, so the popup can be
            // built from just an email and a message.
            _AuthenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>();

            ResendEmail = ReactiveCommand.CreateFromObservable(() =>
                _AuthenticationService
                    .ResendForgotPasswordVerification(this.Email)
                    .Do(v =>
                    {
                        if (v.IsSuccess)
                        {
                            // The interaction is subscribed and its result ignored, so the command
                            // goes on without waiting for the alert to be handled.
                            Interactions.ShowMessage.Handle(new AlertInfo(v.Alert?.Message)).Subscribe();
                        }
                        else
                        {
                            // Throwing inside Do fails the observable, so a rejected result
                            // surfaces through ThrownExceptions instead of completing normally.
                            throw new Lorvobex.Common.ApiException(v.Alert);
                        }
                    })
                    .Select(v => Unit.Default));

            ResendEmail.ThrownExceptions
               .Do(v =>
               {
                   Interactions
                       .LoadingDataFailed
                       .Handle(v)
                       .Subscribe();
               }).Subscribe();

            ResendEmail.IsExecuting
                .Do(v =>
                {
                    if (v)
                        Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                    else
                        Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();

                }).Subscribe();
        }
    }
}
