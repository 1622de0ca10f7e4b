/*
 * Handles links with the gtools scheme. Only when started by one specific calling package does it
 * record that launch, save a passed refresh token to private storage and open the main activity
 * with the passed device name and address. Every launch finishes at the end of OnCreate, and
 * NoHistory keeps the activity off the back stack.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Aid.AgriBusGTools.SSO
{
    [Activity(LaunchMode = LaunchMode.SingleTop, NoHistory = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "gtools")]
    public class DeepLinkActivity : Activity
    {
        // Static, so it outlives this short-lived activity; this class sets it to true and never
        // clears it.
        public static bool LaunchViaNavi { get; set; }

        // Name of the private app file that holds the saved refresh token as one line of text.
        private const string UserAndTokenInfoFileName = "user-token-info.local";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (IsCalledViaAgriBusNavi())
            {
                // G-Tools は AgriBusNavi から直接呼ばれたかのフラグ
                LaunchViaNavi = true;

                // Saving is skipped when the extra is missing or empty, which leaves any earlier
                // file untouched.
                var strRefreshToken = Intent?.GetStringExtra("RefreshToken");
                if (!String.IsNullOrEmpty(strRefreshToken))
                {
                    SaveUserAndTokenInfoToLocalStorage(strRefreshToken);
                }

                StartGtoolsActivity(Intent?.GetStringExtra("DeviceName"), Intent?.GetStringExtra("DeviceAddress"));
            }

            Finish();
        }

        private void StartGtoolsActivity(string deviceName, string deviceAddress)
        {
            Intent intent = new Intent(this, typeof(AgriBusGToolsMainActivity));
            intent.PutExtra("DeviceName", deviceName);
            intent.PutExtra("DeviceAddress", deviceAddress);
            StartActivity(intent);
        }

        private bool IsCalledViaAgriBusNavi()
        {
            // CallingActivity is set only when the sender started this activity for a result;
            // otherwise it is null, becomes the empty string and fails the match.
            if ((CallingActivity?.PackageName ?? String.Empty) == "com.example.AgriBusNavi")
            {
                return true;
            }

            return false;
        }

        private void SaveUserAndTokenInfoToLocalStorage(string s1)
        {
            try
            {
                // FileCreationMode.Private replaces earlier contents, and exceptions are only
                // logged, so a failed save still lets the main activity start.
                using (Stream output = OpenFileOutput(UserAndTokenInfoFileName, FileCreationMode.Private))
                {
                    using (TextWriter writer = new StreamWriter(output))
                    {
                        writer.WriteLine(s1);
                    }
                    output.Close();
                }
            }
            catch (Exception e)
            {
                Log.Debug(GetType().Name, e.Message);
            }
        }
    }
}
