/*
 * Feeds the menu view model's collection into the list and keeps the list's selected item in step
 * with SelectedMenu while the view is active.
 */
using System.Reactive.Disposables;

using Lorvobex.ViewBaseModule;

using ReactiveUI;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuInformationView : BaseContentView<MenuInformationViewModel>
    {
        public MenuInformationView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel,
                    vm => vm.MenuCollections,
                    v => v.LvMenuInfo.ItemsSource);

                // Two-way binding: a tap updates SelectedMenu, and setting SelectedMenu from the
                // view model changes the list's selection.
                this.Bind(ViewModel,
                    vm => vm.SelectedMenu,
                    v => v.LvMenuInfo.SelectedItem);
            });
        }
    }
}
