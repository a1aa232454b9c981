/*
 * Shows a paged, filterable list of doctors fetched through the doctors service. While the view is
 * active, the service's Doctors change set is wrapped in item view models and bound to Doctors.
 * GetDoctors loads the current page for a search string, and LoadMoreDoctors fetches the next
 * page. Both commands read the shared page counter and the speciality, hospital and day fields. A
 * filter message on the message bus therefore sets those fields before GetDoctors runs. Picking an
 * item clears the selection and pushes a detail page.
 */
using DynamicData.Binding;
using QuabeDex.Services.Doctors;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation.XamForms.PopupNavigation;
using System;
using QuabeDex.Modules.Doctor.EventArgs;
using DynamicData;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData.Diagnostics;
using QuabeDex.ViewCells;
using QuabeDex.Data.Models.Doctors;
using Splat;
using Lorvobex.ViewBaseModule;
using System.Collections.ObjectModel;
using RxNavigation;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Lorvobex.FirebaseAnalytic;
using QuabeDex.Common;

namespace QuabeDex.Modules.Doctor
{
    public class DoctorsViewModel : BaseViewModel
    {
        #region private field
        private readonly IDoctorsService _DoctorService;
        private readonly IPopupViewStackService _PopupViewStackService;
        private DoctorsFilterViewModel _DoctorsFilterViewModel;
        /// <summary>
        /// Page sent with the next request. It starts at 1, and filter messages and ResetPage set
        /// it back to 1.
        /// </summary>
        private int _CurrentPage = 1;
        private int? _SelectedSpeciality;
        private int? _SelectedHospital;
        /// <summary>
        /// Holds a DayOfWeek number. Null or -1 means no day filter is sent.
        /// </summary>
        private int? _SelectedScheduleDay;
        private ReadOnlyObservableCollection<DoctorItemViewModel> _Doctors;
        private string _SearchText;
        private bool _IsFilterApplied;
        /// <summary>
        /// Starts true, so the list counts as empty until the first change set is counted.
        /// </summary>
        private bool _IsEmpty = true;
        private ObservableAsPropertyHelper<bool> _CanLoadMore;
        #endregion

        #region ctor

        public DoctorsViewModel(IDoctorsService doctorService = null,
            IPopupViewStackService popupViewStackService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "List Doctor")
        {
            _DoctorService = doctorService ?? Locator.Current.GetService<IDoctorsService>();
            _PopupViewStackService = popupViewStackService ??
                                     Locator.Current.GetService<IPopupViewStackService>();

            // The search text is the command parameter, while the page and filters come from
            // fields. A speciality or hospital of 0 is sent as null. A day becomes its DayOfWeek
            // name, e.g. 3 is sent as "Wednesday". Results reach the list through the service's
            // Doctors cache, not the command's Unit output.
            GetDoctors = ReactiveCommand.CreateFromObservable<string, Unit>(searchByName =>
                _DoctorService.GetDoctors(page: _CurrentPage,
                    searchByName: searchByName,
                    specialityId: _SelectedSpeciality == 0 ? default(int?) : _SelectedSpeciality,
                    hospitalId: _SelectedHospital == 0 ? default(int?) : _SelectedHospital,
                    scheduleDay: _SelectedScheduleDay.HasValue && _SelectedScheduleDay != -1
                        ? ((DayOfWeek)_SelectedScheduleDay.Value).ToString()
                        : null, Constant.ITEMS_PER_PAGE));
            // The failure interaction is raised only when no doctors are shown, so a failed reload
            // over an existing list is only logged. Catch ends the stream with a value if the
            // handler itself throws.
            GetDoctors.ThrownExceptions
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(exception =>
                {
                    this.Log().Write(exception, $"{nameof(DoctorsViewModel)}/{nameof(GetDoctors)}", LogLevel.Error);
                    if (_Doctors == null || !_Doctors.Any())
                        Interactions.LoadingDataFailed.Handle(exception).Subscribe();

                    return Observable.Return(Unit.Default);
                })
                .Catch((Exception ex) => Observable.Return(Unit.Default))
                .Subscribe();

            // The filter view model is created once and reused, so the popup shows the earlier
            // choices each time it opens.
            OpenFilter = ReactiveCommand.CreateFromObservable<Unit, Unit>(
                arg =>
                {
                    _DoctorsFilterViewModel = _DoctorsFilterViewModel ?? new DoctorsFilterViewModel();
                    return _PopupViewStackService.PushPopup(_DoctorsFilterViewModel);
                });
            OpenFilter.ThrownExceptions.Subscribe(ex => this.Log().Write(ex, $"{VmName}/{nameof(OpenFilter)}", LogLevel.Error));

            LoadMoreDoctors = ReactiveCommand.CreateFromObservable(() =>
            {
                // The page is increased before the request and rolled back if it fails, so a retry
                // asks for the same page.
                _CurrentPage++;
                // Reads the SearchText property, so the next page matches the search already on
                // screen.
                return _DoctorService.GetDoctors(page: _CurrentPage,
                    searchByName: SearchText,
                    specialityId: _SelectedSpeciality == 0 ? default(int?) : _SelectedSpeciality,
                    hospitalId: _SelectedHospital == 0 ? default(int?) : _SelectedHospital,
                    scheduleDay: _SelectedScheduleDay.HasValue && _SelectedScheduleDay != -1
                        ? ((DayOfWeek)_SelectedScheduleDay.Value).ToString()
                        : null, Constant.ITEMS_PER_PAGE);
            });
            LoadMoreDoctors.ThrownExceptions.Subscribe(ex =>
            {
                _CurrentPage--;
                this.Log().Write(ex, $"{VmName}/{nameof(LoadMoreDoctors)}", LogLevel.Error);
            });

            // The selection is cleared on the main thread so that tapping the same doctor again
            // still counts as a change. The detail page receives the current hospital and
            // speciality filters.
            this.WhenAnyValue(x => x.SelectedDoctorItem)
                .Where(v => v != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(v =>
                {
                    Device.BeginInvokeOnMainThread(() => { SelectedDoctorItem = null; });

                    return ViewStackService.PushPage(new DetailDoctorViewModel(v.Doctor, _SelectedHospital,
                        _SelectedSpeciality));
                })
                .Subscribe();
            this.WhenActivated(disposable =>
            {
                #region Filter Doctors Event

                // Each message resets the page and stores all three filter ids. When every id is
                // null, the service is cleared and the Where drops the message, so nothing is
                // reloaded. Otherwise GetDoctors runs with the current search text.
                MessageBus.Current.Listen<DoctorsFilterEventArgs>()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Do(x =>
                    {
                        _CurrentPage = 1;
                        _SelectedSpeciality = x.SelectedSpecialityId;
                        _SelectedHospital = x.SelectedHospitalId;
                        _SelectedScheduleDay = x.SelectedScheduleDay;
                        IsFilterApplied = _SelectedSpeciality.HasValue || _SelectedHospital.HasValue ||
                                          _SelectedScheduleDay.HasValue;

                        if (!x.SelectedSpecialityId.HasValue &&
                            !x.SelectedHospitalId.HasValue &&
                            !x.SelectedScheduleDay.HasValue)
                            _DoctorService.Clear();
                    })
                    .Where(x => x.SelectedSpecialityId.HasValue ||
                                x.SelectedHospitalId.HasValue ||
                                x.SelectedScheduleDay.HasValue)
                    .Select(x => _SearchText)
                    .InvokeCommand(GetDoctors)
                    .DisposeWith(disposable);

                #endregion

                // Items are wrapped on the task pool, and DisposeMany disposes wrappers that are
                // removed. The result is bound into _Doctors on the main thread. Throttle
                // recomputes IsEmpty only after 100 ms pass without a further change set.
                _DoctorService.Doctors
                    .Connect()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Transform(doctor => new DoctorItemViewModel(doctor))
                    .DisposeMany()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _Doctors)
                    .Throttle(TimeSpan.FromMilliseconds(100))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(doctors => IsEmpty = _Doctors.Any() != true)
                    .Subscribe()
                    .DisposeWith(disposable);
                // Bind assigns _Doctors while this subscription is made, so views that read
                // Doctors earlier need this notification to pick up the new collection.
                this.RaisePropertyChanged(nameof(Doctors));

                // Mirrors the service's CanLoadMore into the output property, skipping repeated
                // equal values.
                this.WhenAnyValue(x => x._DoctorService.CanLoadMore)
                    .DistinctUntilChanged()
                    .ToProperty(this, x => x.CanLoadMore, out _CanLoadMore)
                    .DisposeWith(disposable);
            });
        }
        #endregion

        /// <summary>
        /// Only resets the counter; it neither clears the list nor starts a request.
        /// </summary>
        public void ResetPage()
        {
            _CurrentPage = 1;
        }

        public ReadOnlyObservableCollection<DoctorItemViewModel> Doctors => _Doctors;

        public ReactiveCommand<Unit, Unit> OpenFilter { get; }
        public ReactiveCommand<Unit, Unit> LoadMoreDoctors { get; }

        public string SearchText
        {
            get => _SearchText;
            set => this.RaiseAndSetIfChanged(ref _SearchText, value);
        }

        public bool IsFilterApplied
        {
            get => _IsFilterApplied;
            set => this.RaiseAndSetIfChanged(ref _IsFilterApplied, value);
        }

        public bool IsEmpty
        {
            get => _IsEmpty;
            set => this.RaiseAndSetIfChanged(ref _IsEmpty, value);
        }

        [Reactive] public DoctorItemViewModel SelectedDoctorItem { get; set; }
        public ReactiveCommand<string, Unit> GetDoctors { get; }

        /// <summary>
        /// Returns false until activation creates the helper.
        /// </summary>
        public bool CanLoadMore => _CanLoadMore?.Value ?? false;
    }
}
