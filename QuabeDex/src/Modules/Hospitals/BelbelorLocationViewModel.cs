/*
 * Builds a searchable list of hospital cards sorted by distance from the device. On activation it
 * resolves a location once, pairs it with throttled search text, and for each pair re-subscribes
 * to the hospital service's live collection, wrapping each hospital in a card and filtering by
 * name. The sorted cards are bound to a read-only collection on the main thread, and a throttled
 * follow-up refreshes IsEmpty. Loading hospitals is a separate command whose errors are only
 * logged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Common;
using QuabeDex.Commons;
using QuabeDex.Services.Hospitals;
using QuabeDex.Services.Profiles;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Hospitals
{
    public class BelbelorLocationViewModel : AddAppointmentValidationViewModel
    {
        #region Properties

        private readonly IHospitalsService _HospitalService;

        /// <summary>
        /// Assigned by Bind when the view activates, so it stays null before the first activation.
        /// </summary>
        ReadOnlyObservableCollection<BelbelorLocationCardViewModel> _BelbelorLocations;

        public ReadOnlyObservableCollection<BelbelorLocationCardViewModel> BelbelorLocations => _BelbelorLocations;

        /// <summary>
        /// True when no cards remain after the name filter.
        /// </summary>
        [Reactive]
        public bool IsEmpty { get; private set; }

        [Reactive]
        public Xamarin.Essentials.Location CurrentLocation { get; private set; }

        public ReactiveCommand<Unit, Unit> GetHospitals { get; }

        [Reactive]
        public string SearchQuery { get; set; }

        #endregion

        #region Methods

        public BelbelorLocationViewModel(IHospitalsService hospitalService = null,
                                       IProfileService profileService = null,
                                       ISettings settings = null,
                                   IViewStackService viewStackService = null,
                                   IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(profileService,
                  settings,
                 viewStackService,
                 firebaseAnalyticService,
                 "List BELBELOR Location")
        {

            // Falls back to Splat's Locator when no service is passed in.
            _HospitalService = hospitalService ?? Locator.Current.GetService<IHospitalsService>();

            // The list below reads _HospitalService.Hospitals, not this command's result.
            GetHospitals = ReactiveCommand.CreateFromObservable(() => _HospitalService.GetHospitals());

            GetHospitals.ThrownExceptions.Subscribe(ex =>
            {
                this.Log().Write(ex, VmName + "/GetHospitals", LogLevel.Error);
            });

            // The query must stay unchanged for Constant.SearchDelay before it emits, and
            // CombineLatest below waits for this first emission, including the initial value.
            var searchTextChanged = this.WhenAnyValue(x => x.SearchQuery)
                                            .Throttle(Constant.SearchDelay);

            this.WhenActivated(disposable =>
            {
                // The last known location is tried first, then a default-accuracy request; any
                // failure becomes null so the pipeline still continues.
                Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync()
                        .ToObservable()
                        .ObserveOn(RxApp.TaskpoolScheduler)
                        .SelectMany(location => location != null
                            ? Observable.Return(location)
                            : Xamarin.Essentials.Geolocation
                                .GetLocationAsync(new Xamarin.Essentials.GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.Default))
                                .ToObservable())
                        .Catch(Observable.Return<Xamarin.Essentials.Location>(null))
                        .CombineLatest(searchTextChanged, (arg1, arg2) => arg1)
                        .Select(location =>
                        {
                            CurrentLocation = location;
                            // Every search change rebuilds every card; Switch drops the previous
                            // subscription and DisposeMany disposes the replaced cards. The filter
                            // reads SearchQuery when it runs rather than the combined value.
                            return _HospitalService.Hospitals
                                    .Connect()
                                    .Transform(hospital => new BelbelorLocationCardViewModel(hospital, location, MakeAppointment))
                                    .Filter(arg => string.IsNullOrEmpty(SearchQuery)
                                                   || arg.Name.IndexOf(SearchQuery, StringComparison.OrdinalIgnoreCase) >= 0);
                        })
                        .Switch()
                        .DisposeMany()
                        .Sort(SortExpressionComparer<BelbelorLocationCardViewModel>.Ascending(card => card.Distance))
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _BelbelorLocations, 25)
                        .Throttle(TimeSpan.FromMilliseconds(100), RxApp.TaskpoolScheduler)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(locations =>
                        {
                            // Runs after 100 ms without changes to the bound list, so IsEmpty can
                            // briefly lag behind it.
                            IsEmpty = !_BelbelorLocations.Any();
                        })
                        .Subscribe()
                        .DisposeWith(disposable);
            });
        }

        #endregion
    }
}
