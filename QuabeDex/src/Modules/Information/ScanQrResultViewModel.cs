/*
 * View model for the screen shown after a QR check-in: it copies the scanned event's title, image
 * and description (wrapped as centered HTML) from the given check-in into read-only properties. It
 * also offers commands to close the modal and to share the event. Services not passed in are
 * resolved from the Splat locator, and an analytics event is sent whenever the view is activated.
 */
using QuabeDex.Common;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Events;
using QuabeDex.NativeFeatures;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using RxNavigation;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information
{
    public class ScanQrResultViewModel : BaseViewModel
    {
        private readonly ILocalFileProvider _LocalFileProvider;

        public ScanQrResultViewModel(CheckInEvent checkinEvent
            , ILocalFileProvider localFileProvider = null
            , IViewStackService viewStackService = null
            , IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "After Check-In Event")
        {
            // Resolved first because the HTML source below needs its base path.
            _LocalFileProvider = localFileProvider ?? Locator.Current.GetService<ILocalFileProvider>();

            EventName = checkinEvent.ScannedEvent.Title;
            // The base path lets relative links or images in the description load from local
            // files.
            Content = new HtmlWebViewSource()
            {
                BaseUrl = _LocalFileProvider.GetBasePath(),
                Html = HtmlHelper.WrapHtmlCenter(checkinEvent.ScannedEvent.Description),
            };
            ImageUri = checkinEvent.ScannedEvent.Image;

            CloseEvent = ReactiveCommand.CreateFromObservable(() => ViewStackService.PopModal());
            // The share request sends the check-in's share URL along with the event's share text
            // and title.
            ShareEvent = ReactiveCommand.CreateFromTask(() => Share.RequestAsync(new ShareTextRequest()
            {
                Uri = checkinEvent.ShareUrl.AbsoluteUri,
                Text = checkinEvent.ScannedEvent.ShareText,
                Title = checkinEvent.ScannedEvent.Title
            }));

            this.WhenActivated(disposable => FirebaseAnalyticService.SendEvent("after_check_in_event", new Dictionary<string, string> {
                {"check_in_event_id", checkinEvent.Id.ToString()},
                {"event_id", checkinEvent.ScannedEvent?.Id.ToString()},
                {"event_name", checkinEvent.ScannedEvent?.Title}
            }));
        }

        public string EventName { get; }

        public HtmlWebViewSource Content { get; }

        public Uri ImageUri { get; }

        public ReactiveCommand<Unit, Unit> ShareEvent { get; }

        public ReactiveCommand<Unit, Unit> CloseEvent { get; }
    }
}
