/*
 * Shows a tab whose title, tap command and selected or unselected styling come from its view
 * model, and restyles it whenever the model's IsSelected changes. All subscriptions go into one
 * CompositeDisposable, which is disposed when the cell is detached from its parent.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalTabViewCell : ReactiveContentView<HorizontalTabViewModel>
    {
        private readonly CompositeDisposable _Disposable;
        public HorizontalTabViewCell()
        {
            InitializeComponent();

            _Disposable = new CompositeDisposable();

            this.WhenAnyValue(x => x.ViewModel)
                   .Where(x => x != null)
                   .Subscribe(x => {
                                       TabTitleLabel.Text = ViewModel.Title;

                                       TabGestureRecognizer.Command = ViewModel.SelectTab;
                                       UpdateButtonStyle(ViewModel.IsSelected);
                                       // Each non-null view model adds its own IsSelected
                                       // subscription to the same container, so these
                                       // subscriptions last until the cell is detached.
                                       this.WhenAnyValue(v => v.ViewModel.IsSelected)
                                           .Do(UpdateButtonStyle)
                                           .Subscribe()
                                           .DisposeWith(_Disposable);
                                   })
                   .DisposeWith(_Disposable);
        }


        protected override void OnParentSet()
        {
            base.OnParentSet();

            if(null == Parent)
            {
                // A null Parent means the cell was detached. The subscriptions are only created in
                // the constructor, so a cell that is reattached later gets no new ones.
                _Disposable?.Dispose();
            }
        }

        private void UpdateButtonStyle(bool isSelected)
        {
            if(isSelected)
            {
                // Writing new values under the TabFrameStyle and TabLabelStyle keys switches which
                // of the named styles those keys hold.
                Resources["TabFrameStyle"] = Resources["SelectedTabFrame"];
                Resources["TabLabelStyle"] = Resources["SelectedTabLabel"];
            }
            else
            {
                Resources["TabFrameStyle"] = Resources["UnselectedTabFrame"];
                Resources["TabLabelStyle"] = Resources["UnselectedTabLabel"];
            }

            // The radius is 24 on Android and 20 elsewhere, and it is set again on every style
            // update.
            TabFrame.CornerRadius = Device.RuntimePlatform.Equals(Device.Android, StringComparison.Ordinal) ? 24 : 20;
        }
    }
}
