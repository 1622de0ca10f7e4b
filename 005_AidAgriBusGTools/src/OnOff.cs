/*
 * Switches a device node on or off with a one-byte ComSetting command sent from APP to the target
 * and waits for the acknowledgement. NtripConfigs uses it to enable NTRIP after its settings have
 * been accepted.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AgriBusConnectCommons;
using Aid.Utility;
using System.Threading;
using System.Timers;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// 無効/有効関連クラス
    /// </summary>
    public class OnOff
    {
        #region Private Properties

        /// <summary>
        /// GToolsApplication
        /// </summary>        
        private AgriBusGToolsApplication GToolsApplication { get; set; }

        /// <summary>
        /// GToolsService
        /// </summary>
        private AgriBusGToolsService GToolsService { get; set; }

        #endregion

        #region Constructor

        public OnOff(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
        }

        #endregion

        #region Public Metjod

        /// <summary>
        /// 無効/有効要求
        /// </summary>
        /// <param name="target">無効/有効要求対象センサ</param>
        public void GetOnOff(AddressEnum target)
        {
        }

        /// <summary>
        /// 無効/有効設定
        /// </summary>
        /// <param name="target">無効/有効要求対象センサ</param>
        /// <param name="offOn">無効/有効</param>
        /// <returns>無効/有効設定結果</returns>
        public bool SetOnOff(CancellationTokenSource tokenSource, AddressEnum target, byte offOn)
        {
            // A payload length of 1 gives a 16-byte frame, with the on/off byte at index 12 and
            // the CRC at 13–15.
            AgriBusMessage msg = new AgriBusMessage(
                1,
                MsgTypeEnum.ComSetting,
                MsgFuncEnum.Command,
                target,
                AddressEnum.APP);

            // The caller's value is written unchanged. The callers shown pass 0x01 to switch the
            // node on.
            msg.BinaryData[12] = offOn;// 設定
            // The payload is filled first, then the header, then the CRC over both. This order
            // keeps the CRC consistent with the sent bytes.
            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            // True only when the service reports an acknowledgement; the reply's content is not
            // checked.
            if (!GToolsService.SendMessageWithAck(tokenSource, msg))// タイムアウト2秒、確認まで
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
