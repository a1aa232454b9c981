/*
 * Profile page that shows a loading spinner and popups for the view model's interactions, then
 * fills itself from the view model's login state and user profile. The interaction handlers are
 * registered once per page instance in the constructor. The User subscription and profile fetch
 * are tied to each activation. That subscription is disposed when the page deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using ReactiveUI;

namespace QuabeDex.Modules.Menu
{
    public partial class ProfileView : ReactiveExtPage<ProfileViewModel>
    {
        public ProfileView()
        {
            InitializeComponent();
            // The spinner is hidden before awaiting the popup so the error is not shown underneath
            // it, and the popup's result becomes the interaction's output.
            Interactions.LoadingDataFailed.RegisterHandler(async arg =>
            {
                UserDialogs.Instance.HideLoading();
                var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                arg.SetOutput(result);
            });
            Interactions.LoadingDataStarted.RegisterHandler(arg =>
            {
                // The output is set synchronously before the spinner appears, so the waiting view
                // model continues without delay.
                arg.SetOutput(Unit.Default);
                UserDialogs.Instance.ShowLoading();
            });
            Interactions.LoadingDataFinished.RegisterHandler(arg =>
            {
                arg.SetOutput(new AlertEventArgs(false));
                UserDialogs.Instance.HideLoading();
            });
            Interactions.ShowMessageWithTitle.RegisterHandler(async arg =>
            {
                UserDialogs.Instance.HideLoading();
                var result = await AlertPopup.Instance.ShowAlertAsync(arg.Input.Item1, arg.Input.Item2, "OK", false, null);
                arg.SetOutput(result);
            });
            this.WhenActivated(disposable =>
            {
                // This must run before IsLogin is read, because both the grid toggle and the
                // profile fetch depend on it.
                ViewModel.CheckLoginState();
                UpdateView(ViewModel.IsLogin);
                if (ViewModel.IsLogin)
                {
                    // Observable.Return emits a single Unit, so GetMyProfile executes once per
                    // activation and only when logged in.
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetMyProfile);
                }
                // Null users and repeats of the same user are dropped. Results then return to the
                // main thread because UpdateProfile sets UI controls.
                this.WhenAnyValue(x => x.ViewModel.User)
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Where(x => x != null)
                    .DistinctUntilChanged()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(UpdateProfile)
                    .Subscribe()
                    .DisposeWith(disposable);
                NavigationBar.RightCommand = ViewModel.GoToSetting;
            });
        }

        /// <summary>
        /// Every Patient field is read through user.Patient, so this expects Patient to be
        /// non-null.
        /// </summary>
        private void UpdateProfile(Data.Models.Accounts.PatientLoyalty user)
        {
            EditButton.Command = ViewModel.EditProfile;
            PatientListButton.Command = ViewModel.GoToPatients;
            // A null or empty picture falls back to the image name "avapc".
            ImageProfile.Source = string.IsNullOrEmpty(user.Patient.ProfilePicture) ? "avapc" : user.Patient.ProfilePicture;
            ProfileNameLabel.Text = user.Patient.FirstName.ToFullName(user.Patient.LastName);
            EmailNameLabel.Text = user.Patient.Email;
            MyQrCodeButton.LoyaltyPoint = user.TotalPointNow;

            // A gender that maps to anything other than Male, Female or null leaves the label's
            // previous text.
            switch (user.Patient.Gender.ToGender())
            {
                case Controls.GenderControl.Gender.Male:
                    GenderLabel.Text = AppResources.MALE;
                    break;
                case Controls.GenderControl.Gender.Female:
                    GenderLabel.Text = AppResources.FEMALE;
                    break;
                case null:
                    GenderLabel.Text = "-";
                    break;
            }

            // Only null shows "-"; an empty string displays as empty.
            PhoneNumberLabel.Text = user.Patient.Mobile ?? "-";
            BirthDateLabel.Text = user.Patient.Dob.ToDateName();
            AddressLabel.Text = user.Patient.Address ?? "-";
            MyQrCodeButton.GoBelbelorPointCommand = ViewModel.GoToPatientCard;
        }

        private void UpdateView(bool isLogin)
        {
            ProfileNotLoginGrid.IsVisible = !isLogin;
            if (!isLogin)
            {
                // The login command is only wired when the logged-out grid is visible.
                LoginButton.Command = ViewModel.GotoLogin;
            }
            ProfileLoginGrid.IsVisible = isLogin;
        }
    }
}
