/*
 * Shows a test's title, description and banner image from its view model, and wires the proceed
 * button to the view model's command once the view is activated.
 */
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DescriptionTestView : BaseContentView<DescriptionTestViewModel>
    {
        public DescriptionTestView()
        {
            this.InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // These are one-time copies, not bindings, so later changes to the view model's
                // properties do not reach the controls.
                this.CtrlNavigationBar.Title = this.ViewModel.Title;
                this.LblDescription.Text = this.ViewModel.TestDescription;
                this.BannerImage.Source = this.ViewModel.ImageUri;
                this.BindCommand(this.ViewModel, vm => vm.ProceedCommand, v => v.BtnProceed);
            });
        }

        /// <summary>
        /// Back-button handling is left to the base class.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
