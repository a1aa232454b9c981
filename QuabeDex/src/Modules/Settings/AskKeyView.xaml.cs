/*
 * Popup page that, once activated, binds a text entry two-way to the view model's Key and wires
 * its confirm and cancel buttons to the view model's commands.
 */
using ReactiveUI;
using ReactiveUI.XamForms;

using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AskKeyView : Lorvobex.ReactivePopup.ReactivePopupPage<AskKeyViewModel>
    {
        public AskKeyView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Two-way, so typing updates Key and changes to Key refresh the entry.
                this.Bind(
                    ViewModel,
                    vm => vm.Key,
                    v => v.KeyEntry.Text);

                // BindCommand also enables the button only while the command can execute.
                this.BindCommand(
                    ViewModel,
                    vm => vm.OpenCommand,
                    v => v.ConfirmButton);

                this.BindCommand(
                    ViewModel,
                    vm => vm.CancelCommand,
                    v => v.CancelButton);
            });
        }
    }
}
