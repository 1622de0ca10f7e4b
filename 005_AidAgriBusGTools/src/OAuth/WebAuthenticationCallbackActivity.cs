/*
 * Receives the browser redirect whose URI uses the gtoolsoauth scheme and lets the MAUI web
 * authenticator base class finish the pending sign-in; NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;

namespace Aid.AgriBusGTools.OAuth
{
    [Activity(LaunchMode = LaunchMode.SingleTop, NoHistory = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "gtoolsoauth")]
    public class WebAuthenticationCallbackActivity : Microsoft.Maui.Authentication.WebAuthenticatorCallbackActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Microsoft.Maui.ApplicationModel.Platform.Init(this, savedInstanceState);
        }

    }
}
