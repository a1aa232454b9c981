/*
 * A Xamarin.Forms view that loads its XAML and, each time it is activated, binds four answer
 * buttons to one answer command on its view model.
 */
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test.VisualAcuity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisualAcuityAnswerTestView : BaseContentView<VisualAcuityAnswerTestViewModel>
    {
        public VisualAcuityAnswerTestView()
        {
            // This must run first, because it creates the named button fields that the bindings
            // below refer to.
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // All four buttons share UserAnswerCommand.
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnVisualAcuity00);
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnVisualAcuity10);
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnVisualAcuity01);
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.BtnVisualAcuity11);
            });
        }
    }
}
