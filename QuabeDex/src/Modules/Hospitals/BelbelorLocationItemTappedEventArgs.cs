/*
 * Carries the hospital whose location item was tapped, so an event handler can read it.
 */
using QuabeDex.Data.Models.Hospitals;
using System;

namespace QuabeDex.Modules.Hospitals
{
    public class BelbelorLocationItemTappedEventArgs : EventArgs
    {
        public Hospital Hospital { get; }

        public BelbelorLocationItemTappedEventArgs(Hospital hospital)
        {
            Hospital = hospital;
        }
    }
}
