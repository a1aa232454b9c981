/*
 * Code-behind for a testimony list page. Each time the view activates, it registers an error popup
 * for failed loads, binds the list control to the view model, and then starts the first fetch.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListTestimoniesView
    {
        public ListTestimoniesView()
        {
            InitializeComponent();

           this.WhenActivated(disposable =>
            {
                // The handler is disposed on deactivation, so repeated activations do not stack
                // duplicate handlers.
                Interactions.LoadingDataFailed
                    .RegisterHandler(async
                        arg =>
                        {
                            var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                            
                            // Passing the popup's result back lets the awaiting view model code
                            // receive it.
                            arg.SetOutput(result);
                        })
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, 
                    vm => vm.Testimonies,
                    v => v.TestimonyListView.ItemsSource);
                
                this.OneWayBind(ViewModel, 
                        vm => vm.CanLoadMore,
                        v => v.TestimonyListView.CanLoadMore);
                
                // This is assigned directly rather than bound, and is reassigned on every
                // activation.
                TestimonyListView.LoadMoreCommand = ViewModel.LoadMoreTestimonies;

                // This two-way binding keeps the list selection and SelectedTestimony in step.
                this.Bind(ViewModel,
                    vm => vm.SelectedTestimony,
                    v => v.TestimonyListView.SelectedItem);
                
                // The fetch runs after the bindings exist, so loaded testimonies reach the list.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetTestimonies);

            });
        }
    }
}
