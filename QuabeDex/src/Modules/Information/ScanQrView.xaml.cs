/*
 * Hosts a camera scanner limited to QR codes and passes each decoded text to the view model's
 * ScanQrCode command, dropping results while the view model is busy. While the view is active it
 * handles three loading interactions: one shows a loading dialog, one hides it, and on failure it
 * stops the scanner, shows an error popup and then builds a fresh scanner through ResetScanner.
 * The scanner field is shared by the constructor, the failure handler and OnDisappearing, which
 * stops it, detaches its handler and clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Controls;
using QuabeDex.Data.Models.Events;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ReactiveUI;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQrView : BaseContentView<ScanQrViewModel>
    {
        /// <summary>
        /// Current scanner; replaced on each ResetScanner call and set to null in OnDisappearing.
        /// </summary>
        ZXingScannerView _ScannerView;

        public ScanQrView()
        {
            InitializeComponent();
            ResetScanner();
            this.WhenActivated(disposable =>
            {
                Interactions.LoadingDataStarted.RegisterHandler(arg =>
                {
                    // Replies with Unit before the dialog is shown.
                    arg.SetOutput(Unit.Default);

                    UserDialogs.Instance.ShowLoading();
                }).DisposeWith(disposable);

                Interactions.LoadingDataFinished.RegisterHandler(arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    arg.SetOutput(new AlertEventArgs(false));
                }).DisposeWith(disposable);

                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    // Halts the scanner so no results arrive while the error popup is open.
                    _ScannerView.IsAnalyzing = false;
                    _ScannerView.IsScanning = false;

                    UserDialogs.Instance.HideLoading();
                    var confirmed = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    // The popup's result becomes the interaction's output, set only after the
                    // popup's task completes.
                    arg.SetOutput(confirmed);

                    // Swaps in a new, running scanner view rather than restarting the stopped one.
                    ResetScanner();

                }).DisposeWith(disposable);


            });

        }

        public void ResetScanner()
        {
            _ScannerView = new ZXingScannerView
            {
                Options = new MobileBarcodeScanningOptions()
                {
                    CameraResolutionSelector = SelectLowestResolutionMatchingDisplayAspectRatio,
                    PossibleFormats = new List<BarcodeFormat>()
                    {
                         BarcodeFormat.QR_CODE
                    },
                    AutoRotate = false,
                    UseNativeScanning = true
                },
                IsAnalyzing = true,
                IsScanning = true
            };

            _ScannerView.OnScanResult += ScannerView_OnScanResult;
            // The scanner becomes visible only once it is placed in ScannerContentView.
            ScannerContentView.Content = _ScannerView;

        }

        private void ScannerView_OnScanResult(Result result)
        {
            if (ViewModel.IsBusy)
            {
                return;
            }

            // A single-value observable makes InvokeCommand run the command once, and only if it
            // can execute.
            Observable.Return(result.Text)
                      .InvokeCommand(ViewModel.ScanQrCode);
        }

        /// <summary>
        /// Among resolutions whose height/width lies within 0.1 of the display ratio, picks the one
        /// whose height is closest to the display height, or null if none match. Example: portrait
        /// 1080x2340 display gives ratio 0.4615; a 1080x2400 resolution (0.45) passes with a
        /// difference of 1260.
        /// </summary>
        CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(List<CameraResolution> availableResolutions)
        {
            CameraResolution result = null;

            double aspectTolerance = 0.1;

            // In portrait the sides are swapped, so on a display taller than wide the ratio is
            // short side over long side.
            var displayOrientationHeight = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Width
                : DeviceDisplay.MainDisplayInfo.Height;
            var displayOrientationWidth = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Height
                : DeviceDisplay.MainDisplayInfo.Width;

            var targetRatio = displayOrientationHeight / displayOrientationWidth;
            var targetHeight = DeviceDisplay.MainDisplayInfo.Height;
            var minDiff = double.MaxValue;

            foreach (var r in availableResolutions.Where(r => Math.Abs((double)r.Height / r.Width - targetRatio) < aspectTolerance))
            {
                // The strict comparison keeps the first of equally close candidates.
                if (Math.Abs(r.Height - targetHeight) < minDiff)
                {
                    minDiff = Math.Abs(r.Height - targetHeight);
                    result = r;
                }
            }

            return result;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Null after an earlier OnDisappearing, so a second call does nothing.
            if (_ScannerView != null)
            {
                _ScannerView.IsAnalyzing = false;
                _ScannerView.IsScanning = false;
                _ScannerView.OnScanResult -= ScannerView_OnScanResult;
                ScannerContentView.Content = null;
                _ScannerView = null;
            }
        }
    }
}
