// Stand-in for ZXing.Mobile (ZXing.Net.Mobile, not served): the scanning options and camera resolution the scanner view is given.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    /// <summary>
    /// One preview size a camera offers.
    /// </summary>
    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>
    /// How a scanner looks for codes: the formats it accepts and whether it also tries the picture turned.
    /// A phone's camera takes its preview size from CameraResolutionSelector; the stand-in has no camera,
    /// so the selector is kept and not called. UseNativeScanning picks the phone's own decoder; here ZXing.Net
    /// always decodes.
    /// </summary>
    public class MobileBarcodeScanningOptions
    {
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }

        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool AutoRotate { get; set; }

        public bool UseNativeScanning { get; set; }
    }
}
