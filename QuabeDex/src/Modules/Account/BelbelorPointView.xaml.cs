/*
 * Wires a loyalty point screen to its view model using ReactiveUI activation. Every subscription
 * and binding below is created when the view activates and is disposed with the activation's
 * disposable. Image download events open and close a global loading dialog, and a tap on the card
 * image runs a view model command. Changes to the selected tab reshape the list and scroll a tab
 * strip. The remaining bindings push header data and list contents into named controls.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using QuabeDex.Extensions;
using QuabeDex.ViewCells;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;

namespace QuabeDex.Modules.Account
{
    public partial class BelbelorPointView : BaseContentView<BelbelorPointViewModel>
    {
        public BelbelorPointView()
        {
            InitializeComponent();

            // ViewModel is read directly inside this block for the command, the LoadMore
            // assignment and the bindings, so it must already be set when the view activates.
            this.WhenActivated(disposable =>
            {
                // The global loading dialog is shown on every download start and closed again by
                // the Finish handler below.
                Observable.FromEvent<EventHandler<CachedImageEvents.DownloadStartedEventArgs>, CachedImageEvents.DownloadStartedEventArgs>(
                        h => (s, e) => h(e),
                        h => PatientCardImage.DownloadStarted += h,
                        h => PatientCardImage.DownloadStarted -= h)
                    .Subscribe(_ => UserDialogs.Instance.ShowLoading())
                    .DisposeWith(disposable);

                Observable.FromEvent<EventHandler<CachedImageEvents.FinishEventArgs>, CachedImageEvents.FinishEventArgs>(
                        h => (s, e) => h(e),
                        h => PatientCardImage.Finish += h,
                        h => PatientCardImage.Finish -= h)
                    .Subscribe(_ => UserDialogs.Instance.HideLoading())
                    .DisposeWith(disposable);

                // Tapped is mapped to Unit so that InvokeCommand can pass it as the parameter. The
                // command is captured once per activation, so a command replaced later on the view
                // model is not picked up.
                Observable.FromEvent<EventHandler, EventArgs>(
                        h => (s, e) => h(e),
                        h => PatientCardTapGesture.Tapped += h,
                        h => PatientCardTapGesture.Tapped -= h)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(ViewModel.GoToPatientCard)
                    .DisposeWith(disposable);

                Observable.FromEvent<EventHandler<ScrolledEventArgs>, ScrolledEventArgs>(
                        h => (s, e) => h(e),
                        h => ContentListView.Scrolled += h,
                        h => ContentListView.Scrolled -= h)
                    .Subscribe()
                    .DisposeWith(disposable);


                (this).WhenAnyValue(x => x.ViewModel.SelectedTab)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x =>
                    {
                        // Tab ids drive layout: only Redeem shows the voucher search box, Refer
                        // uses taller 220 rows, and History and Refer disable row selection.
                        SearchVoucherEntry.IsVisible = x.Id == (int)BelbelorPointTab.Redeem;
                        // For example, Refer gives rows of 220, while Redeem, History and My
                        // voucher give rows of 160.
                        ContentListView.RowHeight = x.Id == (int)BelbelorPointTab.Refer ? 220 : 160;
                        ContentListView.SelectionMode = x.Id == (int)BelbelorPointTab.History || x.Id == (int)BelbelorPointTab.Refer ? ListViewSelectionMode.None : ListViewSelectionMode.Single;
                    })
                    .Select(x =>
                    {
                        // History and My voucher scroll the tab strip to its first or last item;
                        // other tabs leave the strip where it is.
                        switch (x.Id)
                        {
                            case (int)BelbelorPointTab.History:
                                // First() and Last() throw if the tab strip has no children, so
                                // PointTab must be populated before History or My voucher is selected.
                                return PointTabHorizontal2.ScrollToAsync(PointTabHorizontal2.Childrens.First(), ScrollToPosition.Start, true).ToObservable();
                            case (int)BelbelorPointTab.MyVoucher:
                                // My voucher brings the last child of the strip to the start
                                // position.
                                return PointTabHorizontal2.ScrollToAsync(PointTabHorizontal2.Childrens.Last(), ScrollToPosition.Start, true).ToObservable();
                            default:
                                // Each branch returns an observable only so that Select has one
                                // result type; the scroll begins as soon as ScrollToAsync is
                                // called.
                                return Observable.Return(Unit.Default);
                        }
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                // Two-way, so text typed in the entry flows back into SearchVoucher.
                this.Bind(ViewModel, vm => vm.SearchVoucher, v => v.SearchVoucherEntry.Text);
                // Also two-way; on History and Refer the selection mode is None, so taps there do
                // not set SelectedLoyalty.
                this.Bind(ViewModel, vm => vm.SelectedLoyalty, v => v.ContentListView.SelectedItem);
                
                this.OneWayBind(ViewModel, vm => vm.PatientLoyalty.Patient.PatientCard, v => v.PatientCardImage.Source, c => ImageSource.FromUri(c));
                this.OneWayBind(ViewModel, vm => vm.PatientLoyalty.TotalPointNow, v => v.LoyaltyPointText.Text);
                // The tier slug becomes an image name, for example "gold" gives "ic_point_gold".
                this.OneWayBind(ViewModel, vm => vm.PatientLoyalty.TierNow.Slug, v => v.LoyaltyLevelImage.Source, c => $"ic_point_{c}");
                this.OneWayBind(ViewModel, vm => vm.PatientLoyalty.TierNow.Title, v => v.LoyaltyLevelText.Text);
                // When the expiry date is unset (default DateTime), December 31 of the current
                // year is shown instead.
                this.OneWayBind(ViewModel, vm => vm.PatientLoyalty.TotalPointExpired, v => v.LoyaltyExpiredText.Text, c=> string.Format(Resx.AppResources.EXPIRED_ON_DATE, ((c == default)?new DateTime(DateTime.Now.Year, 12, 31):c).ToDateName()));
                // The tier label is hidden whenever there is no current tier.
                this.OneWayBind(ViewModel, vm => vm.PatientLoyalty.TierNow, v => v.LoyaltyLevelLabel.IsVisible, c=> c != null);
                // Slugs are compared case-sensitively: "platinum" and "gold" get their own
                // colours, and any other value, null included, gets grey.
                this.OneWayBind(ViewModel, vm => vm.PatientLoyalty.TierNow.Slug, v => v.LoyaltyLevelLabel.TextColor, c=> Color.FromHex(c == "platinum" ? "#377575" : c == "gold" ? "#FFA927" : "#979797"));

                this.OneWayBind(ViewModel, vm => vm.PointTab, v => v.PointTabHorizontal1.ItemsSource);
                // Both strips show the same PointTab collection, but only this second strip is
                // scrolled by tab changes.
                this.OneWayBind(ViewModel, vm => vm.PointTab, v => v.PointTabHorizontal2.ItemsSource);
                this.OneWayBind(ViewModel, vm => vm.Loyalties, v => v.ContentListView.ItemsSource);

                this.OneWayBind(ViewModel, vm => vm.CanLoadMore, v => v.ContentListView.CanLoadMore);
                // This is a plain assignment rather than a binding, made once per activation.
                ContentListView.LoadMoreCommand = ViewModel.LoadMore;
            });

           
        }

    }
}
