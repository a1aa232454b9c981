/*
 * Code-behind for a view that offers a list of vision tests. After the XAML is loaded, each
 * activation binds the back button to the view model's GoBack command and binds all seven test
 * buttons, including the select-all button, to the single SelectTestCommand.
 */
using ReactiveUI;
using Lorvobex.ViewBaseModule;
using Xamarin.Forms;

namespace QuabeDex.Modules.Test
{
    public partial class VisionTestView: BaseContentView<VisionTestViewModel>
    {
        public VisionTestView()
        {
            // Must run before the bindings below, because it creates the named button fields that
            // they refer to.
            InitializeComponent();
            // The bindings are made inside the activation block so that they attach to the
            // ViewModel that is current when the view becomes active.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel,
                    vm => vm.GoBack,
                    v => v.BackButton);

                // The six individual test buttons and the select-all button share this one
                // command.
                this.BindCommand(ViewModel,
                    vm => vm.SelectTestCommand,
                    v => v.BtnVisualAcuity);

                this.BindCommand(ViewModel,
                    vm => vm.SelectTestCommand,
                    v => v.BtnAstigmatism);

                this.BindCommand(ViewModel,
                    vm => vm.SelectTestCommand,
                    v => v.BtnPresbyopia);

                this.BindCommand(ViewModel,
                    vm => vm.SelectTestCommand,
                    v => v.BtnDuoChrome);

                this.BindCommand(ViewModel,
                    vm => vm.SelectTestCommand,
                    v => v.BtnColorBlind);

                this.BindCommand(ViewModel,
                    vm => vm.SelectTestCommand,
                    v => v.BtnAmslerGrid);

                this.BindCommand(ViewModel,
                    vm => vm.SelectTestCommand,
                    v => v.BtnSelectAllTest);
            });
        }
    }
}
