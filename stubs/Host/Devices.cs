// The host's device side: the stand-ins' inputs (a picture, a QR image, a location, a push
// notification, the network, a sign-in account, closing a dialog) typed as commands, and their
// outputs (dialogs, popups, browser and phone calls) printed on the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ServiceBaseModule;
using Plugin.FirebasePushNotification;
using QuabeDex.NativeFeatures;
using Rg.Plugins.Popup.Services;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuabeDex.Host
{
    public static partial class Program
    {
        public const string DeviceHelp =
            "device: dismiss | picture PATH | qr PATH | location LAT LON | offline | online | account EMAIL FIRST LAST | " +
            "push token TOKEN | push receive key=value;... | push open key=value;... | sleep | resume";

        const string PushTokenKey = "host.firebase.token";

        static readonly SignIn.FacebookLoginService Facebook = new SignIn.FacebookLoginService();
        static readonly SignIn.GoogleLoginService Google = new SignIn.GoogleLoginService();

        /// <summary>What MainActivity registers and sets up for the shared code before the app starts.</summary>
        static void InstallDevices()
        {
            ReactiveUI.XamForms.ActivationForViewFetcher.Register();
            // Xamarin.Essentials' MainThread has no settable dispatcher. Here its main-thread work
            // is posted to the host's UI queue instead of Android's looper.
            MainThread.Dispatcher = action => Ui.Post(_ => action(), null);
            Locator.CurrentMutable.RegisterConstant<IApplicationProcess>(new HostApplicationProcess());
            Locator.CurrentMutable.RegisterConstant<QuabeDex.NativeFeatures.IDeviceDisplay>(new HostDeviceDisplay());
            Locator.CurrentMutable.RegisterConstant<ILocalFileProvider>(new HostLocalFileProvider());
            Locator.CurrentMutable.RegisterConstant<IPlatformEnvironment>(new HostPlatformEnvironment());
            Locator.CurrentMutable.RegisterConstant<IScreenShot>(new HostScreenShot());
            Locator.CurrentMutable.RegisterConstant<IFirebaseAnalyticService>(new FirebaseAnalyticService());
            Locator.CurrentMutable.RegisterConstant<IFacebookLoginService>(Facebook);
            Locator.CurrentMutable.RegisterConstant<IGoogleLoginService>(Google);
            new HostPlatformEnvironment().SetFFImageHttpClient(Lorvobex.Configuration.Environment.Production);
            // Firebase keeps the device's token across starts (in the app's storage, as on Android).
            var pushToken = Preferences.Get(PushTokenKey, null);
            if (pushToken != null) CrossFirebasePushNotification.Current.RaiseTokenRefresh(pushToken);
            DeviceActions.Called += (s, call) => Console.WriteLine("[device] " + call);
            UserDialogs.Shown += (s, dialog) => { if (dialog.Kind != UserDialogKind.Loading) Console.WriteLine("[dialog] " + dialog); };
            // A page's DisplayActionSheet: its buttons are listed, `pick sheet N` answers (past the last, its cancel).
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(Ui, Page.ActionSheetSignalName, (page, sheet) =>
            {
                Sheet = sheet;
                Console.WriteLine("[sheet] " + string.Join(" | ", sheet.Buttons.Select((b, i) => i + ":" + b)) + " | " + sheet.Buttons.Count() + ":" + sheet.Cancel);
            });
        }

        static Xamarin.Forms.Internals.ActionSheetArguments Sheet;

        /// <summary>What a page asked of the platform before it had one (its sheets and alerts), sent now as the phone's renderer does; false when nothing waited.</summary>
        static bool SendPageRequests()
        {
            var field = typeof(Page).GetField("_pendingActions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var waiting = _visible.Concat(Popups()).Select(page => field?.GetValue(page) as List<Action>).Where(x => x != null && x.Count > 0).ToList();
            foreach (var actions in waiting)
            {
                var run = actions.ToList();
                actions.Clear();
                run.ForEach(action => action());
            }
            return waiting.Count > 0;
        }

        static IReadOnlyList<Page> Popups() => PopupNavigation.Instance.PopupStack;

        /// <summary>The phone's back key: an open alert closes first, then the top popup, else the page handles it.</summary>
        static bool Back()
        {
            var alert = UserDialogs.Open.LastOrDefault(x => x.Kind == UserDialogKind.Alert);
            if (alert != null) { alert.Dismiss(); return true; }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup == null) return false;
            if (!popup.SendBackButtonPressed()) PopupNavigation.Instance.PopAsync();
            return true;
        }

        static bool Device(string command, string arg1, string rest)
        {
            switch (command)
            {
                case "help": Console.WriteLine("tap NAME [N] | type NAME TEXT | pick NAME N (pick tabs N, pick sheet N) | scroll LIST | back | show | wait SECONDS | quit" + Environment.NewLine + DeviceHelp); return true;
                case "dismiss": UserDialogs.Open.LastOrDefault(x => x.Kind == UserDialogKind.Alert)?.Dismiss(); return true;
                // Plugin.Media has no PicturePath. The next photo the app takes or picks is the
                // file named here, not one from the camera or gallery.
                case "picture": Plugin.Media.CrossMedia.PicturePath = arg1; return true;
                case "qr":
                    // ZXing's Forms scanner view scans camera frames and has no ScanImageFile.
                    // Here a code is read from a file and only printed.
                    try { Console.WriteLine("[scanner] " + (ZXing.Net.Mobile.Forms.ZXingScannerView.ScanImageFile(arg1)?.Text ?? "no code read")); }
                    catch (Exception e) { Console.WriteLine("[scanner] " + e.Message); }
                    return true;
                case "location":
                    // Xamarin.Essentials' Geolocation has no settable Current. The host sets the
                    // position here instead of reading a GPS fix.
                    Geolocation.Current = new Location(double.Parse(arg1), double.Parse(rest));
                    return true;
                // Xamarin.Essentials' Connectivity only reports the network and cannot be set.
                // These two commands switch what the stub reports.
                case "offline": Connectivity.SetNetworkAccess(NetworkAccess.None); return true;
                case "online": Connectivity.SetNetworkAccess(NetworkAccess.Internet); return true;
                case "account":
                    var names = (rest ?? "").Split(' ', 2);
                    var account = new Account { Email = arg1, Username = arg1, FirstName = names[0], LastName = names.Length > 1 ? names[1] : null, ID = arg1, Token = Guid.NewGuid().ToString("N") };
                    Facebook.Account = account;
                    Google.Account = account;
                    return true;
                case "push":
                    var data = (rest ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Split('=', 2)).ToDictionary(x => x[0].Trim(), x => (object)(x.Length > 1 ? x[1].Trim() : ""));
                    switch (arg1)
                    {
                        case "token":
                            Preferences.Set(PushTokenKey, rest);
                            CrossFirebasePushNotification.Current.RaiseTokenRefresh(rest);
                            return true;
                        case "receive": CrossFirebasePushNotification.Current.RaiseReceived(data); return true;
                        case "open": CrossFirebasePushNotification.Current.RaiseOpened(data); return true;
                    }
                    return false;
                default: return false;
            }
        }
    }
}
