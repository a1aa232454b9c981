/*
 * Binds the Yes and No buttons to the view model's answer command whenever the view activates.
 */
using QuabeDex.Extensions;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace QuabeDex.Modules.Test.Presbyopia
{
    public partial class PresbyopiaAnswerTestView
    {
        public PresbyopiaAnswerTestView()
        {
            InitializeComponent();

            this.WhenActivated(disposable => {
                this.BindCommand(ViewModel,
                    vm => vm.UserAnswerCommand,
                    v => v.YesButton);

                // No reuses Yes's command, and neither binding passes a command parameter.
                this.BindCommand(ViewModel,
                    vm => vm.UserAnswerCommand,
                    v => v.NoButton);
            });
        }
    }
}
