// Stand-in for Mono.Android (Xamarin.Android) and Xamarin.Forms.Platform.Android: only what TelvoZo calls.
// The Launcher plays the device: it creates the [Activity(MainLauncher = true)] and calls its OnCreate.
using System;
using System.IO;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Android.OS;

namespace Android.Content { public class Context { } }

namespace Android.OS { public sealed class Bundle { } }

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Content.Context
    {
        /// <summary>
        /// This body is empty here, while Android's own OnCreate does setup work that subclasses
        /// must reach through base.OnCreate.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
    }
}

namespace Android.Util
{
    /// <summary>
    /// This is always 160 here, unlike Android, where it is the device's own stable density and
    /// differs between devices; the scaled sizes below depend on it.
    /// </summary>
    public class DisplayMetrics { public static int DensityDeviceStable => 160; }
}

namespace Android.Graphics
{
    // A decoded image, held by System.Drawing (libgdiplus under Mono).
    public sealed class Bitmap
    {
        readonly System.Drawing.Bitmap image;
        internal Bitmap(System.Drawing.Bitmap image) { this.image = image; }
        public int Width => image.Width;
        public int Height => image.Height;
        // A decoded bitmap has the device's density (Util.DisplayMetrics.DensityDeviceStable), as on a phone.
        public int GetScaledWidth(int targetDensity) => Scale(Width, targetDensity);
        public int GetScaledHeight(int targetDensity) => Scale(Height, targetDensity);
        static int Scale(int size, int target)
        {
            int density = Util.DisplayMetrics.DensityDeviceStable;
            return (size * target + density / 2) / density;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var scaled = new System.Drawing.Bitmap(dstWidth, dstHeight);
            using (var g = System.Drawing.Graphics.FromImage(scaled))
            {
                g.InterpolationMode = filter ? InterpolationMode.HighQualityBilinear : InterpolationMode.NearestNeighbor;
                g.DrawImage(src.image, 0, 0, dstWidth, dstHeight);
            }
            return new Bitmap(scaled);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format == CompressFormat.Png) { image.Save(stream, ImageFormat.Png); return true; }
            var jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            image.Save(stream, jpeg, parameters);
            return true;
        }

        public void Recycle() => image.Dispose();

        public enum CompressFormat { Jpeg, Png }
    }

    public static class BitmapFactory
    {
        public class Options { public bool InPurgeable { get; set; } }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        // null when the bytes are not an image, as on Android
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            try
            {
                using (var ms = new MemoryStream(data, offset, length))
                using (var image = System.Drawing.Image.FromStream(ms))
                    return new Bitmap(new System.Drawing.Bitmap(image));
            }
            catch (ArgumentException) { return null; }
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Android.Content.Context Context { get; private set; }
        /// <summary>
        /// This only keeps the activity, unlike Xamarin.Forms, whose Init also sets up the platform
        /// services and renderers.
        /// </summary>
        public static void Init(Android.Content.Context activity, Bundle bundle) { Context = activity; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application) =>
            Application.Current = application ?? throw new ArgumentNullException(nameof(application));
    }
}
