/*
 * Renders the view model's WhyBelbelor data as HTML inside a WebView. Each time the view is
 * activated, it registers a popup handler for loading failures. It then watches WhyBelbelor and
 * rebuilds the page through WhyBelbelorTemplate. Finally it runs the view model's GetWhyBelbelor
 * command. Every subscription is tied to the activation disposable, so all of them end on
 * deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Modules.Information.HtmlTemplates;
using QuabeDex.Modules.Popup;
using QuabeDex.NativeFeatures;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information
{
    public partial class WhyBelbelorView : BaseContentView<WhyBelbelorViewModel>
    {
        private readonly ILocalFileProvider _LocalFileProvider;

        public WhyBelbelorView()
        {
            InitializeComponent();
            // Resolved from the Splat locator. Its base path becomes the WebView BaseUrl, so
            // relative resource paths in the generated HTML resolve against local files.
            _LocalFileProvider = Locator.Current.GetService<ILocalFileProvider>();

            this.WhenActivated(disposable =>
            {
                // Shows the error in a popup and returns the user's popup result as the
                // interaction output. The view model's Handle call waits for that result.
                Lorvobex.ViewBaseModule.Interactions.LoadingDataFailed.RegisterHandler(async v =>
                {
                    var result = await AlertPopup.Instance.ShowErrorAsync(v.Input);
                    v.SetOutput(result);
                }).DisposeWith(disposable);

                // Runs only once ViewModel.WhyBelbelor is non-null, and switches to the main thread
                // because WebView.Source must be set on the UI thread.
                this.WhenAnyValue(v => v.ViewModel.WhyBelbelor)
                    .Where(v => v != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(v =>
                    {
                        var template = new WhyBelbelorTemplate
                        {
                            Model = v
                        };
                        var htmlStr = template.GenerateString();
                        WebView.Source = new HtmlWebViewSource
                        {
                            BaseUrl = _LocalFileProvider.GetBasePath(),
                            Html = htmlStr
                        };
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                // Observable.Return emits a single Unit, so the command runs once per activation.
                Observable.Return(System.Reactive.Unit.Default)
                    .InvokeCommand(ViewModel.GetWhyBelbelor);
            });
        }
    }
}
