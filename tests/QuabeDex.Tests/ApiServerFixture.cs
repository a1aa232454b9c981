/*
 * Starts the API server as a separate process for a whole test collection, waits until it answers,
 * and only then points the app at it and at a new data folder through process environment
 * variables. The constructor finds the built server DLL by walking up from the test output folder
 * and reserves a free loopback port. It then launches the server through the dotnet host, with
 * standard output kept as the request log and standard error as a start log, and polls the auth
 * route until it succeeds or time runs out. xUnit makes one instance through ApiServerCollection
 * and calls Dispose when the collection ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace QuabeDex.Tests
{
    /// <summary>
    /// Starts the API stand-in (stubs/ApiServer, built beside the tests) on a free local port for the
    /// tests of the collection, points the app at it through QUABEDEX_API_URL and its caches and
    /// settings at a new QUABEDEX_DATA_DIR, and stops it afterwards.
    /// Use: [Collection(ApiServerFixture.Collection)] on the test class.
    /// </summary>
    public class ApiServerFixture : IDisposable
    {
        public const string Collection = "ApiServer";

        /// <summary>
        /// Owned by this fixture from construction on; Dispose kills the process and releases it.
        /// </summary>
        private readonly Process _Server;
        /// <summary>
        /// Filled from the server's standard output on background reader threads while tests read
        /// Requests, so every append and read locks on this builder.
        /// </summary>
        private readonly System.Text.StringBuilder _Requests = new System.Text.StringBuilder();

        /// <summary>
        /// The requests the stand-in served so far, one "METHOD /path?query -> STATUS" a line.
        /// </summary>
        public string Requests { get { lock (_Requests) return _Requests.ToString(); } }

        /// <summary>
        /// The app's API base address, e.g. http://127.0.0.1:PORT/api.
        /// </summary>
        public string ApiUrl { get; }

        public ApiServerFixture()
        {
            // The test assembly's own build configuration selects the matching server bin folder
            // (for example Debug or Release), so tests and server come from the same build;
            // "Debug" is used when the attribute is absent.
            var configuration = typeof(ApiServerFixture).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? "Debug";
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // If no ancestor folder holds stubs/ApiServer, root ends as null and the path falls
            // back to the current folder, so a missing build shows up as the start error below and
            // not as a null reference here.
            while (root != null && !Directory.Exists(Path.Combine(root.FullName, "stubs", "ApiServer")))
                root = root.Parent;
            var dll = Path.Combine(root?.FullName ?? ".", "stubs", "ApiServer", "bin", configuration, "net10.0", "ApiServer.dll");

            // Binding to port 0 lets the OS pick a free loopback port; the listener is stopped
            // right away so the server can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var address = $"http://127.0.0.1:{port}";

            // DOTNET_HOST_PATH, when set, names the dotnet executable to use; otherwise "dotnet"
            // is looked up on the PATH.
            var start = new ProcessStartInfo(System.Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // ArgumentList passes each entry as one argument, so a DLL path with spaces is not
            // split.
            foreach (var argument in new[] { dll, "--urls", address })
                start.ArgumentList.Add(argument);
            _Server = Process.Start(start);
            var log = new System.Text.StringBuilder();
            // Each line the server prints counts as one served request; the final null Data at end
            // of stream only appends an empty line.
            _Server.OutputDataReceived += (s, e) => { lock (_Requests) _Requests.AppendLine(e.Data); };
            // Standard error is kept solely to be shown in the start-failure message.
            _Server.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            // Both redirected streams are read asynchronously from here on, so a full pipe cannot
            // stall the server while the loop below waits.
            _Server.BeginOutputReadLine();
            _Server.BeginErrorReadLine();

            ApiUrl = address + "/api";
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                // Polls every 200 ms. waited counts only the sleeps and not the up-to-2-second
                // request timeouts, so a server that never answers can take far longer than 60 s
                // in real time: each failed try adds 200 to waited but may last 2.2 s.
                for (var waited = 0; ; waited += 200)
                {
                    try
                    {
                        // Any success status from GET /auth means ready. Blocking on .Result wraps
                        // refused connections and timeouts in AggregateException, which is
                        // swallowed so polling continues. A non-success status also just retries.
                        if (client.GetAsync(ApiUrl + "/auth").Result.IsSuccessStatusCode)
                            break;
                    }
                    catch (AggregateException)
                    {
                    }
                    // Gives up when the process has exited (for example, the DLL is missing) or
                    // after more than 60000 ms of sleeps. Dispose runs first so no server is left
                    // behind, then the start log goes into the exception.
                    if (_Server.HasExited || waited > 60000)
                    {
                        Dispose();
                        lock (log)
                            throw new InvalidOperationException($"The API stand-in did not start from {dll}:\n{log}");
                    }
                    Thread.Sleep(200);
                }
            }

            // Set only after the server answers, and for the whole test process; the data folder
            // is a new GUID-named folder under the temp directory.
            System.Environment.SetEnvironmentVariable("QUABEDEX_API_URL", ApiUrl);
            System.Environment.SetEnvironmentVariable("QUABEDEX_DATA_DIR", Path.Combine(Path.GetTempPath(), "quabedex-tests", Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Kill(true) ends the whole process tree. WaitForExit and Dispose run also when the server
        /// has already exited, as on the constructor's failure path.
        /// </summary>
        public void Dispose()
        {
            if (!_Server.HasExited)
                _Server.Kill(true);
            _Server.WaitForExit();
            _Server.Dispose();
        }
    }

    /// <summary>
    /// Binds the collection name to the fixture, so every test class marked with that collection
    /// shares one server.
    /// </summary>
    [CollectionDefinition(ApiServerFixture.Collection)]
    public class ApiServerCollection : ICollectionFixture<ApiServerFixture>
    {
    }
}
