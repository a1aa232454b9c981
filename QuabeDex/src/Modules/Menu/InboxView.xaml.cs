/*
 * Shows the user's inbox list, or a placeholder asking them to log in or saying there are no
 * messages. The constructor connects the view model's interactions to a loading spinner and alert
 * popups. Each time the page is activated it checks login state, picks which controls to show,
 * loads inboxes once if the user is logged in, and binds the list. UpdateLoginState and
 * UpdateEmptyState both switch the visibility of the same placeholder grid, list, login button and
 * description text.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using ReactiveUI;
using Lorvobex.ViewBaseModule;
using Xamarin.Forms;

namespace QuabeDex.Modules.Menu
{
    public partial class InboxView : ReactiveExtPage<InboxViewModel>
    {
        public InboxView()
        {
            InitializeComponent();

            // The spinner is hidden before the error popup is awaited, and the popup's result
            // becomes the interaction's output.
            Interactions.LoadingDataFailed.RegisterHandler(
                async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    AlertEventArgs eventArgs = await QuabeDex.Modules.Popup.AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(eventArgs);
                });

            Interactions.LoadingDataStarted.RegisterHandler(
                arg =>
                {
                    // Setting an output marks the interaction as handled; without it ReactiveUI
                    // would treat the interaction as unhandled.
                    arg.SetOutput(Unit.Default);
                    UserDialogs.Instance.ShowLoading();
                });

            Interactions.LoadingDataFinished.RegisterHandler(
                arg =>
                {
                    arg.SetOutput(new AlertEventArgs(false));
                    UserDialogs.Instance.HideLoading();
                });

            Interactions.ShowMessageWithTitle.RegisterHandler(
                async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    AlertEventArgs eventArgs = await QuabeDex.Modules.Popup.AlertPopup.Instance.ShowAlertAsync(arg.Input.Item1, arg.Input.Item2);
                    arg.SetOutput(eventArgs);
                });

            this.WhenActivated(disposable =>
            {
                // This runs before IsLogin is read below, and both the placeholder choice and the
                // first load depend on IsLogin.
                ViewModel.CheckLoginState();

                UpdateLoginState(ViewModel.IsLogin);

                if (ViewModel.IsLogin)
                {
                    // Observable.Return emits one value, so GetInboxes runs once per activation
                    // and only when logged in.
                    Observable.Return(Unit.Default)
                              .InvokeCommand(ViewModel.GetInboxes);
                }

                // WhenAnyValue also emits the current value at once. The login filter stops an
                // empty-list update from replacing the logged-out placeholder.
                this.WhenAnyValue(x => x.ViewModel.IsEmpty)
                    .Where(_ => ViewModel.IsLogin)
                    .Do(UpdateEmptyState)
                    .Subscribe()
                    .DisposeWith(disposable);

                this.WhenAnyObservable(x => x.ViewModel.GetInboxes.IsExecuting)
                    .Subscribe(x => InboxListView.IsWithLoadMoreIndicator = x)
                    .DisposeWith(disposable);

                #region Binding

                this.OneWayBind(ViewModel, vm => vm.Inboxes,
                                v => v.InboxListView.ItemsSource);

                this.OneWayBind(ViewModel, vm => vm.CanLoadMore,
                                v => v.InboxListView.CanLoadMore);

                // A two-way bind, so tapping a list item sets SelectedInbox.
                this.Bind(ViewModel, vm => vm.SelectedInbox,
                          v => v.InboxListView.SelectedItem);

                #endregion Binding

                InboxListView.LoadMoreCommand = ViewModel.LoadMoreInboxes;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Only the empty case hides the login button and sets the text; the non-empty case leaves
        /// both as they are.
        /// </summary>
        void UpdateEmptyState(bool isEmpty)
        {
            if (isEmpty)
            {
                EmptyGrid.IsVisible = true;
                LoginButton.IsVisible = false;
                DescriptionInfo.Text = Resx.AppResources.NO_INBOX;
                InboxListView.IsVisible = false;
            }
            else
            {
                EmptyGrid.IsVisible = false;
                InboxListView.IsVisible = true;
            }
        }

        void UpdateLoginState(bool isLogin)
        {
            if (isLogin)
            {
                UpdateEmptyState(ViewModel.IsEmpty);
            }
            else
            {
                EmptyGrid.IsVisible = true;
                InboxListView.IsVisible = false;
                LoginButton.IsVisible = true;
                DescriptionInfo.Text = Resx.AppResources.PROFILE_NOT_LOGIN_INFO;
                // The login button runs the view model's OpenLogin command.
                LoginButton.Command = ViewModel.OpenLogin;
            }
        }
    }
}
