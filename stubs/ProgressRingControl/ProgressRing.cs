// Stand-in for ProgressRingControl.Forms.Plugin: a view that keeps its progress (no drawing).
namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : Xamarin.Forms.View { public double Progress { get; set; } }
}
