/*
 * Wires four answer buttons from the XAML layout to one shared answer command on the view model,
 * making the bindings when the view is activated.
 */
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test.ColorBlind
{
    public partial class ColorBlindAnswerTestView : BaseContentView<ColorBlindAnswerTestViewModel>
    {
        public ColorBlindAnswerTestView()
        {
            // This must run first so that the button fields exist before the bindings below use
            // them.
            InitializeComponent();

            this.WhenActivated((System.Action<System.IDisposable> disposeWith) =>
            {
                //   Define Command Button

                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnColorBlind00);
                // Each button binds to the same UserAnswerCommand, so a click on any of them runs
                // that one command.
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnColorBlind10);
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnColorBlind01);
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnColorBlind11);
            });
        }
    }
}
