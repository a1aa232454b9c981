/*
 * Loads hospital facilities through a service and exposes them as a bound collection of item view
 * models. GetFacilities only asks the service to fetch, and the results arrive separately through
 * the service's Facilities change set, which is connected only while the view model is active.
 * Fetch errors are logged and passed to the LoadingDataFailed interaction for the view to show.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Services.Articles;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Information
{
    public class ListHospitalFacilityViewModel : BaseViewModel
    {
        private readonly IHospitalFacilitiesService _HospitalFacilitiesService;
        private ReadOnlyObservableCollection<HospitalFacilityItemViewModel> _Facilities;

        public ListHospitalFacilityViewModel(IHospitalFacilitiesService hospitalFacilitiesService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "List Hospital Facility")
        {
            // A service passed in takes precedence, and only a null argument falls back to the
            // Splat locator.
            _HospitalFacilitiesService = hospitalFacilitiesService ?? Locator.Current.GetService<IHospitalFacilitiesService>();

            GetFacilities = ReactiveCommand.CreateFromObservable(
                () => _HospitalFacilitiesService.GetFacilities());
            
            // SelectMany waits for each interaction's answer, and this subscription lasts as long
            // as the command, not just while the view model is active.
            GetFacilities.ThrownExceptions
                .SelectMany(ex => 
                {
                    this.Log().Write(ex, $"{VmName}/GetHospitalFacilities", Splat.LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            this.WhenActivated(disposable =>
            {
                // Items are wrapped on the task pool and then bound on the main thread, because
                // UI-bound collections must change there. DisposeMany disposes wrappers when they
                // are removed, and Facilities stays null until this runs.
                _HospitalFacilitiesService.Facilities
                    .Connect()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Transform(news => new HospitalFacilityItemViewModel(news))
                    .DisposeMany()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _Facilities)
                    .Subscribe()
                    .DisposeWith(disposable);
            });

        }

        public ReactiveCommand<Unit, Unit> GetFacilities { get; }
        public ReadOnlyObservableCollection<HospitalFacilityItemViewModel> Facilities => _Facilities;
    }
}
