/*
 * Holds the firmware-update dialog base and its three variants. Each subclass supplies the title,
 * the device's version, the remote config key of the latest version, the asset part name and the
 * update call. The base builds the view, picks the asset and runs the update. Tapping Update
 * disables its button and runs RunUpdate, which raises one of four events: not needed, not
 * selected, success, or failure with an error code. While the transfer runs, the service's
 * progress callback writes the percentage into the dialog, and Cancel cancels the token instead of
 * dismissing the dialog.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.AgriBusConnect;
using Aid.Helper;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// One firmware update: shows the device's and the latest version and asks to update. The image
    /// is the app asset named "{ProductId}_{part}_{latest version}_{last 8 hex digits of the image's
    /// MD5}.zip". Not needed when the device is at the latest version; not selected when the latest
    /// version or its image is unknown. While the update runs the dialog shows its progress, and
    /// Cancel stops the transfer.
    /// </summary>
    public abstract class FirmwareDialogFragment : AgriBusGToolsDialogFragment
    {
        public event EventHandler OnFwUpdateSuccess;
        public event EventHandler<UpdateErrorEventArgs> OnFwUpdateFailed;
        public event EventHandler OnFwUpdateNotNeed;
        public event EventHandler OnFwUpdateNotSelected;

        /// <summary>
        /// This is non-null only while an update runs, and the Cancel button uses it to choose
        /// between cancelling and dismissing.
        /// </summary>
        private CancellationTokenSource _cancellation;
        private TextView _progress;

        protected abstract int TitleId { get; }
        protected abstract string DeviceVersion { get; }
        protected abstract RemoteConfigSettings.ConfigKeys LatestVersionKey { get; }
        protected abstract string AssetPart { get; }
        protected abstract Task<int> Update(string assetPath, CancellationToken cancellationToken);

        /// <summary>
        /// The value is empty until the remote config holds values, or when the key has none; empty
        /// means the latest version is unknown.
        /// </summary>
        private string LatestVersion => GToolsService.RemoteConfig.IsReady ? GToolsService.RemoteConfig.GetString(LatestVersionKey) : string.Empty;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FirmwareDialogView, container, false);
            view.SetTextViewText(Resource.Id.textViewFirmwareTitle, Activity.GetString(TitleId));
            view.SetTextViewText(Resource.Id.textViewDeviceVersion, DeviceVersion);
            // An unknown latest version is shown as three dashes.
            view.SetTextViewText(Resource.Id.textViewLatestVersion, LatestVersion.Length > 0 ? LatestVersion : "---");
            _progress = view.FindViewById<TextView>(Resource.Id.textViewProgress);
            var update = view.FindViewById<Button>(Resource.Id.buttonUpdate);
            update.Click += (sender, e) =>
            {
                // The button is disabled so a second tap cannot start another update, and nothing
                // in this class enables it again.
                update.Enabled = false;
                RunUpdate();
            };
            view.FindViewById<Button>(Resource.Id.buttonCancel).Click += (sender, e) =>
            {
                if (_cancellation != null)
                {
                    _cancellation.Cancel();
                }
                else
                {
                    Dismiss();
                }
            };
            return view;
        }

        private async void RunUpdate()
        {
            string latest = LatestVersion;
            // When the latest version is unknown this check is skipped, and the code falls through
            // to not selected below.
            if (latest.Length > 0 && GToolsService.VersionComparatorUtility.Compare(DeviceVersion, latest) <= 0)
            {
                OnFwUpdateNotNeed?.Invoke(this, EventArgs.Empty);
                return;
            }
            string prefix = $"{GToolsService.ProductId}_{AssetPart}_{latest}_";
            // Only the asset root is listed. If several names match, the first one the listing
            // returns is used.
            string asset = latest.Length == 0 ? null : Activity.Assets.List("").FirstOrDefault(name => name.StartsWith(prefix) && name.EndsWith(".zip"));
            if (asset == null)
            {
                OnFwUpdateNotSelected?.Invoke(this, EventArgs.Empty);
                return;
            }

            // From here on, the Cancel button cancels the token rather than dismissing the dialog.
            _progress.Visibility = ViewStates.Visible;
            _cancellation = new CancellationTokenSource();
            // The text is set through RunOnUiThread, so the callback may be invoked from a worker
            // thread.
            GToolsService.OnUpdateProgress = percent => Activity.RunOnUiThread(() => _progress.Text = percent + "%");
            int errorCode = await Update(asset, _cancellation.Token);
            // The callback is cleared so later progress reports no longer write to this dialog.
            GToolsService.OnUpdateProgress = null;
            _cancellation = null;
            // Zero means success. Any other code is passed to the failure handlers inside
            // UpdateErrorEventArgs.
            if (errorCode == 0)
            {
                OnFwUpdateSuccess?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnFwUpdateFailed?.Invoke(this, new UpdateErrorEventArgs(errorCode));
            }
        }
    }

    /// <summary>
    /// The ESP firmware of a G2, or the main firmware of a GMiniR.
    /// </summary>
    public class FirmwareEspDialogFragment : FirmwareDialogFragment
    {
        /// <summary>
        /// A g2 device gets the ESP title and key. Any other device type, gminir included, gets the
        /// GMiniR ones.
        /// </summary>
        private bool IsG2 => GToolsService.DeviceType == AgriBusProduct.g2;
        protected override int TitleId => IsG2 ? Resource.String.agribusgtools_setting_firmware_esp_g2 : Resource.String.agribusgtools_setting_firmware_esp_gminir;
        protected override string DeviceVersion => GToolsService.DeviceFwVersionResponseEsp.FirmwareVersionString;
        protected override RemoteConfigSettings.ConfigKeys LatestVersionKey => IsG2 ? RemoteConfigSettings.ConfigKeys.fw_version_g2_esp : RemoteConfigSettings.ConfigKeys.fw_version_gminir;
        protected override string AssetPart => "ESP";
        /// <summary>
        /// The service's result is cast to int so the base class can treat 0 as success.
        /// </summary>
        protected override async Task<int> Update(string assetPath, CancellationToken cancellationToken) => (int)await GToolsService.EspUpdate(assetPath, cancellationToken);
    }

    /// <summary>
    /// The NXP firmware of a G2.
    /// </summary>
    public class FirmwareNxpDialogFragment : FirmwareDialogFragment
    {
        protected override int TitleId => Resource.String.agribusgtools_setting_firmware_nxp_g2;
        protected override string DeviceVersion => GToolsService.DeviceFwVersionResponseNxp.FirmwareVersionString;
        protected override RemoteConfigSettings.ConfigKeys LatestVersionKey => RemoteConfigSettings.ConfigKeys.fw_version_g2_nxp;
        protected override string AssetPart => "NXP";
        protected override async Task<int> Update(string assetPath, CancellationToken cancellationToken) => (int)await GToolsService.NxpUpdateFirmware(assetPath, cancellationToken);
    }

    /// <summary>
    /// The NXP bootloader of a G2.
    /// </summary>
    public class BootloaderNxpDialogFragment : FirmwareDialogFragment
    {
        protected override int TitleId => Resource.String.agribusgtools_setting_bootloader_nxp_g2;
        /// <summary>
        /// The bootloader version comes from the same NXP version response that supplies the NXP
        /// firmware version.
        /// </summary>
        protected override string DeviceVersion => GToolsService.DeviceFwVersionResponseNxp.BootloaderVersionString;
        protected override RemoteConfigSettings.ConfigKeys LatestVersionKey => RemoteConfigSettings.ConfigKeys.fw_version_g2_boot;
        protected override string AssetPart => "BOOT";
        protected override async Task<int> Update(string assetPath, CancellationToken cancellationToken) => (int)await GToolsService.NxpUpdateBootLoader(assetPath, cancellationToken);
    }
}
