/*
 * A patient form that, on activation, links three loading interactions to a loading overlay and an
 * error popup. It then either copies the view model's values into disabled controls or binds them
 * two-way with validation flags. The save button is bound to Save in both modes, and every
 * registration is tied to the activation's disposable so deactivation undoes it.
 */
using Acr.UserDialogs;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPatientView : BaseContentView<AddPatientViewModel>
    {
        public AddPatientView()
        {
            InitializeComponent();
            // Capping the picker at the current moment stops a future date of birth from being
            // chosen.
            DateOfBirthPicker.MaximumDate = DateTime.Now;

            // Handlers registered here are released through DisposeWith when the view deactivates,
            // so a later activation registers them again.
            this.WhenActivated(disposable =>
            {
                Interactions.LoadingDataStarted.RegisterHandler(arg =>
                {
                    UserDialogs.Instance.ShowLoading();

                    // Setting an output marks the interaction as handled, letting the code that
                    // raised it continue.
                    arg.SetOutput(System.Reactive.Unit.Default);
                }).DisposeWith(disposable);

                Interactions.LoadingDataFinished.RegisterHandler(arg =>
                {
                    UserDialogs.Instance.HideLoading();

                    arg.SetOutput(new AlertEventArgs(false));
                }).DisposeWith(disposable);

                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    UserDialogs.Instance.HideLoading();

                    // The overlay is hidden first so the popup is not covered, and the output is
                    // set only after the popup's task completes; true here versus false on success
                    // tells the caller which outcome occurred.
                    await AlertPopup.Instance.ShowErrorAsync(arg.Input);

                    arg.SetOutput(new AlertEventArgs(true));
                }).DisposeWith(disposable);

                // In read-only mode values are copied once at activation instead of bound, so
                // later view model changes do not reach these controls.
                if (ViewModel.IsReadOnly)
                {
                    EntryMail.IsEnabled = false;
                    EntryMail.Text = ViewModel.Email;

                    EntryFirstName.IsEnabled = false;
                    EntryFirstName.Text = ViewModel.FirstName;

                    EntryLastName.IsEnabled = false;
                    EntryLastName.Text = ViewModel.LastName;

                    EntryPhoneNumber.IsEnabled = false;
                    EntryPhoneNumber.Text = ViewModel.Mobile;

                    GenderControl.IsEnabled = false;
                    GenderControl.Value = ViewModel.Gender;

                    AddressEditor.IsEnabled = false;
                    AddressEditor.Text = ViewModel.Address;

                    // A null date of birth leaves the picker's date as it was.
                    if (ViewModel.DateOfBirth.HasValue)
                    {
                        DateOfBirthPicker.Date = ViewModel.DateOfBirth.Value.Date;
                    }

                    DateOfBirthPicker.IsReadOnly = true;
                }
                else
                {
                    this.Bind(ViewModel, vm => vm.Email, v => v.EntryMail.Text);

                    // EmailError is a tuple: Item1 toggles the error display and Item2 supplies
                    // its text; MobileNumberError has the same shape.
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

                    // The date flows one way, from picker to view model, and only when a date is
                    // selected.
                    Observable.FromEventPattern<DateChangedEventArgs>(
                                     h => DateOfBirthPicker.DateSelected += h,
                                     h => DateOfBirthPicker.DateSelected -= h)
                                     .Select(x => x.EventArgs)
                                     .Subscribe(x => ViewModel.DateOfBirth = x.NewDate)
                                     .DisposeWith(disposable);
                }

                this.BindCommand(ViewModel, vm => vm.Save, v => v.UpdateButton);
            });
        }

        protected override bool IsBaseViewHandlingInteractions => true;
    }
}
