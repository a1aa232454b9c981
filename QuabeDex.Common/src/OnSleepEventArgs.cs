/*
 * Defines an event-argument type that carries no data beyond EventArgs.
 */
namespace QuabeDex.Common {
    using System;

    public class OnSleepEventArgs : EventArgs {
        public OnSleepEventArgs() {
        }
    }
}
