/*
 * Shows the signed-in user's appointment history as a paged list, newest first. A login check
 * fetches the first page through the history service, and load-more requests fetch later pages
 * using a shared page counter. The list is fed by the service's observable cache, not by the
 * commands' results. While the view model is active, that cache is turned into item view models,
 * sorted and bound to Appointments, and IsEmpty and CanLoadMore are kept in step with it.
 * Selecting an item opens its detail page and clears the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI.Fody.Helpers;
using QuabeDex.Commons;
using QuabeDex.Services.Appointments;
using QuabeDex.Services.Profiles;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.ViewCells;
using QuabeDex.Extensions;
using Lorvobex.Language;
using ReactiveUI;
using RxNavigation;
using Splat;
using Xamarin.Forms;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using QuabeDex.Common;

namespace QuabeDex.Modules.Appointments
{
    public class AppointmentHistoryViewModel : AddAppointmentValidationViewModel
    {
        /// <summary>
        /// Page number shared by both fetch commands; starting at 1 makes the first fetch ask for
        /// the first page.
        /// </summary>
        private int _CurrentPage = 1;
        /// <summary>
        /// Stays true until the bound list first reports items.
        /// </summary>
        private bool _IsEmpty = true;
        private readonly IMyAppointmentHistoryService _MyAppointmentHistoryService;
        private readonly ILanguageService _LanguageService;

        private readonly ReactiveCommand<Unit, Unit> _GetMyAppointmentsHistory;
        private ReadOnlyObservableCollection<HistoryAppointmentItemViewModel> _Appointments;
        /// <summary>
        /// Assigned only during activation; CanLoadMore reads it.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _CanLoadMore;

        public AppointmentHistoryViewModel(IMyAppointmentHistoryService myAppointmentHistoryService = null
                                    , IProfileService profileService = null
                                    , ISettings settings = null
                                    , ILanguageService languageService = null
                                    , IViewStackService viewStackService = null
                                    , IFirebaseAnalyticService firebaseAnalyticService = null
                                    ) : base(profileService, settings, viewStackService, firebaseAnalyticService, "History Appointments")
        {
            _MyAppointmentHistoryService = myAppointmentHistoryService ?? Locator.Current.GetService<IMyAppointmentHistoryService>();
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();

            // The language is read once here, so item view models built later keep this language
            // even if the current language changes.
            var currentLanguage = _LanguageService.GetCurrentLanguage();

            _GetMyAppointmentsHistory = ReactiveCommand.CreateFromObservable(() => _MyAppointmentHistoryService.GetMyAppointmentsHistory(_CurrentPage, Constant.ITEMS_PER_PAGE));
            _GetMyAppointmentsHistory.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, VmName + "/_GetMyAppointmentsHistory", LogLevel.Error);

                    // _Appointments stays null until activation binds it. A failure while nothing
                    // is shown goes to the LoadingDataFailed interaction; once items exist, the
                    // error is only logged, and the returned AlertEventArgs keeps the sequence
                    // going.
                    if (_Appointments is null || !_Appointments.Any())
                    {
                        return Interactions.LoadingDataFailed.Handle(ex);
                    }

                    return Observable.Return(new AlertEventArgs(true));
                })
                .Subscribe();

            LoadMoreMyAppointments = ReactiveCommand.CreateFromObservable(() =>
            {
                // The page is advanced before the request, so the first load-more asks for page 2
                // after the initial page 1; a failed request steps the counter back.
                _CurrentPage++;

                return _MyAppointmentHistoryService.GetMyAppointmentsHistory(_CurrentPage, Constant.ITEMS_PER_PAGE);
            });
            LoadMoreMyAppointments.ThrownExceptions
                .Subscribe(ex =>
                {
                    // Undoes the increment so the next load-more retries the same page; for
                    // example, a failed request for page 3 leaves the counter at 2.
                    _CurrentPage--;
                    this.Log().Write(ex, VmName + "/LoadMoreMyAppointments", LogLevel.Error);
                });

            this.WhenAnyValue(x => x.SelectedAppointment)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(appointment =>
                {
                    // Resetting to null lets the same item trigger navigation again, because
                    // WhenAnyValue only reacts to changes.
                    Device.BeginInvokeOnMainThread(() => SelectedAppointment = null);
                    return ViewStackService.PushPage(new DetailAppointmentViewModel(appointment.Appointment), null);
                })
                .Subscribe();

            this.WhenActivated(disposable =>
            {
                // IsExecuting reports both start and finish. Only the first load with an empty
                // list passes the flag to ShowLoading; every other change handles
                // LoadingDataFinished.
                _GetMyAppointmentsHistory.IsExecuting.Subscribe(x =>
                {
                    if((Appointments is null || Appointments.Count == 0) && _CurrentPage == 1)
                    {
                        x.ShowLoading(true);
                    }
                    else
                    {
                        Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();
                    }
                })
                .DisposeWith(disposable);

                // Items are built and sorted off the UI thread, newest first by combined date and
                // time, then bound on the main thread. DisposeMany disposes item view models that
                // leave the cache, and the 100 ms throttle coalesces bursts of changes before
                // IsEmpty is recomputed.
                _MyAppointmentHistoryService.MyAppointmentsHistory.Connect()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Transform(appointment => new HistoryAppointmentItemViewModel(appointment, currentLanguage))
                    .DisposeMany()
                    .Sort(SortExpressionComparer<HistoryAppointmentItemViewModel>.Descending(a => a.Appointment.AppointmentDate.ToAppointmentDateTime(a.Appointment.AppointmentTime)))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _Appointments)
                    .Throttle(TimeSpan.FromMilliseconds(100))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(appointments =>
                    {
                        IsEmpty = !_Appointments.Any();
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                // Mirrors the service's flag, without repeating an unchanged value.
                this.WhenAnyValue(x => x._MyAppointmentHistoryService.CanLoadMore)
                    .DistinctUntilChanged()
                    .ToProperty(this, nameof(CanLoadMore), out _CanLoadMore)
                    .DisposeWith(disposable);
            });
        }

        public override void CheckLoginState()
        {
            base.CheckLoginState();

            if (IsLogin)
            {
                // InvokeCommand runs the fetch for the current page unless the command is already
                // executing.
                Observable.Return(Unit.Default).InvokeCommand(_GetMyAppointmentsHistory);
            }
        }

        public ReactiveCommand<Unit, Unit> LoadMoreMyAppointments { get; }

        public bool IsEmpty 
        {
            get => _IsEmpty;
            set => this.RaiseAndSetIfChanged(ref _IsEmpty, value);
        }

        public ReadOnlyObservableCollection<HistoryAppointmentItemViewModel> Appointments => _Appointments;

        [Reactive] public HistoryAppointmentItemViewModel SelectedAppointment { get; set; }

        public bool CanLoadMore => _CanLoadMore.Value;
    }
}
