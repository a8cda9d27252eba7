/*
 * Android entry activity. It initialises Xamarin.Forms, registers MediaPicker for IMediaPicker and
 * installs the resolver before App is loaded. This order lets pages resolve the camera, since
 * Resolver.Resolve throws until SetResolver has run.
 */
using Android.App;
using Android.OS;
using XLabs.Ioc;
using XLabs.Platform.Services.Media;

namespace TelvoZo.Droid
{
    [Activity(Label = "TelvoZo", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);

            SimpleContainer container = new SimpleContainer();
            container.Register<IMediaPicker, MediaPicker>();
            Resolver.SetResolver(container.GetResolver());

            LoadApplication(new App());
        }
    }
}
