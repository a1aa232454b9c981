using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Splat;

namespace QuabeDex.Commons
{
    /// <summary>
    /// Splat logger that hands the app's warnings and errors to App Center: a logged exception goes
    /// to Crashes as a handled error, a message without one to Analytics as an event named for its
    /// level. Debug and info lines go to the debug output only.
    /// </summary>
    public class AppCenterLogger : ILogger
    {
        public LogLevel Level { get; set; } = LogLevel.Debug;

        public void Write(string message, LogLevel logLevel)
        {
            Write(null, message, null, logLevel);
        }

        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            Write(exception, message, null, logLevel);
        }

        public void Write(string message, Type type, LogLevel logLevel)
        {
            Write(null, message, type, logLevel);
        }

        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
        {
            if (logLevel < Level)
                return;

            if (logLevel < LogLevel.Warn)
            {
                System.Diagnostics.Debug.WriteLine($"[{logLevel}] {type?.Name}: {message} {exception}");
                return;
            }

            var properties = new Dictionary<string, string>
            {
                { "level", logLevel.ToString() },
                { "message", message }
            };
            if (type != null)
                properties.Add("type", type.Name);

            if (exception != null)
                Crashes.TrackError(exception, properties);
            else
                Analytics.TrackEvent(logLevel.ToString(), properties);
        }
    }
}
