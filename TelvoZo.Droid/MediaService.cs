/*
 * Rescales encoded image bytes so the longer side matches the target for that side, keeping the
 * aspect ratio, and returns the result as PNG bytes.
 */
using System.Linq;
using Xamarin.Forms;
using TelvoZo.Droid;
using System.IO;
using Android.Graphics;

[assembly: Xamarin.Forms.Dependency(typeof(MediaService))]

namespace TelvoZo.Droid
{
    public class MediaService : IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {

            // Load the bitmap 
            BitmapFactory.Options options = new BitmapFactory.Options(); // Create object of bitmapfactory's option method for further option use
            options.InPurgeable = true; // inPurgeable is used to free up memory while required
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            float newHeight = 0;
            float newWidth = 0;
            var originalHeight = originalImage.Height;
            var originalWidth = originalImage.Width;
            byte[] bitmapData;

            // A portrait image is fitted by height and any other, square included, by width,
            // ignoring the other target; the int sides divide by the float target in float
            // arithmetic. For 4000 wide by 3000 high with width 800, sizeFactor is 5 and the
            // height becomes 600.
            if (originalHeight > originalWidth)
            {
                newHeight = height;
                float sizeFactor = originalHeight / height;
                newWidth = originalWidth / sizeFactor;
            }
            else
            {
                newWidth = width;
                float sizeFactor = originalWidth / width;
                newHeight = originalHeight / sizeFactor;
            }


            // Fractional sizes are truncated, so 533.3 becomes 533.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, true);
            // Each bitmap is recycled right after its last use to free its pixel memory.
            originalImage.Recycle();

            using (MemoryStream ms = new MemoryStream())
            {
                // PNG is lossless, so the quality argument of 100 has no effect.
                resizedImage.Compress(Bitmap.CompressFormat.Png, 100, ms);
                resizedImage.Recycle();
                bitmapData = ms.ToArray();
            }
            return bitmapData;
        }
    }
}
