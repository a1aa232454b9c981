/*
 * Runs the insurance information screen. While the view is active, it answers the loading
 * interactions with a loading indicator or an error popup, binds the web content and insurance
 * category tabs to the view model, and then runs the GetInsurance command once.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;

namespace QuabeDex.Modules.Information
{
    public partial class InsuranceView : BaseContentView<InsuranceViewModel>
    {
        public InsuranceView() : base()
        {
            InitializeComponent();
            
            // Each handler and binding is disposed when the view deactivates, so they do not stay
            // attached to a hidden view.
            this.WhenActivated(
                disposable =>
                {
                    Interactions.LoadingDataStarted
                        .RegisterHandler(
                            interaction =>
                            {
                                UserDialogs.Instance.ShowLoading();
                                // Setting an output completes the interaction for whoever raised
                                // it.
                                interaction.SetOutput(Unit.Default);
                            })
                        .DisposeWith(disposable);

                    Interactions.LoadingDataFinished
                        .RegisterHandler(
                            interaction =>
                            {
                                UserDialogs.Instance.HideLoading();
                                interaction.SetOutput(new AlertEventArgs(false));
                            })
                        .DisposeWith(disposable);
                    
                    Interactions.LoadingDataFailed
                        .RegisterHandler(async interaction => 
                        {
                            UserDialogs.Instance.HideLoading();
                            // The error popup's result becomes the interaction output, so whoever
                            // raised the failure gets back what the popup returned.
                            var result = await AlertPopup.Instance.ShowErrorAsync(interaction.Input);
                            interaction.SetOutput(result);
                        })
                        .DisposeWith(disposable);
                    
                    this.OneWayBind(ViewModel, vm => vm.Content, v => v.ContentWebView.Source)
                        .DisposeWith(disposable);
                    this.OneWayBind(ViewModel, vm => vm.InsuranceCategories, v => v.HospitalInsuranceCategoryTab.ItemsSource)
                        .DisposeWith(disposable);
                    
                    // This comes after the bindings, so the loaded data reaches the controls.
                    Observable.Return(Unit.Default)
                        .InvokeCommand(ViewModel.GetInsurance);
                    
                });
         
        }
    }
}
