using Lorvobex.Language;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingView : BaseContentView<SettingViewModel>
    {
        public SettingView()
        {
            InitializeComponent();

            AppVersionButton.Text = typeof(App).Assembly.GetName().Version.ToString(3);

            this.WhenActivated(disposable =>
            {
                // The mark shows the language in use; tapping a language asks before changing it.
                EnglishCheckbox.IsChecked = ViewModel.CurrentLanguage == Language.English;
                IndonesianCheckbox.IsChecked = ViewModel.CurrentLanguage == Language.Indonesian;

                EnglishButton.Command = ViewModel.ChangeLanguage;
                EnglishButton.CommandParameter = Language.English;
                IndonesianButton.Command = ViewModel.ChangeLanguage;
                IndonesianButton.CommandParameter = Language.Indonesian;

                // The version opens the access key popup in front of the advanced settings.
                AppVersionButton.Command = ViewModel.OpenAdvanceSettings;

                // The signed-in user's own pages and the log out show only while signed in.
                AccountLayout.IsVisible = ViewModel.IsLogin;
                MyQrCodeButton.Command = ViewModel.GoToMyQrCode;
                ChangePasswordButton.Command = ViewModel.GoToChangePassword;
                LogoutButton.Command = ViewModel.Logout;
            });
        }
    }
}
