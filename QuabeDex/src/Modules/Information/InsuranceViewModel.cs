/*
 * Shows insurance articles from the information service as tabs and renders one article's
 * description as HTML. The service's Insurance list is mirrored twice: into an article collection
 * used for lookup by id, and into tab view models bound for the view. On each non-empty list
 * change the first tab is selected and shown. After that, a tab that becomes selected deselects
 * the previous one and, after 300 ms without another choice, is shown through _ShowInsurance.
 */
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Data.Models.Articles;
using QuabeDex.NativeFeatures;
using QuabeDex.Services.Informations;
using QuabeDex.ViewCells;
using QuabeDex.Commons;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information
{
    public class InsuranceViewModel : BaseViewModel
    {
        private readonly IInformationService _InformationService;
        private readonly ILocalFileProvider _LocalFileProvider;
        /// <summary>
        /// Kept in step with the service list by the first Connect pipeline, and _ShowInsurance
        /// finds articles here by id.
        /// </summary>
        private ReadOnlyObservableCollection<News> _Insurances;
        private ReactiveCommand<long, Unit> _ShowInsurance;
        private ReadOnlyObservableCollection<HorizontalTabViewModel> _InsuranceCategories;

        [Reactive]
        public HtmlWebViewSource Content { get; private set; }

        public ReadOnlyObservableCollection<HorizontalTabViewModel> InsuranceCategories => _InsuranceCategories;

        [Reactive]
        public HorizontalTabViewModel SelectedTab { get; set; }

        public ReactiveCommand<Unit, Unit> GetInsurance { get; }

        public InsuranceViewModel(
            IInformationService informationService = null,
            ILocalFileProvider localFileProvider = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Insurance")
        {
            _InformationService = informationService ?? Locator.Current.GetService<IInformationService>();
            _LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();

            GetInsurance = ReactiveCommand.CreateFromObservable(() =>
            {
                // Only the start of loading is signalled here; the finish is signalled by the list
                // pipeline below when data arrives.
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                return _InformationService.GetInsurance(1);
            });
            // Errors are logged and passed to the failure interaction instead of reaching
            // ReactiveUI's default exception handler.
            GetInsurance.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Error(ex, $"{VmName}/GetInsurance");
                return Interactions.LoadingDataFailed.Handle(ex);
            }).Subscribe();

            _ShowInsurance = ReactiveCommand.Create<long, Unit>(arg =>
            {
                var model = _Insurances.FirstOrDefault(x => x.Id == arg);
                // Assigning the reactive property notifies the view, and BaseUrl lets relative
                // links in the HTML resolve against the local file base path.
                Content = new HtmlWebViewSource
                {
                    Html = HtmlHelper.WrapHtml(model.Description),
                    BaseUrl = _LocalFileProvider.GetBasePath()
                };
                return Unit.Default;
            });
            _ShowInsurance.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Error(ex, $"{VmName}/_ShowInsurance");
                return Interactions.LoadingDataFailed.Handle(ex);
            }).Subscribe();

            // DynamicData pipelines do nothing until subscribed, and each change to the list
            // signals that loading has finished.
            _InformationService.Insurance.Connect()
                .Bind(out _Insurances)
                .SelectMany(x => Interactions.LoadingDataFinished.Handle(Unit.Default))
                .Subscribe();

            // DisposeMany disposes tab view models that are removed from the list, and binding
            // runs on the main thread because the view reads this collection.
            _InformationService.Insurance.Connect()
                .Transform(insurance => new HorizontalTabViewModel(insurance.Id, insurance.Title))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _InsuranceCategories)
                .Where(x => InsuranceCategories != null && InsuranceCategories.Any())
                .Do(x =>
                {
                    // This runs on every non-empty change, so a refreshed list resets the
                    // selection to the first tab.
                    var first = InsuranceCategories.First();
                    first.IsSelected = true;

                    SelectedTab = first;
                    Observable.Return(first.Id).InvokeCommand(_ShowInsurance);
                })
                .Select(x => InsuranceCategories.ToObservableChangeSet()
                    .WhenPropertyChanged(v => v.IsSelected)
                    .Skip(1)
                    .Where(v => v.Value))
                .Switch()
                .Do(x =>
                {
                    // The selection moves at once so only one tab looks selected, while the
                    // throttle below shows content only for the last tab chosen within 300 ms.
                    SelectedTab.IsSelected = false;
                    SelectedTab = x.Sender;
                })
                .Throttle(TimeSpan.FromMilliseconds(300))
                .DistinctUntilChanged()
                .Select(x => x.Sender.Id)
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(_ShowInsurance);
        }
    }
}
