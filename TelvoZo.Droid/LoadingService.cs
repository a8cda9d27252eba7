/*
 * Shows and hides a modal AndHUD overlay with a black mask, registered through the Dependency
 * attribute so shared code can resolve it as ILoadingService. Each call is queued to the main
 * thread, because the overlay is a UI element and callers may run on other threads.
 */
using Xamarin.Forms;
using TelvoZo.Droid;
using Android;
using Android.App;
using Android.Graphics;
using Android.Content;
using AndroidHUD;

[assembly: Xamarin.Forms.Dependency(typeof(LoadingService))]

namespace TelvoZo.Droid
{
    public class LoadingService : ILoadingService
    {
        public LoadingService()
        {
        }

        public void Show(string message = "")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AndHUD.Shared.Show(Forms.Context, message, maskType: MaskType.Black);
            });
        }

        public void Hide()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AndHUD.Shared.Dismiss(Forms.Context);
            });
        }

        public void Show(int progress, string message = "Loading")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AndHUD.Shared.Show(Forms.Context, message, progress, MaskType.Black);
            });

        }
    }
}
