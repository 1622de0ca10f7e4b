/*
 * Shows the installed app's version name in a dialog, read from the package manager for the app's
 * own package; OK dismisses it.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.Helper;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// The app's version and what changed in it.
    /// </summary>
    public class ReleaseNotesDialogFragment : AgriBusGToolsDialogFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ReleaseNotesDialogView, container, false);
            // Flags 0 asks for the basic package info. VersionName is the text shown to users, not
            // the version code.
            view.SetTextViewText(Resource.Id.textViewAppVersion, Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0).VersionName);
            view.FindViewById<Button>(Resource.Id.buttonOk).Click += (sender, e) => Dismiss();
            return view;
        }
    }
}
