// Stand-in for Xamarin.Essentials PermissionException (thrown when the phone denies a permission).
using System;

namespace Xamarin.Essentials
{
    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
