// Stand-in for Microsoft.AppCenter.Crashes: handled errors are written to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Log($"Crashes.TrackError {exception?.GetType().Name}: {exception?.Message}{AppCenter.Describe(properties)}");
        }
    }
}
