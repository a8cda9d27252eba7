/*
 * Contract for showing a loading indicator, with an optional progress and message, and for hiding
 * it again.
 */
namespace TelvoZo.Droid
{
    public interface ILoadingService
    {
        void Show(string message = "");

        void Show(int progress, string message = "Loading");

        void Hide();
    }
}
