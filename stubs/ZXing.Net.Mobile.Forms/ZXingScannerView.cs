// Stand-in for ZXing.Net.Mobile.Forms: the scanner view has no camera of its own; whoever plays the
// camera hands it pictures through ShowPicture, which decodes them with ZXing.Net and raises
// OnScanResult while IsScanning is on.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; }

        // A handed-in picture is always in focus.
        public void AutoFocus()
        {
        }

        public void ShowPicture(byte[] rgb24Pixels, int width, int height)
        {
            if (!IsScanning)
                return;
            var result = new BarcodeReaderGeneric().Decode(
                new RGBLuminanceSource(rgb24Pixels, width, height, RGBLuminanceSource.BitmapFormat.RGB24));
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}

namespace ZXing.Mobile
{
    public class CameraResolution
    {
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }
}
