/*
 * Code-behind for a profile-editing form that, on each activation, registers handlers turning
 * view-model interactions into a loading spinner, an error popup or a thank-you alert, then binds
 * entries, error flags, images and commands to the view model. The date of birth is synced by hand
 * in both directions. Every registration is tied to the activation's disposable, so it is released
 * on deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using ReactiveUI;
using ReactiveUI.XamForms;
using Lorvobex.ViewBaseModule;
using Xamarin.Forms;

namespace QuabeDex.Modules.Account
{
    public partial class EditProfileView : BaseContentView<EditProfileViewModel>
    {
        public EditProfileView()
        {
            InitializeComponent();
            // Caps the picker at the moment of construction, so no future date of birth can be
            // picked; the cap is not refreshed on later activations.
            DateOfBirthPicker.MaximumDate = DateTime.Now;
            this.WhenActivated((disposable) =>
            {
                // Each interaction handler below calls SetOutput so the view model's awaiting call
                // receives a result.
                Interactions.LoadingDataStarted.RegisterHandler(arg =>
                {
                    UserDialogs.Instance.ShowLoading();
                    arg.SetOutput(Unit.Default);
                    return;
                }).DisposeWith(disposable);

                Interactions.LoadingDataFinished.RegisterHandler(arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    arg.SetOutput(new AlertEventArgs(false));
                    return;
                }).DisposeWith(disposable);

                // The spinner is hidden before the error popup opens, and the popup's result is
                // handed back as the interaction output.
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                    return;
                }).DisposeWith(disposable);

                Interactions.ShowMessage.RegisterHandler(async arg =>
                {
                    // The same hide-then-popup order applies to success messages; the popup's
                    // result becomes the output.
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowAlertAsync(AppResources.THANK_YOU_TITLE_CAPS, arg.Input.Message,
                        "OK");
                    arg.SetOutput(result);
                    return;
                }).DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.Email, v => v.EntryMail.Text);
                // EmailError is a pair: Item1 toggles whether the error is shown and Item2
                // supplies its text, the same as MobileNumberError below.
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
                this.OneWayBind(ViewModel, vm => vm.ImageProfile, v => v.ImageProfile.Source);
                this.OneWayBind(ViewModel, vm => vm.ImageKtp, v => v.ImageKtp.Source);

                this.BindCommand(ViewModel, vm => vm.ChangeImage, v => v.ImageBtnEdit);

                // The profile-image and ID-image buttons both run the same ChangeImage command.
                this.BindCommand(ViewModel, vm => vm.ChangeImage, v => v.ImageBtnKtpEdit);

                // SavedImages is passed as the Save command's parameter each time the button runs
                // it.
                this.BindCommand(ViewModel, vm => vm.Save, v => v.UpdateButton, p => p.SavedImages);

                // The picker is not bound directly; each DateSelected event pushes NewDate into
                // the view model.
                Observable.FromEventPattern<DateChangedEventArgs>(
                        h => DateOfBirthPicker.DateSelected += h,
                        h => DateOfBirthPicker.DateSelected -= h)
                    .Select(x => x.EventArgs)
                    .Subscribe(x => ViewModel.DateOfBirth = x.NewDate)
                    .DisposeWith(disposable);

                // Take(1) copies only the first non-null view-model date, such as a loaded birth
                // date, into the picker; later view-model changes do not move it. DateTime drops
                // the offset of the stored value.
                this.WhenAnyValue(x => x.ViewModel.DateOfBirth)
                    .Where(x => x.HasValue)
                    .Take(1)
                    .Subscribe(x => DateOfBirthPicker.Date = x.Value.DateTime)
                    .DisposeWith(disposable);

            });
        }

        /// <summary>
        /// Returns false for this view, which registers its own interaction handlers on activation.
        /// </summary>
        protected override bool IsBaseViewHandlingInteractions
        {
            get { return false; }
        }
    }
}
