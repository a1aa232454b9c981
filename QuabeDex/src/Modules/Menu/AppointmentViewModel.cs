/*
 * Loads the user's appointments page by page from the appointment service and shows them as a list
 * sorted newest first. It also opens the detail page for a tapped item and the history or login
 * page on request. The constructor wires everything up. The service's appointment change set
 * becomes item view models, is bound to Appointments on the main thread, and drives IsEmpty.
 * CheckLoginState starts the first load when the user is logged in. LoadMoreMyAppointments then
 * fetches further pages through the shared _CurrentPage counter, and CanLoadMore mirrors the
 * service's flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Extensions;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Appointments;
using QuabeDex.Services.Appointments;
using QuabeDex.Services.Profiles;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using Lorvobex.Validations;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using Xamarin.Forms;
using QuabeDex.Common;

namespace QuabeDex.Modules.Menu
{
    public class AppointmentViewModel : AddAppointmentValidationViewModel
    {
        #region Property

        private readonly IMyAppointmentService _MyAppointmentService;
        private readonly ILanguageService _LanguageService;

        private readonly ReactiveCommand<Unit, Unit> _GetMyAppointments;
        private readonly ReadOnlyObservableCollection<HistoryAppointmentItemViewModel> _Appointments;

        private readonly ObservableAsPropertyHelper<bool> _CanLoadMore;

        #endregion Property

        #region Constructor

        public AppointmentViewModel
        (
            IMyAppointmentService myAppointmentService = null,
            ISettings settings = null
            , ILanguageService languageService = null
            , IProfileService profileService = null
            , IViewStackService viewStackService = null
            , IFirebaseAnalyticService firebaseAnalyticService = null
        )
        : base(profileService, settings, viewStackService, firebaseAnalyticService, "Active Appointment")
        {
            _MyAppointmentService = myAppointmentService ?? Locator.Current.GetService<IMyAppointmentService>();
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();

            // The language is read once here, so every item view model is built with the language
            // current at construction, not at display time.
            var currentLanguage = _LanguageService.GetCurrentLanguage();

            // This reads _CurrentPage at the moment it runs and does not reset it, so it requests
            // whatever page the counter holds.
            _GetMyAppointments = ReactiveCommand.CreateFromObservable(() => _MyAppointmentService.GetMyAppointments(_CurrentPage, Constant.ITEMS_PER_PAGE));

            _GetMyAppointments
                .ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, VmName + "/GetMyAppointments", LogLevel.Error);

                    // A failure is only surfaced to the user when nothing is on screen yet; with
                    // items already listed, the error is logged and the existing list stays.
                    if (_Appointments is null || !_Appointments.Any())
                    {
                        return Interactions.LoadingDataFailed.Handle(ex);
                    }
                    else
                    {
                        // This returns a completed result without invoking the failure
                        // interaction.
                        return Observable.Return(new AlertEventArgs(false));
                    }
                })
                .Subscribe();

            LoadMoreMyAppointments = ReactiveCommand.CreateFromObservable(() =>
            {
                // The page advances before the request, so the first load-more asks for page 2
                // after the initial page 1; a failed request steps the counter back.
                _CurrentPage++;
                return _MyAppointmentService.GetMyAppointments(_CurrentPage, Constant.ITEMS_PER_PAGE);
            });

            LoadMoreMyAppointments
                .ThrownExceptions
                .Subscribe(ex =>
                {
                    // Rolling the counter back means the next load-more retries the same page
                    // instead of skipping it. For example, a failed request for page 2 leaves the
                    // counter at 1.
                    _CurrentPage--;
                    this.Log().Write(ex, VmName + "/LoadMoreMyAppointments", LogLevel.Error);
                });

            this.WhenAnyValue(x => x.SelectedAppointment)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(appointment =>
                {
                    // Clearing the selection lets the same item be tapped again later. The
                    // resulting null is dropped by the Where filter above, so no second navigation
                    // happens.
                    Device.BeginInvokeOnMainThread(() => SelectedAppointment = null);
                    return ViewStackService.PushPage(new DetailAppointmentViewModel(appointment.Appointment));
                })
                .Subscribe();

            OpenAppointmentHistory = ReactiveCommand.CreateFromObservable(() =>
            {
                // Guests are sent to the login modal instead of the history page.
                if (IsLogin)
                {
                    return ViewStackService.PushPage(new AppointmentHistoryViewModel());
                }
                else
                {
                    return ViewStackService.PushModal(new LoginViewModel());
                }
            });

            // Item view models are created on the task pool and disposed by DisposeMany when
            // removed. They are sorted by the combined appointment date and time in descending
            // order, then bound on the main thread because the UI observes the bound collection.
            _MyAppointmentService.MyAppointments
                .Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(appointment => new HistoryAppointmentItemViewModel(appointment, currentLanguage))
                .DisposeMany()
                .Sort(SortExpressionComparer<HistoryAppointmentItemViewModel>
                   .Descending(a => a.Appointment.AppointmentDate.ToAppointmentDateTime(a.Appointment.AppointmentTime)))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Appointments)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(appointments =>
                {
                    IsEmpty = !_Appointments.Any();
                })
                .Subscribe();
            // This exposes the service's flag as CanLoadMore and raises a change only when the
            // value actually differs.
            this
                .WhenAnyValue(x => x._MyAppointmentService.CanLoadMore)
                .DistinctUntilChanged()
                .ToProperty(this, nameof(CanLoadMore), out _CanLoadMore);

            // While the view is active, the executing flag only drives the loading indicator for
            // the very first fetch, when the list is empty and the page is 1. In every other case
            // the loading-finished interaction fires. The subscription ends on deactivation.
            this.WhenActivated(disposable => _GetMyAppointments
                .IsExecuting
                .Subscribe(x =>
                {
                    if (this.Appointments.Count == 0 && _CurrentPage == 1)
                    {
                        x.ShowLoading(true);
                    }
                    else
                    {
                        Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();
                    }
                }).DisposeWith(disposable));
        }

        #endregion Constructor

        #region Method

        public override void CheckLoginState()
        {
            // The base check runs first so that IsLogin is current before deciding whether to
            // fetch.
            base.CheckLoginState();

            if (IsLogin)
            {
                Observable.Return(Unit.Default)
                .InvokeCommand(_GetMyAppointments);
            }
            else
            {
                // Being logged out only flags the view as empty; already bound items are not
                // removed here.
                IsEmpty = true;
            }
        }

        #endregion Method

        #region Command

        public ReactiveCommand<Unit, Unit> LoadMoreMyAppointments { get; }
        public ReactiveCommand<Unit, Unit> OpenAppointmentHistory { get; }

        #endregion Command

        #region Observable Property

        /// <summary>
        /// This starts as true so the empty state shows until the first throttled update arrives.
        /// </summary>
        private bool _IsEmpty = true;

        public bool IsEmpty
        {
            get => _IsEmpty;
            set => this.RaiseAndSetIfChanged(ref _IsEmpty, value);
        }

        public ReadOnlyObservableCollection<HistoryAppointmentItemViewModel> Appointments => _Appointments;

        private HistoryAppointmentItemViewModel _SelectedAppointment;

        public HistoryAppointmentItemViewModel SelectedAppointment { get => _SelectedAppointment; set => this.RaiseAndSetIfChanged(ref _SelectedAppointment, value); }

        /// <summary>
        /// This is a 1-based page index shared by both fetch commands.
        /// </summary>
        private int _CurrentPage = 1;

        public bool CanLoadMore => _CanLoadMore.Value;

        #endregion Observable Property
    }
}
