/*
 * Shows the service list as an HTML page in a WebView and turns taps inside that page into
 * navigation through the view model. Each time the view activates, it connects the view model's
 * loading interactions to a loading spinner and an error popup, and binds the HTML source. It also
 * routes the page's script messages into GoToDetailBelbelorService. The list is fetched only until
 * a non-empty BelbelorServices has been seen, and that state is kept in a field across
 * activations.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Splat;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeDex.Controls;
using QuabeDex.Modules.Popup;
using QuabeDex.NativeFeatures;
using Acr.UserDialogs;
using Lorvobex.Controls;

namespace QuabeDex.Modules.BelbelorService
{
    public partial class BelbelorServicesView : BaseContentView<BelbelorServicesViewModel>
    {
        private readonly ILocalFileProvider _LocalFileProvider;
        /// <summary>
        /// Set to true the first time BelbelorServices holds at least one item and never reset, so
        /// later activations skip the fetch.
        /// </summary>
        private bool _IsLoaded;

        public BelbelorServicesView()
        {
            InitializeComponent();
            _LocalFileProvider = Splat.Locator.Current.GetService<ILocalFileProvider>();

            // Everything registered here is tied to disposable, so deactivation removes these
            // handlers and subscriptions and the next activation registers them again without
            // stacking duplicates.
            this.WhenActivated(disposable =>
            {
                // The handler awaits the popup and hands its result back as the interaction
                // output, so the view model's Handle call completes only after the user dismisses
                // the error.
                Interactions.LoadingDataFailed.RegisterHandler(async v =>
                {
                    var result = await AlertPopup.Instance.ShowErrorAsync(v.Input);
                    v.SetOutput(result);
                }).DisposeWith(disposable);
                // Each handler sets an output because ReactiveUI treats an interaction whose
                // handlers never set one as unhandled.
                Interactions.LoadingDataStarted.RegisterHandler(v =>
                {
                    UserDialogs.Instance.ShowLoading();
                    v.SetOutput(Unit.Default);
                }).DisposeWith(disposable);
                Interactions.LoadingDataFinished.RegisterHandler(v =>
                {
                    UserDialogs.Instance.HideLoading();
                    v.SetOutput(new AlertEventArgs(false));
                }).DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.BelbelorServiceHtmlSource, v => v.WebView.Source)
                    .DisposeWith(disposable);

                // The web page reports a tap as "serviceId:categoryId". Messages with fewer
                // than two colon-separated parts are dropped. A non-numeric part makes long.Parse
                // throw inside the pipeline. Extra parts are ignored.
                Observable.FromEventPattern<string>(h => WebView.JavascriptAction += h, h => WebView.JavascriptAction -= h)
                       .Where(v => v.EventArgs.Split(':').Count() >= 2)
                       .Select(v =>
                       {
                           // For "12:3:9" this gives serviceId 12 and categoryId 3.
                           var item = v.EventArgs.Split(':');

                           return (serviceId: long.Parse(item[0]), categoryId: long.Parse(item[1]));
                       })
                       .InvokeCommand(ViewModel.GoToDetailBelbelorService)
                       .DisposeWith(disposable);

                // A null or empty list leaves the flag false, so the next activation fetches
                // again.
                this.WhenAnyValue(v => v.ViewModel.BelbelorServices)
                                 .Where(v => v != null && v.Any())
                                 .Subscribe(v => _IsLoaded = true)
                                 .DisposeWith(disposable);

                // Fetch only while nothing has loaded yet. The check runs after the BelbelorServices
                // subscription so a list that is already present sets the flag first.
                if (!_IsLoaded)
                {
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetBelbelorServices);
                }
            });
        }
    }
}
