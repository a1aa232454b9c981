/*
 * Shows a popup where the user enters a code and a date of birth, and connects its controls to the
 * view model only while the page is active. On each activation it answers the loading interactions
 * with a loading indicator or an error alert. It also binds the code entry both ways and the
 * entry's error flag one way, copies picked dates into the view model, and binds the Skip and
 * Check buttons to commands.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Modules.Popup;
using Lorvobex.ReactivePopup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;

namespace QuabeDex.Modules.Account
{
    public partial class CheckMRCodePopupView : ReactivePopupPage<CheckMRCodeViewModel>
    {
        public CheckMRCodePopupView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // Each registration is disposed with the activation, so this page answers these
                // interactions only while active.
                Interactions.LoadingDataStarted.RegisterHandler(input =>
                {
                    UserDialogs.Instance.ShowLoading();
                    input.SetOutput(Unit.Default);
                }).DisposeWith(disposable);


                Interactions.LoadingDataFinished.RegisterHandler(input =>
                {
                    UserDialogs.Instance.HideLoading();
                    input.SetOutput(new AlertEventArgs(true));
                }).DisposeWith(disposable);

                Interactions.LoadingDataFailed.RegisterHandler(async input =>
                {
                    UserDialogs.Instance.HideLoading();

                    // Awaits the user's response to the error alert and returns it as the
                    // interaction output.
                    var output = await AlertPopup.Instance.ShowErrorAsync(input.Input);

                    input.SetOutput(output);
                }).DisposeWith(disposable);
                
                this.Bind(ViewModel, vm => vm.MRCode, v => v.MRCodeEntry.Text);
                this.OneWayBind(ViewModel, vm => vm.IsMRCodeError, v => v.MRCodeEntry.IsErrorMessageShown);

                // The date flows one way only, so changing DateOfBirth in the view model does not
                // move the picker.
                Observable.FromEventPattern<DateChangedEventArgs>(
                        h => DateOfBirthPicker.DateSelected += h,
                        h => DateOfBirthPicker.DateSelected -= h)
                    .Select(x => x.EventArgs)
                    .Subscribe(x => ViewModel.DateOfBirth = x.NewDate)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                    vm => vm.Skip,
                    v => v.SkipButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                    vm => vm.Check,
                    v => v.CheckButton)
                    .DisposeWith(disposable);
            });
        }
    }
}
