/*
 * Raises the shared loading-started, loading-finished and loading-failed interactions from a flag
 * or an exception, so view models can signal loading state in one call.
 */
using System.Reactive;
using Lorvobex.ViewBaseModule;
using System;

namespace QuabeDex.Extensions
{
    public static class InteractionExtension
    {
        public static void ShowLoading(this bool isLoading, bool subscribe = true)
        {
            // When subscribe is true, the observable returned by Handle is subscribed here. When
            // it is false, the observable is only created and then discarded.
            if (subscribe)
            {
                if (isLoading)
                    Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                else
                    Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();
            }
            else
            {
                if (isLoading)
                    Interactions.LoadingDataStarted.Handle(Unit.Default);
                else
                    Interactions.LoadingDataFinished.Handle(Unit.Default);
            }
        }

        public static void ShowLoadingError(this Exception exc, bool subscribe = true)
        {
            if (subscribe)
            {
                Interactions.LoadingDataFailed.Handle(exc).Subscribe();
            }
            else
            {
                Interactions.LoadingDataFailed.Handle(exc);
            }
        }
    }
}
