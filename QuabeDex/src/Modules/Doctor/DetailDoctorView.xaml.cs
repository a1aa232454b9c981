/*
 * Shows a doctor's profile and schedule as a two-tab page whose first tab is selected at
 * construction. Each time the view is activated, it registers handlers for error popups and
 * hospital choice, binds visibility and commands to the view model, and subscribes to doctor,
 * hospital and schedule changes. All of these are disposed on deactivation. Once they are in
 * place, it runs GetDoctorDetail to load the data those subscriptions render. Tab button clicks
 * call SetCurrentTab with the tab's position in _Tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Lorvobex.ViewBaseModule;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Modules.Popup;
using QuabeDex.Modules.Doctor.Models;
using QuabeDex.Resx;
using QuabeDex.Data.Models;
using System.Reactive;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Doctor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailDoctorView : AddAppointmentValidationView<DetailDoctorViewModel>
    {
        /// <summary>
        /// Pairs each tab button with the page it reveals; a pair's position in this list is the
        /// index SetCurrentTab expects.
        /// </summary>
        private readonly List<(Button tab, View page)> _Tabs = new List<(Button tab, View page)>();

        public DetailDoctorView()
        {
            InitializeComponent();

            _Tabs.Add((AboutTab, FirstTab));
            _Tabs.Add((ScheduleTab, SecondTab));

            // Runs before activation, so the About page is the one showing when the view first
            // appears.
            SetCurrentTab(0);

            this.WhenActivated((disposable) =>
            {
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    // The popup's answer is handed back as the interaction output, so the view
                    // model receives whatever the user chose.
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                    return;
                }).DisposeWith(disposable);

                // The hospital picker and the schedule list show only when at least one hospital
                // exists; NoScheduleLabel below uses the opposite test.
                this.OneWayBind(ViewModel, vm => vm.ListHospital, v => v.HospitalSelect.IsVisible,
                    c => c.Count > 0);

                this.OneWayBind(ViewModel, vm => vm.ListHospital, v => v.ScheduleList.IsVisible,
                    c => c.Count > 0);

                this.OneWayBind(ViewModel, vm => vm.ListHospital, v => v.NoScheduleLabel.IsVisible,
                    c => c.Count == 0);

                this.BindCommand(ViewModel, vm => vm.MakeConsultation, v => v.AddConsultationButton,
                    p => p.AppointmentDoctor);

                this.BindCommand(ViewModel, vm => vm.MakeAppointment, v => v.AddApointmentButton,
                    p => p.AppointmentDoctor);

                // Null doctors are skipped, and updates are moved to the main thread because
                // UpdateDoctorDetail writes to controls.
                this.WhenAnyValue(v => v.ViewModel.Doctor)
                    .Where(v => v != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(UpdateDoctorDetail)
                    .DisposeWith(disposable);

                ViewModel.HospitalOptions.RegisterHandler(async v =>
                {
                    var cancel = AppResources.CANCEL;
                    var result = await DisplayActionSheet(null, cancel, null, v.Input.ToArray());
                    // Cancelling the action sheet returns an empty string to the view model
                    // instead of the cancel caption.
                    if (result == cancel)
                    {
                        result = string.Empty;
                    }
                    v.SetOutput(result);
                }).DisposeWith(disposable);

                // The label stays hidden while a load is running, so it only appears once a
                // finished load left the about list empty.
                this.WhenAnyValue(x => x.ViewModel.IsExecuting, x => x.ViewModel.ListDoctorAbout,
                   (isExecuting, aboutDoctor) => !isExecuting && aboutDoctor.Count == 0)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x => NoProfileLabel.IsVisible = x).DisposeWith(disposable);

                this.WhenAnyValue(v => v.ViewModel.SelectedHospital)
                    .Where(v => v != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(v => HospitalNameLabel.Text = v.Name).DisposeWith(disposable);

                this.WhenAnyValue(v => v.ViewModel.DoctorScheduleViewModels)
                    .Where(v => v != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(v => BindableLayout.SetItemsSource(ListScheduleLayout, v))
                    .DisposeWith(disposable);

                // Issued last, so every subscription above is already listening when the doctor
                // detail arrives.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetDoctorDetail);
            });
        }

        private void UpdateDoctorDetail(QuabeDex.Data.Models.Doctors.Doctor doctor)
        {
            Image.Source = doctor.Image;
            NameLabel.Text = doctor.Name;
            // Speciality titles are joined, so "A" and "B" become "A, B".
            SpecialityLabel.Text = string.Join(", ", doctor.Speciality.Select(x => x.Title));
        }

        private void TabAClicked(object sender, System.EventArgs e)
        {
            SetCurrentTab(0);
        }

        private void TabBClicked(object sender, System.EventArgs e)
        {
            SetCurrentTab(1);
        }

        /// <summary>
        /// Highlights the chosen tab and hides every other page; for index 1, tab 0 turns
        /// transparent with grey text and its page is hidden, while tab 1 turns blue with white
        /// text and shows. An index outside the list leaves every tab unselected.
        /// </summary>
        public void SetCurrentTab(int index)
        {
            for (var i = 0; i < _Tabs.Count; i++)
            {
                if (i == index)
                {
                    var tab = _Tabs[index];
                    tab.tab.BackgroundColor = (Color)Application.Current.Resources["Blue"];
                    tab.tab.TextColor = Color.White;
                    tab.page.IsVisible = true;
                }
                else
                {
                    var tab = _Tabs[i];
                    tab.tab.BackgroundColor = Color.Transparent;
                    tab.tab.TextColor = Color.FromHex("#8B999F");
                    tab.page.IsVisible = false;
                }
            }
        }
    }
}
