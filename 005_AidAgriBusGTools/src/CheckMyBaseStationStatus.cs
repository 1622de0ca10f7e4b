/*
 * Checks on a schedule whether the user's own base station is listed on the NTRIP caster, and
 * posts a notification when that state changes. Android's JobScheduler calls OnStartJob. It moves
 * the work onto a background task, which fetches the source table through
 * NtripClient.GetMountPointListRaw into the SourceTable field and looks for a mount point equal to
 * the job's "username" extra. The result is compared with the status saved in shared preferences
 * by the static getter and setter pair, and the new status is saved before any notification is
 * built. A notification is posted only on a real change, never on the first recorded status.
 */
using Android.App.Job;
using Android.App;
using Android.Runtime;
using Android.OS;
using AndroidX.Core.App;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using static Android.Icu.Text.Transliterator;
using Microsoft.AppCenter.Distribute;
using System.Threading.Tasks;
using Android.Content;
using Aid.Utility.Common;
using static System.Net.WebRequestMethods;
using static Aid.AgriBusGTools.NtripClient;

namespace Aid.AgriBusGTools
{
    //------------------------------------------------------------------------
    /// <summary>
    /// <b>【機　　能】</b> 自社ベースの状態チェックを行うジョブサービスです。
    /// </summary>
    //------------------------------------------------------------------------
    [Service(Name = "com.galridor.AgriBusGTools.jobscheduler.mybasestationstatus", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class CheckMyBaseStationStatus : JobService
    {
        /// <summary>
        /// A fixed id means each new status notification replaces the one already shown instead of
        /// adding another.
        /// </summary>
        private static readonly int NOTIFICATION_ID = 1000;
        /// <summary>
        /// The same id is passed to CreateNotificationChannel and to the notification builder, so
        /// the two uses must stay identical.
        /// </summary>
        private static readonly string CHANNEL_ID = "mybasestationstatus_notification";

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> ジョブ実行間隔です。
        /// </summary>
        //------------------------------------------------------------------------
        public const long JOB_INTERVAL_MILLIS = 15 * 60 * 1000;

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> Npositionソースリストです。
        /// </summary>
        //------------------------------------------------------------------------
        private List<SourceTableDataStreamElement> SourceTable;

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 自社ベースの状態です。
        /// </summary>
        //------------------------------------------------------------------------
        public enum MyBaseStationStatusEnum
        {
            /// <summary>
            /// These numbers are stored as ints in preferences. none = 0 is what GetInt returns for
            /// a missing key, so renumbering would change how saved values are read back.
            /// </summary>
            none =  0,
            online = 1,
            offline = 2,
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 処理を開始します。
        /// </summary>
        /// <param name="jobParams"><b>[I/-]</b> JOBパラメータを指定します。</param>
        /// <returns>JOBが継続される場合はtrue、中断された場合はfalseを返します。</returns>
        //------------------------------------------------------------------------
        public override bool OnStartJob(JobParameters jobParams)
        {
            // The network fetch runs off the job's main thread. Every path inside the task calls
            // JobFinished with false, so no retry is requested from JobScheduler.
            Task.Run(() =>
            {
                // The username also serves as the mount point name searched for in the source
                // table. If the extra is missing, the job ends without touching the saved status.
                string username = jobParams.Extras.GetString("username", null);
                if (null == username)
                {
                    JobFinished(jobParams, false);
                    return;
                }

                //---------------------------
                // Npositionソースリスト取得
                //---------------------------
                if (GetMountPointListRaw(out SourceTable))
                {
                    // This runs only after a fetch that got "SOURCETABLE 200 OK". If the fetch
                    // fails, neither the saved status nor the notification changes, so a network
                    // failure is not recorded as offline.
                    MyBaseStationStatusEnum newStatus = GetMyBaseStationStatus(username);
                    // The old value must be read before the setter below overwrites it.
                    MyBaseStationStatusEnum oldStatus = GetPreferenceMyBaseStationStatus();

                    // The status is saved before notifying, so the next run compares against this
                    // result even if notifying throws.
                    SetPreferenceMyBaseStationStatus(newStatus);

                    // Example: the saved value is none (first run) and the new one is online, so
                    // nothing is posted. A later run finds offline after online, so a notification
                    // is posted.
                    if (newStatus != oldStatus && MyBaseStationStatusEnum.none != oldStatus)
                    {
                        // This is called before every notification; on Android versions before O
                        // the helper returns without doing anything.
                        NotificationChannelHelper.CreateNotificationChannel(this, CHANNEL_ID, GetString(Resource.String.mybasestationstatus_notification_channel_name),
                            GetString(Resource.String.mybasestationstatus_notification_channel_desciption));
                        Intent intent = new Intent(this, typeof(AgriBusGToolsMainActivity));
                        // Tapping the notification opens the main activity. Immutable keeps the
                        // intent from being altered by the receiver, and OneShot lets it be used
                        // once.
                        PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent
                            , PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable
                            );
                        var builder = new NotificationCompat.Builder(this, CHANNEL_ID)
                            .SetAutoCancel(true)
                            .SetContentIntent(pendingIntent)
                            .SetSmallIcon(Resource.Drawable.ic_notification);
                        var bigTextStyle = new NotificationCompat.BigTextStyle(builder);
                        bigTextStyle.SetBigContentTitle(GetString(Resource.String.mybasestationstatus_notification_title));
                        // GetMyBaseStationStatus only returns online or offline, so the else
                        // branch means offline here.
                        string text = "";
                        if (newStatus == MyBaseStationStatusEnum.online)
                            text = GetString(Resource.String.mybasestationstatus_notification_online);
                        else
                            text = GetString(Resource.String.mybasestationstatus_notification_offline);
                        bigTextStyle.BigText(text);
                        builder.SetStyle(bigTextStyle);
                        NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(this);
                        notificationManagerCompat.Notify(NOTIFICATION_ID, builder.Build());
                    }
                }

                // Also reached when the source table fetch failed, so the job is always marked
                // finished.
                JobFinished(jobParams, false);
                return;

            });

            // Returning true tells JobScheduler the work continues asynchronously until
            // JobFinished is called.
            return true;
        }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 処理を中断します。
        /// </summary>
        /// <param name="jobParams"><b>[I/-]</b> JOBパラメータを指定します。</param>
        /// <returns>処理が再スケジュールされる場合はtrue、中断された場合はfalseを返します。</returns>
        //------------------------------------------------------------------------
        public override bool OnStopJob(JobParameters jobParams)
        {
            // The background task started in OnStartJob is not stopped here. Returning true asks
            // JobScheduler to reschedule the job.
            return true;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 環境設定ファイルおよび、指定の環境設定名から、自社ベースの状態を取得します。
        /// </summary>
        /// <returns>設定値を返します。存在しない場合は、MyBaseStationStatusEnum.none。</returns>
        //------------------------------------------------------------------------
        public static MyBaseStationStatusEnum GetPreferenceMyBaseStationStatus()
        {
            // Uses the application context, so this static method works without a service
            // instance. The file name and key must match the setter. A missing key gives 0, which
            // is none.
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("AgriBus_GTools_Preferences", FileCreationMode.Private);
            return (MyBaseStationStatusEnum)prefs.GetInt("preference_key_my_base_station_status", default(int));
        }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 環境設定ファイルを指定の環境設定名で指定値を書き込みます。
        /// </summary>
        /// <param name="status"><b>[I/-]</b> 設定値を指定します。</param>
        //------------------------------------------------------------------------
        public static void SetPreferenceMyBaseStationStatus(MyBaseStationStatusEnum status)
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("AgriBus_GTools_Preferences", FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit();
            // The enum is stored as its int value; see the enum for why the numbers matter.
            editor.PutInt("preference_key_my_base_station_status", ((int)status));
            // Commit writes synchronously, which is acceptable on the job's background task.
            editor.Commit();
        }

        //-----------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 自社ベースの状態を回収します。
        /// </summary>
        /// <param name="username">自社ベースのマウントポイント名となるユーザー名を指定します</param>
        /// <returns>自社ベースの状態を返します。</returns>
        //-----------------------------------------------------------
        private MyBaseStationStatusEnum GetMyBaseStationStatus(string username)
        {
            // A linear scan with exact, case-sensitive string equality. SourceTable must already
            // hold a fetched list. Example: username "ABC" with mount points "XYZ" and "ABC" gives
            // online.
            foreach (SourceTableDataStreamElement item in SourceTable)
            {
                if (item.MountPoint.Equals(username))
                    return MyBaseStationStatusEnum.online;
            }

            // An empty list, or no exact match, gives offline.
            return MyBaseStationStatusEnum.offline;
        }
    }
}
