/*
 * View model for a popup where the user picks a speciality, a hospital and a schedule day to
 * filter doctors. Speciality and hospital lists mirror the services' DynamicData caches: each item
 * is wrapped in a FilterItemViewModel on a background thread and bound on the main thread, and a
 * load command for each is run once at construction. Schedule days are built locally as an "all"
 * item plus the seven weekdays. Apply sends non-default selections as an analytics event,
 * publishes the selections on the MessageBus as DoctorsFilterEventArgs and closes the popup. Reset
 * clears the selections and publishes an all-null filter without closing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Modules.Doctor.EventArgs;
using QuabeDex.Resx;
using QuabeDex.Services.Doctors;
using QuabeDex.Services.Hospitals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using LorvobexFirebaseAnalytic = Lorvobex.FirebaseAnalytic;
using RxNavigationPopup = RxNavigation.XamForms.PopupNavigation;

namespace QuabeDex.Modules.Doctor
{
    public class DoctorsFilterViewModel : BasePopupViewModel
    {
        private readonly ISpecialityService _SpecialityService;
        private readonly IHospitalsService _HospitalService;

        /// <summary>
        /// Reused across Apply calls and cleared at the start of each one, because Dictionary.Add
        /// throws if a key is added twice.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<String, String> _FilterAnalytic;

        private readonly ReadOnlyObservableCollection<FilterItemViewModel> _Specialities;
        private FilterItemViewModel _SelectedSpeciality;

        private readonly ReadOnlyObservableCollection<FilterItemViewModel> _Hospitals;
        private FilterItemViewModel _SelectedHospital;

        [Reactive]
        public ObservableCollection<FilterItemViewModel> ScheduleDays { get; private set; }
        private FilterItemViewModel _SelectedScheduleDay;

        /// <summary>
        /// Each dependency left null is resolved from Splat's Locator.
        /// </summary>
        public DoctorsFilterViewModel(ISpecialityService specialityService = null
            , IHospitalsService hospitalService = null
            , RxNavigationPopup.IPopupViewStackService popupViewStackService = null
            , RxNavigation.IViewStackService viewStackService = null
            , LorvobexFirebaseAnalytic.IFirebaseAnalyticService firebaseAnalyticService = null) :
            base(popupViewStackService, viewStackService, firebaseAnalyticService, "Filter Doctor")
        {
            ScheduleDays = new ObservableCollection<FilterItemViewModel>();

            _SpecialityService = specialityService ?? Locator.Current.GetService<ISpecialityService>();
            _HospitalService = hospitalService ?? Locator.Current.GetService<IHospitalsService>();

            _FilterAnalytic = new System.Collections.Generic.Dictionary<string, string>();

            // Transform runs on the task pool, but Bind must run on the main thread because the
            // bound collection feeds the UI. DisposeMany disposes wrapped items that implement
            // IDisposable when they leave the cache. The subscription is not stored, so it lives
            // as long as the service's cache.
            _SpecialityService
                .Specialities
                .Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(speciality =>
                {
                    return new FilterItemViewModel(speciality);
                })
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Specialities)
                .Subscribe();

            // The command's own result is discarded; loaded specialities reach the list only
            // through the cache pipeline above.
            GetSpeciality = ReactiveCommand.CreateFromObservable(() =>
            {
                return _SpecialityService.GetSpecialities(includeAllSpecialities: true);
            });

            // Subscribing to ThrownExceptions stops ReactiveUI from routing a failed load to its
            // default exception handler; the error is logged instead.
            GetSpeciality
                .ThrownExceptions
                .Subscribe(ex =>
                {
                    this.Log().Write(ex, "DoctorsFilterViewModel/GetSpecialists", LogLevel.Error);
                });
            // Runs the load once at construction. InvokeCommand only executes while the command
            // can execute.
            Observable
                .Return(Unit.Default)
                .InvokeCommand(GetSpeciality);

            _HospitalService
                .Hospitals
                .Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(hospital =>
                {
                    return new FilterItemViewModel(hospital);
                })
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Hospitals)
                .Subscribe();
            GetHospitals = ReactiveCommand.CreateFromObservable(() =>
            {
                return _HospitalService.GetHospitals(includeAllHospitals: true);
            });
            GetHospitals
                .ThrownExceptions
                .Subscribe(ex =>
                {
                    this.Log().Write(ex, "DoctorsFilterViewModel/GetHospitals", LogLevel.Error);
                });
            Observable
                .Return(Unit.Default)
                .InvokeCommand(GetHospitals);

            // Id -1 marks the "all days" item, and Apply checks for this value.
            ScheduleDays.Add(new FilterItemViewModel(-1, AppResources.ALL_SCHEDULE_DAYS_TITLE_CAPS));
            ScheduleDays.AddRange(
                new System.Collections.Generic.List<DayOfWeek>
                {
                    DayOfWeek.Sunday,
                    DayOfWeek.Monday,
                    DayOfWeek.Tuesday,
                    DayOfWeek.Wednesday,
                    DayOfWeek.Thursday,
                    DayOfWeek.Friday,
                    DayOfWeek.Saturday,
                }
                .Select(day =>
                {
                    // Apply casts Id back to DayOfWeek, so these items must carry the enum value
                    // as Id, from Sunday = 0 to Saturday = 6.
                    return new FilterItemViewModel(day, AppResources.Culture);
                })
            );

            // Clearing the selections also disables Apply, because every flag below becomes false.
            // The popup stays open.
            Reset = ReactiveCommand.Create(() =>
            {
                SelectedSpeciality = null;
                SelectedHospital = null;
                SelectedScheduleDay = null;

                MessageBus.Current.SendMessage(
                    new DoctorsFilterEventArgs(
                        null
                        , null
                        , null
                    )
                );
            });

            // WhenAnyValue emits the current value on subscription. Because of this, CombineLatest
            // yields false right away, and Apply starts disabled.
            System.IObservable<System.Boolean> isFilterSelectedChanged = this.WhenAnyValue(x => x.SelectedSpeciality).DistinctUntilChanged().Select(x => x != null);
            System.IObservable<System.Boolean> isHospitalFilterSelectedChanged = this.WhenAnyValue(x => x.SelectedHospital).DistinctUntilChanged().Select(x => x != null);
            System.IObservable<System.Boolean> isScheduleFilterSelectedChanged = this.WhenAnyValue(x => x.SelectedScheduleDay).DistinctUntilChanged().Select(x => x != null);
            System.IObservable<System.Boolean> isFilterChanged = Observable.CombineLatest(
                isFilterSelectedChanged
                , isHospitalFilterSelectedChanged
                , isScheduleFilterSelectedChanged
                , (arg1, arg2, arg3) =>
                {
                    // Example: speciality set and the other two null gives true, so Apply is
                    // enabled.
                    return arg1 || arg2 || arg3;
                }
            );
            Apply = ReactiveCommand.Create(() =>
            {
                _FilterAnalytic.Clear();
                // A selection whose Id is 0 is left out of analytics but is still sent in the
                // message.
                if (SelectedSpeciality != null && SelectedSpeciality.Id != 0)
                {
                    _FilterAnalytic.Add("selected_speciality_id", SelectedSpeciality.Id.ToString());
                }
                if (SelectedHospital != null && SelectedHospital.Id != 0)
                {
                    _FilterAnalytic.Add("selected_hospital_id", SelectedHospital.Id.ToString());
                }
                if (SelectedScheduleDay != null && SelectedScheduleDay.Id != -1)
                {
                    // Example: Id 3 is recorded as "Wednesday".
                    _FilterAnalytic.Add("selected_schedule_day", ((DayOfWeek)SelectedScheduleDay.Id).ToString());
                }
                // Choosing only the "all days" item enables Apply but sends no analytics event.
                // The filter is still published.
                if (_FilterAnalytic.Any())
                {
                    FirebaseAnalyticService.SendEvent("doctor_filter", _FilterAnalytic);
                }

                // Listeners receive the selected view models themselves, including any "all"
                // items.
                MessageBus.Current.SendMessage(
                    new DoctorsFilterEventArgs(
                        SelectedSpeciality
                        , SelectedHospital
                        , SelectedScheduleDay
                    )
                );
                // The popup closes only after the filter is published.
                Observable
                    .Return(Unit.Default)
                    .InvokeCommand(ClosePopup);
            }, isFilterChanged);
        }

        /// <summary>
        /// Stays empty until the cache pipeline delivers items on the main thread.
        /// </summary>
        public ReadOnlyObservableCollection<FilterItemViewModel> Specialities
        {
            get { return _Specialities; }
        }

        /// <summary>
        /// Raising the change notification feeds WhenAnyValue and so the Apply enable state.
        /// </summary>
        public FilterItemViewModel SelectedSpeciality
        {
            get { return _SelectedSpeciality; }
            set { this.RaiseAndSetIfChanged(ref _SelectedSpeciality, value); }
        }

        public ReactiveCommand<Unit, Unit> GetSpeciality
        { get; }

        public ReadOnlyObservableCollection<FilterItemViewModel> Hospitals
        {
            get { return _Hospitals; }
        }

        public FilterItemViewModel SelectedHospital
        {
            get { return _SelectedHospital; }
            set { this.RaiseAndSetIfChanged(ref _SelectedHospital, value); }
        }

        public ReactiveCommand<Unit, Unit> GetHospitals
        { get; }

        public FilterItemViewModel SelectedScheduleDay
        {
            get { return _SelectedScheduleDay; }
            set { this.RaiseAndSetIfChanged(ref _SelectedScheduleDay, value); }
        }

        public ReactiveCommand<Unit, Unit> Reset
        { get; }

        public ReactiveCommand<Unit, Unit> Apply
        { get; }
    }
}
