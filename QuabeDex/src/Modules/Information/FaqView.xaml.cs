/*
 * Shows the FAQ entries as generated HTML in a web view. On activation it registers an error popup
 * for the shared loading-failure interaction and watches the view model's Faqs. Each non-null
 * value is rendered through the FAQ template on the main thread. It then runs GetFaq once, and all
 * subscriptions are released on deactivation.
 */
using Xamarin.Forms;
using QuabeDex.Controls;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.NativeFeatures;
using Lorvobex.ViewBaseModule;
using QuabeDex.Data.Models.Faqs;
using QuabeDex.Modules.Information.HtmlTemplates;
using ReactiveUI;
using Splat;

namespace QuabeDex.Modules.Information
{
    public partial class FaqView : BaseContentView<FaqViewModel>
    {
        private readonly ILocalFileProvider _LocalFileProvider;
        
        public FaqView()
        {
            InitializeComponent();
            _LocalFileProvider = Locator.Current.GetService<ILocalFileProvider>();

            this.WhenActivated(disposable =>
            {
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    var result = await QuabeDex.Modules.Popup.AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                }).DisposeWith(disposable);

                this.WhenAnyValue(v => v.ViewModel.Faqs)
                    .Where(v => v != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(v => {
                        var buildHtml = new FaqTemplate
                        {
                            Model = v
                        }.GenerateString();
                        // The base URL lets relative paths in the generated HTML resolve against
                        // the local files folder.
                        this.WebView.Source = new HtmlWebViewSource
                        {
                            BaseUrl = _LocalFileProvider.GetBasePath(),
                            Html = buildHtml
                        };
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                // The load is started after both subscriptions exist, so its result and any
                // failure are observed.
                Observable.Return(Unit.Default)
                    .InvokeCommand(this.ViewModel.GetFaq);
            });
        }
    }
}
