/*
 * Code-behind for a popup that collects a full name, email and phone number, connecting the view
 * model to the controls only while the page is active. On activation it registers handlers that
 * show or hide a loading indicator and show load errors. It then binds the entries and their error
 * state, and uses the available-slot count to drive the slot label and lock the entries. Every
 * registration and binding is disposed when activation ends.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Acr.UserDialogs;
using QuabeDex.Resx;
using Lorvobex.ReactivePopup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Popup
{
    public partial class FormIdentityPopup : ReactivePopupPage<FormIdentityViewModel>
    {
        public FormIdentityPopup()
        {
            InitializeComponent();

            this.WhenActivated(
                d =>
                {
                    Interactions.LoadingDataStarted.RegisterHandler(
                        arg =>
                        {
                            UserDialogs.Instance.ShowLoading();
                            // Setting the output marks the interaction as handled and gives its
                            // caller a value to continue with.
                            arg.SetOutput(Unit.Default);
                        }).DisposeWith(d);

                    Interactions.LoadingDataFinished.RegisterHandler(
                        arg =>
                        {
                            UserDialogs.Instance.HideLoading();
                            arg.SetOutput(new AlertEventArgs(false));
                        }).DisposeWith(d);

                    Interactions.LoadingDataFailed.RegisterHandler(
                        async arg =>
                        {
                            UserDialogs.Instance.HideLoading();
                            // The output is set only after the error popup completes, so the
                            // caller waits for the popup's result.
                            var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                            arg.SetOutput(result);
                        }).DisposeWith(d);

                    // Negative counts such as -1 hide the label; 0 and above show it.
                    this.OneWayBind(ViewModel, vm => vm.SlotAvailable, v => v.SlotAvailableLabel.IsVisible, c => c > -1);

                    // With 0 the not-available text is shown; with 5 the count is formatted into
                    // the available text.
                    this.OneWayBind(ViewModel, vm => vm.SlotAvailable, v => v.SlotAvailableLabel.Text, c => c == 0 ? AppResources.VOUCHER_SLOT_NOT_AVAILABLE : string.Format(AppResources.VOUCHER_SLOT_AVAILABLE, c));

                    // Counts below 10, including 0, use the red resource; the cast throws if
                    // either resource is missing or is not a Color.
                    this.OneWayBind(ViewModel, vm => vm.SlotAvailable, v => v.SlotAvailableLabel.TextColor, c => c < 10 ? (Color) Xamarin.Forms.Application.Current.Resources["RedChoco"] : (Color) Xamarin.Forms.Application.Current.Resources["Blue"]);

					this.Bind(ViewModel, vm => vm.FullName, v => v.FullNameEntry.Text);

					this.OneWayBind(ViewModel, vm => vm.IsFullNameError, v => v.FullNameEntry.IsErrorMessageShown);

					// Only a count of exactly 0 disables the entry; a negative count leaves it
					// enabled.
					this.OneWayBind(ViewModel, vm => vm.SlotAvailable, v => v.FullNameEntry.IsEnabled, c => c != 0);

					this.Bind(ViewModel, vm => vm.Email, v => v.EmailEntry.Text);

					// The first tuple item is the error flag; the named text item supplies the
					// message bound below.
					this.OneWayBind(ViewModel, vm => vm.IsEmailError.Item1, v => v.EmailEntry.IsErrorMessageShown);

					this.OneWayBind(ViewModel, vm => vm.IsEmailError, v => v.EmailEntry.ErrorMessage, x => x.text);

					this.OneWayBind(ViewModel, vm => vm.SlotAvailable, v => v.EmailEntry.IsEnabled, c => c != 0);

					this.Bind(ViewModel, vm => vm.PhoneNumber, v => v.PhoneNumberEntry.Text);

					this.OneWayBind(ViewModel, vm => vm.IsPhoneNumberError.Item1, v => v.PhoneNumberEntry.IsErrorMessageShown);

					this.OneWayBind(ViewModel, vm => vm.IsPhoneNumberError, v => v.PhoneNumberEntry.ErrorMessage, x => x.text);

					this.OneWayBind(ViewModel, vm => vm.SlotAvailable, v => v.PhoneNumberEntry.IsEnabled, c => c != 0);

					this.BindCommand(ViewModel, vm => vm.SendCommand, v => v.SendButton);

					this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.CancelButton);
                });
        }
    }
}
