/*
 * Reports a light or dark theme from the app's night UI mode, and sets up the FFImageLoading
 * service. The setup uses fixed 300 timeouts and a 360-day disk cache that ignores HTTP cache
 * headers. The HTTP client it uses depends on the environment. The configuration is built in full
 * before ImageService.Initialize receives it.
 */
using Android.Content.Res;
using FFImageLoading;
using FFImageLoading.Config;
using QuabeDex.Common.Enums;
using QuabeDex.NativeFeatures;
using Plugin.CurrentActivity;
using Lorvobex.Configuration;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Environment = Lorvobex.Configuration.Environment;
using Lorvobex.ServiceBaseModule;
using Xamarin.Android.Net;
using Lorvobex.ServiceBaseModule.Infrastructure.HttpTools;

namespace QuabeDex.Droid.NativeFeatures
{
    public class PlatformEnvironment : IPlatformEnvironment
    {
        public Task<Theme> GetOperatingSystemTheme()
        {
            // The night bits are read only at SDK level 8 and above; lower levels report Light.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 8)
            {
                // NightMask keeps only the night-mode bits, so other UI mode flags don't change
                // the result.
                switch (CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask)
                {
                    case UiMode.NightNo:
                        return Task.FromResult(Theme.Light);
                    case UiMode.NightYes:
                        return Task.FromResult(Theme.Dark);
                    default:
                        // Any other masked value, such as undefined, throws instead of falling
                        // back to a theme.
                        throw new NotSupportedException($"UiMode {(CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask)} not supported");
                }
            }
            return Task.FromResult(Theme.Light);
        }

        public void SetFFImageHttpClient(Environment env)
        {
            var imageService = ImageService.Instance;
            var configuration = new Configuration()
            {
                HttpHeadersTimeout = 300,
                HttpReadTimeout = 300,
                DiskCacheDuration = TimeSpan.FromDays(360),
                TryToReadDiskCacheDurationFromHttpHeaders = false,
                ClearMemoryCacheOnOutOfMemory = true,
                BitmapOptimizations = true
            };

            // Development wraps the Android handler in HttpAuthenticationHandler, and other
            // environments use it directly. Both get a five-minute connect timeout and
            // gzip/deflate decompression.
            if (env != Environment.Development)
                configuration.HttpClient = new HttpClient(new AndroidClientHandler()
                {
                    ConnectTimeout = TimeSpan.FromMinutes(5),
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
                });
            else
                configuration.HttpClient = new HttpClient(new HttpAuthenticationHandler(new AndroidClientHandler()
                {
                    ConnectTimeout = TimeSpan.FromMinutes(5),
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
                }, null, null, null));
            configuration.ExecuteCallbacksOnUIThread = true;
            // Settings added after this call are not part of the configuration passed in.
            imageService.Initialize(configuration);
        }
    }
}
