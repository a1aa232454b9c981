/*
 * Code-behind for the Amsler grid page: each activation pushes a CoverEye popup, shows the test
 * button and wires BtnNext to the view model's AnswerCommand.
 */
using System.Reactive.Disposables;
using QuabeDex.Modules.Popup;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test.AmslerGrid
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmslerGridTestView 
    {
        public AmslerGridTestView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The returned task is not awaited, so the next two lines run while the popup
                // animates in.
                PopupNavigation.Instance.PushAsync(new CoverEye(false, ViewModel.IsCoverRightEye), true);
                AmslerGridTestButton.IsVisible = true;
                BtnNext.Command = ViewModel!.AnswerCommand;
            });
        }
    }
}
