/*
 * Declares an internal sealed attribute allowed on types, interfaces, members and delegates, with
 * two public boolean fields that default to false and a parameterless constructor; it is excluded
 * from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Lorvobex.ServiceBaseModule.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Struct |
                    AttributeTargets.Enum |
                    AttributeTargets.Constructor |
                    AttributeTargets.Method |
                    AttributeTargets.Delegate |
                    AttributeTargets.Field |
                    AttributeTargets.Property |
                    AttributeTargets.Event |
                    AttributeTargets.Interface)]
    internal sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute () {}
    }
}
