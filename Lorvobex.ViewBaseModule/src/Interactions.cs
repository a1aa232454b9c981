/*
 * Global ReactiveUI interactions through which view models ask views to react to data loading and
 * to messages. Handlers registered by views answer each with an AlertEventArgs, except
 * LoadingDataStarted, which answers with Unit.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace Lorvobex.ViewBaseModule
{
    public static class Interactions
    {
        public static readonly Interaction<Unit, Unit> LoadingDataStarted = new Interaction<Unit, Unit>();

        public static readonly Interaction<Unit, AlertEventArgs> LoadingDataFinished =
            new Interaction<Unit, AlertEventArgs>();

        public static readonly Interaction<Exception, AlertEventArgs> LoadingDataFailed =
            new Interaction<Exception, AlertEventArgs>();

        public static readonly Interaction<AlertInfo, AlertEventArgs> ShowMessage =
            new Interaction<AlertInfo, AlertEventArgs>();

        /// <summary>
        /// Takes a title and message tuple, so both can be passed without building an AlertInfo.
        /// </summary>
        public static readonly Interaction<(string title, string message), AlertEventArgs> ShowMessageWithTitle =
            new Interaction<(string title, string message), AlertEventArgs>();
    }
}
