// Stand-in for the phone's outside apps opened through Xamarin.Essentials (browser, launcher, maps,
// dialer, share sheet, clipboard): each call is recorded for the host to show.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every outside action the app asked for, in order, e.g. "Browser.Open https://...".
    /// </summary>
    public static class DeviceActions
    {
        private static readonly List<string> _Calls = new List<string>();

        public static event EventHandler<string> Called;

        public static IReadOnlyList<string> Calls
        {
            get { lock (_Calls) return _Calls.ToArray(); }
        }

        internal static Task Record(string call)
        {
            lock (_Calls)
                _Calls.Add(call);
            Called?.Invoke(null, call);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(Uri uri) => OpenAsync(uri?.AbsoluteUri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri?.AbsoluteUri, launchMode);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            return DeviceActions.Record($"Browser.Open ({launchMode}) {uri}");
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri) => OpenAsync(uri?.AbsoluteUri);

        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            return DeviceActions.Record($"Launcher.Open {uri}");
        }
    }

    public enum NavigationMode
    {
        None,
        Driving
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options) =>
            DeviceActions.Record($"Map.Open {location.Latitude},{location.Longitude} {options?.Name} ({options?.NavigationMode})");
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceActions.Record($"PhoneDialer.Open {number}");
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request) =>
            DeviceActions.Record($"Share.Request {request.Title}: {request.Text} {request.Uri}");
    }

    /// <summary>
    /// Keeps the copied text, so the host can show it.
    /// </summary>
    public static class Clipboard
    {
        public static string Text { get; private set; }

        /// <summary>
        /// Xamarin.Essentials writes the system clipboard and has no Text property; here the text
        /// is only kept in Text.
        /// </summary>
        public static Task SetTextAsync(string text)
        {
            Text = text;
            return DeviceActions.Record($"Clipboard.SetText {text}");
        }
    }
}
