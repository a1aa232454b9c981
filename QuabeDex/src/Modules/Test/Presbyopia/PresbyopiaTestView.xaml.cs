/*
 * Code-behind for the presbyopia test screen: each time it activates, it shows an eye-cover popup,
 * reveals the answer button and binds Next to the view model's answer command.
 */
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;

namespace QuabeDex.Modules.Test.Presbyopia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PresbyopiaTestView : BaseContentView<PresbyopiaTestViewModel>
    {
        public PresbyopiaTestView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
				// PushAsync is not awaited, so the lines below run while the popup opens;
				// ViewModel must already be set here.
				PopupNavigation.Instance.PushAsync(new CoverEye(true, ViewModel.IsCoverRightEye));
				PresbyopiaButton.IsVisible = true;
				BtnNext.Command = ViewModel.AnswerCommand;
			});
        }
    }
}
