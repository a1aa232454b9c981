/*
 * Drives a voucher detail screen: it shows the voucher's usage instructions as HTML and offers a
 * UseVoucher command whose effect depends on the loyalty type. For Redeem vouchers the command
 * opens a confirmation popup. A yes answer runs the redeem call with loading indicators, then
 * opens a success popup carrying the returned message. Confirming that popup selects the VIP
 * voucher tab on the page beneath, when that page is a points page, and then pops the current
 * page. For VIP vouchers the command opens a popup showing the voucher code instead. Popup
 * subscriptions live only while the view model is activated.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Loyalties;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Popup;
using QuabeDex.NativeFeatures;
using QuabeDex.Resx;
using QuabeDex.Services.Loyalties;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information
{
    public class DetailVoucherViewModel : AddAppointmentValidationViewModel
    {
        private readonly ILoyaltyService _LoyaltyService;
        private readonly ILocalFileProvider _LocalFileProvider;
        private readonly IPopupViewStackService _PopupViewStackService;
        /// <summary>
        /// These three popup models are built only for their matching loyalty type and stay null
        /// otherwise, so any use must first check the type.
        /// </summary>
        private readonly ConfirmationViewModel _GetVoucherViewModel;
        private readonly ConfirmationViewModel _SuccessRedeemVoucherViewModel;
        private readonly UseVoucherViewModel _UseVoucherViewModel;

        public DetailVoucherViewModel(Voucher voucher,
            LoyaltyType type,
            ILoyaltyService loyaltyService = null,
            ILocalFileProvider localFileProvider = null,
            Services.Profiles.IProfileService profileService = null,
            Commons.ISettings settings = null,
            IViewStackService viewStackService = null,
            IPopupViewStackService popupViewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null) :
            base(profileService, settings, viewStackService, firebaseAnalyticService, "Detail Voucher", null, null)
        {
            // Each dependency falls back to the Splat locator when the caller passes none, so
            // tests can inject substitutes.
            this._LoyaltyService = loyaltyService ?? Locator.Current.GetService<ILoyaltyService>();
            this._LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();
            this._PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            if (type == LoyaltyType.Redeem)
            {
                // The confirmation question is formatted with the voucher's point cost.
                this._GetVoucherViewModel =
               new ConfirmationViewModel(AppResources.GET_VOUCHER,
                                         string.Format(AppResources.REDEEM_VOUCHER_ASK, voucher.VoucherPoint),
                                         AppResources.CONFIRM,
                                         AppResources.CANCEL,
                                         true);
                this._SuccessRedeemVoucherViewModel =
                    new ConfirmationViewModel(AppResources.REDEEM_VOUCHER_SUCCESS,
                                              null,
                                              AppResources.MY_VOUCHER,
                                              AppResources.BACK,
                                              true,
                                              "ic_redeem_success");
            }
            else if (type == LoyaltyType.VIPVoucher)
            {
                this._UseVoucherViewModel = new UseVoucherViewModel(voucher.VoucherCode);
            }

            // Setting BaseUrl to the local base path lets relative references in the instruction
            // HTML resolve against local files.
            Content = new HtmlWebViewSource
            {
                Html = HtmlHelper.WrapHtml(voucher.HowToUse),
                BaseUrl = this._LocalFileProvider.GetBasePath()
            };

            this.Voucher = voucher;
            this.Type = type;
            // The status is copied into a reactive property so that canUseVoucher below can
            // observe it. Within this class it is set only here.
            this.VoucherStatus = voucher.VoucherStatus;
            FirebaseAnalyticService.SendEvent("detail_voucher", "voucher_id", voucher.VoucherAlias);

            // The command is disabled only for the exact strings "used" and "expired"; any other
            // value, including null, enables it.
            var canUseVoucher = this.WhenAnyValue(x => x.VoucherStatus).Select(x => x != "used" && x != "expired");

            // For loyalty types other than Redeem and VIPVoucher, the command completes at once
            // with Unit and shows nothing.
            this.UseVoucher = ReactiveCommand.CreateFromObservable(
                            () => type == LoyaltyType.Redeem ? this._PopupViewStackService.PushPopup(this._GetVoucherViewModel)
                                : type == LoyaltyType.VIPVoucher ? this._PopupViewStackService.PushPopup(this._UseVoucherViewModel)
                                : Observable.Return(Unit.Default),
                            canUseVoucher);
            // Failures are logged and then swallowed, so an error does not reach ReactiveUI's
            // default exception handler and the command stays usable.
            this.UseVoucher.ThrownExceptions.SelectMany(ex => { this.Log().Write(ex, $"{this.VmName}/UseVoucher", LogLevel.Error); return Observable.Return(Unit.Default); }).Subscribe();

            // The loading interaction is started before the service call, because Subscribe is
            // what makes the handler run.
            var redeemVoucher = ReactiveCommand.CreateFromObservable(() =>
            {
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                return this._LoyaltyService.RedeemVoucher(Voucher.VoucherAlias);
            });

            // On success the loading indicator is ended and the string returned by the service
            // becomes the success popup's message before that popup is pushed.
            redeemVoucher
                .SelectMany(x =>
                {
                    Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();
                    this._SuccessRedeemVoucherViewModel.Message = x;
                    return this._PopupViewStackService.PushPopup(this._SuccessRedeemVoucherViewModel);
                })
                .Subscribe();

            // On failure the error is logged, and the exception goes to LoadingDataFailed in place
            // of LoadingDataFinished.
            redeemVoucher.ThrownExceptions
                         .SelectMany(ex =>
                         {
                             this.Log().Write(ex, $"{this.VmName}/redeemVoucher", LogLevel.Error);
                             return Interactions.LoadingDataFailed.Handle(ex);
                         })
                         .Subscribe();

            this.WhenActivated(d =>
            {
                // Only Redeem vouchers have these popup models, so this check also keeps the
                // subscriptions away from null fields.
                if (type == LoyaltyType.Redeem)
                {
                    // Only a yes answer triggers the redeem. InvokeCommand honours the command's
                    // CanExecute, so a confirmation that arrives while a redeem is still running
                    // is ignored.
                    this._GetVoucherViewModel.ConfirmationClicked
                                             .Where(x => x.IsYes)
                                             .Select(_ => Unit.Default)
                                             .InvokeCommand(redeemVoucher)
                                             .DisposeWith(d);

                    this._SuccessRedeemVoucherViewModel.ConfirmationClicked
                                                       .Where(x => x.IsYes)
                                                       .ObserveOn(RxApp.MainThreadScheduler)
                                                       .SelectMany(_ =>
                                                       {
                                                           // Takes one snapshot of the page stack and picks the
                                                           // second-to-last page when there are more than two
                                                           // pages, otherwise the last. For example, a count of
                                                           // 3 picks index 1. After a 200 ms throttle, one page
                                                           // is popped.
                                                           return this.ViewStackService.PageStack
                                                                      .Take(1)
                                                                      .Select(x => x.Count > 2 ? x[x.Count - 2] : x.Last())
                                                                      .Do((lastPage) =>
                                                                      {
                                                                          // A tab whose Id equals the VIPVoucher enum value
                                                                          // must exist here, because First has no fallback.
                                                                          if (lastPage is BelbelorPointViewModel vm)
                                                                              vm.PointTab.First(x => x.Id == (long)LoyaltyType.VIPVoucher).IsSelected = true;
                                                                      })
                                                                      .Throttle(TimeSpan.FromMilliseconds(200))
                                                                      .ObserveOn(RxApp.MainThreadScheduler)
                                                                      .SelectMany(x => this.ViewStackService.PopPages(1, true));
                                                   })
                                                       .Subscribe()
                                                       .DisposeWith(d);
                }
            });
        }

        public HtmlWebViewSource Content { get; }

        public Voucher Voucher { get; }

        /// <summary>
        /// The Fody Reactive attribute generates the change notification that WhenAnyValue relies
        /// on.
        /// </summary>
        [Reactive] public string VoucherStatus { get; private set; }

        public LoyaltyType Type { get; }

        /// <summary>
        /// The command is assigned only in the constructor, despite the private setter.
        /// </summary>
        public ReactiveCommand<Unit, Unit> UseVoucher { get; private set; }
    }
}
