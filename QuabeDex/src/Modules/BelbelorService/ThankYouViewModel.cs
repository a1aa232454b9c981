/*
 * Backs a thank-you page that lists app links and opens the one chosen. A link with a deep link
 * becomes a view model and goes on the view stack; a link without one opens its Url in the
 * browser. On activation, if any link targets the location deep link, a background chain finds the
 * device location, asks the hospitals service for nearby hospitals and keeps the first. A later
 * tap on the location link can then open that hospital's detail page directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Extensions;
using QuabeDex.Modules.Hospitals;
using QuabeDex.Services.Hospitals;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Modules.BelbelorService
{
    public class ThankYouViewModel : BaseViewModel
    {
        private readonly IHospitalsService _HospitalsService;

        public IEnumerable<AppLink> AppLinks { get; private set; }
        public ReactiveCommand<AppLink, Unit> OpenPage { get; private set; }

        /// <summary>
        /// Returns if phone already got nearby hospital or not
        /// </summary>
        [ObservableAsProperty]
        public bool IsGotNearbyHospital { get; }

        /// <summary>
        /// Written by the activation chain on a taskpool thread and read by OpenPage. It stays null
        /// until that lookup finishes, so an early tap opens the general location page instead.
        /// </summary>
        private Hospital _NearbyHospital = null;

        /// <summary>
        /// Compared exactly with each link's DeepLink to decide whether the nearby-hospital lookup
        /// runs at all.
        /// </summary>
        public const string BelbelorLocationLink = "jecapp://belbelor-location";

        public ThankYouViewModel(
            IEnumerable<AppLink> appLinks,
            IHospitalsService hospitalsService = null)
            : base(firebaseAnalyticService: null, title:"Thank You")
        {
            // A service passed in wins; otherwise it is resolved from the Splat locator.
            _HospitalsService = hospitalsService ?? Locator.Current.GetService<IHospitalsService>();

            AppLinks = appLinks;

            //Open BELBELOR App page
            OpenPage = ReactiveCommand.CreateFromObservable<AppLink, Unit>((link) =>
            {
                if (!string.IsNullOrEmpty(link.DeepLink))
                {
                    var viewModel = link.ToViewModel();
                    if (viewModel.GetType() == typeof(Menu.TabMenuViewModel))
                    {
                        // The tab menu is pushed without destroying this page, unlike every other
                        // deep-link target below.
                        return ViewStackService.PushPage(viewModel, null, true, true);
                    }

                    // For example, a tap on the location link after the lookup found a hospital
                    // opens its detail page; with no hospital it falls through to the plain
                    // location page.
                    if (viewModel.GetType() == typeof(BelbelorLocationViewModel)
                        && _NearbyHospital != null)
                        return ViewStackService.PushAndDestroyLastPage(new DetailBelbelorLocationViewModel(_NearbyHospital), true);

                    return ViewStackService.PushAndDestroyLastPage(viewModel, true);
                }
                // OpenAsync starts as soon as this runs. Its Task is emitted as a value rather
                // than awaited, so the command finishes without waiting on the browser.
                return Observable.Return(Browser.OpenAsync(link.Url))
                              .LoggedCatch(this, Observable.Return(Task.CompletedTask))
                              .Select((_) => Unit.Default);

            });

            this.WhenActivated(d =>
            {
                //Get nearby hospital if one of the links points to the location page
                //This is background thread for pre-compute which branch is our nearest branch
                if (AppLinks.Any(a => a.DeepLink == BelbelorLocationLink))
                {
                    //Prefetch hospital link model
                    Geolocation.GetLastKnownLocationAsync().ToObservable()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                               .SelectMany((Location location) =>
                                           {
                                               // With no cached fix, a fresh Default-accuracy
                                               // request is made. A failure there is logged and
                                               // becomes a null location.
                                               if (location == null)
                                                   return Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default)).ToObservable();

                                               return Observable.Return(location);
                                           })
                                           .LoggedCatch(this, Observable.Return((Location)null))
                               .SelectMany((location) =>
                                           {
                                               if (location == null)
                                                   return Observable.Return((Hospital)null);

                                               // First throws on an empty result; the catch turns
                                               // that, or any service error, into a null hospital.
                                               return _HospitalsService.GetNearbyHospitals(location.Latitude, location.Longitude)
                                                                          .Select((hospital) => hospital.First())
                                                                          .LoggedCatch(this, Observable.Return((Hospital)null));
                                           })
                               .Do((hospital) => _NearbyHospital = hospital)
                               .Select((hospital) => true)
                               .ToPropertyEx(this, (x) => x.IsGotNearbyHospital, initialValue: false); 
                }

            });
        }
    }
}
