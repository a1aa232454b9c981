/*
 * Loads the terms text from the information service and wraps its Description in an
 * HtmlWebViewSource for the view's web view. The fetch command's output sets the reactive Content
 * property, and failures go through the shared LoadingDataFailed interaction. IsFromModal is fixed
 * at construction and tells the view whether to close modally.
 */
using System;
using System.Reactive;
using DynamicData;
using DynamicData.Binding;
using Humanizer;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Lorvobex.ViewBaseModule;
using Lorvobex.FirebaseAnalytic;
using System.Reactive.Linq;
using RxNavigation;
using Xamarin.Forms;
using QuabeDex.Services.Informations;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Commons;
using QuabeDex.NativeFeatures;

namespace QuabeDex.Modules.Information
{
    public class TermsAndConditionsViewModel : BaseViewModel
    {
        private readonly IInformationService _InformationService;
        private readonly ILocalFileProvider _LocalFileProvider;

        public TermsAndConditionsViewModel(
            bool isFromModal = false,
            IInformationService informationService = null,
            ILocalFileProvider localFileProvider = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Terms and Conditions")
        {
            this._InformationService = informationService ?? Locator.Current.GetService<IInformationService>();
            this._LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();

            this.IsFromModal = isFromModal;

            GetTermsAndConditions = ReactiveCommand.CreateFromObservable(() => this._InformationService.GetTermsAndConditions());

            GetTermsAndConditions.ThrownExceptions
                .SelectMany(ex =>
                {
                    // The log entry is tagged with VmName so the failing screen can be identified.
                    this.Log().Error(ex, $"{VmName}/GetTermsAndConditions");
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            // Every successful run replaces Content, and because Content is [Reactive] the view's
            // WhenAnyValue picks up the new source.
            GetTermsAndConditions
                .Do(x =>
                {
                    // BaseUrl comes from the local file provider so relative references inside the
                    // wrapped HTML resolve against that local path.
                    Content = new HtmlWebViewSource
                    {
                        BaseUrl = _LocalFileProvider.GetBasePath(),
                        Html = HtmlHelper.WrapHtml(x.Description)
                    };
                })
                .Subscribe();
        }

        public bool IsFromModal { get; }

        /// <summary>
        /// Only the Description of the returned News item is used.
        /// </summary>
        public ReactiveCommand<Unit, News> GetTermsAndConditions { get; }

        [Reactive] public HtmlWebViewSource Content { get; private set; }
    }
}
