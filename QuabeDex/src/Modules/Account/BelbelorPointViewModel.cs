/*
 * Drives a loyalty-points screen with four tabs (history, referral, redeem, my vouchers) whose
 * list items come from a loyalty service. Local tab and page variables, captured by the command
 * lambdas, decide which list and which page to fetch. Tab switches, load-more and voucher searches
 * each set these variables and then funnel into one load command. Each time a tab is selected, the
 * tab command clears the service's list before the load runs. On activation, the service's change
 * set is projected into item view models bound to Loyalties, and tapping an item opens a voucher
 * detail page after a tier check.
 */
using QuabeDex.Common;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Modules.Information;
using QuabeDex.Resx;
using QuabeDex.Services.Loyalties;
using QuabeDex.Services.Profiles;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Lorvobex.ReactivePopup;

using RxNavigation;
using Splat;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using System;
using QuabeDex.ViewCells;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeDex.Data.Models.Loyalties;
using QuabeDex.Data.Models.Articles;

namespace QuabeDex.Modules.Account
{
    public class BelbelorPointViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Kept as a field because the load commands call it and WhenAnyValue later watches its
        /// CanLoadMore.
        /// </summary>
        private readonly ILoyaltyService _LoyaltyService;

        [Reactive]
        public HorizontalTabViewModel SelectedTab { get; set; }
        public ReadOnlyObservableCollection<HorizontalTabViewModel> PointTab { get; set; }

        ReadOnlyObservableCollection<LoyaltyItemViewModel> _Loyalties;
        [Reactive]
        public LoyaltyItemViewModel SelectedLoyalty { get; set; }
        public ReadOnlyObservableCollection<LoyaltyItemViewModel> Loyalties => _Loyalties;

        ReactiveCommand<int, Unit> _ShowTab { get; set; }
        ReactiveCommand<Unit, Unit> _LoadLoyalty { get; set; }

        public ReactiveCommand<Unit, PatientLoyalty> GetPatientLoyalty { get; set; }

        public ReactiveCommand<Unit, Unit> LoadMore { get; set; }

        public ReactiveCommand<Unit, Unit> GoToPatientCard { get; set; }

        public ReactiveCommand<Unit, Unit> CopyReferralCode { get; set; }

        public ReactiveCommand<Unit, Unit> WaReferralCode { get; set; }

        public ReactiveCommand<Unit, Unit> MailReferralCode { get; set; }
        [Reactive]
        public string SearchVoucher { get; set; }
        [Reactive]
        public PatientLoyalty PatientLoyalty { get; set; }
        [ObservableAsProperty]
        public bool CanLoadMore { get; }
        #endregion
        public BelbelorPointViewModel(PatientLoyalty patient, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null, IProfileService profileService = null, ILoyaltyService loyaltyService = null) :base(viewStackService, firebaseAnalyticService, "BELBELOR Point")
        {
            profileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _LoyaltyService = loyaltyService ?? Locator.Current.GetService<ILoyaltyService>();

            PatientLoyalty = patient;

            // tab and page are shared by _LoadLoyalty, _ShowTab, LoadMore and the search pipeline;
            // the first tab's selection below resets them before any load.
            var tab = (int)BelbelorPointTab.History;
            var page = 1;

            GoToPatientCard = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(new PatientCardViewModel(patient.Patient)));

            PointTab = new ReadOnlyObservableCollection<HorizontalTabViewModel>(new ObservableCollection<HorizontalTabViewModel>() {
                new HorizontalTabViewModel((int)BelbelorPointTab.History, AppResources.HISTORY),
                new HorizontalTabViewModel((int)BelbelorPointTab.Refer, AppResources.REFER),
                new HorizontalTabViewModel((int)BelbelorPointTab.Redeem, AppResources.REDEEM),
                new HorizontalTabViewModel((int)BelbelorPointTab.MyVoucher, AppResources.MY_VOUCHER)
            });

            // Reads tab and page when it executes, so the command that last changed them decides
            // the request: after two LoadMore runs on Redeem it calls GetRedeems(3, null,
            // SearchVoucher). An unknown tab value yields Unit without calling the service.
            _LoadLoyalty = ReactiveCommand.CreateFromObservable(() =>
            {
                switch (tab)
                {
                    case (int)BelbelorPointTab.History: return _LoyaltyService.GetHistories(page);
                    case (int)BelbelorPointTab.Refer: return _LoyaltyService.ShowReferralCode(PatientLoyalty.ReferralCode, PatientLoyalty.ReferralPoint, PatientLoyalty.Bitly);
                    case (int)BelbelorPointTab.Redeem: return _LoyaltyService.GetRedeems(page, null, SearchVoucher);
                    case (int)BelbelorPointTab.MyVoucher: return _LoyaltyService.GetMyVouchers(page, null, SearchVoucher);
                    default: return Observable.Return(Unit.Default);
                }
            });

            // Each failure is logged and then shown through the LoadingDataFailed interaction;
            // SelectMany keeps later errors flowing to the same handler.
            _LoadLoyalty
                .ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, VmName + "/_LoadLoyalty", LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            // Resetting page, search and selection, and clearing the service, keeps the previous
            // tab's items out of the new list; the 300 ms delay holds back the load that
            // InvokeCommand starts next.
            _ShowTab = ReactiveCommand.CreateFromObservable<int, Unit>(x =>
            {
                page = 1;
                tab = x;
                // The search pipeline filters out null, so this reset does not cause a second
                // load.
                SearchVoucher = null;
                SelectedLoyalty = null;
                _LoyaltyService.Clear();
                return Observable.Return(Unit.Default).Delay(TimeSpan.FromMilliseconds(300));
            });

            _ShowTab.InvokeCommand(_LoadLoyalty);

            // Only advances page; the load itself comes from InvokeCommand below. Disabled while a
            // load runs, so page cannot move past a request still in flight.
            LoadMore = ReactiveCommand.CreateFromObservable(() =>
            {
                page++;
                return Observable.Return(Unit.Default);
            }, _LoadLoyalty.IsExecuting.Select(x => !x));

            LoadMore.InvokeCommand(_LoadLoyalty);

            // Results replace PatientLoyalty on the main thread; errors are logged and shown to
            // the user.
            GetPatientLoyalty = ReactiveCommand.CreateFromObservable(() => profileService.GetMyFullProfileFromPatientLoyalty());
            GetPatientLoyalty.ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.PatientLoyalty);
            GetPatientLoyalty.ThrownExceptions.Subscribe(exc =>
            {
                this.Log().Write(exc, VmName + "/GetPatientLoyalty", LogLevel.Error);
                Interactions.LoadingDataFailed.Handle(exc).Subscribe();
            });

            // The first tab is marked selected directly and its id sent to _ShowTab, which starts
            // the initial History load.
            Observable.Return(PointTab)
            .Do(x =>
            {
                var firstTab = x.First();
                firstTab.IsSelected = true;
                SelectedTab = firstTab;

                Observable.Return(Convert.ToInt32(firstTab.Id))
                          .InvokeCommand(_ShowTab);
            })
            .SelectMany(x =>
            {
                // Skip(1) drops the first reported IsSelected value, and the Where keeps only tabs
                // becoming selected, not ones being cleared.
                return x
                        .ToObservableChangeSet()
                        .WhenPropertyChanged(v => v.IsSelected)
                        .Skip(1)
                        .Where(v => v.Value);
            })
            .Do(x =>
            {
                // Clears the old tab's flag so only one tab appears selected; its own change to
                // false is dropped by the Where above.
                SelectedTab.IsSelected = false;
                SelectedTab = x.Sender;
            })
            .Throttle(TimeSpan.FromMilliseconds(300))
            .DistinctUntilChanged()
            .Select(x => Convert.ToInt32(x.Sender.Id))
            .ObserveOn(RxApp.MainThreadScheduler)
            .InvokeCommand(_ShowTab);

            this.WhenActivated(d =>
            {

                // Refreshes the profile on each activation; on error LoggedCatch substitutes null,
                // which is then bound to PatientLoyalty.
                profileService.GetMyFullProfileFromPatientLoyalty()
                          .LoggedCatch(this, Observable.Return<PatientLoyalty>(null))
                          .ObserveOn(RxApp.MainThreadScheduler)
                          .BindTo(this, x => x.PatientLoyalty)
                          .DisposeWith(d);
                // Wraps each service item off the main thread; DisposeMany disposes wrappers when
                // items leave the list, such as after _ShowTab clears it, and binding on the main
                // thread fills _Loyalties.
                _LoyaltyService
                .Loyalties
                .Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(voucher => new LoyaltyItemViewModel(voucher))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Loyalties)
                .Subscribe()
                .DisposeWith(d);

                // Mirrors the service's CanLoadMore into the read-only property, emitting only
                // when it changes.
                this.WhenAnyValue(x => x._LoyaltyService.CanLoadMore)
                          .DistinctUntilChanged()
                          .ToPropertyEx(this, x => x.CanLoadMore)
                          .DisposeWith(d);

                // Typing a search term reloads page 1 of the current tab once input pauses for 300
                // ms.
                this.WhenAnyValue(x => x.SearchVoucher)
                .Where(x => x != null)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .Do(a => page = 1)
                .Select(a => Unit.Default)
                .InvokeCommand(_LoadLoyalty)
                .DisposeWith(d);

                this.WhenAnyValue(x => x.SelectedLoyalty)
                    .Where(x => x != null)
                    .SelectMany(x =>
                    {
                        
                        // Clearing the selection afterwards lets the same item be tapped again and
                        // pass through this pipeline once more.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SelectedLoyalty = null;

                        });
                        if (x.Loyalty.Type is LoyaltyType.Voucher)
                        {
                            // A voucher opens only when one of its tier names equals the patient's
                            // current tier slug; with tiers "Gold" and "Silver" and slug "bronze",
                            // the error lists "Gold, Silver". A null PatientLoyalty or TierNow
                            // never matches.
                            if (!(x.Loyalty.Tiers.Values.Any(y => y.Name == PatientLoyalty?.TierNow?.Slug)))
                            {
                                Interactions.LoadingDataFailed.Handle(new Exception(string.Format(AppResources.VOUCHER_TIER_NOT_SAME, string.Join(", ", x.Loyalty.Tiers.Values.Select(y => y.Name))))).Subscribe();
                                return Observable.Return(Unit.Default);
                            }
                        }
                        // Non-voucher items skip the tier check and open the detail page directly.
                        return ViewStackService.PushPage(new DetailVoucherViewModel(x.Loyalty, x.Loyalty.Type));
                    })
                    .Subscribe()
                    .DisposeWith(d);
            });
        }
    }
}
