/*
 * Drives the patient-profile edit form. On activation it registers handlers that show or hide a
 * loading overlay and popups when the view model raises interactions. It two-way binds the text
 * fields and gender control to view model properties and one-way binds their validation flags and
 * messages. The date of birth is synced by hand: picker selections go to the view model, and the
 * first non-null view-model date goes to the picker once. Every handler and subscription is tied
 * to the activation's disposable, so all of them end on deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.XamForms;
using Lorvobex.ViewBaseModule;
using System.Reactive.Linq;
using Xamarin.Forms;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using ReactiveUI.Fody.Helpers;
using Acr.UserDialogs;

namespace QuabeDex.Modules.Account
{
    public partial class EditPatientView : BaseContentView<EditPatientViewModel>
    {
        protected override bool IsBaseViewHandlingInteractions => true;

        public EditPatientView()
        {
            InitializeComponent();

            // Caps the picker so a birth date cannot be later than the moment this view was
            // constructed.
            DateOfBirthPicker.MaximumDate = DateTime.Now;

            // Each registration below is disposed on deactivation, so handlers and bindings do not
            // pile up across repeated activations.
            this.WhenActivated(disposable =>
            {
                //LoadingData
                Interactions.LoadingDataStarted
                    .RegisterHandler(
                        interaction =>
                        {
                            UserDialogs.Instance.ShowLoading(null);
                            // Setting the output marks the interaction handled; in ReactiveUI a
                            // handler that never sets it leaves the interaction unhandled.
                            interaction.SetOutput(Unit.Default);
                        })
                    .DisposeWith(disposable);

                Interactions.LoadingDataFinished
                    .RegisterHandler(interaction =>
                    {
                        UserDialogs.Instance.HideLoading();
                        // No popup is shown here, so the AlertEventArgs output is built directly
                        // with false instead of coming from a dialog.
                        interaction.SetOutput(new AlertEventArgs(false));
                    })
                    .DisposeWith(disposable);

                Interactions.LoadingDataFailed
                    .RegisterHandler(async interaction =>
                    {
                        // The overlay is hidden before the popup is awaited, and the popup's
                        // result becomes the output, so the view model continues only after the
                        // popup is dismissed.
                        UserDialogs.Instance.HideLoading();

                        var alert = await AlertPopup.Instance.ShowErrorAsync(interaction.Input.Message);
                        interaction.SetOutput(alert);
                    })
                    .DisposeWith(disposable);

                Interactions.ShowMessage
                    .RegisterHandler(async interaction =>
                    {
                        UserDialogs.Instance.HideLoading();

                        var alert = await AlertPopup.Instance.ShowAlertAsync(AppResources.THANK_YOU_TITLE_CAPS, interaction.Input.Message);
                        interaction.SetOutput(alert);
                    })
                    .DisposeWith(disposable);

                // Delete is offered only when the edited patient is not the current user;
                // ViewModel must already be set at activation for this read.
                if (!ViewModel.IsCurrentUser)
                {
                    NavigationBar.RightImageSource = "trash";
                    NavigationBar.RightCommand = ViewModel.Delete;
                }

                this.Bind(ViewModel, vm => vm.Email, v => v.EntryMail.Text);
                // EmailError is a pair: Item1 toggles whether the error shows, and Item2 supplies
                // its text.
                this.OneWayBind(ViewModel, vm => vm.EmailError.Item1, v => v.EntryMail.IsErrorMessageShown);
                this.OneWayBind(ViewModel, vm => vm.EmailError.Item2, v => v.EntryMail.ErrorMessage);

                this.Bind(ViewModel, vm => vm.FirstName, v => v.EntryFirstName.Text);
                this.OneWayBind(ViewModel, vm => vm.IsFirstNameError, v => v.EntryFirstName.IsErrorMessageShown);

                this.Bind(ViewModel, vm => vm.LastName, v => v.EntryLastName.Text);
                this.OneWayBind(ViewModel, vm => vm.IsLastNameError, v => v.EntryLastName.IsErrorMessageShown);

                this.Bind(ViewModel, vm => vm.Gender, v => v.GenderControl.Value);

                this.Bind(ViewModel, vm => vm.Mobile, v => v.EntryPhoneNumber.Text);
                this.OneWayBind(ViewModel, vm => vm.MobileNumberError.Item1, v => v.EntryPhoneNumber.IsErrorMessageShown);
                this.OneWayBind(ViewModel, vm => vm.MobileNumberError.Item2, v => v.EntryPhoneNumber.ErrorMessage);

                this.Bind(ViewModel, vm => vm.Address, v => v.AddressEditor.Text);
                this.OneWayBind(ViewModel, vm => vm.IsAddressError, v => v.AddressEditor.IsErrorMessageShown);

                this.OneWayBind(ViewModel, vm => vm.ImageKtp, v => v.ImageKtp.Source);

                this.BindCommand(ViewModel, vm => vm.ChangeImage, v => v.ImageBtnKtpEdit);
                this.BindCommand(ViewModel, vm => vm.Save, v => v.UpdateButton);

                // The picker is not bound; each DateSelected pushes its NewDate into the view
                // model.
                Observable.FromEventPattern<DateChangedEventArgs>(
                        h => DateOfBirthPicker.DateSelected += h,
                        h => DateOfBirthPicker.DateSelected -= h)
                    .Select(x => x.EventArgs.NewDate)
                    .Subscribe(x => ViewModel.DateOfBirth = x)
                    .DisposeWith(disposable);

                // Only the first non-null DateOfBirth is copied to the picker. Take(1) stops later
                // view-model changes, including ones made by the subscription above, from writing
                // back to the picker.
                this.WhenAnyValue(x => x.ViewModel.DateOfBirth)
                    .Where(x => x != null)
                    .Take(1)
                    .Subscribe(x =>
                    {
                        DateOfBirthPicker.Date = x.Value.DateTime;
                    })
                    .DisposeWith(disposable);
            });
        }
    }
}
