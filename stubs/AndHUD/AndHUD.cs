// Stand-in for AndHUD (namespace AndroidHUD): no drawing, the HUD's state is kept for the Launcher and tests.
using Android.Content;

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear, Black }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();
        public bool IsShowing { get; private set; }
        public string Status { get; private set; }
        public int Progress { get; private set; } = -1;

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black)
        {
            IsShowing = true; Status = status; Progress = progress;
        }

        public void Dismiss(Context context = null) { IsShowing = false; Status = null; Progress = -1; }
    }
}
