/*
 * Xamarin.Forms view for the astigmatism answer step that binds its Yes and No buttons to the view
 * model's answer command whenever the view is activated.
 */
using QuabeDex.Controls;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test.Astigmatism
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AstigmatismAnswerTestView : BaseContentView<AstigmatismAnswerTestViewModel>
    {
        public AstigmatismAnswerTestView()
        {
            // This has to run first, because it creates the YesButton and NoButton fields from the
            // XAML that the bindings below use.
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.YesButton);
                // Both buttons are bound to the same command.
                this.BindCommand(ViewModel, vm => vm.UserAnswerCommand, v => v.NoButton);
            });
        }
    }
}
