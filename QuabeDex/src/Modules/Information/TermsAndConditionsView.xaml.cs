/*
 * Shows the terms and conditions in a web view. On each activation it registers the error popup
 * handler and, for modal use, points the left navigation button at the modal close command. It
 * then shows the view model's Content as it arrives and fires the fetch command last.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using FFImageLoading.Forms;
using Lorvobex.Controls;
using Lorvobex.ViewBaseModule;
using QuabeDex.Modules.Popup;
using QuabeDex.ViewCells;
using QuabeDex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsView : BaseContentView<TermsAndConditionsViewModel>
    {
        public TermsAndConditionsView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Registered before the fetch runs, so a failure of that first request already has
                // a handler; the popup's result is returned to the view model.
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                })
                    .DisposeWith(disposable);

                if (ViewModel.IsFromModal)
                {
                    CtrlNavigationBar.LeftCommand = ViewModel.GoBackModal;
                }

                this.WhenAnyValue(x => x.ViewModel.Content)
                    .Where(x => x != null)
                    .Do(x => ContentWebView.Source = x)
                    .Subscribe()
                    .DisposeWith(disposable);

                Observable.Return(Unit.Default)
                    .InvokeCommand(ViewModel.GetTermsAndConditions);
            });
        }
    }
}
