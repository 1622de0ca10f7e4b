// Stand-in for the Android side of MAUI Essentials the app calls: WebAuthenticatorCallbackActivity (the activity an
// OAuth sign-in's browser returns to), WebAuthenticator.OnResume and Platform.Init. The served Microsoft.Maui.Essentials
// throws on plain net10.0, and these derive from or take the Android stand-in's Activity, so they live here.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Microsoft.Maui.Authentication
{
    /// <summary>Hands the address it was opened with to WebAuthenticator and closes.</summary>
    public class WebAuthenticatorCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            WebAuthenticator.OnResume(Intent);
            Finish();
        }
    }

    public static class WebAuthenticator
    {
        /// <summary>
        /// Completes the web sign-in waiting for this callback address. The app starts none (its sign-in screen is not
        /// in the tree), so none waits: the address is logged and false returned, as MAUI does then.
        /// </summary>
        public static bool OnResume(Intent intent)
        {
            Log.Debug(nameof(WebAuthenticator), $"callback {intent.Data}: no web sign-in is waiting for it");
            return false;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        /// <summary>Sets the activity later Essentials calls act on; the stand-ins here act on none.</summary>
        public static void Init(Activity activity, Bundle? bundle) { }
    }
}
