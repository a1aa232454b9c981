/*
 * Checks in to an event from a scanned QR code and shows the result modally. Running the command
 * sets IsBusy, raises the loading-started interaction and asks the QR code service for a
 * CheckInEvent. On success it raises loading-finished and pushes a result view model built from
 * that event. On failure it logs the error and raises loading-failed. IsBusy is cleared only after
 * the push or the failure interaction emits.
 */
using System.Reactive.Linq;
using QuabeDex.Data.Models.Events;
using QuabeDex.Services.QrCodes;
using Lorvobex.FirebaseAnalytic;
using ReactiveUI;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Information
{
    using System;
    using System.Reactive;
    using Lorvobex.ViewBaseModule;

    // ReSharper disable once ClassNeverInstantiated.Global
    public class ScanQrViewModel : BaseViewModel
    {
        #region Services

        /// <summary>
        /// Comes from the constructor argument, or from Splat's Locator when that argument is null.
        /// </summary>
        private readonly IQrCodeService _QrCodeService;

        #endregion

        #region Commands and Properties

        /// <summary>
        /// Set to true when a scan starts and reset by the success or failure subscription.
        /// </summary>
        public bool IsBusy { get; private set; }
        public ReactiveCommand<string, CheckInEvent> ScanQrCode { get; }

        #endregion

        /// <summary>
        /// Optional parameters allow injection; the view stack and analytics services are passed to
        /// the base unchanged.
        /// </summary>
        public ScanQrViewModel(IQrCodeService qrCodeService = null,
                               IViewStackService viewStackService = null,
                               IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Scan QR")
        {
            #region Services

            _QrCodeService = qrCodeService ?? Locator.Current.GetService<IQrCodeService>();

            #endregion

            #region Commands

            ScanQrCode = ReactiveCommand.CreateFromObservable<string, CheckInEvent>(qrCode =>
                                                                                    {
                                                                                        IsBusy = true;

                                                                                        // The started notification is subscribed and
                                                                                        // discarded, so the check-in does not wait for its
                                                                                        // handler.
                                                                                        Interactions
                                                                                            .LoadingDataStarted
                                                                                            .Handle(Unit.Default)
                                                                                            .Subscribe();

                                                                                        // The command's input is the raw scanned text, and
                                                                                        // its output is whatever event the service returns.
                                                                                        return
                                                                                            _QrCodeService
                                                                                                .CheckInEvent(qrCode);
                                                                                    });

            // Errors from the check-in observable reach this pipeline, not the success pipeline.
            ScanQrCode
               .ThrownExceptions
               .SelectMany(ex =>
                           {
                               // Tagged with the view model name and command name to identify the
                               // failing action.
                               this.Log().Error(ex, $"{VmName}/{nameof(ScanQrCode)}");

                               return Interactions
                                     .LoadingDataFailed
                                     .Handle(ex);
                           })
               .Subscribe(x => { IsBusy = false; });

            ScanQrCode
               .SelectMany(x =>
                           {
                               Interactions
                                  .LoadingDataFinished
                                  .Handle(Unit.Default)
                                  .Subscribe();

                               // Each successful CheckInEvent opens its own modal result page.
                               return ViewStackService.PushModal(new ScanQrResultViewModel(x));
                           })
               .Subscribe(x => { IsBusy = false; });

            #endregion
        }
    }
}
