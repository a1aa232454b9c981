// Stand-in for Microsoft.AppCenter's AppCenter: starting the SDK only writes a line to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Logs the services named; the app secret is not sent anywhere, nor written out.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Log($"Start({string.Join(", ", services.Select(x => x.Name))})");
        }

        internal static void Log(string line)
        {
            Console.Error.WriteLine($"[AppCenter] {line}");
        }

        internal static string Describe(IDictionary<string, string> properties)
        {
            return properties == null || properties.Count == 0
                ? ""
                : " {" + string.Join(", ", properties.Select(x => $"{x.Key}={x.Value}")) + "}";
        }
    }
}
