/*
 * Runs the device settings screen: it shows rows for serial number, cellular status, GNSS status,
 * firmware and bootloader versions, mode, WiFi, NTRIP correction, base station and survey-in, and
 * opens a dialog fragment for each row tapped. OnCreate looks up the views and fills them once.
 * Each OnResume starts a background loop that asks GToolsService for fresh device data about once
 * a second and redraws the rows on the UI thread, with satellite and base-station checks on every
 * fifth and tenth pass. OnPause ends that loop, stops the correction client and closes the
 * Bluetooth link. Dialog outcomes come back through events whose handlers close the progress and
 * owning dialogs before showing an alert.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Aid.AgriBusConnect;
using Aid.AgriBusConnect.Commons.Preferences;
using Aid.Messages.AgriBus;
using GnssCorrection.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static AndroidX.ViewPager.Widget.ViewPager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Orientation and ScreenSize are declared as handled, so Android does not recreate this
    /// activity on rotation or resize. It calls OnConfigurationChanged instead, which only
    /// recomputes the side margins. Fields, open dialogs and the running refresh loop therefore
    /// survive the turn without being rebuilt.
    /// </summary>
    [Activity(Label = "AgriBusGToolsSettingActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class AgriBusGToolsSettingActivity : AgriBusGToolsBaseActivity
    {
        private AndroidX.AppCompat.Widget.Toolbar Toolbar { get; set; }

        //Dialog
        private ReleaseNotesDialogFragment ReleaseNotesDialogFragment { get; set; }
        /// <summary>
        /// Each tag string is passed to Show, so the fragment manager records the dialog under that
        /// name.
        /// </summary>
        private static string TAG_RELEASE_NOTES_DIALOG = "release_notes_dialog";

        private SerialNumberDialogFragment SerialNumberDialogFragment { get; set; }
        private static string TAG_SERIAL_NUMBER_DIALOG = "serial_number_dialog";

        private CellularStatusDialogFragment G3StatusDialogFragment { get; set; }
        private static string TAG_G3_STATUS_DIALOG = "g3_status_dialog";

        /// <summary>
        /// While this fragment is added, the refresh loop passes it fresh GNSS data every second
        /// and requests satellite info on every fifth pass.
        /// </summary>
        private GnssStatusDialogFragment GnssStatusDialogFragment { get; set; }
        private static string TAG_GNSS_STATUS_DIALOG = "gnss_status_dialog";

        private NtripDialogFragment NtripDialogFragment { get; set; }
        private static string TAG_NTRIP_DIALOG = "ntrip_dialog";

        /// <summary>
        /// The refresh loop also reads this fragment. Whether it is added decides the argument
        /// passed to RequestDeviceInfo and whether WiFi search results are pushed into it.
        /// </summary>
        private WiFiDialogFragment WifiDialogFragment { get; set; }
        private static string TAG_WIFI_DIALOG = "wifi_dialog";

        /// <summary>
        /// The ESP, NXP firmware and NXP bootloader fragments all raise the same four outcome
        /// events into shared handlers.
        /// </summary>
        private FirmwareEspDialogFragment FirmwareEspDialogFragment { get; set; }
        private static string TAG_FIRMWARE_ESP_DIALOG = "firmware_esp_dialog";
        
        private FirmwareNxpDialogFragment FirmwareNxpDialogFragment { get; set; }
        private static string TAG_FIRMWARE_NXP_DIALOG = "firmware_nxp_dialog";
        
        private BootloaderNxpDialogFragment BootloaderNxpDialogFragment { get; set; }
        private static string TAG_BOOTLOADER_NXP_DIALOG = "bootloader_nxp_dialog";
        
        private ModeDialogFragment ModeDialogFragment { get; set; }
        private static string TAG_MODE_DIALOG = "mode_dialog";

        private SurveyInDialogFragment SurveyInDialogFragment { get; set; }
        private static string TAG_SURVEY_IN_DIALOG = "survey_in_dialog";

        /// <summary>
        /// True from OnResume until OnPause. The refresh loop reads it on a pool thread before and
        /// after each one-second delay and exits once it is false.
        /// </summary>
        private bool IsRunning { get; set; }

        /// <summary>
        /// Raised on every OnResume. Each loop captures the value when it starts and quits once the
        /// value differs. If the screen pauses and resumes within one delay, the old loop
        /// (generation 1) wakes, sees 2, and stops, so only one loop keeps polling.
        /// </summary>
        private int RefreshGeneration { get; set; }

        /// <summary>Whether the correction relay was started on this screen; it starts only once.</summary>
        private bool IsNtripClientStarted { get; set; }


        /// <summary>
        /// Builds the views once and fills them from the state GToolsService already holds. The
        /// periodic refresh does not start here; it starts in OnResume.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_agribusgtools_setting);
            // Publishes this instance as a static reference on GToolsApplication.
            GToolsApplication.GToolsSettingActivity = this;

            // InitLayout must run before UpdateDeviceInfo. UpdateDeviceInfo dereferences every
            // view and colour that InitLayout looks up, so swapping the two calls would fail on
            // the first null view.
            InitLayout();
            UpdateDeviceInfo();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Passes this activity to GToolsService to request that Bluetooth be enabled.
            // CancelEnableBluetooth in OnPause is its counterpart.
            GToolsService.RequestEnableBluetooth(this);

            // IsRunning is set before the generation is raised and the task starts, so the new
            // loop passes its first check. The increment makes any loop left from before OnPause
            // stop at its next check.
            IsRunning = true;
            RefreshGeneration++;
            RefreshUITask();
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Cancels the Bluetooth enable request begun in OnResume.
            GToolsService.CancelEnableBluetooth();

            // After IsRunning is cleared, the loop exits at its next check, at most about one
            // second later. The Bluetooth SPP link is then stopped on a pool thread, so OnPause
            // does not wait for it.
            IsRunning = false;
            DisconnectDeviceTask();

            // Stops the correction client whenever the screen leaves the foreground, including a
            // client that UpdateDeviceInfo started.
            GToolsService.GnssCorrectionClientStop();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // No menu items are inflated. Returning true still lets the empty options menu be
            // shown.
            return true;
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // InitLayout enables the up arrow, and a tap on it arrives here as
            // Android.Resource.Id.Home and closes this screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnContextItemSelected(item);
        }
        
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Only request code 2 together with Result.Ok changes state: it marks Bluetooth as
            // available on GToolsService. Other codes and a cancelled result leave the flag as it
            // was.
            if (requestCode == 2)
            {
                //Bluetooth
                if (resultCode == Result.Ok)
                {
                    GToolsService.IsBluetoothAvailable = true;
                }
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Nothing of this screen's own state is added to the bundle. Rows are rebuilt from
            // GToolsService in OnCreate and by the refresh loop.
            base.OnSaveInstanceState(outState);
        }


        private void OnClickReleaseNotes(Object sender, Object e)
        {
            // The release notes dialog has no outcome events, so only a fresh transaction and the
            // tag are needed to show it on the UI thread.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                ReleaseNotesDialogFragment = new ReleaseNotesDialogFragment();
                ReleaseNotesDialogFragment.Show(transaction, TAG_RELEASE_NOTES_DIALOG);
            });
        }

        private void OnManualClick(Object sender, Object e)
        {
            // The manual opens only while ConnectSession reports the network as Up. Otherwise an
            // alert with the no-online string appears and no intent is started.
            if (GToolsService.ConnectSession.NetworkStatus == NetworkStatusEnum.Up)
            {
                string manualUrl = string.Empty;
                // The g2 and gminir device types each map to their own manual address. Any other
                // type leaves manualUrl as an empty string.
                switch (GToolsService.DeviceType)
                {
                    case AgriBusProduct.g2:
                        manualUrl = Manual.GetManualURL(AgriBusProduct.g2);
                        break;
                    case AgriBusProduct.gminir:
                        manualUrl = Manual.GetManualURL(AgriBusProduct.gminir);
                        break;
                    default:
                        manualUrl = "";
                        break;
                }
                Android.Net.Uri uri = Android.Net.Uri.Parse(manualUrl);
                // An ACTION_VIEW intent with the parsed URI lets the system choose an app to open
                // the address.
                Intent browserIntent = new Intent(Intent.ActionView, uri);
                StartActivity(browserIntent);
            }
            else
            {
                ShowAlertDialog(GetString(Resource.String.agribusgtools_setting_no_online));
            }
        }

        private void OnClickProductClick(Object sender, Object e)
        {
            // Follows the same path as OnManualClick, but the address comes from ProductDetails
            // for the current device type.
            if (GToolsService.ConnectSession.NetworkStatus == NetworkStatusEnum.Up)
            {
                string productUrl = string.Empty;
                switch (GToolsService.DeviceType)
                {
                    case AgriBusProduct.g2:
                        productUrl = ProductDetails.GetProductDetailsURL(AgriBusProduct.g2);
                        break;
                    case AgriBusProduct.gminir:
                        productUrl = ProductDetails.GetProductDetailsURL(AgriBusProduct.gminir);
                        break;
                    default:
                        productUrl = "";
                        break;
                }
                Android.Net.Uri uri = Android.Net.Uri.Parse(productUrl);
                Intent browserIntent = new Intent(Intent.ActionView, uri);
                StartActivity(browserIntent);
            }
            else
            {
                ShowAlertDialog(GetString(Resource.String.agribusgtools_setting_no_online));
            }
        }

        private void OnNtripClick(Object sender, Object e)
        {
            // Every outcome event is subscribed before Show. The handlers form three groups:
            // server outcomes that close both the progress dialog and the NTRIP dialog, a plan
            // requirement that closes only the progress dialog, and input checks that only show an
            // alert.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                NtripDialogFragment = new NtripDialogFragment();
                NtripDialogFragment.OnNtripSetConfigsSuccess += OnNtripSetConfigsSuccess;
                NtripDialogFragment.OnNtripSetConfigsFailed += OnNtripSetConfigsFailed;
                NtripDialogFragment.OnNtripNotOnlineError += OnNtripNotOnlineError;
                NtripDialogFragment.OnNtripCreateError += OnNtripCreateError;
                NtripDialogFragment.OnNtripCreateErrorMountPoint += OnNtripCreateErrorMountPoint;
                NtripDialogFragment.OnNtripCreateErrorClient += OnNtripCreateErrorClient;
                NtripDialogFragment.OnNtripRequiredStandardPlan += OnNtripRequiredStandardPlan;
                NtripDialogFragment.OnNtripRequiredAgriBusWebLogin += OnNtripRequiredAgriBusWebLogin;
                NtripDialogFragment.OnNtripInvalidHost += OnNtripInvalidHost;
                NtripDialogFragment.OnNtripInvalidPort += OnNtripInvalidPort;
                NtripDialogFragment.OnNtripInvalidMountPoint += OnNtripInvalidMountPoint;
                NtripDialogFragment.OnNtripInvalidUsername += OnNtripInvalidUsername;
                NtripDialogFragment.OnNtripInvalidPassword += OnNtripInvalidPassword;
                NtripDialogFragment.Show(transaction, TAG_NTRIP_DIALOG);
            });
        }

        /// <summary>
        /// Success and failure end the same way. The progress dialog closes, then the NTRIP dialog,
        /// and the alert opens after both.
        /// </summary>
        private void OnNtripSetConfigsSuccess(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissNtripDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_set_success));
        }

        private void OnNtripSetConfigsFailed(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissNtripDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_set_failed));
        }

        /// <summary>
        /// A no-online outcome closes both dialogs and reuses the generic no-online string also
        /// shown by the manual and product rows.
        /// </summary>
        private void OnNtripNotOnlineError(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissNtripDialog();

            ShowAlertDialog(GetString(Resource.String.agribusgtools_setting_no_online));
        }

        /// <summary>
        /// The three create-error variants differ only in the string shown. Each closes both the
        /// progress dialog and the NTRIP dialog first.
        /// </summary>
        private void OnNtripCreateError(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissNtripDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_create_error));
        }

        private void OnNtripCreateErrorMountPoint(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissNtripDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_create_error_mountpoint));
        }

        private void OnNtripCreateErrorClient(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissNtripDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_create_error_client));
        }

        /// <summary>
        /// Unlike the other server outcomes, this one leaves the NTRIP dialog open. Only the
        /// progress dialog closes before the alert.
        /// </summary>
        private void OnNtripRequiredStandardPlan(Object sender, Object e)
        {
            DismissProgressDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_get_mountpoints_error_required));
        }

        /// <summary>
        /// A login requirement closes both dialogs, like the create errors.
        /// </summary>
        private void OnNtripRequiredAgriBusWebLogin(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissNtripDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_error_requiredloginhelp));
        }
        
        /// <summary>
        /// The five input-check handlers only show an alert. The NTRIP dialog and any progress
        /// dialog stay as they are, so the entered values remain in place.
        /// </summary>
        private void OnNtripInvalidHost(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_hint_host_invalid));
        }

        private void OnNtripInvalidPort(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_hint_port_invalid));
        }

        private void OnNtripInvalidMountPoint(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_hint_mountpoint_invalid));
        }

        private void OnNtripInvalidUsername(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_hint_username_invalid));
        }

        private void OnNtripInvalidPassword(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_ntrip_hint_password_invalid));
        }

        /// <summary>
        /// The check runs inside RunOnUiThread, so the method can be called from any thread. The
        /// null-conditional IsVisible test skips a dialog never opened and one already hidden.
        /// </summary>
        public void DismissNtripDialog()
        {
            RunOnUiThread(() => {
                if (NtripDialogFragment?.IsVisible == true)
                {
                    NtripDialogFragment.Dismiss();
                }
            });
        }

        private void OnWiFiClick(Object sender, Object e)
        {
            // Wires two outcome events and six input checks before Show. Only the two outcomes
            // close dialogs; the six checks just show an alert.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                WifiDialogFragment = new WiFiDialogFragment();
                WifiDialogFragment.OnWiFiSetConfigsSuccess += OnWiFiSetConfigsSuccess;
                WifiDialogFragment.OnWiFiSetConfigsFailed += OnWiFiSetConfigsFailed;
                WifiDialogFragment.OnWiFiNoSSID += OnWiFiNoSSID;
                WifiDialogFragment.OnWiFiNoPassword += OnWiFiNoPassword;
                WifiDialogFragment.OnWiFiSsidTooLong += OnWiFiSsidTooLong;
                WifiDialogFragment.OnWiFiSsidTooShort += OnWiFiSsidTooShort;
                WifiDialogFragment.OnWiFiPasswordTooLong += OnWiFiPasswordTooLong;
                WifiDialogFragment.OnWiFiPasswordTooShort += OnWiFiPasswordTooShort;
                WifiDialogFragment.Show(transaction, TAG_WIFI_DIALOG);
            });
        }

        /// <summary>
        /// Success and failure close the progress dialog and then the WiFi dialog before the alert,
        /// in the same order as the NTRIP outcomes.
        /// </summary>
        private void OnWiFiSetConfigsSuccess(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissWiFiDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_set_success));
        }

        private void OnWiFiSetConfigsFailed(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissWiFiDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_set_failed));
        }

        /// <summary>
        /// The empty-SSID, empty-password and length handlers leave the WiFi dialog open and only
        /// show the matching hint.
        /// </summary>
        private void OnWiFiNoSSID(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_hint_ssid_empty));
        }

        private void OnWiFiNoPassword(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_hint_password_empty));
        }

        private void OnWiFiSsidTooLong(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_error_toolong_ssid));
        }

        private void OnWiFiSsidTooShort(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_error_tooshort_ssid));
        }

        private void OnWiFiPasswordTooLong(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_error_toolong_password));
        }

        private void OnWiFiPasswordTooShort(Object sender, Object e)
        {
            ShowAlertDialog(GetString(Resource.String.agribusgtools_wifi_error_tooshort_password));
        }

        /// <summary>
        /// Uses the same UI-thread and visibility guard as DismissNtripDialog, applied to the WiFi
        /// fragment.
        /// </summary>
        public void DismissWiFiDialog()
        {
            RunOnUiThread(() => {
                if (WifiDialogFragment?.IsVisible == true)
                {
                    WifiDialogFragment.Dismiss();
                }
            });
        }
        
        private void OnClickSerialNumber(Object sender, Object e)
        {
            // No events are wired to the serial number, cellular status or GNSS status dialogs.
            // This screen shows them and never dismisses them itself.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                SerialNumberDialogFragment = new SerialNumberDialogFragment();
                SerialNumberDialogFragment.Show(transaction, TAG_SERIAL_NUMBER_DIALOG);
            });
        }

        private void OnClick3G(Object sender, Object e)
        {
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                G3StatusDialogFragment = new CellularStatusDialogFragment();
                G3StatusDialogFragment.Show(transaction, TAG_G3_STATUS_DIALOG);
            });
        }

        private void OnClickGnssStatus(Object sender, Object e)
        {
            // After Show, the refresh loop keeps this dialog current while it stays added.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                GnssStatusDialogFragment = new GnssStatusDialogFragment();
                GnssStatusDialogFragment.Show(transaction, TAG_GNSS_STATUS_DIALOG);
            });
        }

        private void OnClickFirmwareEsp(Object sender, Object e)
        {
            // The three firmware dialogs subscribe the same four handlers. A result from any of
            // them therefore goes through DismissFwUpdateDialog, which closes whichever of the
            // three is visible.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                FirmwareEspDialogFragment = new FirmwareEspDialogFragment();
                FirmwareEspDialogFragment.OnFwUpdateSuccess += OnFwUpdateSuccess;
                FirmwareEspDialogFragment.OnFwUpdateFailed += OnFwUpdateFailed;
                FirmwareEspDialogFragment.OnFwUpdateNotNeed += OnFwUpdateNotNeed;
                FirmwareEspDialogFragment.OnFwUpdateNotSelected += OnFwUpdateNotSelected;
                FirmwareEspDialogFragment.Show(transaction, TAG_FIRMWARE_ESP_DIALOG);
            });
        }

        private void OnClickFirmwareNxp(Object sender, Object e)
        {
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                FirmwareNxpDialogFragment = new FirmwareNxpDialogFragment();
                FirmwareNxpDialogFragment.OnFwUpdateSuccess += OnFwUpdateSuccess;
                FirmwareNxpDialogFragment.OnFwUpdateFailed += OnFwUpdateFailed;
                FirmwareNxpDialogFragment.OnFwUpdateNotNeed += OnFwUpdateNotNeed;
                FirmwareNxpDialogFragment.OnFwUpdateNotSelected += OnFwUpdateNotSelected;
                FirmwareNxpDialogFragment.Show(transaction, TAG_FIRMWARE_NXP_DIALOG);
            });
        }

        private void OnClickBootloaderNXP(Object sender, Object e)
        {
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                BootloaderNxpDialogFragment = new BootloaderNxpDialogFragment();
                BootloaderNxpDialogFragment.OnFwUpdateSuccess += OnFwUpdateSuccess;
                BootloaderNxpDialogFragment.OnFwUpdateFailed += OnFwUpdateFailed;
                BootloaderNxpDialogFragment.OnFwUpdateNotNeed += OnFwUpdateNotNeed;
                BootloaderNxpDialogFragment.OnFwUpdateNotSelected += OnFwUpdateNotSelected;
                BootloaderNxpDialogFragment.Show(transaction, TAG_BOOTLOADER_NXP_DIALOG);
            });
        }

        /// <summary>
        /// On success the progress dialog closes first, then the firmware dialog, then the success
        /// alert appears.
        /// </summary>
        private void OnFwUpdateSuccess(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissFwUpdateDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_firmware_update_success));
        }

        private void OnFwUpdateFailed(Object sender, UpdateErrorEventArgs e)
        {
            DismissProgressDialog();
            DismissFwUpdateDialog();
            // The alert joins three strings with newlines and appends the error code in
            // parentheses. An ErrorCode whose ToString gives 7 ends the last line with "(7)".
            ShowAlertDialog(GetString(Resource.String.agribusgtools_firmware_update_failed) + "\n" + GetString(Resource.String.agribusgtools_dialog_firmware_update_check) + "\n" + GetString(Resource.String.agribusgtools_dialog_firmware_update_error) + "(" + e.ErrorCode.ToString() +")"); 
        }

        /// <summary>
        /// Unlike success and failure, "not needed" and "not selected" close only the firmware
        /// dialog and leave any progress dialog as it is.
        /// </summary>
        private void OnFwUpdateNotNeed(Object sender, Object e)
        {
            DismissFwUpdateDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_dialog_firmware_update_notneed));
        }

        private void OnFwUpdateNotSelected(Object sender, Object e)
        {
            DismissFwUpdateDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_dialog_firmware_update_notselected));
        }

        /// <summary>
        /// All three fragments are checked because the shared handlers cannot tell which one raised
        /// the event. The null-conditional test skips fragments never created.
        /// </summary>
        public void DismissFwUpdateDialog()
        {
            RunOnUiThread(() => {
                if (FirmwareEspDialogFragment?.IsVisible == true)
                {
                    FirmwareEspDialogFragment.Dismiss();
                }
                if (FirmwareNxpDialogFragment?.IsVisible == true)
                {
                    FirmwareNxpDialogFragment.Dismiss();
                }
                if (BootloaderNxpDialogFragment?.IsVisible == true)
                {
                    BootloaderNxpDialogFragment.Dismiss();
                }
            });
        }

        private void OnClickMode(Object sender, Object e)
        {
            // The mode dialog reports only success or failure. Both outcomes close the progress
            // dialog and then this dialog.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                ModeDialogFragment = new ModeDialogFragment();
                ModeDialogFragment.OnModeSetSuccess += OnModeSetSuccess;
                ModeDialogFragment.OnModeSetFailed += OnModeSetFailed;
                ModeDialogFragment.Show(transaction, TAG_MODE_DIALOG);
            });
        }

        private void OnModeSetSuccess(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissModeDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_mode_set_success));
        }

        private void OnModeSetFailed(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissModeDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_mode_set_failed));
        }

        public void DismissModeDialog()
        {
            // Uses the same UI-thread and visibility guard as the other Dismiss methods, applied
            // to the mode fragment.
            RunOnUiThread(() => {
                if (ModeDialogFragment?.IsVisible == true)
                {
                    ModeDialogFragment.Dismiss();
                }
            });
        }

        private void OnClickSurveyIn(Object sender, Object e)
        {
            // The survey-in dialog reports only success or failure. Both handlers close the
            // progress dialog and then this dialog before the alert.
            RunOnUiThread(() => {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                SurveyInDialogFragment = new SurveyInDialogFragment();
                SurveyInDialogFragment.OnSurveyInSetSuccess += OnSurveyInSetSuccess;
                SurveyInDialogFragment.OnSurveyInSetFailed += OnSurveyInSetFailed;
                SurveyInDialogFragment.Show(transaction, TAG_SURVEY_IN_DIALOG);
            });
        }

        private void OnSurveyInSetSuccess(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissSurveyInDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_surveyin_set_success));
        }

        private void OnSurveyInSetFailed(Object sender, Object e)
        {
            DismissProgressDialog();
            DismissSurveyInDialog();
            ShowAlertDialog(GetString(Resource.String.agribusgtools_surveyin_set_failed));
        }

        public void DismissSurveyInDialog()
        {
            // Uses the same UI-thread and visibility guard as the other Dismiss methods, applied
            // to the survey-in fragment.
            RunOnUiThread(() => {
                if (SurveyInDialogFragment?.IsVisible == true)
                {
                    SurveyInDialogFragment.Dismiss();
                }
            });
        }

        private void OnClickDoneButton(Object sender, Object e)
        {
            // Closes the screen the same way the up arrow does. OnPause then stops the loop, the
            // correction client and the Bluetooth link.
            Finish();
        }


        private void OnNtripClientStart(Object sender, Object e)
        {
            // Only this method sets the flag, and nothing in the class clears it. The start branch
            // in UpdateDeviceInfo therefore runs at most once per activity instance, even across
            // pause and resume.
            IsNtripClientStarted = true;
        }

        private void OnNtripClientStop(Object sender, Object e)
        {
            // The alert appears only when the PVT message passes CheckTimeout(2000), which returns
            // false, and its carrier-phase status is not FixedSolution. If that check times out or
            // the solution is fixed, the stop happens silently.
            if (GToolsService.UbxNavPvtMessage.CheckTimeout(2000) == false)
            {
                if (GToolsService.UbxNavPvtMessage.CarrierPhaseRangeSolutionStatus != UbxNavPvtMessage.CarrierPhaseRangeSolutionStatusEnum.FixedSolution)
                {
                    ShowAlertDialog(GetString(Resource.String.agribusgtools_gnss_rtkcorrection_client_stop));
                }
            }
        }


        //Layout
        private RelativeLayout RelativeLayoutSettings { get; set; }
        /// <summary>
        /// Row containers and their views are looked up once in InitLayout. Most rows start Gone,
        /// and UpdateDeviceInfo makes them visible as the matching device data arrives.
        /// </summary>
        private RelativeLayout RelativeLayoutMyBaseStation { get; set; }
        private RelativeLayout RelativeLayoutSerialNumber { get; set; }
        private RelativeLayout RelativeLayout3GStatus { get; set; }
        private RelativeLayout RelativeLayoutGnssStatus { get; set; }
        private RelativeLayout RelativeLayoutReleaseNotes { get; set; }
        private RelativeLayout RelativeLayoutManual { get; set; }
        private RelativeLayout RelativeLayoutProductDetails { get; set; }
        private RelativeLayout RelativeLayoutNtrip { get; set; }
        private RelativeLayout RelativeLayoutFirmwareEsp { get; set; }
        private RelativeLayout RelativeLayoutFirmwareNxp { get; set; }
        private RelativeLayout RelativeLayoutBootloaderNxp { get; set; }
        private RelativeLayout RelativeLayoutMode { get; set; }
        private RelativeLayout RelativeLayoutWiFi { get; set; }
        private RelativeLayout RelativeLayoutSurveyIn { get; set; }

        /// <summary>
        /// In each pair, State1 holds the status wording and State2 holds the value behind it: a
        /// version, SSID, host or accuracy. Both are usually recoloured together.
        /// </summary>
        private TextView TextViewMyBaseStationState { get; set; }
        private TextView TextView3GState { get; set; }
        private TextView TextViewGnssState { get; set; }

        private TextView TextViewFirmwareEspTitle { get; set; }
        private TextView TextViewFirmwareEspState1 { get; set; }
        private TextView TextViewFirmwareEspState2 { get; set; }

        private TextView TextViewFirmwareNxpTitle { get; set; }
        private TextView TextViewFirmwareNxpState1 { get; set; }
        private TextView TextViewFirmwareNxpState2 { get; set; }

        private TextView TextViewBootloaderNxpState1 { get; set; }
        private TextView TextViewBootloaderNxpState2 { get; set; }

        private TextView TextViewModeState { get; set; }
        private TextView TextViewWiFiState1 { get; set; }
        private TextView TextViewWiFiState2 { get; set; }
        private TextView TextViewNtripState1 { get; set; }
        private TextView TextViewNtripState2 { get; set; }
        private TextView TextViewSurveyInState1 { get; set; }
        private TextView TextViewSurveyInState2 { get; set; }
        private ImageView ImageViewBaseStationError { get; set; }
        private ImageView ImageView3GError { get; set; }
        private ImageView ImageViewGnssError { get; set; }
        private ImageView ImageViewFirmwareEspError { get; set; }
        private ImageView ImageViewFirmwareNxpError { get; set; }
        private ImageView ImageViewBootloaderNxpError { get; set; }
        private ImageView ImageViewWiFiError { get; set; }
        private ImageView ImageViewNtripError { get; set; }
        private ImageView ImageViewSurveyInError { get; set; }

        private Button ButtonDone { get; set;}
        
        /// <summary>
        /// The colours are loaded first in InitLayout. UpdateDeviceInfo, the refresh loop and the
        /// SetText helpers then reuse them for every green, red or black state.
        /// </summary>
        private ColorStateList ColorAidGreen { get; set; }
        private ColorStateList ColorAidRed { get; set; }
        private ColorStateList ColorAidBlack { get; set; }


        /// <summary>
        /// Looks up every view, wires the click handlers and sets placeholder texts. It hides the
        /// device-specific rows, sets the firmware titles for the device type, and finally applies
        /// the width-based margins.
        /// </summary>
        public void InitLayout()
        {
            ColorAidGreen = ContextCompat.GetColorStateList(this, Resource.Color.aid_green_905);
            ColorAidRed = ContextCompat.GetColorStateList(this, Resource.Color.aid_red);
            ColorAidBlack = ContextCompat.GetColorStateList(this, Resource.Color.black);

            //Logo And Title
            Toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // The toolbar title comes from GToolsService.DeviceName. The toolbar's first child is
            // then cast to TextView and set to 20sp.
            Toolbar.Title = GToolsService.DeviceName;
            ((TextView)Toolbar.GetChildAt(0)).SetTextSize(ComplexUnitType.Sp, 20.0f);
            // SetSupportActionBar must come before SupportActionBar is used. Enabling the up arrow
            // produces the Home item handled in OnOptionsItemSelected.
            SetSupportActionBar(Toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            RelativeLayoutSettings = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutSettings);

            RelativeLayoutSerialNumber = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutSerialNumber);
            RelativeLayoutSerialNumber.Click += OnClickSerialNumber;
            // The serial number row starts Gone. UpdateDeviceInfo shows it once a non-empty serial
            // number is known.
            RelativeLayoutSerialNumber.Visibility = ViewStates.Gone;

            //3G Status
            RelativeLayout3GStatus = FindViewById<RelativeLayout>(Resource.Id.relativeLayout3GStatus);
            RelativeLayout3GStatus.Click += OnClick3G;
            // The cellular row starts Gone and needs both IMSI and IMEI before UpdateDeviceInfo
            // shows it.
            RelativeLayout3GStatus.Visibility = ViewStates.Gone;
            TextView3GState = FindViewById<TextView>(Resource.Id.textView3GState);
            TextView3GState.Text = GetString(Resource.String.agribusgtools_setting_3G_status);
            ImageView3GError = FindViewById<ImageView>(Resource.Id.imageView3GError);

            //MyBaseStation
            RelativeLayoutMyBaseStation = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutMyBaseStation);
            // The base station text stays "---" until the ten-second check in the refresh loop
            // replaces it.
            RelativeLayoutMyBaseStation.Visibility = ViewStates.Gone;
            TextViewMyBaseStationState = FindViewById<TextView>(Resource.Id.textViewMyBaseStationState);
            TextViewMyBaseStationState.Text = @"---";
            ImageViewBaseStationError = FindViewById<ImageView>(Resource.Id.imageViewBaseStationError);

            //GNSS Status
            RelativeLayoutGnssStatus = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutGnssStatus);
            RelativeLayoutGnssStatus.Click += OnClickGnssStatus;
            // The GNSS row starts Gone. UpdateDeviceInfo decides its visibility from the device
            // mode and type.
            RelativeLayoutGnssStatus.Visibility = ViewStates.Gone;
            TextViewGnssState = FindViewById<TextView>(Resource.Id.textViewGnssState);
            TextViewGnssState.Text = @"";
            ImageViewGnssError = FindViewById<ImageView>(Resource.Id.imageViewGnssError);

            //Release Notes
            RelativeLayoutReleaseNotes = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutReleaseNotes);
            // The release notes, manual and product rows are never hidden anywhere in this class.
            RelativeLayoutReleaseNotes.Click += OnClickReleaseNotes;

            //Manual
            RelativeLayoutManual = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutManual);
            RelativeLayoutManual.Click += OnManualClick;

            //Product Details
            RelativeLayoutProductDetails = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutProductDetails);
            RelativeLayoutProductDetails.Click += OnClickProductClick;

            //Firmware ESP
            RelativeLayoutFirmwareEsp = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutFirmwareEsp);
            RelativeLayoutFirmwareEsp.Click += OnClickFirmwareEsp;
            RelativeLayoutFirmwareEsp.Visibility = ViewStates.Gone;
            TextViewFirmwareEspTitle = FindViewById<TextView>(Resource.Id.textViewFirmwareEsp);
            TextViewFirmwareEspState1 = FindViewById<TextView>(Resource.Id.textViewFirmwareEspState1);
            TextViewFirmwareEspState1.Text = @"";
            TextViewFirmwareEspState2 = FindViewById<TextView>(Resource.Id.textViewFirmwareEspState2);
            TextViewFirmwareEspState2.Text = @"";
            ImageViewFirmwareEspError = FindViewById<ImageView>(Resource.Id.imageViewFirmwareEspError);
            // The title is chosen by device type. Types other than g2 and gminir keep the text
            // from the layout.
            switch (GToolsService.DeviceType)
            {
                case AgriBusProduct.g2:
                    TextViewFirmwareEspTitle.SetText(Resource.String.agribusgtools_setting_firmware_esp_g2);
                    break;
                case AgriBusProduct.gminir:
                    TextViewFirmwareEspTitle.SetText(Resource.String.agribusgtools_setting_firmware_esp_gminir);
                    break;
            }

            //Firmware NXP
            RelativeLayoutFirmwareNxp = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutFirmwareNxp);
            RelativeLayoutFirmwareNxp.Click += OnClickFirmwareNxp;
            RelativeLayoutFirmwareNxp.Visibility = ViewStates.Gone;
            TextViewFirmwareNxpTitle = FindViewById<TextView>(Resource.Id.textViewFirmwareNxp);
            TextViewFirmwareNxpState1 = FindViewById<TextView>(Resource.Id.textViewFirmwareNxpState1);
            TextViewFirmwareNxpState1.Text = @"";
            TextViewFirmwareNxpState2 = FindViewById<TextView>(Resource.Id.textViewFirmwareNxpState2);
            TextViewFirmwareNxpState2.Text = @"";
            ImageViewFirmwareNxpError = FindViewById<ImageView>(Resource.Id.imageViewFirmwareNxpError);
            switch (GToolsService.DeviceType)
            {
                case AgriBusProduct.g2:
                    TextViewFirmwareNxpTitle.SetText(Resource.String.agribusgtools_setting_firmware_nxp_g2);
                    break;
                case AgriBusProduct.gminir:
                    TextViewFirmwareNxpTitle.SetText(Resource.String.agribusgtools_setting_firmware_esp_gminir);
                    break;
            }

            //Bootloader NXP
            RelativeLayoutBootloaderNxp = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutBootloaderNxp);
            RelativeLayoutBootloaderNxp.Click += OnClickBootloaderNXP;
            // The bootloader row reads its version from the same NXP version response as the NXP
            // firmware row.
            RelativeLayoutBootloaderNxp.Visibility = ViewStates.Gone;
            TextViewBootloaderNxpState1 = FindViewById<TextView>(Resource.Id.textViewBootloaderNxpState1);
            TextViewBootloaderNxpState1.Text = @"";
            TextViewBootloaderNxpState2 = FindViewById<TextView>(Resource.Id.textViewBootloaderNxpState2);
            TextViewBootloaderNxpState2.Text = @"";
            ImageViewBootloaderNxpError = FindViewById<ImageView>(Resource.Id.imageViewBootloaderNxpError);

            //Mode
            RelativeLayoutMode = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutMode);
            RelativeLayoutMode.Click += OnClickMode;
            RelativeLayoutMode.Visibility = ViewStates.Gone;
            TextViewModeState = FindViewById<TextView>(Resource.Id.textViewModeState);
            TextViewModeState.Text = @"";

            //WiFi
            RelativeLayoutWiFi = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutWiFi);
            RelativeLayoutWiFi.Click += OnWiFiClick;
            RelativeLayoutWiFi.Visibility = ViewStates.Gone;
            TextViewWiFiState1 = FindViewById<TextView>(Resource.Id.textViewWiFiState1);
            TextViewWiFiState1.Text = @"";
            TextViewWiFiState2 = FindViewById<TextView>(Resource.Id.textViewWiFiState2);
            TextViewWiFiState2.Text = @"";
            ImageViewWiFiError = FindViewById<ImageView>(Resource.Id.imageViewWiFiError);

            //Ntrip
            RelativeLayoutNtrip = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutNtrip);
            RelativeLayoutNtrip.Click += OnNtripClick;
            RelativeLayoutNtrip.Visibility = ViewStates.Gone;
            TextViewNtripState1 = FindViewById<TextView>(Resource.Id.textViewNtripState1);
            TextViewNtripState1.Text = @"";
            TextViewNtripState2 = FindViewById<TextView>(Resource.Id.textViewNtripState2);
            TextViewNtripState2.Text = @"";
            ImageViewNtripError = FindViewById<ImageView>(Resource.Id.imageViewNtripError);

            //Survey In
            RelativeLayoutSurveyIn = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutSurveyIn);
            RelativeLayoutSurveyIn.Click += OnClickSurveyIn;
            RelativeLayoutSurveyIn.Visibility = ViewStates.Gone;
            TextViewSurveyInState1 = FindViewById<TextView>(Resource.Id.textViewSurveyInState1);
            TextViewSurveyInState1.Text = @"";
            TextViewSurveyInState2 = FindViewById<TextView>(Resource.Id.textViewSurveyInState2);
            TextViewSurveyInState2.Text = @"";
            ImageViewSurveyInError = FindViewById<ImageView>(Resource.Id.imageViewSurveyInError);

            //Done Button
            ButtonDone = FindViewById<Button>(Resource.Id.buttonDone);
            // The Done button and the up arrow both end in Finish.
            ButtonDone.Click += OnClickDoneButton;

            // Runs last because it edits the margins of RelativeLayoutSettings, which must already
            // be looked up.
            AdjustLayout();
        }

        /// <summary>
        /// Called once from OnCreate and then on every refresh pass on the UI thread. Each section
        /// reads the latest GToolsService state and sets visibility, text, colour and icon. The
        /// serial, cellular, firmware and bootloader rows are only ever made visible here, so once
        /// shown they stay shown for this activity.
        /// </summary>
        private void UpdateDeviceInfo()
        {
            //Serial Number
            if (!string.IsNullOrEmpty(GToolsService.DeviceSerialNumber))
            {
                // An empty or null serial number leaves the row as it was.
                RelativeLayoutSerialNumber.Visibility = ViewStates.Visible;
            }

            //3G Status
            if (!string.IsNullOrEmpty(GToolsService.DeviceImsi) && !string.IsNullOrEmpty(GToolsService.DeviceImei))
            {
                // Both identifiers must be non-empty. If either is missing, the row keeps its
                // earlier visibility.
                RelativeLayout3GStatus.Visibility = ViewStates.Visible;
            }

            //Device Mode
            DeviceModeEnum? deviceMode = GToolsService.DeviceMode;

            //MyBaseStation
            if (deviceMode == DeviceModeEnum.Base)
            {
                // DeviceMode is nullable. A null mode matches neither Base nor Rover, which hides
                // the base-only rows and the mode row.
                RelativeLayoutMyBaseStation.Visibility = ViewStates.Visible;
            }
            else
            {
                RelativeLayoutMyBaseStation.Visibility = ViewStates.Gone;
            }

            //GNSS Status
            if (deviceMode == DeviceModeEnum.Base)
            {
                // The GNSS row is hidden only for a g2 in base mode. It is visible in every other
                // case, including a null mode.
                if (GToolsService.DeviceType == AgriBusProduct.g2)
                {
                    //G2 does not have a correction mode.
                    RelativeLayoutGnssStatus.Visibility = ViewStates.Gone;
                }
                else
                {
                    RelativeLayoutGnssStatus.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                RelativeLayoutGnssStatus.Visibility = ViewStates.Visible;
            }

            //Firmware Esp
            if (!GToolsService.DeviceFwVersionResponseEsp.CheckTimeout(2000))
            {
                // This block runs only while CheckTimeout(2000) on the ESP version response
                // returns false. Otherwise the row keeps whatever the last pass set.
                RelativeLayoutFirmwareEsp.Visibility = ViewStates.Visible;
                string espFw = GToolsService.DeviceFwVersionResponseEsp.FirmwareVersionString;
                // If RemoteConfig is not ready, no comparison is made. The state reads "---" in
                // red with the icon, but State2 still shows the device version.
                if (GToolsService.RemoteConfig.IsReady)
                {
                    string espLfwString = string.Empty;
                    // The device type selects the config key. Other types compare the device
                    // version against an empty string.
                    switch (GToolsService.DeviceType)
                    {
                        case AgriBusProduct.g2:
                            espLfwString = GToolsService.RemoteConfig.GetString(RemoteConfigSettings.ConfigKeys.fw_version_g2_esp);
                            break;
                        case AgriBusProduct.gminir:
                            espLfwString = GToolsService.RemoteConfig.GetString(RemoteConfigSettings.ConfigKeys.fw_version_gminir);
                            break;
                    }
                    // The device version is the first argument and the config version the second.
                    // A positive result shows the update string in red with the icon; zero or
                    // negative shows the latest-version string in green.
                    if (GToolsService.VersionComparatorUtility.Compare(espFw, espLfwString) > 0)
                    {

                        TextViewFirmwareEspState1.Text = GetString(Resource.String.agribusgtools_firmware_state_firmware_update);
                        TextViewFirmwareEspState1.SetTextColor(ColorAidRed);
                        TextViewFirmwareEspState2.SetTextColor(ColorAidRed);
                        ImageViewFirmwareEspError.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        TextViewFirmwareEspState1.Text = GetString(Resource.String.agribusgtools_firmware_state_latest_version);
                        TextViewFirmwareEspState1.SetTextColor(ColorAidGreen);
                        TextViewFirmwareEspState2.SetTextColor(ColorAidGreen);
                        ImageViewFirmwareEspError.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    TextViewFirmwareEspState1.Text = @"---";
                    TextViewFirmwareEspState1.SetTextColor(ColorAidRed);
                    TextViewFirmwareEspState2.SetTextColor(ColorAidRed);
                    ImageViewFirmwareEspError.Visibility = ViewStates.Visible;
                }
                // State2 always ends up visible and showing the raw device version, whichever
                // branch ran above.
                TextViewFirmwareEspState2.Visibility = ViewStates.Visible;
                TextViewFirmwareEspState2.Text = espFw;
            }

            //Firmware Nxp
            if (!GToolsService.DeviceFwVersionResponseNxp.CheckTimeout(2000))
            {
                RelativeLayoutFirmwareNxp.Visibility = ViewStates.Visible;

                string nxpFw = GToolsService.DeviceFwVersionResponseNxp.FirmwareVersionString;
                if (nxpFw == "0.0.0.0")
                {
                    TextViewFirmwareNxpState1.Text = @"---";
                    TextViewFirmwareNxpState1.SetTextColor(ColorAidRed);
                    TextViewFirmwareNxpState2.SetTextColor(ColorAidRed);
                    ImageViewFirmwareNxpError.Visibility = ViewStates.Gone;
                }
                else
                {
                    if (GToolsService.RemoteConfig.IsReady)
                    {
                        string nxpLfwString = string.Empty;
                        // Only g2 has an NXP config key here. Any other type compares against an
                        // empty string.
                        if (GToolsService.DeviceType == AgriBusProduct.g2)
                        {
                            nxpLfwString = GToolsService.RemoteConfig.GetString(RemoteConfigSettings.ConfigKeys.fw_version_g2_nxp);
                        }
                        // Uses the same rule as the ESP row: a positive Compare with the device
                        // version first turns the row red with the icon.
                        if (GToolsService.VersionComparatorUtility.Compare(nxpFw, nxpLfwString) > 0)
                        {
                            TextViewFirmwareNxpState1.Text = GetString(Resource.String.agribusgtools_firmware_state_firmware_update);
                            TextViewFirmwareNxpState1.SetTextColor(ColorAidRed);
                            TextViewFirmwareNxpState2.SetTextColor(ColorAidRed);
                            ImageViewFirmwareNxpError.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            TextViewFirmwareNxpState1.Text = GetString(Resource.String.agribusgtools_firmware_state_latest_version);
                            TextViewFirmwareNxpState1.SetTextColor(ColorAidGreen);
                            TextViewFirmwareNxpState2.SetTextColor(ColorAidGreen);
                            ImageViewFirmwareNxpError.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        TextViewFirmwareNxpState1.Text = @"---";
                        TextViewFirmwareNxpState1.SetTextColor(ColorAidRed);
                        TextViewFirmwareNxpState2.SetTextColor(ColorAidRed);
                        ImageViewFirmwareNxpError.Visibility = ViewStates.Visible;
                    }
                }
                TextViewFirmwareNxpState2.Visibility = ViewStates.Visible;
                TextViewFirmwareNxpState2.Text = nxpFw;
            }

            //Bootloader Nxp
            if (!GToolsService.DeviceFwVersionResponseNxp.CheckTimeout(2000))
            {
                // Shares the NXP freshness check with the firmware row, so both rows appear on the
                // same pass.
                RelativeLayoutBootloaderNxp.Visibility = ViewStates.Visible;

                string nxpBootloader = GToolsService.DeviceFwVersionResponseNxp.BootloaderVersionString;
                if (GToolsService.RemoteConfig.IsReady)
                {
                    string nxpLfwString = string.Empty;
                    if (GToolsService.DeviceType == AgriBusProduct.g2)
                    {
                        nxpLfwString = GToolsService.RemoteConfig.GetString(RemoteConfigSettings.ConfigKeys.fw_version_g2_boot);
                    }
                    // Uses the same sign rule as the firmware rows, but with the
                    // bootloader-specific update and latest strings.
                    if (GToolsService.VersionComparatorUtility.Compare(nxpBootloader, nxpLfwString) > 0)
                    {
                        TextViewBootloaderNxpState1.Text = GetString(Resource.String.agribusgtools_firmware_state_bootloader_update);
                        TextViewBootloaderNxpState1.SetTextColor(ColorAidRed);
                        TextViewBootloaderNxpState2.SetTextColor(ColorAidRed);
                        ImageViewBootloaderNxpError.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        TextViewBootloaderNxpState1.Text = GetString(Resource.String.agribusgtools_firmware_state_bootloader_latest_version);
                        TextViewBootloaderNxpState1.SetTextColor(ColorAidGreen);
                        TextViewBootloaderNxpState2.SetTextColor(ColorAidGreen);
                        ImageViewBootloaderNxpError.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    TextViewBootloaderNxpState1.Text = @"---";
                    TextViewBootloaderNxpState1.SetTextColor(ColorAidRed);
                    TextViewBootloaderNxpState2.SetTextColor(ColorAidRed);
                    ImageViewBootloaderNxpError.Visibility = ViewStates.Visible;
                }
                TextViewBootloaderNxpState2.Visibility = ViewStates.Visible;
                TextViewBootloaderNxpState2.Text = nxpBootloader;
            }

            //Mode
            if (deviceMode == DeviceModeEnum.Rover)
            {
                // In rover mode the mode text is set in green and the correction client is stopped
                // on every pass, about once a second.
                RelativeLayoutMode.Visibility = ViewStates.Visible;
                TextViewModeState.Text = GetString(Resource.String.agribusgtools_mode_rover);
                TextViewModeState.SetTextColor(ColorAidGreen);

                GToolsService.GnssCorrectionClientStop();
            }
            else if (deviceMode == DeviceModeEnum.Base)
            {
                RelativeLayoutMode.Visibility = ViewStates.Visible;
                TextViewModeState.Text = GetString(Resource.String.agribusgtools_mode_base);
                TextViewModeState.SetTextColor(ColorAidGreen);
            }
            else
            {
                // A null mode, or any value other than Rover or Base, hides the mode row.
                RelativeLayoutMode.Visibility = ViewStates.Gone;
            }

            //WiFi
            if (deviceMode == DeviceModeEnum.Base)
            {
                // The WiFi row is made visible only when the state response passes
                // CheckTimeout(2000). A stale response in base mode leaves the row's visibility
                // and text as they were.
                if (!GToolsService.WiFiStateResponse.CheckTimeout(2000))
                {
                    RelativeLayoutWiFi.Visibility = ViewStates.Visible;
                    SetTextWiFiState(GToolsService.WiFiStateResponse.State);
                }

                if (!GToolsService.WiFiConfigsResponse.CheckTimeout(2000))
                {
                    // A non-empty SSID overwrites State2. An empty one leaves the earlier text.
                    if (!string.IsNullOrEmpty(GToolsService.WiFiConfigsResponse.SSID))
                    {
                        TextViewWiFiState2.Text = GToolsService.WiFiConfigsResponse.SSID;
                    }
                }
            }
            else
            {
                RelativeLayoutWiFi.Visibility = ViewStates.Gone;
            }

            //Ntrip
            if (deviceMode == DeviceModeEnum.Base)
            {
                // NtripStatus is nullable. A null value leaves the row as it was, which is Gone
                // until a status first arrives.
                GnssCorrectionServiceStatusMessage.NtripStatusEnum? ntripState = GToolsService.NtripStatus;
                if (ntripState != null)
                {
                    RelativeLayoutNtrip.Visibility = ViewStates.Visible;
                    // The cast unwraps the nullable after the null check above.
                    SetTextNtripState((GnssCorrectionServiceStatusMessage.NtripStatusEnum)ntripState);
                }

                if (!GToolsService.GnssCorrectionSettingsResponse.CheckTimeout(2000))
                {
                    // A non-empty host from a fresh settings response replaces State2. An empty
                    // host keeps the previous text.
                    if (!string.IsNullOrEmpty(GToolsService.GnssCorrectionSettingsResponse.Host))
                    {
                        TextViewNtripState2.Text = GToolsService.GnssCorrectionSettingsResponse.Host;
                    }
                }
            }
            else
            {
                RelativeLayoutNtrip.Visibility = ViewStates.Gone;
            }

            //Survey In
            if (deviceMode == DeviceModeEnum.Base)
            {
                // In base mode the row is shown even while the config response is stale. Its texts
                // then stay as the last pass set them.
                RelativeLayoutSurveyIn.Visibility = ViewStates.Visible;
                if (!GToolsService.UbxCfgValgetMessage.CheckTimeout(2000))
                {
                    // The current TMODE value is compared as a byte against the enum members cast
                    // to byte. Any value other than SurveyIn or FixedMode goes to the default
                    // branch.
                    switch (GToolsService.UbxCfgValgetMessage.TmodeModeCurrentValue)
                    {
                        case (byte)UbxCfgValgetMessage.TmodeModeEnum.SurveyIn:
                            // In survey-in, the SVIN accuracy and flags are drawn only while that
                            // message passes its own freshness check.
                            if (!GToolsService.UbxNavSvinMessage.CheckTimeout(2000))
                            {
                                SetTextSurveyInState(GToolsService.UbxNavSvinMessage.MeanAcc, GToolsService.UbxNavSvinMessage.Valid, GToolsService.UbxNavSvinMessage.Active);
                            }
                            // While the previous TMODE value equals Disabled, the correction
                            // client is stopped on every pass.
                            if (GToolsService.UbxCfgValgetMessage.TmodeModePreviousValue == (byte)UbxCfgValgetMessage.TmodeModeEnum.Disabled)
                            {
                                GToolsService.GnssCorrectionClientStop();
                            }
                            break;
                        case (byte)UbxCfgValgetMessage.TmodeModeEnum.FixedMode:
                            TextViewSurveyInState1.Text = GetString(Resource.String.agribusgtools_surveyin_updated);
                            TextViewSurveyInState1.SetTextColor(ColorAidGreen);
                            // The fixed-position accuracy is divided by ten with integer division
                            // before "mm" is appended. A value of 253 shows as "25mm"; the
                            // remainder is dropped.
                            TextViewSurveyInState2.Text = (GToolsService.UbxCfgValgetMessage.TmodeFixedPosAccValue / 10) + "mm";
                            TextViewSurveyInState2.SetTextColor(ColorAidGreen);
                            TextViewSurveyInState2.Visibility = ViewStates.Visible;
                            ImageViewSurveyInError.Visibility = ViewStates.Gone;
                            if (GToolsService.UbxCfgValgetMessage.TmodeModePreviousValue == (byte)UbxCfgValgetMessage.TmodeModeEnum.Disabled)
                            {
                                GToolsService.GnssCorrectionClientStop();
                            }
                            break;
                        default:
                            // In the default branch, the accuracy shown in red comes from the
                            // HPPOS ECEF message, and the correction client is managed from here.
                            if (!GToolsService.UbxNavHpposEcefMessage.CheckTimeout(2000))
                            {
                                TextViewSurveyInState1.Text = GetString(Resource.String.agribusgtools_surveyin_current);
                                TextViewSurveyInState1.SetTextColor(ColorAidRed);
                                // PAcc is shown the same way: 1234 becomes "123mm".
                                TextViewSurveyInState2.Text = (GToolsService.UbxNavHpposEcefMessage.PAcc / 10) + "mm";
                                TextViewSurveyInState2.SetTextColor(ColorAidRed);
                                TextViewSurveyInState2.Visibility = ViewStates.Visible;
                                ImageViewSurveyInError.Visibility = ViewStates.Visible;
                                
                                // This runs while the base reports neither survey-in nor fixed
                                // mode. Here the correction client runs for at most three minutes
                                // after it started, and is stopped once more time has passed. It is
                                // started here once per visit of this screen, when signed in.
                                if (!IsNtripClientStarted && GToolsService.ConnectSession.IsSignedIn)
                                {
                                    // The client is started first, then the flag is set through
                                    // OnNtripClientStart. Later passes therefore take the
                                    // IsWorking branch, or do nothing if the session is not signed
                                    // in.
                                    GToolsService.GnssCorrectionClientStart();
                                    OnNtripClientStart(this, EventArgs.Empty);
                                }
                                else if (GToolsService.GnssCorrectionClient.IsWorking)
                                {
                                    TimeSpan threeMinutes = new TimeSpan(0, 3, 0);
                                    DateTime now = DateTime.Now;
                                    // Example: a client started 181 seconds ago gives passedTime
                                    // 3:01, which exceeds 3:00, so the client stops and
                                    // OnNtripClientStop may alert. If the subtraction yields null,
                                    // the lifted comparison is false and the client is not
                                    // stopped.
                                    TimeSpan? passedTime = now - GToolsService.GnssCorrectionClientStartDateTime;
                                    if (threeMinutes < passedTime)
                                    {
                                        GToolsService.GnssCorrectionClientStop();
                                        OnNtripClientStop(this, EventArgs.Empty);
                                    }
                                }
                            }
                            else
                            {
                                // A stale HPPOS message marks the row failed and hides the
                                // accuracy text. The correction client is left as it is.
                                TextViewSurveyInState1.Text = GetString(Resource.String.agribusgtools_surveyin_failed);
                                TextViewSurveyInState1.SetTextColor(ColorAidRed);
                                TextViewSurveyInState2.Visibility = ViewStates.Gone;
                                ImageViewSurveyInError.Visibility = ViewStates.Visible;
                            }
                            break;
                    }
                }
            }
            else
            {
                RelativeLayoutSurveyIn.Visibility = ViewStates.Gone;
            }
        }
   
        //Orientation Change
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            // The base call runs first. Then the margins are recomputed for the new screen width,
            // since the activity is not recreated.
            base.OnConfigurationChanged(newConfig);
            AdjustLayout();
        }

        private void AdjustLayout()
        {
            // Three width bands give margins of 20, 50 or 100 units per side, multiplied by
            // ScaledDensity and truncated to int. At 900dp with a ScaledDensity of 2.625, each
            // side becomes (int)131.25, which is 131 pixels.
            if (Resources.Configuration.ScreenWidthDp < 800)
            {
                ((ViewGroup.MarginLayoutParams)RelativeLayoutSettings.LayoutParameters).LeftMargin = (int)(20 * Resources.DisplayMetrics.ScaledDensity);
                ((ViewGroup.MarginLayoutParams)RelativeLayoutSettings.LayoutParameters).RightMargin = (int)(20 * Resources.DisplayMetrics.ScaledDensity);
            }
            else if (Resources.Configuration.ScreenWidthDp < 1000)
            {
                ((ViewGroup.MarginLayoutParams)RelativeLayoutSettings.LayoutParameters).LeftMargin = (int)(50 * Resources.DisplayMetrics.ScaledDensity);
                ((ViewGroup.MarginLayoutParams)RelativeLayoutSettings.LayoutParameters).RightMargin = (int)(50 * Resources.DisplayMetrics.ScaledDensity);
            }
            else
            {
                ((ViewGroup.MarginLayoutParams)RelativeLayoutSettings.LayoutParameters).LeftMargin = (int)(100 * Resources.DisplayMetrics.ScaledDensity);
                ((ViewGroup.MarginLayoutParams)RelativeLayoutSettings.LayoutParameters).RightMargin = (int)(100 * Resources.DisplayMetrics.ScaledDensity);
            }
        }

        /// <summary>
        /// Validity is checked before activity. A valid result shows green with the accuracy. If
        /// the result is not valid but still in progress, it shows red with the accuracy; anything
        /// else shows failed with the accuracy hidden. For example, a meanAcc of 1234 displays as
        /// "123mm".
        /// </summary>
        private void SetTextSurveyInState(UInt32 meanAcc, byte valid, byte active)
        {
            if (valid == (byte)Aid.Messages.AgriBus.UbxNavSvinMessage.ValidEnum.Valid)
            {
                TextViewSurveyInState1.Text = GetString(Resource.String.agribusgtools_surveyin_updated);
                TextViewSurveyInState1.SetTextColor(ColorAidGreen);
                TextViewSurveyInState2.Text = (meanAcc / 10) + "mm";
                TextViewSurveyInState2.SetTextColor(ColorAidGreen);
                TextViewSurveyInState2.Visibility = ViewStates.Visible;
                ImageViewSurveyInError.Visibility = ViewStates.Gone;
            }
            else
            {
                if (active == (byte)Aid.Messages.AgriBus.UbxNavSvinMessage.ActiveEnum.InProgress)
                {
                    TextViewSurveyInState1.Text = GetString(Resource.String.agribusgtools_surveyin_current);
                    TextViewSurveyInState1.SetTextColor(ColorAidRed);
                    TextViewSurveyInState2.Text = (meanAcc / 10) + "mm";
                    TextViewSurveyInState2.SetTextColor(ColorAidRed);
                    TextViewSurveyInState2.Visibility = ViewStates.Visible;
                    ImageViewSurveyInError.Visibility = ViewStates.Visible;
                }
                else
                {
                    TextViewSurveyInState1.Text = GetString(Resource.String.agribusgtools_surveyin_failed);
                    TextViewSurveyInState1.SetTextColor(ColorAidRed);
                    TextViewSurveyInState2.Visibility = ViewStates.Gone;
                    ImageViewSurveyInError.Visibility = ViewStates.Visible;
                }
            }
        }

        private void SetTextNtripState(GnssCorrectionServiceStatusMessage.NtripStatusEnum state)
        {
            // Five statuses are mapped, and only Working is green with the icon hidden. Any other
            // value leaves the previous text and icon. State2 is never touched here.
            switch (state)
            {
                case GnssCorrectionServiceStatusMessage.NtripStatusEnum.NotUsed:
                    TextViewNtripState1.Text = GetString(Resource.String.agribusgtools_ntrip_correction_off);
                    TextViewNtripState1.SetTextColor(ColorAidRed);
                    ImageViewNtripError.Visibility = ViewStates.Visible;
                    break;
                case GnssCorrectionServiceStatusMessage.NtripStatusEnum.Working:
                    TextViewNtripState1.Text = GetString(Resource.String.agribusgtools_ntrip_correction_on);
                    TextViewNtripState1.SetTextColor(ColorAidGreen);
                    ImageViewNtripError.Visibility = ViewStates.Gone;
                    break;
                case GnssCorrectionServiceStatusMessage.NtripStatusEnum.InvalidHost:
                    TextViewNtripState1.Text = GetString(Resource.String.agribusgtools_ntrip_state_host_invalid);
                    TextViewNtripState1.SetTextColor(ColorAidRed);
                    ImageViewNtripError.Visibility = ViewStates.Visible;
                    break;
                case GnssCorrectionServiceStatusMessage.NtripStatusEnum.InvalidPort:
                    TextViewNtripState1.Text = GetString(Resource.String.agribusgtools_ntrip_state_port_invalid);
                    TextViewNtripState1.SetTextColor(ColorAidRed);
                    ImageViewNtripError.Visibility = ViewStates.Visible;
                    break;
                case GnssCorrectionServiceStatusMessage.NtripStatusEnum.InvalidMountpoint:
                    TextViewNtripState1.Text = GetString(Resource.String.agribusgtools_ntrip_state_mountpoint_invalid);
                    TextViewNtripState1.SetTextColor(ColorAidRed);
                    ImageViewNtripError.Visibility = ViewStates.Visible;
                    break;
            }
        }

        private void SetTextWiFiState(WiFiStatusMessage.WiFiStatusEnum state)
        {
            // Eight statuses are mapped, and only EnumeratingDone shows the connected string in
            // green with the icon hidden. State2 takes the same colour as State1. Unlisted values
            // leave the row unchanged.
            switch (state)
            {
                case WiFiStatusMessage.WiFiStatusEnum.NotConnected:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_not_connected);
                    TextViewWiFiState1.SetTextColor(ColorAidRed);
                    TextViewWiFiState2.SetTextColor(ColorAidRed);
                    ImageViewWiFiError.Visibility = ViewStates.Visible;
                    break;
                case WiFiStatusMessage.WiFiStatusEnum.Idle:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_idle);
                    TextViewWiFiState1.SetTextColor(ColorAidRed);
                    TextViewWiFiState2.SetTextColor(ColorAidRed);
                    ImageViewWiFiError.Visibility = ViewStates.Visible;
                    break;
                case WiFiStatusMessage.WiFiStatusEnum.EnumeratingAp:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_enumerating_ap);
                    TextViewWiFiState1.SetTextColor(ColorAidRed);
                    TextViewWiFiState2.SetTextColor(ColorAidRed);
                    ImageViewWiFiError.Visibility = ViewStates.Visible;
                    break;
                case WiFiStatusMessage.WiFiStatusEnum.EnumeratingDone:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_connected);
                    TextViewWiFiState1.SetTextColor(ColorAidGreen);
                    TextViewWiFiState2.SetTextColor(ColorAidGreen);
                    ImageViewWiFiError.Visibility = ViewStates.Gone;
                    break;
                case WiFiStatusMessage.WiFiStatusEnum.Connecting:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_connecting);
                    TextViewWiFiState1.SetTextColor(ColorAidRed);
                    TextViewWiFiState2.SetTextColor(ColorAidRed);
                    ImageViewWiFiError.Visibility = ViewStates.Visible;
                    break;
                case WiFiStatusMessage.WiFiStatusEnum.Authenticating:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_authenticating);
                    TextViewWiFiState1.SetTextColor(ColorAidRed);
                    TextViewWiFiState2.SetTextColor(ColorAidRed);
                    ImageViewWiFiError.Visibility = ViewStates.Visible;
                    break;
                case WiFiStatusMessage.WiFiStatusEnum.Failed:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_failed);
                    TextViewWiFiState1.SetTextColor(ColorAidRed);
                    TextViewWiFiState2.SetTextColor(ColorAidRed);
                    ImageViewWiFiError.Visibility = ViewStates.Visible;
                    break;
                case WiFiStatusMessage.WiFiStatusEnum.Unknown:
                    TextViewWiFiState1.Text = GetString(Resource.String.agribusgtools_setting_wifi_status_unknown);
                    TextViewWiFiState1.SetTextColor(ColorAidRed);
                    TextViewWiFiState2.SetTextColor(ColorAidRed);
                    ImageViewWiFiError.Visibility = ViewStates.Visible;
                    break;
            }
        }

        /// <summary>
        /// Starts a pool-thread loop that runs until OnPause or the next OnResume. All view work is
        /// posted back through RunOnUiThread.
        /// </summary>
        private void RefreshUITask()
        {
            // Captured once, so this loop can tell when a newer OnResume has replaced it.
            int generation = RefreshGeneration;
            Task.Run(async () =>
            {
                // The count starts at 0 and is raised before the delay, so the first pass after
                // one second has count 1.
                uint count = 0;
                while (IsRunning && generation == RefreshGeneration)
                {
                    count++;
                    await Task.Delay(1000);
                    // The second check after the delay stops a paused or replaced loop from
                    // sending one more request.
                    if (!IsRunning || generation != RefreshGeneration)
                        break;

                    // count % 1 is 0 for every count, so this block runs on each pass, about once
                    // a second.
                    if (count % 1 == 0)
                    {
                        // The request is awaited before the redraw is posted, so UpdateDeviceInfo
                        // reads what this request gathered. The argument is true while the WiFi
                        // dialog is attached.
                        await GToolsService.RequestDeviceInfo(WifiDialogFragment?.IsAdded == true);
                        RunOnUiThread(() => {
                            UpdateDeviceInfo();
                            if (GnssStatusDialogFragment?.IsAdded == true)
                            {
                                GnssStatusDialogFragment?.UpdateStatus(GToolsService.Gnss1Properties, GToolsService.UbxNavPvtMessage, GToolsService.UbxNavSatMessageGnss1, GToolsService.UbxNavSatMessageGnss2);
                            }
                            // Search results reach the WiFi dialog only while it is attached, the
                            // search response is fresh and the dialog's network list is still
                            // empty. A list already filled is not replaced on later passes.
                            if ((WifiDialogFragment?.IsAdded == true) && !GToolsService.WiFiSearchResponse.CheckTimeout(2000))
                            {
                                if (WifiDialogFragment?.WiFiNetworks.Count == 0)
                                {
                                    WifiDialogFragment?.SetSsid(GToolsService.WiFiSearchResponse);
                                }
                            }
                        });
                    }

                    // On every fifth pass, about every five seconds, satellite info is requested,
                    // but only while the GNSS dialog is attached. The fetched data is drawn on a
                    // following one-second pass.
                    if (count % 5 == 0)
                    {
                        if (GnssStatusDialogFragment?.IsAdded == true)
                        {
                            await GToolsService.RequestSatelliteInfo();
                        }
                    }

                    if (count % 10 == 0)
                    {
                        // The lambda is async and posted without being awaited. The loop goes on
                        // to its next delay while GetMountpoint is still pending.
                        RunOnUiThread(async () => {
                            if (GToolsService.DeviceMode == DeviceModeEnum.Base)
                            {
                                RelativeLayoutMyBaseStation.Visibility = ViewStates.Visible;

                                if (!GToolsService.GnssCorrectionSettingsResponse.CheckTimeout(2000))
                                {
                                    // A null source table shows "---" in black with the icon
                                    // hidden. A non-null one is searched for this device's mount
                                    // point.
                                    List<GnssCorrectionClient.SourceTableParameters> sourceTable = await AgriBusGToolsService.GetMountpoint();
                                    if (sourceTable != null)
                                    {
                                        // The network state is checked after the fetch. If it is
                                        // no longer Up, the lambda returns and leaves the previous
                                        // text.
                                        if (GToolsService.ConnectSession.NetworkStatus != NetworkStatusEnum.Up)
                                        {
                                            return;
                                        }
                                        
                                        // Trailing NUL characters are removed from Path before an
                                        // exact, case-sensitive match against each mountpoint. For
                                        // example, "ABC\0\0" becomes "ABC".
                                        string mntpnt = GToolsService.GnssCorrectionSettingsResponse.Path.TrimEnd('\0');
                                        if (sourceTable?.Exists(x => x.mountpoint.Equals(mntpnt)) == true)
                                        {
                                            TextViewMyBaseStationState.Text = GetString(Resource.String.agribusgtools_agribusconnect_basestation_state_exists);
                                            TextViewMyBaseStationState.SetTextColor(ColorAidGreen);
                                            ImageViewBaseStationError.Visibility = ViewStates.Gone;
                                        }
                                        else
                                        {
                                            TextViewMyBaseStationState.Text = GetString(Resource.String.agribusgtools_agribusconnect_basestation_state_no_exists);
                                            TextViewMyBaseStationState.SetTextColor(ColorAidRed);
                                            ImageViewBaseStationError.Visibility = ViewStates.Visible;
                                        }
                                    }
                                    else
                                    {
                                        TextViewMyBaseStationState.Text = @"---";
                                        TextViewMyBaseStationState.SetTextColor(ColorAidBlack);
                                        ImageViewBaseStationError.Visibility = ViewStates.Gone;
                                    }
                                }

                            }
                            else
                            {
                                // If the mode is no longer Base, the base station row is hidden
                                // again on this ten-second pass.
                                RelativeLayoutMyBaseStation.Visibility = ViewStates.Gone;
                            }
                        });
                    }
                }
            });
        }


        private void DisconnectDeviceTask()
        {
            // The stop runs on a pool thread without being awaited, so OnPause returns before the
            // SPP link is closed.
            Task.Run(() => {
                GToolsService.StopBluetoothSpp();
            });
        }
    }
}
