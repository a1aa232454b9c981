/*
 * Builds a thank-you screen when the view activates: it binds the back command, shows a suggestion
 * label only if the view model has app links, and appends one styled button per link. The button
 * for the location deep link starts disabled. It is enabled on the main thread once the view
 * model's nearby-hospital flag turns true, and that watcher is disposed with the activation.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Data.Models;
using QuabeDex.Extensions;
using ReactiveUI.XamForms;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.BelbelorService
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThankYouView : BaseContentView<ThankYouViewModel>
    {
        public ThankYouView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The label is hidden when the link collection is empty.
                this
                    .OneWayBind(ViewModel, vm => vm.AppLinks,
                        v => v.SuggestPageLabel.IsVisible, c => c.Count() > 0);

                this
                    .BindCommand(ViewModel, vm => vm.GoBack, v => v.BackButton);

                // Buttons are appended only while the label is still the last child, so a later
                // activation does not add a second set.
                if (ThankYouLayout.Children.Last() == SuggestPageLabel)
                {
                    foreach (var appLink in this.ViewModel.AppLinks)
                    {
                        var nButton = new Button
                        {
                            Style = (Style)Application.Current.Resources["BlueRoundedButton"],
                            Text = appLink.Label,
                            Command = ViewModel.OpenPage,
                            CommandParameter = appLink,
                            Margin = new Thickness(20, 3)
                        };

                        // This button stays disabled until the hospital flag turns true below.
                        if (appLink.DeepLink == "jecapp://belbelor-location")
                        {
                            nButton.IsEnabled = false;
                        }

                        ThankYouLayout.Children.Add(nButton);
                    }
                }

                // The Where filter passes only true values, so this code only enables buttons and
                // never disables them.
                this
                    .WhenAny(x => x.ViewModel.IsGotNearbyHospital, x => x.Value)
                    .Where(x => x)
                    .SelectMany(_ =>
                    {
                        // Finds the generated buttons by the deep link in their command parameter.
                        ThankYouLayout.Children.Where(x => x is Xamarin.Forms.Button)
                            .Select(x => x as Xamarin.Forms.Button)
                            .Where(x => (x.CommandParameter as AppLink).DeepLink == "jecapp://belbelor-location")
                            .ToObservable()
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Do(btn => btn.IsEnabled = true)
                            .Subscribe();

                        return Observable.Return(Unit.Default);
                    })
                    .Subscribe()
                    .DisposeWith(d);
            });
        }
    }
}
