// Stand-in for Xamarin.Essentials MainThread (the phone's UI thread): runs through a dispatcher the host sets.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>
        /// How an action reaches the host's main thread; by default it runs at once on the caller's thread.
        /// </summary>
        public static Action<Action> Dispatcher { get; set; } = action => action();

        public static void BeginInvokeOnMainThread(Action action) => Dispatcher(action);
    }
}
