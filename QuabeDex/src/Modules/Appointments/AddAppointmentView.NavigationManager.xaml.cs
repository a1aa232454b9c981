/*
 * Wires the add-appointment screen's buttons and tap gestures to commands that navigate, set
 * view-model values or create the appointment. When the view disappears, it decides on the
 * main-thread scheduler whether to dispose the view model. Disposal is skipped if the app went to
 * sleep or the top page is a doctor-finding or profile-editing view.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Common;
using QuabeDex.Modules.Account;
using QuabeDex.ConstantFields;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using RxNavigation.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAppointmentView : BaseContentView<AddAppointmentViewModel>
    {
        public AddAppointmentView()
        {
            InitializeComponent();

            NavigationBar.BackButton.Command = ReactiveCommand.CreateFromTask(ReactiveNavigationExtension.GoBackAsync).Enhance();

            // The method group is bound at this point, so ViewModel must already be set when the
            // view is built; the lambdas below read it only when they run.
            TeleophInfoGestureRecognizer.Command = ReactiveCommand.Create(ViewModel.ReactiveNavigationManager.PopupNavigation.ShowDefaultAlert).Enhance();

            // Both recognizers share one command, which passes its string parameter to
            // Scheduler.Set.
            RecommendDoctorGestureRecognizer.Command = ChooseDoctorGestureRecognizer.Command = ReactiveCommand.Create<string>(command => ViewModel.Scheduler.Set(command)).Enhance();

            // Each run builds a new doctor-finding view whose view model is made from this one,
            // and a failed push is shown as an error message.
            ChooseDoctorButton.Command = ReactiveCommand.CreateFromObservable(() => ViewModel.ReactiveNavigationManager.PushAsync(new FindDoctorForAppointmentView { ViewModel = new FindDoctorForAppointmentViewModel(ViewModel) }))
                .Enhance(enhancedExecution: new EnhancedCommandExecution { TreatExceptionsAsErrorMessage = true });

            ChooseAdultGestureRecognizer.Command = ReactiveCommand.Create(() => ViewModel.SessionType = AppointmentSessionType.Adult).Enhance();

            ChooseChildrenGestureRecognizer.Command = ReactiveCommand.Create(() => ViewModel.SessionType = AppointmentSessionType.Children).Enhance();

            ChangeDoctorTapGesture.Command = ReactiveCommand.CreateFromObservable(() => ViewModel.ReactiveNavigationManager.PushAsync(new FindDoctorForAppointmentView { ViewModel = new FindDoctorForAppointmentViewModel(ViewModel) }))
                .Enhance(enhancedExecution: new EnhancedCommandExecution { TreatExceptionsAsErrorMessage = true });

            // The alert shows once for each value AddAppointment emits; if it fails, no alert
            // shows and the error becomes a message.
            MakeAppointmentButton.Command = ReactiveCommand.CreateFromObservable(() => ViewModel.AddAppointment()
                .Do(_ => ViewModel.ReactiveNavigationManager.PopupNavigation.ShowDefaultAlert("Appointment successfully created")))
                .Enhance(enhancedExecution: new EnhancedCommandExecution { TreatExceptionsAsErrorMessage = true });
        }

        protected override void CompositeDisappearing()
        {
            base.CompositeDisappearing();

            // Set to true by the listener below if a sleep message arrives before the scheduled
            // check runs.
            var isSleep = false;

            MessageBus.Current.Listen<OnSleepEventArgs>()
                .Subscribe(_ => isSleep = true);

            // The check runs when the main-thread scheduler executes it, not at this call, so it
            // sees the page state at that time.
            Observable.Return(Unit.Default, RxApp.MainThreadScheduler)
                .Where(_ =>
                {
                    // Any main page that is not a NavigationPage also keeps the view model.
                    if (!isSleep
                        && Application.Current.MainPage is NavigationPage navigationPage)
                        return !(navigationPage.CurrentPage is FindDoctorForAppointmentView)
                            && !(navigationPage.CurrentPage is EditProfileView);
                    return false;
                })
                .Subscribe(_ => ViewModel.Dispose());
        }
    }
}
