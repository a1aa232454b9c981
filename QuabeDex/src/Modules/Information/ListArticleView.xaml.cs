/*
 * Binds the news list screen to its view model when the view is activated. It registers an error
 * popup for failed loads, sets the title, and wires items, paging and selection. It then starts
 * the first fetch.
 */
using QuabeDex.Modules.Popup;
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace QuabeDex.Modules.Information
{
    public partial class ListArticleView : Lorvobex.ViewBaseModule.BaseContentView<ListArticleViewModel>
    {
        public ListArticleView()
        {
            InitializeComponent();

            this.WhenActivated((disposable) =>
            {
                // Shows the error popup and returns the user's choice as the interaction output;
                // disposing with the activation scope removes the handler on deactivation.
                Lorvobex.ViewBaseModule.Interactions.LoadingDataFailed
                        .RegisterHandler(async arg =>
                        {
                            var eventArgs = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                            arg.SetOutput(eventArgs);
                        })
                        .DisposeWith(disposable);

                CtrlNavigationBar.Title = ViewModel.Title;

                this.OneWayBind(ViewModel,
                    vm => vm.News,
                    v => v.NewsListView.ItemsSource);

                this.OneWayBind(ViewModel,
                    vm => vm.CanLoadMore,
                    v => v.NewsListView.CanLoadMore);

                this.OneWayBind(ViewModel,
                    vm => vm.LoadMoreNews,
                    v => v.NewsListView.LoadMoreCommand);

                // Two-way, so the view model can clear the selection after a tap.
                this.Bind(ViewModel,
                    vm => vm.SelectedNews,
                    v => v.NewsListView.SelectedItem);

                // Runs after the bindings so the first page fills an already bound list.
                Observable.Return(System.Reactive.Unit.Default)
                          .InvokeCommand(ViewModel.GetNews);
            });
        }
    }
}
