/*
 * Login screen that binds its entries, buttons and a tappable label to a view model through
 * ReactiveUI, and answers the view model's interactions with a loading spinner and alert popups.
 * The constructor attaches a tap recognizer to the forgot-password label so it can serve as a
 * command target. Bindings and handlers are set up only while the view is active. The back button
 * closes modals through the view model.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Acr.UserDialogs;
using System.Reactive.Disposables;
using Xamarin.Forms;
using ReactiveUI;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;

namespace QuabeDex.Modules.Account
{
  public partial class LoginView : BaseContentView<LoginViewModel>
  {
    /// <summary>
    /// A label has no command of its own, so this tap recognizer is the control bound to the
    /// forgot-password command.
    /// </summary>
    readonly IGestureRecognizer _ForgotPasswordGesture;
    public LoginView()
    {
      InitializeComponent();

      _ForgotPasswordGesture = new TapGestureRecognizer();
      LblForgotPassword.GestureRecognizers.Add(_ForgotPasswordGesture);

      // Registering inside WhenActivated and disposing with the activation disposable releases
      // bindings and interaction handlers on deactivation, so repeated activations don't stack
      // duplicate handlers.
      this.WhenActivated(disposable =>
      {
        this.BindCommand(ViewModel,
            vm => vm.LoginCommand,
            v => v.BtnLogin);

        this.BindCommand(ViewModel,
            vm => vm.RegisterCommand,
            v => v.BtnRegister);

        this.BindCommand(ViewModel,
            vm => vm.ForgotPasswordCommand,
            v => v._ForgotPasswordGesture);

        this.BindCommand(ViewModel,
            vm => vm.DestroyAllModal,
            v => v.CloseButton);

        this.Bind(ViewModel,
            vm => vm.Email,
            v => v.EntryMail.Text);

        this.OneWayBind(ViewModel,
            vm => vm.EmailErrorMessage,
            v => v.EntryMail.ErrorMessage);

        this.OneWayBind(ViewModel,
            vm => vm.IsEmailError,
            v => v.EntryMail.IsErrorMessageShown);

        this.Bind(ViewModel,
            vm => vm.Password,
            v => v.EntryPassword.Text);

        this.OneWayBind(ViewModel,
            vm => vm.PasswordErrorMessage,
            v => v.EntryPassword.ErrorMessage);

        this.OneWayBind(ViewModel,
            vm => vm.IsPasswordError,
            v => v.EntryPassword.IsErrorMessageShown);

        // SetOutput completes the interaction so the view model's awaiting call can continue.
        Interactions.LoadingDataStarted.RegisterHandler(arg =>
        {
          UserDialogs.Instance.ShowLoading();
          arg.SetOutput(System.Reactive.Unit.Default);
        }).DisposeWith(disposable);

        Interactions.LoadingDataFinished.RegisterHandler(arg =>
        {
          UserDialogs.Instance.HideLoading();
          arg.SetOutput(new AlertEventArgs(false));
        })
            .DisposeWith(disposable);

        Interactions.LoadingDataFailed.RegisterHandler(async arg =>
        {
          // The spinner is hidden first so the error popup is not left under it; the popup's
          // result goes back to the view model.
          UserDialogs.Instance.HideLoading();
          var result = await AlertPopup.Instance.ShowErrorAsync(Resx.AppResources.LOGIN_FAILED_TITLE_CAPS,
              arg.Input,
              Resx.AppResources.RETRY_ALL_CAPS);
          arg.SetOutput(result);
        }).DisposeWith(disposable);

        Interactions.ShowMessage.RegisterHandler(async arg =>
        {
          UserDialogs.Instance.HideLoading();
          var result = await AlertPopup.Instance.ShowAlertAsync(arg.Input.Title,
              arg.Input.Message,
              "OK",
              false,
              arg.Input.Image);
          arg.SetOutput(result);
        }).DisposeWith(disposable);
      });
    }

    protected override bool OnBackButtonPressed()
    {
      // Observable.Return feeds one value into InvokeCommand, which runs the command once if it
      // can execute.
      Observable.Return(Unit.Default)
          .InvokeCommand(base.ViewModel.DestroyAllModal);

      // Returning true consumes the back press, so the platform does not navigate back on its own.
      return true;
    }
  }
}
