/*
 * Shows the view model's menu items in a list and keeps the list's selected item in step with the
 * view model's selected menu.
 */
using System.Reactive.Disposables;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using ReactiveUI.XamForms;
using ReactiveUI;

using Lorvobex.ViewBaseModule;

using QuabeDex.ViewCells;

namespace QuabeDex.Modules.Information
{
    /// <summary>
    /// About Us View
    /// </summary>
    public partial class AboutUsView : BaseContentView<AboutUsViewModel>
    {
        public AboutUsView()
        {
            // Must run before the bindings, because it builds the XAML-declared list they target.
            InitializeComponent();

            // Bindings exist only while the view is active and are disposed on deactivation.
            this.WhenActivated(d =>
            {
                this.OneWayBind(this.ViewModel,
                                vm => vm.MenuCollections,
                                v => v.LvMenuInfo.ItemsSource)
                    .DisposeWith(d);

                // Two-way, so a tap updates the view model and a view model change updates the
                // list.
                this.Bind(this.ViewModel,
                          vm => vm.SelectedMenu,
                          v => v.LvMenuInfo.SelectedItem)
                    .DisposeWith(d);
            });
        }
    }
}
