/*
 * Code-behind for the duo chrome test page. On activation it shows the cover-eye popup, makes the
 * duo chrome button visible and binds the next button to the view model's answer command.
 */
using QuabeDex.Common;
using QuabeDex.Modules.Popup;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test.DuoChrome
{
    public partial class DuoChromeTestView
    {
        public DuoChromeTestView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // PushAsync is not awaited, so the button setup below runs without waiting for the
                // popup to appear.
                PopupNavigation.Instance.PushAsync(new CoverEye(false, ViewModel.IsCoverRightEye), true);
                DuoChromeButton.IsVisible = true;
                BtnNext.Command = ViewModel.AnswerCommand;
            });
        }
    }
}
