/*
 * Backs the detail screen of one hospital location. It shows the hospital passed in at once, and
 * when its commands run it loads the full record and the device position, then fills the banners,
 * nearby facilities, doctors, services and the distance in kilometres. The two loads can finish in
 * either order: each handler stores its own coordinate in a private field, and Distance is
 * computed once both are known. Four tabs sit in a collection whose selection is mirrored into
 * SelectedTab. Directions and calls report failures by throwing inside the command; the
 * ThrownExceptions subscribers log these and show an alert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Modules.Doctor;
using QuabeDex.Resx;
using QuabeDex.Services.Hospitals;
using QuabeDex.Services.Profiles;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Lorvobex.ViewBaseModule;
using RxNavigation;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Modules.Hospitals
{
  public class DetailBelbelorLocationViewModel : AddAppointmentValidationViewModel
  {
    private readonly IHospitalService _HospitalService;
    /// <summary>
    /// Device position, stays null until GetCurrentLocation emits a non-null value.
    /// </summary>
    Location _CurrentLocation;
    /// <summary>
    /// Hospital coordinates, set only after the detail record loads; ShowDirection throws while
    /// this is still null.
    /// </summary>
    private Location _CurrentHospitalLocation;
    public enum Tab
    {
      DetailHospital,
      NearbyFacilities,
      Doctors,
      Services
    }

    public ObservableCollection<HorizontalTabViewModel> Tabs;

    #region Properties
    [Reactive] public Hospital CurrentHospital { get; private set; }
    [Reactive] public HorizontalTabViewModel SelectedTab { get; private set; }
    public ReactiveCommand<Unit, Hospital> GetDetailHospital { get; }
    public ReactiveCommand<Unit, Location> GetCurrentLocation { get; }
    [Reactive] public List<HospitalBannerItemViewModel> Banners { get; private set; }
    [Reactive] public List<NearbyFacilityItemViewModel> NearbyFacilities { get; private set; }
    [Reactive] public List<DoctorInHospitalItemViewModel> DoctorsInHospital { get; private set; }
    [Reactive] public List<ServiceInHospitalItemViewModel> ServicesInHospital { get; private set; }
    [Reactive] public double? Distance { get; private set; }
    public ReactiveCommand<Unit, Unit> ShowDirection { get; }
    public ReactiveCommand<Unit, Unit> CallHospital { get; }
    
    #endregion

    #region Constructors
    /// <summary>
    /// Only hospitalService is resolved from the Locator here when it is null; the other services
    /// go to the base as given. The constructor only wires the commands and never runs them.
    /// </summary>
    public DetailBelbelorLocationViewModel(Hospital selectedHospital,
      IHospitalService hospitalService = null,
      IProfileService profileService = null,
      ISettings settings = null,
      IViewStackService viewStackService = null,
      IFirebaseAnalyticService firebaseAnalyticService = null) : base(profileService,
      settings,
      viewStackService, 
      firebaseAnalyticService,
      "Detail BELBELOR Location",
      null)
    {
      _HospitalService = hospitalService ?? Locator.Current.GetService<IHospitalService>();
      CurrentHospital = selectedHospital;
      // Must run before the subscription below, which reads both Tabs and SelectedTab.
      CreateTabs();
      // Passing true pushes each tab's current value on subscribe; Skip(1) drops the first such
      // notification. Where keeps only tabs turning selected, so the old tab is cleared before
      // SelectedTab moves to the sender.
      Tabs.ToObservableChangeSet()
        .WhenPropertyChanged(x => x.IsSelected, true)
        .Skip(1)
        .Where(x => x.Value)
        .Do(x =>
        {
          SelectedTab.IsSelected = false;
          SelectedTab = x.Sender;
        })
        .Subscribe();
      // Fetches by the Id of the constructor argument, not by CurrentHospital, which is replaced
      // later.
      GetDetailHospital = ReactiveCommand.CreateFromObservable(
        () => _HospitalService.GetDetailHospital(selectedHospital.Id)
      );
      GetDetailHospital.ThrownExceptions.Subscribe(ex => this.Log().Write(ex, $"{VmName}/GetDetailHospital", LogLevel.Error));
      GetDetailHospital
        .SelectMany(x =>
        {
          // A null or empty gallery leaves Banners unchanged.
          if (x.Galleries != null && x.Galleries.Any())
          {
            var banner = x.Galleries.Select(v => new HospitalBannerItemViewModel(v));

            Banners = banner.ToList();
          }

          _CurrentHospitalLocation = new Location(x.Latitude, x.Longitude);

          // If the position arrived first, the distance is computed here; otherwise the
          // GetCurrentLocation handler computes it.
          if (_CurrentLocation != null)
            Distance = Location.CalculateDistance(_CurrentLocation, _CurrentHospitalLocation, DistanceUnits.Kilometers);

          CurrentHospital = x;

          if (x.NearbyFacilities != null && x.NearbyFacilities.Any())
          {

            // Each item takes the current position, which may still be null. The list is ordered
            // by ascending Distance and rebuilt when a position arrives.
            NearbyFacilities = x.NearbyFacilities.Select(v => new NearbyFacilityItemViewModel(v, _CurrentLocation))
              .OrderBy(f => f.Distance).ToList();
          }

          if (x.Doctors != null && x.Doctors.Any())
          {
            DoctorsInHospital = x.Doctors.Select(v => new DoctorInHospitalItemViewModel(v)).ToList();
            // A tapped doctor opens its detail, with this location as the selected hospital.
            DoctorsInHospital.ForEach(v => v.GoToDoctor
              .SelectMany(_ => ViewStackService.PushPage(new DetailDoctorViewModel(v.Doctor, (int)selectedHospital.Id)))
              .Subscribe());
          }

          if (x.Services != null && x.Services.Any())
          {
            ServicesInHospital = x.Services.Select(v => new ServiceInHospitalItemViewModel(v)).ToList();
          }
          // Catch below turns an error in this mapping into one Unit, so it is not rethrown from
          // Subscribe.
          return Observable.Return(Unit.Default);
        })
        .Catch(Observable.Return(Unit.Default))
        .Subscribe();

      // Tries the cached last known position first and asks for a fresh default-accuracy fix only
      // when that is null. Any exception becomes a null Location, so callers see null rather than
      // a failure.
      GetCurrentLocation = ReactiveCommand.CreateFromObservable(
        () => Geolocation.GetLastKnownLocationAsync().ToObservable(RxApp.TaskpoolScheduler).SelectMany(location =>
        {
          if (location != null)
          {
            return Observable.Return(location);
          }
          return Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default)).ToObservable();
        })
        .Catch<Location, Exception>(ex => Observable.Return<Location>(null))
      );
      GetCurrentLocation.ThrownExceptions.Subscribe(ex => this.Log().Write(ex, $"{VmName}/GetCurrentLocation", LogLevel.Error));
      GetCurrentLocation
        .SelectMany(x =>
        {
          _CurrentLocation = x;

          if (_CurrentLocation != null && _CurrentHospitalLocation != null)
            Distance = Location.CalculateDistance(_CurrentLocation, _CurrentHospitalLocation, DistanceUnits.Kilometers);

          // Facility items are rebuilt from their stored NearbyFacility so each distance uses the
          // new position, then re-sorted.
          if (NearbyFacilities != null && NearbyFacilities.Any())
            NearbyFacilities = NearbyFacilities
              .ConvertAll(oldFacility => new NearbyFacilityItemViewModel(oldFacility.NearbyFacility, _CurrentLocation))
              .OrderBy(f => f.Distance).ToList();

          return Observable.Return(Unit.Default);
        })
        .Catch(Observable.Return(Unit.Default))
        .Subscribe();

      ShowDirection = ReactiveCommand.CreateFromObservable(
        () =>
        {
          if (_CurrentHospitalLocation == null)
          {
            // Do an early show error because location is not found yet.
            throw new NullReferenceException();
          }

          // Opens the platform map at the hospital coordinates in driving mode.
          return Map.OpenAsync(_CurrentHospitalLocation, new MapLaunchOptions
          {
            NavigationMode = NavigationMode.Driving
          }).ToObservable();
        }
      );
      ShowDirection.ThrownExceptions.Subscribe(ex =>
      {
        this.Log().Write(ex, $"{VmName}/ShowDirection", LogLevel.Error);
        Interactions.ShowMessage.Handle(new AlertInfo(AppResources.ERROR_SHOWING_DIRECTION_HOSPITAL))
          .Subscribe();
      });

      CallHospital = ReactiveCommand.Create(() =>
      {
        
        // A missing or blank phone throws, so the ThrownExceptions handler shows the call error
        // alert.
        if (string.IsNullOrWhiteSpace(CurrentHospital?.Phone))
          throw new NullReferenceException();
          // Several numbers may be comma-separated; only the first is dialled, with brackets,
          // dashes and spaces removed. For example, "(021) 555-1234, 555-9999" dials "0215551234".
          PhoneDialer.Open(CurrentHospital.Phone.Split(',').FirstOrDefault()
            .Replace("(", "")
            .Replace(")", "")
            .Replace(",", "")
            .Replace("-", "")
            .Replace(" ", "")
          );
      });
      CallHospital.ThrownExceptions.Subscribe(ex =>
      {
        this.Log().Write(ex, $"{VmName}/CallHospital", LogLevel.Error);
        Interactions.ShowMessage.Handle(new AlertInfo(AppResources.ERROR_CALL_HOSPITAL))
          .Subscribe();
      });

      // Sends the analytics event with the hospital id each time the view model is activated.
      this.WhenActivated(disposable => {
        FirebaseAnalyticService
          .SendEvent("detail_belbelor_location", "hospital_id", selectedHospital.Id.ToString());
      });
    }
    #endregion

    #region Methods
    void CreateTabs()
    {
      // Tab order and ids follow the Tab enum; only the first tab starts selected.
      Tabs = new ObservableCollection<HorizontalTabViewModel>
      {
        new HorizontalTabViewModel((int) Tab.DetailHospital, AppResources.DETAIL_HOSPITAL_ALL_CAPS, true),
        new HorizontalTabViewModel((int) Tab.NearbyFacilities, AppResources.NEARBY_FACILITIES_ALL_CAPS, false),
        new HorizontalTabViewModel((int) Tab.Doctors, AppResources.DOCTOR_ALL_CAPS, false),
        new HorizontalTabViewModel((int) Tab.Services, AppResources.SERVICES_ALL_CAPS, false),
      };
      // Matches the IsSelected flag set above, so the tab subscription can clear it on the first
      // change.
      SelectedTab = Tabs[0];
    }

    #endregion

  }
}
