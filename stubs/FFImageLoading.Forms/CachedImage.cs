// Stand-in for FFImageLoading.Forms.CachedImage: an image view that keeps its settings, loads its source through
// ImageService and reports the load with DownloadStarted, Success and Finish.
using System;
using System.Collections.Generic;
using System.Threading;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
                propertyChanged: (b, o, n) => ImageService.Instance.Load((CachedImage)b));

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        int _Load;
        ImageInformation _Image;

        public event EventHandler<CachedImageEvents.DownloadStartedEventArgs> DownloadStarted;

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Shown while the source loads.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public List<ITransformation> Transformations { get; } = new List<ITransformation>();

        /// <summary>
        /// The loaded picture's size, shrunk to the constraints with its proportions kept; zero while nothing is
        /// loaded.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var image = _Image;
            if (image == null || image.OriginalWidth == 0 || image.OriginalHeight == 0)
                return new SizeRequest(Size.Zero);
            var scale = Math.Min(1, Math.Min(widthConstraint / image.OriginalWidth, heightConstraint / image.OriginalHeight));
            return new SizeRequest(new Size(image.OriginalWidth * scale, image.OriginalHeight * scale));
        }

        /// <summary>
        /// Forgets the shown picture; the number tells this load from a later one.
        /// </summary>
        internal int StartLoad()
        {
            _Image = null;
            InvalidateMeasure();
            return Interlocked.Increment(ref _Load);
        }

        internal void RaiseDownloadStarted()
        {
            DownloadStarted?.Invoke(this, new CachedImageEvents.DownloadStartedEventArgs());
        }

        /// <summary>
        /// Shows a read picture unless the source has changed since; Finish is raised either way.
        /// </summary>
        internal void EndLoad(int load, ImageInformation image)
        {
            if (image != null && load == _Load)
            {
                _Image = image;
                InvalidateMeasure();
                Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(image));
            }
            Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
        }
    }
}
