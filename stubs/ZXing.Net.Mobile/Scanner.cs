// Stand-in for ZXing.Net.Mobile (+ .Forms): only what TelvoZo calls. The scanner page's camera is played by the
// Launcher ("scan <image file>"): the image is decoded by the real ZXing.Net (System.Drawing BarcodeReader).
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions { public List<BarcodeFormat> PossibleFormats { get; set; } }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        readonly MobileBarcodeScanningOptions options;
        readonly Label top = new Label(), bottom = new Label(); // the default overlay, when none is given

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
            Content = customOverlay ?? new StackLayout { Children = { top, bottom } };
            IsScanning = true;
        }

        public bool IsScanning { get; set; }
        public string DefaultOverlayTopText { get => top.Text; set => top.Text = value; }
        public string DefaultOverlayBottomText { get => bottom.Text; set => bottom.Text = value; }
        public event ScanResultDelegate OnScanResult;

        // device: the camera sees the image in this file. Raises OnScanResult (while IsScanning) with what it
        // decodes; returns that result, or null when no barcode of the wanted formats is found.
        public Result Scan(string file)
        {
            using (var image = new System.Drawing.Bitmap(file))
            {
                var reader = new BarcodeReader { AutoRotate = true };
                reader.Options.TryHarder = true;
                if (options.PossibleFormats != null) reader.Options.PossibleFormats = options.PossibleFormats;
                var result = reader.Decode(image);
                if (result != null && IsScanning) OnScanResult?.Invoke(result);
                return result;
            }
        }
    }
}
