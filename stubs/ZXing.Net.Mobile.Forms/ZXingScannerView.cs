// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerView (not served): instead of a camera, the host hands a picture
// file to ScanImageFile, which decodes it with ZXing.Net and raises OnScanResult on each view that is scanning.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        /// <summary>
        /// The views whose camera is on (IsScanning), in the order they started.
        /// </summary>
        static readonly List<ZXingScannerView> _Scanning = new List<ZXingScannerView>();

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanningChanged((bool)n));

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), null);

        public event ScanResultDelegate OnScanResult;

        /// <summary>
        /// The camera is on.
        /// </summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>
        /// Frames are decoded; false keeps the camera on but sends no result.
        /// </summary>
        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        void ScanningChanged(bool isScanning)
        {
            lock (_Scanning)
            {
                _Scanning.Remove(this);
                if (isScanning)
                    _Scanning.Add(this);
            }
        }

        /// <summary>
        /// What the camera would see: decodes the picture at path (PNG, JPEG, BMP, GIF, TGA, PSD, HDR) and
        /// sends the code to every view that is scanning and analyzing, with that view's options. Returns the
        /// first view's result, or null when no view is scanning or no code of the wanted formats is in the
        /// picture.
        /// </summary>
        public static Result ScanImageFile(string path)
        {
            ZXingScannerView[] views;
            lock (_Scanning)
                views = _Scanning.Where(x => x.IsAnalyzing).ToArray();
            if (views.Length == 0)
                return null;

            ImageResult image;
            using (var stream = File.OpenRead(path))
                image = ImageResult.FromStream(stream, ColorComponents.Grey);

            Result first = null;
            foreach (var view in views)
            {
                var result = view.Decode(image);
                if (result == null)
                    continue;
                first ??= result;
                view.OnScanResult?.Invoke(result);
            }
            return first;
        }

        Result Decode(ImageResult image)
        {
            var options = Options ?? new MobileBarcodeScanningOptions();
            var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
            if (options.PossibleFormats?.Count > 0)
                reader.Options.PossibleFormats = options.PossibleFormats;
            return reader.Decode(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.Gray8);
        }
    }
}
