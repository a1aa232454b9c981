/*
 * Code-behind for the color blind test screen: each time it activates, it shows an eye-cover
 * popup, makes the test button visible and binds the next button to the view model's answer
 * command.
 */
using System.Reactive.Disposables;
using QuabeDex.Controls;
using QuabeDex.Modules.Popup;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test.ColorBlind
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorBlindTestView : Lorvobex.ViewBaseModule.BaseContentView<ColorBlindTestViewModel>
    {
        public ColorBlindTestView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // ViewModel must already be set when activation runs, because its cover-eye flag
                // is read here.
                PopupNavigation.Instance.PushAsync(new CoverEye(true, ViewModel.IsCoverRightEye));
                ColorBlindTestButton.IsVisible = true;
                BtnNext.Command = ViewModel.AnswerCommand;
            });
        }
    }
}
