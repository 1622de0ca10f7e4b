/*
 * Registers a notification channel with default importance and a description, on Android O and
 * later only. CheckMyBaseStationStatus calls it right before each notification it posts.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Aid.AgriBusGTools
{
    public static class NotificationChannelHelper
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 通知チャンネルを作成します。
        /// </summary>
        /// <param name="context"><b>[I/-]</b> コンテキストを指定します。</param>
        /// <param name="id"><b>[I/-]</b> 作成するチャンネルのIDを指定します。</param>
        /// <param name="name"><b>[I/-]</b> 作成する通知チャンネルの名称を指定します。</param>
        /// <param name="description"><b>[I/-]</b> 作成する通知チャンネルの説明を指定します。</param>
        //------------------------------------------------------------------------
        public static void CreateNotificationChannel(Context context, string id, string name, string description)
        {
            int version = (int)Build.VERSION.SdkInt;
            // Notification channels exist only from API 26 (O). Older versions post notifications
            // without a channel, so returning early is enough.
            if (version < (int)BuildVersionCodes.O)
            {
                return;
            }

            var channel = new NotificationChannel(id, name, NotificationImportance.Default)
            {
                Description = description
            };

            var notificationManager =
                (NotificationManager)context.GetSystemService(Context.NotificationService);

            // Android does not duplicate a channel whose id already exists, so calling this before
            // every notification leaves a single channel.
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
