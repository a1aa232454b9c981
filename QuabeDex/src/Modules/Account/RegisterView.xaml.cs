/*
 * Registration form view that, while active, wires its entries, checkboxes and buttons to the view
 * model through ReactiveUI. On activation it registers handlers that show or hide a loading
 * indicator and popups, assigns view model commands to controls, and binds each field's text and
 * error state. It also decides which password entry shows the mismatch message. Everything set up
 * on activation is disposed when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Controls;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Account
{
	public partial class RegisterView : BaseContentView<RegisterViewModel>
	{
		public RegisterView()
		{
			InitializeComponent();

			// Each handler, binding and subscription is tied to the activation disposable, so
			// deactivating releases them and a later activation does not add second handlers.
			this.WhenActivated(disposable =>
			{
				Interactions.LoadingDataStarted.RegisterHandler(arg =>
				{
					UserDialogs.Instance.ShowLoading();
					// The interaction's caller waits for an output, so setting it lets that caller
					// continue; Unit carries no value.
					arg.SetOutput(Unit.Default);
				}).DisposeWith(disposable);

				Interactions.LoadingDataFailed.RegisterHandler(async arg =>
				{
					// The indicator shown by LoadingDataStarted is hidden first, so it is
					// dismissed before the error popup opens.
					UserDialogs.Instance.HideLoading();
					var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
					arg.SetOutput(result);
				}).DisposeWith(disposable);

				Interactions.ShowMessage.RegisterHandler(async arg =>
				{
					UserDialogs.Instance.HideLoading();
					var result = await AlertPopup.Instance.ShowAlertAsync(arg.Input.Title, arg.Input.Message, arg.Input.OkMessage, false, arg.Input.Image);
					arg.SetOutput(result);
				}).DisposeWith(disposable);
				
				TermsAndConditionTapGestureRecognizer.Command = ViewModel.TermsConditionsCommand;
				BtnLogin.Command = ViewModel.LoginCommand;
				CloseButton.Command = ViewModel.DestroyAllModal;

				this.BindCommand(ViewModel, vm => vm.PreRegisterCommand, v => v.BtnRegister);

				this.Bind(ViewModel, vm => vm.IsSubscribeNewsletter, v => v.CxboxNewsletter.IsChecked);
				this.Bind(ViewModel, vm => vm.IsAcceptTermsConditions, v => v.CxboxTermsConditions.IsChecked);

				this.Bind(ViewModel, vm => vm.FirstName, v => v.EntryFirstName.Text);
				this.OneWayBind(ViewModel, vm => vm.IsFirstNameError, v => v.EntryFirstName.IsErrorMessageShown);

				this.Bind(ViewModel, vm => vm.LastName, v => v.EntryLastName.Text);
				this.OneWayBind(ViewModel, vm => vm.IsLastNameError, v => v.EntryLastName.IsErrorMessageShown);

				this.Bind(ViewModel, vm => vm.Email, v => v.EntryMail.Text);
				// Each error tuple holds the flag for showing the error in Item1 and its message
				// text in Item2.
				this.OneWayBind(ViewModel, vm => vm.EmailError.Item1, v => v.EntryMail.IsErrorMessageShown);
				this.OneWayBind(ViewModel, vm => vm.EmailError.Item2, v => v.EntryMail.ErrorMessage);

				this.Bind(ViewModel, vm => vm.Password, v => v.EntryPassword.Text);
				this.OneWayBind(ViewModel, vm => vm.PasswordError.Item1, v => v.EntryPassword.IsErrorMessageShown);
				this.OneWayBind(ViewModel, vm => vm.PasswordError.Item2, v => v.EntryPassword.ErrorMessage);

				this.Bind(ViewModel, vm => vm.ConfirmPassword, v => v.EntryConfirmPassword.Text);
				this.OneWayBind(ViewModel, vm => vm.ConfirmPasswordError.Item1, v => v.EntryConfirmPassword.IsErrorMessageShown);
				this.OneWayBind(ViewModel, vm => vm.ConfirmPasswordError.Item2, v => v.EntryConfirmPassword.ErrorMessage);

				// Throttle handles only the last value after 100 ms with no new one, and ObserveOn
				// moves the work to the main thread because it changes controls. With no mismatch,
				// each entry gets its own view model error back.
				ViewModel.IsCombinedPasswordError.Throttle(TimeSpan.FromMilliseconds(100)).ObserveOn(RxApp.MainThreadScheduler).Do(isCombinedPasswordError =>
				{
					if (!isCombinedPasswordError)
					{
						EntryPassword.ErrorMessage = ViewModel.PasswordError.Item2;
						EntryPassword.IsErrorMessageShown = ViewModel.PasswordError.Item1;
						EntryConfirmPassword.ErrorMessage = ViewModel.ConfirmPasswordError.Item2;
						EntryConfirmPassword.IsErrorMessageShown = ViewModel.ConfirmPasswordError.Item1;
						return;
					}

					// The password entry is checked first, so it wins if it is focused. If neither
					// entry is focused, no error text changes.
					if (EntryPassword.IsFocused)
					{
						EntryPassword.ErrorMessage = AppResources.PASSWORD_NOT_SAME_WITH_CONFIRM_PASSWORD;
						EntryPassword.IsErrorMessageShown = true;
						return;
					}

					if (EntryConfirmPassword.IsFocused)
					{
						EntryConfirmPassword.ErrorMessage = AppResources.PASSWORD_NOT_SAME_WITH_CONFIRM_PASSWORD;
						EntryConfirmPassword.IsErrorMessageShown = true;
					}
				}).Subscribe().DisposeWith(disposable);
			});
		}

		protected override bool OnBackButtonPressed()
		{	
			// Returning true consumes the back press, so the only effect is the modal-closing
			// command.
			Observable.Return(Unit.Default).InvokeCommand(ViewModel.DestroyAllModal);
			return true;
		}
	}
}
