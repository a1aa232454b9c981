/*
 * Builds the detail screen state for one ServiceCategory: an HTML page made from its image, title
 * and description, two visibility flags, and two navigation commands. IamInterested shows an
 * identity form as a popup. When that form reports it was sent, all popups are closed and a
 * thank-you page is pushed with the category's follow-up links. The analytics event is sent once,
 * when the view model is constructed. The form-sent subscription exists only while the view model
 * is active.
 */
using QuabeDex.Commons;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Modules.Popup;
using QuabeDex.NativeFeatures;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.Modules.BelbelorService
{
    public class DetailBelbelorServiceViewModel : BaseViewModel
    {
        private readonly ILocalFileProvider _LocalFileProvider;
        private readonly IPopupViewStackService _PopupViewStackService;
        private readonly FormIdentityViewModel _FormIdentityViewModel;

        /// <summary>
        /// Omitted dependencies are resolved from the Splat locator. serviceCategory is
        /// dereferenced directly, so it must not be null.
        /// </summary>
        public DetailBelbelorServiceViewModel(ServiceCategory serviceCategory,
            ILocalFileProvider localFileProvider = null,
            IViewStackService viewStackService = null,
            IPopupViewStackService popupViewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Detail BELBELOR Service")
        {
            _LocalFileProvider = localFileProvider ?? Splat.Locator.Current.GetService<ILocalFileProvider>();
            _PopupViewStackService = popupViewStackService ?? Splat.Locator.Current.GetService<IPopupViewStackService>();
            _FormIdentityViewModel = new FormIdentityViewModel(serviceCategory.Id);
            // Replaces a null AfterSurveyButton with an empty array on the passed object, so
            // filtering it before the thank-you page never meets null.
            serviceCategory.AfterSurveyButton = serviceCategory.AfterSurveyButton ?? new AppLink[] { };

            Title = serviceCategory.Title;
            ImageUri = serviceCategory.Image;

            // ?? binds tighter than ?:, so a null ImageUri becomes false and yields the empty
            // banner div. Only a well-formed URI produces an img tag.
            var headerImg = ImageUri?.IsWellFormedOriginalString() ?? false ? $@"<img src=""{ImageUri}"" class=""banner"">" : @"<div class=""banner-empty""></div>";
            // Title and Description go into the markup verbatim, so Description can carry its own
            // HTML.
            var bodyHtml = $@"
{headerImg}
    <div class=""header"">
        <label class=""header-title"">{Title}</label>
        <br/>
    </div>
    <div class=""detail-content"">
{serviceCategory.Description}
    </div>
";

            // BaseUrl points the WebView at the local file base path, so relative references in
            // the page resolve there.
            ServiceCategoryHtmlSource = new HtmlWebViewSource
            {
                BaseUrl = _LocalFileProvider.GetBasePath(),
                Html = HtmlHelper.WrapHtml(bodyHtml, HtmlHelper.GetDetailHtmlStyle())
            };

            // Both the estimate's Title and Description must be non-blank. If ServiceCostEstimate
            // is null, ?. yields null and the flag is false.
            IsServiceCostVisible = !string.IsNullOrWhiteSpace(serviceCategory.ServiceCostEstimate?.Title) &&
                                   !string.IsNullOrWhiteSpace(serviceCategory.ServiceCostEstimate?.Description);

            IsInterestedVisible = serviceCategory.IsFormEnable;

            OpenServiceCost = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(new ServiceCostViewModel(serviceCategory.ServiceCostEstimate)));

            // The same form view model is pushed every time, so its FormSent stream is the one
            // observed on activation.
            IamInterested = ReactiveCommand.CreateFromObservable(() => _PopupViewStackService.PushPopup(_FormIdentityViewModel));
            // A failed popup push is logged here instead of reaching the default exception handler.
            IamInterested.ThrownExceptions.SelectMany(ex =>
            {
                Splat.LogHost.Log(this).Write(ex, $"{VmName}/IamInterested", Splat.LogLevel.Error);
                return Observable.Return(Unit.Default);
            }).Subscribe();

            FirebaseAnalyticService.SendEvent("detail_belbelor_service", "belbelor_service_id", serviceCategory.IdServiceCategory.ToString());
            this.WhenActivated(disposable =>
            {
                // Only true FormSent values continue. Links are kept when DeepLink or Url is
                // non-empty, so a link with an empty DeepLink and a Url is kept, and one with both
                // empty is dropped. The push waits for PopAllPopup to emit.
                _FormIdentityViewModel.FormSent.Where(x => x).SelectMany(_ => _PopupViewStackService.PopAllPopup(true).SelectMany(_2 => ViewStackService.PushPage(new ThankYouViewModel(serviceCategory.AfterSurveyButton.Where(x => !string.IsNullOrEmpty(x.DeepLink) | !string.IsNullOrEmpty(x.Url)))))).Subscribe().DisposeWith(disposable);
            });
        }

        public string Title { get; }
        public Uri ImageUri { get; }
        public HtmlWebViewSource ServiceCategoryHtmlSource { get; }
        public bool IsServiceCostVisible { get; }
        public bool IsInterestedVisible { get; }
        public ReactiveCommand<Unit, Unit> OpenServiceCost { get; }
        public ReactiveCommand<Unit, Unit> IamInterested { get; }
    }
}
