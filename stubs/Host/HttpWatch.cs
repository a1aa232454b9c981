// The host waits for the app's web requests before it prints the screen: HttpClient's own
// diagnostic events count the requests under way.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace QuabeDex.Host
{
    static class HttpWatch
    {
        static int _InFlight;
        static long _LastEnd = DateTime.UtcNow.Ticks;

        /// <summary>True when no request is under way and none ended within <paramref name="quiet"/>.</summary>
        public static bool Idle(TimeSpan quiet) =>
            Volatile.Read(ref _InFlight) <= 0 && DateTime.UtcNow.Ticks - Interlocked.Read(ref _LastEnd) >= quiet.Ticks;

        public static void Install() =>
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                            Interlocked.Increment(ref _InFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                        {
                            Interlocked.Decrement(ref _InFlight);
                            Interlocked.Exchange(ref _LastEnd, DateTime.UtcNow.Ticks);
                        }
                    }), (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }));

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> _OnNext;
            public Observer(Action<T> onNext) { _OnNext = onNext; }
            public void OnNext(T value) => _OnNext(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
