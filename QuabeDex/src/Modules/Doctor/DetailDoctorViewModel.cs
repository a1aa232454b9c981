/*
 * Loads one doctor's details through IDoctorService and turns them into state that a detail page
 * can bind to. Running GetDoctorDetail sets Doctor and rebuilds the "about" sections. Each new
 * Doctor rebuilds ListHospital, picks SelectedHospital and produces AppointmentDoctor. Each
 * non-null SelectedHospital then rebuilds DoctorScheduleViewModels from that doctor's schedules.
 * ChooseHospital asks the view for a hospital name through the HospitalOptions interaction and
 * feeds the answer back into SelectedHospital. Failures of either command are logged and handed to
 * the shared LoadingDataFailed interaction.
 */
namespace QuabeDex.Modules.Doctor
{
    using QuabeDex.Commons;
    using QuabeDex.Data.Models.Appointments;
    using QuabeDex.Extensions;
    using QuabeDex.Modules.Doctor.Models;
    using QuabeDex.Services.Doctors;
    using QuabeDex.Services.Profiles;
    using QuabeDex.ViewCells;
    using Lorvobex.FirebaseAnalytic;
    using Lorvobex.ViewBaseModule;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using RxNavigation;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Data = Data.Models.Doctors;

    public class DetailDoctorViewModel : AddAppointmentValidationViewModel
    {
        private readonly IDoctorService _DoctorService;
        /// <summary>
        /// Hospital to preselect once schedules arrive; null means the first hospital by name.
        /// </summary>
        private readonly int? _SelectedHospitalId;
        private readonly int? _SelectedSpecialityId;

        public DetailDoctorViewModel(Data.Doctor doctor, int? selectedHospitalId = null, int? selectedSpecialityId = null, IDoctorService doctorService = null, IProfileService profileService = null, ISettings settings = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(profileService, settings, viewStackService, firebaseAnalyticService, "Detail Doctor")
        {
            ListDoctorAbout = new ObservableCollection<DoctorAbout>();
            HospitalOptions = new Interaction<IEnumerable<string>, string>();
            ListHospital = new ObservableCollection<HospitalModel>();

            this._DoctorService = doctorService ?? Locator.Current.GetService<IDoctorService>();
            // An ID of 0 counts as "no selection", so passing 0 behaves exactly like passing null.
            this._SelectedHospitalId = selectedHospitalId == 0 ? (int?)null : selectedHospitalId;
            this._SelectedSpecialityId = selectedSpecialityId == 0 ? (int?)null : selectedSpecialityId;

            // Fetches by the ID of the doctor passed in; the constructor only wires this command,
            // so a caller must execute it before anything below has data.
            this.GetDoctorDetail = ReactiveCommand.CreateFromObservable(() => this._DoctorService.GetDetailDoctor(doctor.Id));
            this.GetDoctorDetail.Do(v => this.Log().Info($"Get doctor detail")).Subscribe();
            // Routing ThrownExceptions through a subscriber keeps a failed fetch from being
            // rethrown by ReactiveUI; the error is logged with the view-model name and shown via
            // the shared interaction.
            this.GetDoctorDetail
                .ThrownExceptions
                .SelectMany(v =>
                    {
                        this.Log().Error(v, $"{this.VmName}/GetDoctorDetail");

                        return Interactions.LoadingDataFailed.Handle(v);
                    })
                .Subscribe();

            this.ChooseHospital = ReactiveCommand.CreateFromObservable(() => Observable.StartAsync(this.SelectHospital));
            this.ChooseHospital.Do(v => this.Log().Info($"Choosing hospital")).Subscribe();
            this.ChooseHospital
                .ThrownExceptions
                .SelectMany(v =>
                    {
                        this.Log().Error(v, $"{this.VmName}/ChooseHospital");

                        return Interactions.LoadingDataFailed.Handle(v);
                    })
                .Subscribe();

            // Each successful fetch replaces Doctor and rebuilds the about sections.
            this.GetDoctorDetail
                .SelectMany(v =>
                {
                    this.Doctor = v;

                    this.ListDoctorAbout.Clear();

                    // When About, Education, Fellowship and Organization are all empty, the list
                    // is left cleared and no sections are built.
                    if (string.IsNullOrEmpty(v.About)
                        & string.IsNullOrEmpty(v.Education)
                        & string.IsNullOrEmpty(v.Fellowship)
                        & string.IsNullOrEmpty(v.Organization))
                    {
                        return Observable.Return(Unit.Default);
                    }

                    // The profile section is always first when any section is built; the others
                    // follow in a fixed order and only when their text is non-empty.
                    var listDoctorAbouts = new List<DoctorAbout>()
                    {
                        new DoctorAbout()
                        {
                            Header = Resx.AppResources.DOCTOR_ABOUT_PROFILE,
                            Content = v.About,
                            ShowMoreIsVisible = true,
                        },
                    };

                    if (!string.IsNullOrEmpty(v.Education))
                    {
                        listDoctorAbouts.Add(new DoctorAbout()
                        {
                            Header = Resx.AppResources.DOCTOR_ABOUT_EDUCATION,
                            Content = v.Education,
                        });
                    }

                    if (!string.IsNullOrEmpty(v.Fellowship))
                    {
                        listDoctorAbouts.Add(new DoctorAbout()
                        {
                            Header = Resx.AppResources.DOCTOR_ABOUT_FELLOWSHIP,
                            Content = v.Fellowship,
                        });
                    }

                    if (!string.IsNullOrEmpty(v.Organization))
                    {
                        listDoctorAbouts.Add(new DoctorAbout()
                        {
                            Header = Resx.AppResources.DOCTOR_ABOUT_ORGANIZATION,
                            Content = v.Organization,
                        });
                    }

                    if (!string.IsNullOrEmpty(v.Publication))
                    {
                        listDoctorAbouts.Add(new DoctorAbout()
                        {
                            Header = Resx.AppResources.DOCTOR_ABOUT_PUBLICATION,
                            Content = v.Publication,
                        });
                    }

                    this.ListDoctorAbout = new ObservableCollection<DoctorAbout>(listDoctorAbouts);

                    return Observable.Return(Unit.Default);
                })
                .Catch(Observable.Return(Unit.Default))
                .Subscribe();

            // Runs only for a doctor with at least one schedule; a doctor without schedules leaves
            // ListHospital and AppointmentDoctor unchanged.
            this.WhenAnyValue(v => v.Doctor)
                .Where(v => v?.Schedules != null && v.Schedules.Any())
                .Select(v =>
                {
                    // One entry per schedule row sorted by name, so a hospital with several
                    // schedule rows appears several times; SelectHospital removes duplicate names
                    // before asking the view.
                    this.ListHospital = new ObservableCollection<HospitalModel>(
                        this.Doctor.Schedules
                            .OrderBy(x => x.HospitalName)
                            .Select(x => new HospitalModel()
                            {
                                Id = x.HospitalId,
                                Name = x.HospitalName,
                            }));

                    // HospitalModel.Id is compared with the preselected ID's string form, so 12
                    // matches "12"; if no entry matches, SelectedHospital becomes null and no
                    // schedules are built.
                    this.SelectedHospital = this._SelectedHospitalId.HasValue
                        ? this.ListHospital.FirstOrDefault(x => x.Id == this._SelectedHospitalId.Value.ToString())
                        : this.ListHospital.FirstOrDefault();

                    return new AppointmentDoctor(v, this._SelectedHospitalId, this._SelectedSpecialityId);
                })
                .ToPropertyEx(this, x => x.AppointmentDoctor);

            // Null selections are ignored, so the previously shown schedules stay in place.
            this.WhenAnyValue(v => v.SelectedHospital)
                .Where(v => v != null)
                .Subscribe(v =>
                {
                    // Schedule rows for the selected hospital are grouped by day: two Monday rows
                    // give one item whose Hours holds both "start-end" ranges on separate lines.
                    this.DoctorScheduleViewModels = new ObservableCollection<DetailDoctorScheduleItemViewModel>(
                        this.Doctor.Schedules
                            .Where(x => x.HospitalId == v.Id)
                            .GroupBy(x => x.Day)
                            .Select(x => new DetailDoctorScheduleItemViewModel(new DoctorScheduleModel
                            {
                                Day = x.Key,
                                Hours = string.Join(Environment.NewLine, x.Select(y => $"{y.TimeStart}-{y.TimeEnd}")),
                            })));
                });

            // Tracks only the detail fetch; ChooseHospital does not affect this flag.
            this.WhenAnyObservable(x => x.GetDoctorDetail.IsExecuting)
                .ToPropertyEx(this, x => x.IsExecuting);

            // Sends the analytics event with the doctor's ID each time the view is activated.
            this.WhenActivated((CompositeDisposable disposable) => this.FirebaseAnalyticService.SendEvent("detail_doctor", new Dictionary<string, string>()
            {
                { "doctor_id", doctor.Id.ToString() },
            }));
        }

        /// <summary>
        /// Emits the freshly loaded doctor, which drives Doctor and everything derived from it.
        /// </summary>
        public ReactiveCommand<Unit, Data.Doctor> GetDoctorDetail { get; }

        [ObservableAsProperty]
        public bool IsExecuting { get; }

        [Reactive]
        public Data.Doctor Doctor { get; set; }

        [Reactive]
        public ObservableCollection<DoctorAbout> ListDoctorAbout { get; set; }

        public ReactiveCommand<Unit, Unit> ChooseHospital { get; }

        /// <summary>
        /// The view answers with the chosen hospital name, or a blank string to cancel.
        /// </summary>
        public Interaction<IEnumerable<string>, string> HospitalOptions { get; }

        [Reactive]
        public HospitalModel SelectedHospital { get; set; }

        [Reactive]
        public ObservableCollection<HospitalModel> ListHospital { get; set; }

        [Reactive]
        public ObservableCollection<DetailDoctorScheduleItemViewModel> DoctorScheduleViewModels { get; set; }

        [ObservableAsProperty]
        public AppointmentDoctor AppointmentDoctor { get; }

        /// <summary>
        /// Runs inside ChooseHospital, so an exception here reaches that command's ThrownExceptions
        /// handler.
        /// </summary>
        async Task SelectHospital()
        {
            var result = await this.HospitalOptions.Handle(this.ListHospital.Select(v => v.Name).Distinct());

            // A blank or whitespace answer is treated as cancel and keeps the current selection.
            if (string.IsNullOrWhiteSpace(result))
                return;

            // Ordinal, case-sensitive match on name picks the first entry with that name; setting
            // it triggers the schedule rebuild above.
            this.SelectedHospital = this.ListHospital.FirstOrDefault(v => string.CompareOrdinal(v.Name, result) == 0);
        }
    }
}
