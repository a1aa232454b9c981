using System;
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
    public partial class SocialFeedView : BaseContentView<SocialFeedViewModel>
    {
        public SocialFeedView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // A failed refresh waits on the error popup; the handler goes with the page's
                // activation, so a hidden feed shows no popup.
                Interactions.LoadingDataFailed
                            .RegisterHandler(async arg =>
                            {
                                AlertEventArgs eventArgs = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                                arg.SetOutput(eventArgs);
                            })
                            .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Tweets, v => v.TweetsListView.ItemsSource)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.CanLoadMore, v => v.TweetsListView.CanLoadMore)
                    .DisposeWith(disposable);
                TweetsListView.LoadMoreCommand = ViewModel.LoadMoreSocialMedia;

                // The footer spinner shows while a next page is fetched.
                this.WhenAnyObservable(x => x.ViewModel.LoadMoreSocialMedia.IsExecuting)
                    .Subscribe(x => TweetsListView.IsWithLoadMoreIndicator = x)
                    .DisposeWith(disposable);

                // The first page is requested on every activation.
                Observable.Return(Unit.Default)
                          .InvokeCommand(ViewModel.GetSocialMedia);
            });
        }
    }
}
