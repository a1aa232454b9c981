// Stand-in for FFImageLoading.Config.Configuration: the settings ImageService.Initialize is given.
using System;
using System.Net.Http;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        /// <summary>
        /// The client that downloads pictures named by a web address. Without one nothing is downloaded, so the
        /// stand-in never reaches an address unless the host hands it a client.
        /// </summary>
        public HttpClient HttpClient { get; set; }

        /// <summary>
        /// Seconds to wait for the response headers.
        /// </summary>
        public int HttpHeadersTimeout { get; set; } = 15;

        /// <summary>
        /// Seconds to wait for the picture's bytes.
        /// </summary>
        public int HttpReadTimeout { get; set; } = 30;

        /// <summary>
        /// Success, DownloadStarted and Finish are raised on the main thread.
        /// </summary>
        public bool ExecuteCallbacksOnUIThread { get; set; }

        // Kept for the phone's image cache and bitmap decoder; the stand-in neither caches nor draws.
        public TimeSpan DiskCacheDuration { get; set; } = TimeSpan.FromDays(30);

        public bool TryToReadDiskCacheDurationFromHttpHeaders { get; set; } = true;

        public bool ClearMemoryCacheOnOutOfMemory { get; set; } = true;

        public bool BitmapOptimizations { get; set; } = true;
    }
}
