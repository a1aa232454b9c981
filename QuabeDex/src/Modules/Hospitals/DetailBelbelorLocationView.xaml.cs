/*
 * Code-behind for a Xamarin.Forms page that shows one hospital's details, a rotating banner
 * carousel and four tab panels. Each time the page is activated, it connects buttons to view-model
 * commands and subscribes to view-model properties. Each new property value is copied into labels
 * or bindable layouts. Last, it runs the location and hospital-detail commands. Every subscription
 * is disposed with the activation scope and rebuilt on the next activation.
 */
using System;
using System.Linq;
using PanCardView;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeDex.Common;
using QuabeDex.Commons;
using QuabeDex.Controls;
using QuabeDex.ViewCells;
using System.Collections.Generic;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Data.Models.Appointments;

namespace QuabeDex.Modules.Hospitals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailBelbelorLocationView: AddAppointmentValidationView<DetailBelbelorLocationViewModel>
    {
        /// <summary>
        /// The banner index to show next. It is reread from the carousel on each tick, so a manual
        /// swipe becomes the new starting point.
        /// </summary>
        int _CarouselViewPosition;

        public DetailBelbelorLocationView()
        {
            InitializeComponent();

            this.WhenActivated(disposable => 
            {
                // Shows the error popup and passes the popup's result back, so the view model
                // awaiting this interaction receives it.
                Interactions.ShowMessage.RegisterHandler(async (arg) => 
                {
                    var alertEventArgs = await QuabeDex.Modules.Popup.AlertPopup.Instance.ShowErrorAsync(arg.Input.Message);
                    arg.SetOutput(alertEventArgs);
                })
                .DisposeWith(disposable);
               
                TabsHorizontalListView.ItemsSource = ViewModel.Tabs;
                BackButton.Command = ViewModel.GoBack;

                this.OneWayBind(ViewModel, vm => vm.Banners, v => v.BannerCarouselView.ItemsSource);

                // Skip(1) comes after the null filter, so the first non-null tab is ignored and
                // the initial panel visibility comes from the XAML. DistinctUntilChanged stops a
                // reselected tab from redrawing.
                this.WhenAnyValue(x => x.ViewModel.SelectedTab)
                    .Where(x => x != null)
                    .Skip(1)                        //skip default
                    .DistinctUntilChanged()
                    .Do(UpdateTabContent)
                    .Subscribe()
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel.CurrentHospital)
                    .Where(x => x != null)
                    .DistinctUntilChanged()
                    .Do(UpdateHospitalInformation)
                    .Subscribe()
                    .DisposeWith(disposable);

                //loop banners
                var bannerDelay = Observable.Timer(Constant.BannerDelay, RxApp.TaskpoolScheduler)
                                             .Repeat()
                                             .ObserveOn(RxApp.MainThreadScheduler)
                                             .Do(arg =>
                                             {
                                                 // Starts from the carousel's live index, not the
                                                 // last value written here.
                                                 _CarouselViewPosition = BannerCarouselView.SelectedIndex;
                                                 _CarouselViewPosition++;

                                                 // Wraps around. For example, with 3 banners and
                                                 // index 2, the index becomes 3, which is more than
                                                 // Count - 1 = 2, so it returns to 0.
                                                 if (_CarouselViewPosition > ViewModel.Banners.Count - 1)
                                                 {
                                                     _CarouselViewPosition = 0;
                                                 }

                                                 BannerCarouselView.SelectedIndex = _CarouselViewPosition;
                                             });

                // The timer is started only when there are at least two banners, so a single
                // banner never rotates. The timer fires once per BannerDelay, Repeat resubscribes
                // it, and ObserveOn moves the carousel update onto the UI thread.
                this.WhenAnyValue(x => x.ViewModel.Banners)
                    .Where(x => x != null && x.Count > 1)
                    .SelectMany(x => bannerDelay)
                    .Subscribe()
                    .DisposeWith(disposable);

                // Distance is nullable. A null value is filtered out and leaves the label's
                // previous text unchanged.
                this.WhenAnyValue(x => x.ViewModel.Distance)
                    .Where(x => x.HasValue)
                    .Subscribe(x => DistanceLabel.Text = x.Value.ToFormattedDistance())
                    .DisposeWith(disposable); ;

                this.WhenAnyValue(x => x.ViewModel.NearbyFacilities)
                    .Where(x => x != null)
                    .Do(UpdateFacilities)
                    .Subscribe()
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel.DoctorsInHospital)
                    .Where(x => x != null)
                    .Do(UpdateDoctors)
                    .Subscribe()
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel.ServicesInHospital)
                    .Where(x => x != null)
                    .Do(UpdateServices)
                    .Subscribe()
                    .DisposeWith(disposable);

                // Commands are assigned inside activation because ViewModel is read directly here
                // and must already be set.
                DirectionButton.Command = ViewModel.ShowDirection;
                CallButton.Command = ViewModel.CallHospital;
                CreateAppointmentButton.Command = ViewModel.MakeAppointment;

                // Both commands run only after all subscriptions exist, so the values they produce
                // reach the labels and layouts. InvokeCommand skips execution while a command
                // cannot execute.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetCurrentLocation);

                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetDetailHospital);
                
            });
        }

        /// <summary>
        /// BindableLayout creates one child view per item. Each call replaces the whole list
        /// instead of merging it.
        /// </summary>
        void UpdateServices(List<ServiceInHospitalItemViewModel> services)
        {
            BindableLayout.SetItemsSource(ServicesStackLayout, services);
        }

        void UpdateDoctors(List<DoctorInHospitalItemViewModel> doctors)
        {
            BindableLayout.SetItemsSource(DoctorsStackLayout, doctors);
        }

        void UpdateFacilities(List<NearbyFacilityItemViewModel> nearbyFacilities)
        {
            BindableLayout.SetItemsSource(NearbyFacilitiesStackLayout, nearbyFacilities);
        }

        void UpdateHospitalInformation(Hospital hospital)
        {
            TitleLabel.Text = hospital.Title;
            ClinicNameLabel.Text = hospital.ClinicName;

            // IsHospitalOpened decides the status text. Any result other than true shows CLOSED.
            if (hospital.IsHospitalOpened())
                StatusLabel.Text = AppResources.OPEN;

            else StatusLabel.Text = AppResources.CLOSED;

            // A missing address shows "-" instead of an empty label.
            AddressLabel.Text = hospital.Alamat ?? "-";
            // A comma-separated phone field is shown one number per line. For example, "021,022"
            // becomes two lines. A null field shows "-".
            PhoneLabel.Text = hospital.Phone?.Replace(",", Environment.NewLine) ?? "-";

            // A null or empty schedule shows "-". Otherwise each entry is on its own line, and
            // AppendLine leaves a trailing newline after the last one.
            if (hospital.OperationalTime != null
                && hospital.OperationalTime.Any())
            {
                var stringBuilder = new System.Text.StringBuilder();
                foreach (var item in hospital.OperationalTime)
                {
                    stringBuilder.AppendLine(item);
                }

                ScheduleLabel.Text = stringBuilder.ToString();
            }
            else ScheduleLabel.Text = "-";
        }

        void UpdateTabContent(HorizontalTabViewModel selectedTabVm)
        {
            // Compares the tab Id with the Tab enum cast to int. An Id that matches no case leaves
            // every panel's visibility as it was.
            switch (selectedTabVm.Id)
            {
                // In each case exactly one of the four panels is visible, so switching tabs never
                // shows two panels at once.
                case (int)DetailBelbelorLocationViewModel.Tab.DetailHospital:
                    HospitalDetailContentLayout.IsVisible = true;
                    NearbyFacitiesContentLayout.IsVisible = false;
                    DoctorsContentLayout.IsVisible = false;
                    ServicesContentLayout.IsVisible = false;
                    break;

                case (int)DetailBelbelorLocationViewModel.Tab.Doctors:
                    HospitalDetailContentLayout.IsVisible = false;
                    NearbyFacitiesContentLayout.IsVisible = false;
                    DoctorsContentLayout.IsVisible = true;
                    ServicesContentLayout.IsVisible = false;
                    break;

                case (int)DetailBelbelorLocationViewModel.Tab.NearbyFacilities:
                    HospitalDetailContentLayout.IsVisible = false;
                    NearbyFacitiesContentLayout.IsVisible = true;
                    DoctorsContentLayout.IsVisible = false;
                    ServicesContentLayout.IsVisible = false;
                    break;

                case (int)DetailBelbelorLocationViewModel.Tab.Services:
                    HospitalDetailContentLayout.IsVisible = false;
                    NearbyFacitiesContentLayout.IsVisible = false;
                    DoctorsContentLayout.IsVisible = false;
                    ServicesContentLayout.IsVisible = true;
                    break;
            }
        }
    }
}
