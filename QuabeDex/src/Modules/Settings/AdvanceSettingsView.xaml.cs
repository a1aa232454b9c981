/*
 * Shows a settings screen that reads a fatal-error log from device storage into a label in the
 * constructor, before activation. On each activation it copies that text into the view model and
 * binds labels, copy buttons, endpoint choice and save to it.
 */
using System;
using System.IO;
using System.Reactive.Subjects;
using QuabeDex.Common;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvanceSettingsView : BaseContentView<AdvanceSettingsViewModel>
    {
        public AdvanceSettingsView()
        {
            InitializeComponent();

            // iOS reads from the Resources folder; every other platform reads from Personal.
            var storedPath = Environment.GetFolderPath(Device.RuntimePlatform == "iOS" ? Environment.SpecialFolder.Resources : Environment.SpecialFolder.Personal);
            storedPath = Path.Combine(storedPath, "belbelor_fatal.log");
            // If no log exists, the label keeps its existing text.
            if (File.Exists(storedPath)) {
                FatalErrorLabel.Text = File.ReadAllText(storedPath);
            }

            this.WhenActivated(d =>
            {
                // This is set before the bindings, so the error copy button's visibility reflects
                // the loaded log.
                ViewModel.FatalError = FatalErrorLabel.Text;

                this.OneWayBind(ViewModel, vm => vm.ApiEndpoint, v => v.EndpointLabel.Text);
                this.OneWayBind(ViewModel, vm => vm.FirebaseToken, v => v.FirebaseTokenEntry.Text);
                this.OneWayBind(ViewModel, vm => vm.FirebaseToken, v => v.CopyTokenButton.IsVisible, c => !string.IsNullOrEmpty(c));
                this.OneWayBind(ViewModel, vm => vm.FatalError, v => v.CopyErrorButton.IsVisible, c => !string.IsNullOrEmpty(c));
                // This is a two-way binding, so picking an index updates SelectedEndpoint and the
                // reverse.
                this.Bind(ViewModel, vm => vm.SelectedEndpoint, v => v.EndpointGroup.SelectedIndex);
                this.BindCommand(ViewModel, vm => vm.CopyToClipboard, v => v.CopyTokenButton);
                // Both copy buttons run the same command.
                this.BindCommand(ViewModel, vm => vm.CopyToClipboard, v => v.CopyErrorButton);
                this.BindCommand(ViewModel, vm => vm.SaveSettings, v => v.SaveButton);
            });
        }
    }
}
