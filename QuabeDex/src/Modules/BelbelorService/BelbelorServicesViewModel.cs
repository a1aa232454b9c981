/*
 * Loads service categories from the information service, keeps them as a collection and renders
 * them into HTML shown in a web view. When the load command runs, its busy state drives the
 * loading start and finish interactions, and failures are logged and passed to the failure
 * interaction. Each successful result replaces both the collection and the HTML source. The
 * navigation command then looks up entries in that same collection, so it only finds a match after
 * a load has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Modules.Information.HtmlTemplates;
using QuabeDex.NativeFeatures;
using QuabeDex.Services.Informations;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.Modules.BelbelorService
{
    public class BelbelorServicesViewModel : BaseViewModel
    {
        private readonly IInformationService _InformationService;
        private readonly ILocalFileProvider _LocalFileProvider;

        /// <summary>
        /// Every dependency is optional, and any left null is resolved from the Splat locator, so
        /// tests can inject fakes.
        /// </summary>
        public BelbelorServicesViewModel(IInformationService informationService = null,
                                    ILocalFileProvider localFileProvider = null, 
                                    RxNavigation.IViewStackService viewStackService = null,
                                    IFirebaseAnalyticService firebaseAnalyticService = null
                                   ) : base(viewStackService, firebaseAnalyticService, "List BELBELOR Service")
        {
            _InformationService = informationService ?? Locator.Current.GetService<IInformationService>();
            _LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();

            GetBelbelorServices = ReactiveCommand.CreateFromObservable(() =>
            {
                return _InformationService.GetServiceCategory();
            });

            // Subscribing to ThrownExceptions stops ReactiveUI from sending command errors to its
            // default handler, which would otherwise throw.
            GetBelbelorServices.ThrownExceptions
                          .SelectMany(ex =>
                          {
                              this.Log().Write(ex, nameof(GetBelbelorServices), LogLevel.Error);

                              return Interactions.LoadingDataFailed.Handle(ex);
                          })
                          .Subscribe();

            GetBelbelorServices.IsExecuting
                          .Where(v => v == true)
                          .SelectMany(v => Interactions.LoadingDataStarted.Handle((Unit.Default)))
                          .Subscribe();

            // IsExecuting starts with false, so LoadingDataFinished is also raised once as soon as
            // this subscription is made.
            GetBelbelorServices.IsExecuting
                          .Where(v => v == false)
                          .SelectMany(v => Interactions.LoadingDataFinished.Handle((Unit.Default)))
                          .Subscribe();


            // The BaseUrl from the local file provider lets relative references in the generated
            // HTML resolve against local files.
            GetBelbelorServices
                .SelectMany(v =>
                {
                    BelbelorServices = new ObservableCollection<Service>(v);

                    var htmlString = new BelbelorServiceTemplate()
                    {
                        Model = BelbelorServices                        
                    }.GenerateString();

                    BelbelorServiceHtmlSource = new HtmlWebViewSource() 
                    {                        
                        BaseUrl = _LocalFileProvider.GetBasePath(),
                        Html = htmlString
                    };

                    return Observable.Return(Unit.Default);
                })
                .LoggedCatch(this, Observable.Return(Unit.Default))
                .Subscribe();

            // The first id is matched against a top-level Service and the second against that
            // service's nested Services; if either is missing, a null category is passed to the
            // detail view model.
            GoToDetailBelbelorService = ReactiveCommand.CreateFromObservable<(long serviceId, long categoryId),Unit>(obj =>
            {
                var service = BelbelorServices?.FirstOrDefault(v => v.Id == obj.serviceId);

                var category = service?.Services?.FirstOrDefault(v => v.Id == obj.categoryId);

                return ViewStackService.PushPage(new DetailBelbelorServiceViewModel(category));
            });
        }

        /// <summary>
        /// Fody's Reactive attribute raises property-change notifications for this setter.
        /// </summary>
        [Reactive]
        public ObservableCollection<Service> BelbelorServices { get; set; }
        [Reactive]
        public HtmlWebViewSource BelbelorServiceHtmlSource { get; set; }

        public ReactiveCommand<Unit, IEnumerable<Service>> GetBelbelorServices { get; }
        public ReactiveCommand<(long serviceId, long categoryId), Unit> GoToDetailBelbelorService { get; }
    }
}
