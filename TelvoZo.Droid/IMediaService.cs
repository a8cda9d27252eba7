/*
 * Contract that returns image bytes resized to a given width and height.
 */
namespace TelvoZo.Droid
{
    public interface IMediaService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
