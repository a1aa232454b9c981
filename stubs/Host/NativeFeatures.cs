// Stand-ins for QuabeDex.Droid's Android classes behind QuabeDex.NativeFeatures: the host is the phone.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Config;
using Lorvobex.ServiceBaseModule.Infrastructure.HttpTools;
using QuabeDex.Common.Enums;
using QuabeDex.NativeFeatures;
using Xamarin.Forms;
using Environment = Lorvobex.Configuration.Environment;

namespace QuabeDex.Host
{
    class HostApplicationProcess : IApplicationProcess
    {
        public void Terminate()
        {
            Console.WriteLine("[device] the app's process ended");
            System.Environment.Exit(0);
        }
    }

    class HostDeviceDisplay : QuabeDex.NativeFeatures.IDeviceDisplay
    {
        /// <summary>
        /// A fixed 6 inches, whatever screen the host has; a real device reports the size of its
        /// own display.
        /// </summary>
        public double GetScreenSizeInInches() => 6.0;
    }

    class HostLocalFileProvider : ILocalFileProvider
    {
        readonly string _rootDir = Path.Combine(Path.GetTempPath(), "quabedex-host", "pdf");

        public string GetBasePath() => "file://" + AppContext.BaseDirectory;

        public async Task<string> SaveFileToStorage(Stream stream, string fileName)
        {
            Directory.CreateDirectory(_rootDir);
            var filePath = Path.Combine(_rootDir, fileName);
            using (var file = File.Create(filePath))
                await stream.CopyToAsync(file);
            return filePath;
        }
    }

    class HostPlatformEnvironment : IPlatformEnvironment
    {
        public Task<Theme> GetOperatingSystemTheme() => Task.FromResult(Theme.Light);

        /// <summary>As on the phone: a plain client, or in Development one through HttpAuthenticationHandler; callbacks on the UI thread.</summary>
        public void SetFFImageHttpClient(Environment env)
        {
            var configuration = new Configuration
            {
                HttpClient = env != Environment.Development ? new HttpClient() : new HttpClient(new HttpAuthenticationHandler(new HttpClientHandler())),
                ExecuteCallbacksOnUIThread = true
            };
            ImageService.Instance.Initialize(configuration);
        }
    }

    class HostScreenShot : IScreenShot
    {
        /// <summary>Nothing is drawn here, so the picture is the text of the view, or of the screen.</summary>
        public Task<byte[]> Capture(View view = null) => Task.FromResult(System.Text.Encoding.UTF8.GetBytes(view == null ? Program.Show() : new Screen().Render(view)));

        public async Task<(bool success, string messageOrPath)> CaptureAndSave(View view = null, string fileName = null)
        {
            var path = Path.Combine(Path.GetTempPath(), "quabedex-host", fileName ?? "screenshot.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await File.WriteAllBytesAsync(path, await Capture(view));
            return (true, path);
        }
    }
}
