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
        public static string Run(ApiServerFixture server, string dataDir, params string[] commands) => RunSteps(server, dataDir, commands);

        /// <summary>
        /// As Run; an Action among the steps runs once the commands before it are carried out and
        /// their screen printed, e.g. to change the API stand-in's state between two commands.
        /// </summary>
        public static string RunSteps(ApiServerFixture server, string dataDir, params object[] steps)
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
            start.Environment["QUABEDEX_API_URL_DEVELOPMENT"] = server.ApiUrl.Replace("127.0.0.1", "localhost");
            start.Environment["QUABEDEX_DATA_DIR"] = dataDir ?? NewDataDir();
            start.Environment["QUABEDEX_HOST_QUIET_MS"] = "500";
            using (var host = Process.Start(start))
            {
                host.ErrorDataReceived += (s, e) => { };
                host.BeginErrorReadLine();
                var printed = new System.Text.StringBuilder();
                foreach (var step in steps.Append("quit"))
                {
                    if (step is Action between)
                    {
                        host.StandardInput.WriteLine("show");
                        string line;
                        while ((line = host.StandardOutput.ReadLine()) != null && line != "> show")
                            printed.AppendLine(line);
                        printed.AppendLine(line);
                        between();
                        continue;
                    }
                    host.StandardInput.WriteLine((string)step);
                }
                var output = host.StandardOutput.ReadToEndAsync();
                if (!host.WaitForExit(180000))
                    host.Kill(true);
                return printed + output.Result;
            }
        }

        public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "quabedex-tests", Guid.NewGuid().ToString("N"));

        /// <summary>The last screen printed: what follows the last typed command.</summary>
        public static string Last(string output)
        {
            // The typed "quit" is echoed too; the screen before it is the last one.
            var quit = output.LastIndexOf(Environment.NewLine + "> quit", StringComparison.Ordinal);
            output = quit < 0 ? output : output.Substring(0, quit);
            return output.Substring(output.LastIndexOf(Environment.NewLine + "> ", StringComparison.Ordinal) + 1);
        }
    }
}
