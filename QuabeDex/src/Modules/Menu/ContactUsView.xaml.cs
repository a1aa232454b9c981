/*
 * Builds a contact page that, on each activation, routes the shared loading and alert interactions
 * to a loading spinner and popups. It also wires the contact buttons to view-model commands, with
 * the numbers and links as their parameters, and binds the form fields and their error flags.
 * Finally it starts a profile fetch. Both WhenActivated blocks run on every activation, and the
 * handlers from the first are disposed when the page deactivates.
 */
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace QuabeDex.Modules.Menu
{
    public partial class ContactUsView : ReactiveExtPage<ContactUsViewModel>
    {
        public ContactUsView()
        {
            // Creates the named controls, such as PhoneNumberButton and NameEntry, that the
            // activation blocks below read.
            InitializeComponent();

            // The handlers are registered on each activation of this page instance and removed
            // again when it is deactivated.
            this.WhenActivated((CompositeDisposable handlers) =>
            {
                // Hides the spinner before awaiting the error popup, and passes the popup's result
                // back to whoever raised the interaction.
                handlers.Add(Interactions.LoadingDataFailed.RegisterHandler(async arg => {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                }));
                // Answers at once with Unit.Default, so the caller is not blocked; the spinner
                // stays up until a finished, failed or message interaction hides it.
                handlers.Add(Interactions.LoadingDataStarted.RegisterHandler(arg => {
                    arg.SetOutput(Unit.Default);
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading();
                }));
                // Replies with a fixed AlertEventArgs(false) and only hides the spinner; no popup
                // is shown.
                handlers.Add(Interactions.LoadingDataFinished.RegisterHandler(arg => {
                    arg.SetOutput(new Lorvobex.ViewBaseModule.AlertEventArgs(false));
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }));
                // The input is a pair: Item1 is the first argument to ShowAlertAsync and Item2 the
                // second.
                handlers.Add(Interactions.ShowMessageWithTitle.RegisterHandler(async arg => {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowAlertAsync(arg.Input.Item1, arg.Input.Item2);
                    arg.SetOutput(result);
                }));
            });

            this.WhenActivated(disposable =>
            {
                // The same value is the button text and the command parameter, so CallNumber
                // receives exactly the number shown. These values are assigned once per activation
                // rather than bound.
                this.PhoneNumberButton.Text = this.ViewModel.BelbelorPhoneNumber;
                this.PhoneNumberButton.CommandParameter = this.ViewModel.BelbelorPhoneNumber;
                this.PhoneNumberButton.Command = this.ViewModel.CallNumber;

                this.WhatsappNumberButton.Text = this.ViewModel.BelbelorWhatsappNumber;
                this.WhatsappNumberButton.CommandParameter = this.ViewModel.BelbelorWhatsappNumber;
                this.WhatsappNumberButton.Command = this.ViewModel.OpenWhatsapp;

                // All four social buttons share OpenSocialMedia; only their URI parameter tells
                // the command which link to open.
                this.FacebookButton.CommandParameter = this.ViewModel.FacebookUri;
                this.FacebookButton.Command = this.ViewModel.OpenSocialMedia;

                this.TwitterButton.CommandParameter = this.ViewModel.TwitterUri;
                this.TwitterButton.Command = this.ViewModel.OpenSocialMedia;

                this.InstagramButton.CommandParameter = this.ViewModel.InstagramUri;
                this.InstagramButton.Command = this.ViewModel.OpenSocialMedia;

                this.YoutubeButton.CommandParameter = this.ViewModel.YoutubeUri;
                this.YoutubeButton.Command = this.ViewModel.OpenSocialMedia;

                this.Bind(ViewModel, vm => vm.Name, v => v.NameEntry.Text);
                this.OneWayBind(ViewModel, vm => vm.IsNameError, v => v.NameEntry.IsErrorMessageShown);

                this.Bind(ViewModel, vm => vm.Email, v => v.EmailEntry.Text);
                // Item1 of the error value decides whether the message is shown, while the next
                // line maps the whole value to its ErrorMessage.
                this.OneWayBind(ViewModel, vm => vm.EmailError.Item1, v => v.EmailEntry.IsErrorMessageShown);
                this.OneWayBind(ViewModel, vm => vm.EmailError, v => v.EmailEntry.ErrorMessage, x => x.ErrorMessage);

                this.Bind(ViewModel, vm => vm.UserMobileNumber, v => v.PhoneNumberEntry.Text);
                this.OneWayBind(ViewModel, vm => vm.MobileNumberError.Item1, v => v.PhoneNumberEntry.IsErrorMessageShown);
                this.OneWayBind(ViewModel, vm => vm.MobileNumberError, v => v.PhoneNumberEntry.ErrorMessage, x => x.ErrorMessage);

                this.Bind(ViewModel, vm => vm.Address, v => v.AddressEditor.Text);

                this.Bind(ViewModel, vm => vm.Message, v => v.MessageEditor.Text);
                this.OneWayBind(ViewModel, vm => vm.IsMessageError, v => v.MessageEditor.IsErrorMessageShown);

                // BindCommand lets the button's enabled state follow the command's ability to
                // execute.
                this.BindCommand(ViewModel, vm => vm.SendMessage, v => v.SendMessageButton);

                // Emits a single Unit, which runs GetMyFullProfile once per activation, if it can
                // execute. This happens after the bindings exist, so loaded values reach the
                // entries.
                Observable.Return(Unit.Default).InvokeCommand(this.ViewModel.GetMyFullProfile);

            });
        }
    }
}
