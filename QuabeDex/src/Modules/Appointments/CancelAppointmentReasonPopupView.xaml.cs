/*
 * Hosts the appointment-cancellation reason popup: the editor text is bound both ways to the view
 * model's reason, and the send button runs the cancel command. While the view is active, it
 * handles three view-model interactions that show a loading indicator, an error popup or a success
 * alert. The handlers are released when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XAML = Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancelAppointmentReasonPopupView : Lorvobex.ReactivePopup.ReactivePopupPage<CancelAppointmentReasonViewModel>
    {
        private readonly CompositeDisposable _Disposables;

        public CancelAppointmentReasonPopupView()
        {
            InitializeComponent();

            _Disposables = new CompositeDisposable();

            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, vm => vm.Reason, v => v.ReasonEditor.Text);
                this.BindCommand(ViewModel, vm => vm.CancelAppointment, v => v.SendButton);

                // The output is set before showing the indicator, so the caller's interaction
                // completes without waiting on the dialog.
                Interactions.LoadingDataStarted.RegisterHandler(arg =>
                {
                    arg.SetOutput(Unit.Default);
                    UserDialogs.Instance.ShowLoading();
                }).DisposeWith(disposable);

                // The loading indicator is hidden first so the error popup is not covered; the
                // popup's result is returned to the caller.
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                }).DisposeWith(disposable);

                // The message text is shown under a fixed cancellation-successful title.
                Interactions.ShowMessage.RegisterHandler(async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowAlertAsync(content: arg.Input.Message,
                        title: AppResources.CANCELLATION_SUCCESSFUL_TITLE_CAPS);
                    arg.SetOutput(result);
                }).DisposeWith(disposable);
            });
        }
    }
}
