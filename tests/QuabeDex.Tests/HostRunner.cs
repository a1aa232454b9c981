using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace QuabeDex.Tests
{
    /// <summary>
    /// Runs the app as its user does: the host (stubs/Host) as its own process against the API
    /// stand-in, the commands typed on its standard input; what it printed is the screen.
    /// </summary>
    public static class HostRunner
    {
        /// <summary>
        /// Starts the app with its settings and caches in <paramref name="dataDir"/> (a new folder
        /// when null), types the commands, quits, and gives back all it printed.
        /// </summary>
        public static string Run(ApiServerFixture server, string dataDir, params string[] commands)
        {
            var configuration = typeof(HostRunner).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? "Debug";
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "Host")))
                root = root.Parent;
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(root.FullName, "stubs", "Host", "bin", configuration, "net10.0", "QuabeDex.Host.dll"));
            start.Environment["QUABEDEX_API_URL"] = server.ApiUrl;
            start.Environment["QUABEDEX_DATA_DIR"] = dataDir ?? NewDataDir();
            start.Environment["QUABEDEX_HOST_QUIET_MS"] = "300";
            using (var host = Process.Start(start))
            {
                host.ErrorDataReceived += (s, e) => { };
                host.BeginErrorReadLine();
                foreach (var command in commands.Append("quit"))
                    host.StandardInput.WriteLine(command);
                var output = host.StandardOutput.ReadToEndAsync();
                if (!host.WaitForExit(180000))
                    host.Kill(true);
                return output.Result;
            }
        }

        public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "quabedex-tests", Guid.NewGuid().ToString("N"));

        /// <summary>The last screen printed: what follows the last typed command.</summary>
        public static string Last(string output)
        {
            // The closing "quit" is echoed too, with no screen after it.
            output = output.EndsWith("> quit" + Environment.NewLine, StringComparison.Ordinal) ? output.Substring(0, output.Length - ("> quit" + Environment.NewLine).Length) : output;
            return output.Substring(output.LastIndexOf(Environment.NewLine + "> ", StringComparison.Ordinal) + 1);
        }
    }
}
