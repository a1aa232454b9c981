/*
 * Shows a paged, searchable list of doctors and lets the user pick one for an appointment.
 * GetDoctors fetches whatever page the shared counter holds, using the search text passed to it,
 * and LoadMoreDoctors moves the counter up one page and fetches with SearchText. The commands
 * return Unit. The list is filled from the service's Doctors cache, which is connected on
 * activation, wrapped in item view models and bound to Doctors. Picking a doctor checks it,
 * unchecks the earlier choice, hands it to the add or edit appointment view model under this page,
 * and pops this page. For a fresh search, call ResetPage before GetDoctors.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using DynamicData;
using DynamicData.Binding;

using Xamarin.Forms;

using Splat;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using RxNavigation;

using Lorvobex.Configuration;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;

using QuabeDex.Data.Models.Doctors;
using QuabeDex.ViewCells;
using QuabeDex.Services.Doctors;
using QuabeDex.Common;

namespace QuabeDex.Modules.Appointments
{
    public class FindDoctorForAppointmentViewModel : BaseViewModel
    {
        #region Variables

        private readonly IDoctorsAppointmentService _DoctorService;

        /// <summary>
        /// Id of the doctor already chosen when the page opened, or null. Its item starts checked,
        /// and picking it again leaves without navigating.
        /// </summary>
        private readonly long? _SelectedDoctorId;

        private readonly int _SelectedSpeciality;

        private readonly int _SelectedHospitalId;

        /// <summary>
        /// One-based page counter shared by both commands. GetDoctors reads it without changing it.
        /// </summary>
        private int _CurrentPage;

        private ReadOnlyObservableCollection<DoctorForAppointmentItemViewModel> _Doctors;

        /// <summary>
        /// Created only when the view model is activated, so CanLoadMore is meant to be read after
        /// activation.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _CanLoadMore;

        #endregion

        #region Constructors        

        public FindDoctorForAppointmentViewModel(long? selectedDoctorId,
            int selectedSpeciality,
            int selectedHospitalId,
            IDoctorsAppointmentService doctorService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Find Doctor For Appointment")
        {
            _CurrentPage = 1;
            // Stays true until the first bound change set is counted.
            this.IsEmpty = true;

            _DoctorService = doctorService ?? Locator.Current.GetService<IDoctorsAppointmentService>();
            _SelectedDoctorId = selectedDoctorId;
            _SelectedSpeciality = selectedSpeciality;
            _SelectedHospitalId = selectedHospitalId;

            // Uses the search term given as the command parameter, not SearchText. It fetches
            // _CurrentPage as it stands, so after two load-more calls it asks for page 3 unless
            // ResetPage ran first.
            GetDoctors = ReactiveCommand.CreateFromObservable((string searchByName) => { return _DoctorService.GetDoctors(_CurrentPage, searchByName, _SelectedSpeciality, _SelectedHospitalId, Constant.ITEMS_PER_PAGE); });
            GetDoctors.ThrownExceptions.ObserveOn(RxApp.MainThreadScheduler).Subscribe(exception =>
            {
                this.Log().Write(exception, $"{VmName}/GetDoctors", Splat.LogLevel.Error);

                // The failure dialog appears only when no doctors are shown. With a list already
                // on screen, the error is only logged.
                if (_Doctors is null || _Doctors.Any() is false)
                {
                    Interactions.LoadingDataFailed.Handle(exception).Subscribe();
                }
            });

            LoadMoreDoctors = ReactiveCommand.CreateFromObservable(() =>
            {
                // The page number is raised before the request, so page 1 is never fetched here; a
                // failed request steps the counter back.
                _CurrentPage += 1;
                return _DoctorService.GetDoctors(_CurrentPage, this.SearchText, _SelectedSpeciality, _SelectedHospitalId, Constant.ITEMS_PER_PAGE);
            });
            LoadMoreDoctors.ThrownExceptions.Subscribe(exception =>
            {
                _CurrentPage -= 1;
                this.Log().Write(exception, $"{VmName}/LoadMoreDoctors", Splat.LogLevel.Error);
            });

            // Only non-null selections pass. Because the selection is cleared right afterwards,
            // tapping the same doctor again still produces a new value.
            this.WhenAnyValue(x => x.SelectedDoctor).DistinctUntilChanged().Where(x => x is object).ObserveOn(RxApp.MainThreadScheduler).SelectMany(doctor =>
            {
                // The reset is queued on the main thread, so its null arrives later and is dropped
                // by the Where filter.
                Device.BeginInvokeOnMainThread(() => { SelectedDoctor = default; });

                if (_SelectedDoctorId.HasValue && (_SelectedDoctorId == doctor.Id)) return Observable.Return(Unit.Default);

                if (_SelectedDoctorId.HasValue)
                {
                    DoctorForAppointmentItemViewModel beforeSelectedDoctor = _Doctors.FirstOrDefault(x => x.Id == _SelectedDoctorId);
                    if (beforeSelectedDoctor is object) beforeSelectedDoctor.IsChecked = false;
                }

                doctor.IsChecked = true;
                // Takes the page beneath this one. For a stack [A, B, this] of count 3 it picks
                // x[1], which is B. With two or fewer pages it takes the last entry. After a 200
                // ms throttle, one page is popped.
                return this.ViewStackService.PageStack
                                            .Take(1)
                                            .Select(x => x.Count <= 2 ? x.Last() : x[x.Count - 2])
                                            .Do(lastPage =>
                                            {
                                                if (lastPage is AddAppointmentViewModel Add)
                                                {
                                                    Add.SelectedDoctor = doctor; Add.IsReloadData = false; Add.IsFromFindDoctor = true;
                                                }
                                                else if (lastPage is EditAppointmentViewModel Edit)
                                                {
                                                    Edit.SelectedDoctor = doctor; Edit.IsReloadData = false; Edit.IsFromFindDoctor = true;
                                                }
                                            })
                                            .Throttle(TimeSpan.FromMilliseconds(200)).ObserveOn(RxApp.MainThreadScheduler)
                                            .SelectMany(x => this.ViewStackService.PopPages(1, true));
            }).Subscribe();

            //Subcribe Doctors
            this.WhenActivated(disposable =>
            {
                // Items are built on the task pool. Each item is checked when its id matches
                // _SelectedDoctorId, and removed items are disposed. The results are bound on the
                // main thread, and IsEmpty is recomputed once changes pause for 100 ms.
                _DoctorService.Doctors
                              .Connect()
                              .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
                              .Transform(doctor => new DoctorForAppointmentItemViewModel(doctor, _SelectedDoctorId.HasValue && _SelectedDoctorId == doctor.Id))
                              .DisposeMany()
                              .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                              .Bind(out _Doctors)
                              .Throttle(TimeSpan.FromMilliseconds(100))
                              .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                              .Subscribe(doctors =>
                              {
                                  IsEmpty = !_Doctors.Any();
                              }).DisposeWith(disposable);

                // Mirrors the service's CanLoadMore, starting at false, and ignores repeated equal
                // values.
                this.WhenAnyValue(x => x._DoctorService.CanLoadMore)
                    .DistinctUntilChanged()
                    .ToProperty(this, x => x.CanLoadMore, out _CanLoadMore, initialValue: false).DisposeWith(disposable);
            });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until the first activation binds it.
        /// </summary>
        public ReadOnlyObservableCollection<DoctorForAppointmentItemViewModel> Doctors => _Doctors;

        public ReactiveCommand<Unit, Unit> LoadMoreDoctors { get; }

        /// <summary>
        /// Used by LoadMoreDoctors for every page after the first.
        /// </summary>
        [Reactive] public string SearchText { get; set; }

        [Reactive] public bool IsEmpty { get; set; }

        [Reactive] public DoctorForAppointmentItemViewModel SelectedDoctor { get; set; }

        public bool CanLoadMore => _CanLoadMore.Value;

        #endregion

        #region Command

        public ReactiveCommand<string, Unit> GetDoctors { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the counter to page 1, so the next GetDoctors starts a new listing.
        /// </summary>
        public void ResetPage() => _CurrentPage = 1;

        #endregion
    }
}
