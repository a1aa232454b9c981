/*
 * Presents one service cost estimate. It copies the estimate's title and wraps its description
 * into an HTML document for a web view whose base URL is the app's local file path. It also logs
 * an analytics event with the estimate's id each time the view is activated.
 */
using Acr.UserDialogs;
using DynamicData;
using QuabeDex.Common;
using QuabeDex.Commons;
using QuabeDex.Data;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.NativeFeatures;
using Lorvobex.Common;
using Lorvobex.Configuration;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using Lorvobex.ReactivePopup;
using Lorvobex.Validations;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuabeDex.Modules.BelbelorService
{
    public class ServiceCostViewModel: BaseViewModel
    {
        #region Dependency Injects
        private readonly ILocalFileProvider _LocalFileProvider;
        #endregion

        #region Constructors
        public ServiceCostViewModel(ServiceCostEstimate serviceCostEstimate, ILocalFileProvider localFileProvider = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService,firebaseAnalyticService,"List Testimony")
        {
            // Falls back to the Splat service locator when no provider is passed in. One of the
            // two must supply a provider, because its base path is read right below.
            _LocalFileProvider = localFileProvider ?? Splat.Locator.Current.GetService<ILocalFileProvider>();
            Title = serviceCostEstimate.Title;
            // Setting BaseUrl lets relative links and images in the description resolve against
            // local files.
            ServiceCategoryHtmlSource = new HtmlWebViewSource()
            {
                BaseUrl = _LocalFileProvider.GetBasePath(),
                Html = HtmlHelper.WrapHtml(serviceCostEstimate.Description)
            };
            // The block runs on every activation, so returning to this page sends the event again.
            this.WhenActivated(disposable =>
            {
                FirebaseAnalyticService.SendEvent("service_cost", "service_cost_id", serviceCostEstimate.Id.ToString());
            });
        }
        #endregion

        #region Properties
        public string Title { get; }
        public HtmlWebViewSource ServiceCategoryHtmlSource { get; }
        #endregion
    }
}
