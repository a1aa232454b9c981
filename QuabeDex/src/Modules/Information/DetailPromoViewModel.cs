/*
 * Shows one promotion from a News item as styled HTML and lets the user open a voucher form in a
 * popup. The constructor builds the HTML once from the news image, date and description, and
 * records an analytics event. The UseVoucher command pushes a single shared FormIdentityViewModel
 * as a popup. While the view is active, a true FormSent value from that form closes every popup
 * and then shows a confirmation alert.
 */
using System;
using ReactiveUI;
using Xamarin.Forms;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using System.Reactive.Disposables;
using FFImageLoading.Forms;
using ZXing;
using QuabeDex.NativeFeatures;
using QuabeDex.Resx;
using QuabeDex.Commons;
using QuabeDex.Modules.Popup;
using QuabeDex.Common.Enums;
using ZXing.Net.Mobile.Forms;
using QuabeDex.Data.Models;
using QuabeDex.Services.Appointments;
using QuabeDex.Services.Profiles;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using QuabeDex.Services.Articles;
using QuabeDex.Extensions;
using QuabeDex.Data.Models.Articles;
namespace QuabeDex.Modules.Information
{
    public class DetailPromoViewModel : AddAppointmentValidationViewModel
    {
        readonly ILocalFileProvider _LocalFileProvider;
        readonly IPopupViewStackService _PopupViewStackService;

        readonly FormIdentityViewModel _FormIdentityViewModel;

        public DetailPromoViewModel(
            News news,
            ILocalFileProvider localFileProvider = null,
            IProfileService profileService = null,
            ISettings settings = null,
            IViewStackService viewStackService = null,
            IPopupViewStackService popupViewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null
        ) : base(profileService, settings, viewStackService, firebaseAnalyticService, "Detail Promo")
        {
            // Services passed in take precedence over the Splat locator.
            _LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            // Created once and reused, so every UseVoucher press pushes the same form instance;
            // stock falls back to 0 when the news has no voucher.
            _FormIdentityViewModel = new FormIdentityViewModel(
                news.Id,
                FormType.Promo,
                news.Voucher?.AvailableStock ?? 0
            );

            // The ?? binds before ?:, so a null Image counts as false and yields the empty banner
            // div.
            string banner = news.Image?.IsWellFormedOriginalString() ?? false ? $@"<img src=""{news.Image}"" class=""banner"">" : @"<div class=""banner-empty""></div>";
            string body = $@"
{banner}
    <div class=""header"">
        <label class=""header-title"">{AppResources.PROMOTION}</label>
        <br/>
        <label>
            <span class=""header-category""></span>
            <span class=""header-date"">{news.CreatedAt.ToDateName()}</span>
        </label>
        <div class=""h-line""></div>
    </div>
    <div class=""detail-content"">
{news.Description}
    </div>
";

            Content = new HtmlWebViewSource
            {
                Html = HtmlHelper.WrapHtml(body, HtmlHelper.GetDetailHtmlStyle()),
                BaseUrl = _LocalFileProvider.GetBasePath()
            };

            News = news;

            IsUseVoucherVisible = news.IsFormEnable;

            FirebaseAnalyticService.SendEvent("detail_promo", "promo_id", news.Id.ToString());

            UseVoucher = ReactiveCommand.CreateFromObservable(() => _PopupViewStackService.PushPopup(_FormIdentityViewModel));

            // Errors are logged and mapped to Unit so this subscription keeps running after a
            // failure.
            UseVoucher.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Write(ex, $"{VmName}/UseVoucher", LogLevel.Error);

                return Observable.Return(Unit.Default);
            }).Subscribe();

            this.WhenActivated(d =>
            {
                // Only true values trigger the sequence; the popups are cleared before the alert
                // appears, and the subscription is disposed on deactivation and renewed on the
                // next activation.
                _FormIdentityViewModel.FormSent.Where(x => x)
                                                .SelectMany(_ => _PopupViewStackService.PopAllPopup())
                                                .SelectMany(_ => Interactions.ShowMessage.Handle(new AlertInfo(AppResources.FORM_SENT_DESC_CAPS)))
                                                .Subscribe()
                                                .DisposeWith(d);
            });
        }

        public HtmlWebViewSource Content { get; }

        public News News { get; }

        public bool IsUseVoucherVisible { get; }

        public ReactiveCommand<Unit, Unit> UseVoucher { get; private set; }
    }
}
