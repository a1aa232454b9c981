/*
 * Code-behind for the astigmatism test screen: each time the view activates, it opens a cover-eye
 * popup, shows the astigmatism button and wires the Next button to the answer command.
 */
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Rg.Plugins.Popup.Services;

namespace QuabeDex.Modules.Test.Astigmatism
{
    public partial class AstigmatismTestView : BaseContentView<AstigmatismTestViewModel>
    {
        public AstigmatismTestView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The push is not awaited, so the remaining setup runs at once without waiting for
                // the popup.
                PopupNavigation.Instance.PushAsync(new CoverEye(false, ViewModel.IsCoverRightEye));

                AstigmatismButton.IsVisible = true;

                BtnNext.Command = ViewModel.AnswerCommand;
            });
        }
    }
}
