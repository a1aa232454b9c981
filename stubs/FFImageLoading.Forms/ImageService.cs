// Stand-in for FFImageLoading.ImageService: the shared loader of CachedImage sources, its configuration and its pause.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Config;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using StbImageSharp;
using Xamarin.Forms;

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly Lazy<ImageService> _Instance = new Lazy<ImageService>(() => new ImageService());

        readonly object _Lock = new object();

        /// <summary>
        /// Images whose source changed while loading was paused; they load on resume.
        /// </summary>
        readonly List<CachedImage> _Held = new List<CachedImage>();

        Configuration _Config = new Configuration();

        public static ImageService Instance => _Instance.Value;

        /// <summary>
        /// True while loading is paused (the app is in the background): new loads wait for SetExitTasksEarly(false).
        /// </summary>
        public bool ExitTasksEarly { get; private set; }

        public void Initialize(Configuration configuration)
        {
            _Config = configuration ?? new Configuration();
        }

        public void SetExitTasksEarly(bool exitTasksEarly)
        {
            CachedImage[] held;
            lock (_Lock)
            {
                ExitTasksEarly = exitTasksEarly;
                if (exitTasksEarly)
                    return;
                held = _Held.ToArray();
                _Held.Clear();
            }
            foreach (var image in held)
                Load(image);
        }

        /// <summary>
        /// Loads the image's current source: raises DownloadStarted when it downloads, Success with the picture's
        /// size when it is read, and Finish in every case.
        /// </summary>
        internal void Load(CachedImage image)
        {
            lock (_Lock)
            {
                if (ExitTasksEarly)
                {
                    if (!_Held.Contains(image))
                        _Held.Add(image);
                    return;
                }
            }
            var source = image.Source;
            var load = image.StartLoad();
            if (source == null)
                return;
            var config = _Config;
            Task.Run(async () =>
            {
                ImageInformation information = null;
                try
                {
                    information = ReadSize(await ReadBytes(source, config, image));
                }
                catch (Exception)
                {
                    // A source that can't be read or decoded shows nothing; only Finish is raised.
                }
                Raise(config, () => image.EndLoad(load, information));
            });
        }

        async Task<byte[]> ReadBytes(ImageSource source, Configuration config, CachedImage image)
        {
            switch (source)
            {
                case UriImageSource uriSource:
                    // FFImageLoading builds its own HttpClient when none is configured. This stub
                    // throws instead, so the load ends with only Finish.
                    if (config.HttpClient == null)
                        throw new InvalidOperationException("No HttpClient was given to ImageService.Initialize.");
                    Raise(config, image.RaiseDownloadStarted);
                    using (var headers = new CancellationTokenSource(TimeSpan.FromSeconds(config.HttpHeadersTimeout)))
                    using (var response = await config.HttpClient.GetAsync(uriSource.Uri, HttpCompletionOption.ResponseHeadersRead, headers.Token))
                    using (var read = new CancellationTokenSource(TimeSpan.FromSeconds(config.HttpReadTimeout)))
                    {
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsByteArrayAsync(read.Token);
                    }
                case FileImageSource fileSource:
                    return await File.ReadAllBytesAsync(fileSource.File);
                case StreamImageSource streamSource:
                    using (var stream = await streamSource.Stream(CancellationToken.None))
                    using (var memory = new MemoryStream())
                    {
                        await stream.CopyToAsync(memory);
                        return memory.ToArray();
                    }
                default:
                    throw new NotSupportedException(source.GetType().Name);
            }
        }

        static ImageInformation ReadSize(byte[] bytes)
        {
            // Only the header's width and height are read. The library decodes the whole bitmap
            // and applies the image's transformations, which this stub never does.
            var info = ImageInfo.FromStream(new MemoryStream(bytes))
                       ?? throw new InvalidDataException("Not a picture.");
            return new ImageInformation { OriginalWidth = info.Width, OriginalHeight = info.Height };
        }

        static void Raise(Configuration config, Action action)
        {
            if (config.ExecuteCallbacksOnUIThread)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }
}
