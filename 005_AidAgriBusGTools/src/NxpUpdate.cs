/*
 * Rewrites the device MCU's application firmware or bootloader from a zipped asset file. It first
 * checks the asset exists and reads the app mode from the service's last DeviceAppModeResponse.
 * Then it unzips the asset to a local file and sends an update-request command. It waits for the
 * expected NxpUpdateStatus, re-sending the command when starting from application mode, and then
 * streams the file in 512-byte data messages that must each be acknowledged. It finishes with a
 * Completed command. The numeric error code returned through errcode tells which step failed.
 */
using Android.Views;
using AgriBusConnectCommons;
using Aid.Utility;
using System;
using System.IO;
using System.Threading;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// NXP書き換え管理クラス
    /// </summary>
    public class NxpUpdate
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        private enum ErrcodeEnum : int
        {
            /// <summary>
            /// The integer value of the member reached is returned through errcode. NoError means
            /// success and OtherErrors covers exceptions.
            /// </summary>
            NoError = 0,                        // 正常終了
            FileExist = 1,                      // ファイル存在確認エラー
            DeviceAppModeResponse = 2,          // 端末アプリケーションモード応答エラー
            BootloaderOnlyUpdateFirmware = 3,   // ブートローダ書き換えモードでファームウェア更新
            NxpUpdateCommandMessageAtFirst = 4, // NxpUpdateCommandメッセージの1回目送信エラー
            WaitFWUpdateStatusBootloaderMode = 5, // ファームウェア更新確認(ブートローダ書き換えモードで)エラー
            WaitFWUpdateStatusFirmwareMode = 6, // ファームウェア更新確認(ブートローダ書き換え待ちで)エラー
            NxpUpdateCommandMessageAfterReboot = 7, // NxpUpdateCommandメッセージの再起動後送信エラー
            NxpUpdateDataMessage = 8,           // NxpUpdateDataメッセージ送信エラー
            Completed = 9,                      // Completedコマンド送信エラー
            OtherErrors = 99                    // その他エラー
        }

        /// <summary>
        /// データ送信レート(ブートローダー書き換えモード)[ms]
        /// </summary>
        private const int DATA_TX_WAITING_TIME_IN_BOOTLOADER_MODE = 1000;

        /// <summary>
        /// データ送信レート(アプリケーション書き換えモード)[ms]
        /// </summary>
        private const int DATA_TX_WAITING_TIME_IN_FIRMWARE_MODE = 1000;

        /// <summary>
        /// データ送信レスポンス応答タイムアウト時間(ブートローダー書き換えモード)[秒]
        /// </summary>
        private const double DATA_TX_WAIT_TIMEOUT_IN_BOOTLOADER_MODE = 10.0d;

        /// <summary>
        /// データ送信レスポンス応答タイムアウト時間(アプリケーション書き換えモード)[秒]
        /// </summary>
        private const double DATA_TX_WAIT_TIMEOUT_IN_FIRMWARE_MODE = 10.0d;

        /// <summary>
        /// ブートローダ書き込みベースアドレス
        /// </summary>
        private const uint BOOTLOADER_START_ADDRESS_G2 = 0x1A040000;

        /// <summary>
        /// アプリケーション書き込みベースアドレス
        /// </summary>
        private const uint FIRMWARE_START_ADDRESS_G2 = 0x1B000000;

        /// <summary>
        /// 展開ファイル名
        /// </summary>
        private static string LOCAL_FILE_NAME = "tmp";

        /// <summary>
        /// 展開ファイルパス
        /// </summary>
        private string UnzippedLocalFilePath
        {
            // The unzipped image is always written to the fixed name "tmp" in the app's files
            // directory, overwriting any earlier one.
            get
            {
                return Path.Combine(GToolsApplication.FilesDir.Path, LOCAL_FILE_NAME);
            }
        }

        /// <summary>
        /// GToolsApplication
        /// </summary>        
        private AgriBusGToolsApplication GToolsApplication { get; set; }

        /// <summary>
        /// GToolsService
        /// </summary>
        private AgriBusGToolsService GToolsService { get; set; }

        /// <summary>
        /// GToolsBaseActivity
        /// </summary>
        private AgriBusGToolsBaseActivity GToolsBaseActivity { get; set; }

        #region Constructor

        /// <summary>
        /// The activity is used only to report progress during the data transfer.
        /// </summary>
        public NxpUpdate(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService, AgriBusGToolsBaseActivity GToolsBaseActivity)
        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
            this.GToolsBaseActivity = GToolsBaseActivity;
        }

        #endregion

        /// <summary>
        /// ファームウェアを書き換える
        /// </summary>
        /// <param name="filePath">ファイル名</param>
        /// <param name="errcode">エラーコード</param>
        /// <returns>true = 更新成功</returns>
        public bool UpdateFirmware(CancellationTokenSource tokenSource, string filePath, out int errcode)
        {
            return UpdateFirm(tokenSource, filePath, NxpUpdateCommandMessage.UpdateTypeEnum.Application, out errcode);
        }

        /// <summary>
        /// ブートローダを書き換える
        /// </summary>
        /// <param name="filePath">ファイル名</param>
        /// <param name="errcode">エラーコード</param>
        /// <returns>true = 更新成功</returns>
        public bool UpdateBootLoader(CancellationTokenSource tokenSource, string filePath, out int errcode)
        {
            return UpdateFirm(tokenSource, filePath, NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader, out errcode);
        }

        /// <summary>
        /// 更新コードを書き換える
        /// </summary>
        /// <param name="filePath">ファイル名</param>
        /// <param name="updateType">更新対象</param>
        /// <param name="errcode">エラーコード</param>
        /// <returns>true = 更新成功</returns>
        private bool UpdateFirm(CancellationTokenSource tokenSource, string filePath, NxpUpdateCommandMessage.UpdateTypeEnum updateType, out int errcode)
        {
            // Starts as NoError. Every early return below replaces it with the code of the step
            // that failed.
            errcode = (int)ErrcodeEnum.NoError;

            // ファイルの存在確認
            bool rc = FileUtility.IsExistAssetsFile(GToolsApplication, filePath);
            // Nothing is sent to the device when the asset is missing.
            if (rc == false)
            {
                // ファイルが存在しないのもは、更新できない
                errcode = (int)ErrcodeEnum.FileExist;
                return false;
            }

            // Both messages target MCU2, and one instance of each is reused for every frame sent
            // below.
            NxpUpdateCommandMessage nxpUpdateCommand = new NxpUpdateCommandMessage();
            NxpUpdateDataMessage nxpUpdateData = new NxpUpdateDataMessage();
            nxpUpdateCommand.DestinationAddress = AddressEnum.MCU2;
            nxpUpdateData.DestinationAddress = AddressEnum.MCU2;

            // 現在のアプリケーションモードを確認する
            if (GToolsService.DeviceAppModeResponse.CheckTimeout(2000))
            {
                // Reached when the stored app-mode response is at least 2000 timer units old, so
                // its mode is not used.
                errcode = (int)ErrcodeEnum.DeviceAppModeResponse;
                return false;
            }
            // Uses the service's last app-mode reply to decide whether the device is already in
            // bootloader mode.
            bool isBootLoader = GToolsService.DeviceAppModeResponse.IsInBootloaderMode();
            // A bootloader update is refused when the device is already running in bootloader
            // mode. A firmware update is allowed in either mode.
            if (isBootLoader == true && updateType == NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader)
            {
                // ブートローダを更新しようとしていて、すでにブートローダモードになっている場合はエラー終了
                errcode = (int)ErrcodeEnum.BootloaderOnlyUpdateFirmware;
                return false;
            }

            // Any exception in unzipping or sending ends with OtherErrors, reached through the
            // final lines.
            try
            {
                // アセットファイルを展開
                long size = FileUtility.UnzipAssetsFileToLocalFile(GToolsApplication, filePath, UnzippedLocalFilePath);

                // Updateコマンド送信
                nxpUpdateCommand.ComandType = NxpUpdateCommandMessage.CommandTypeEnum.Request;
                // The unzipped size in bytes is announced to the device, cast to uint.
                nxpUpdateCommand.FileSize = (uint)size;
                // The start address sent follows the update type: the bootloader address for
                // bootloader updates, the firmware address for application updates.
                if (updateType == NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader)
                {
                    nxpUpdateCommand.UpdateType = NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader;
                    nxpUpdateCommand.StartAddress = BOOTLOADER_START_ADDRESS_G2;
                }
                else
                {
                    nxpUpdateCommand.UpdateType = NxpUpdateCommandMessage.UpdateTypeEnum.Application;
                    nxpUpdateCommand.StartAddress = FIRMWARE_START_ADDRESS_G2;
                }
                // Only the header is rebuilt here, with no UpdateCrc24 call in this method. The
                // frame bytes for the command are left to NxpUpdateCommandMessage.
                nxpUpdateCommand.UpdateBinaryData();
                // The first request must be acknowledged before any waiting or data transfer.
                if (!GToolsService.SendMessageWithAck(tokenSource, nxpUpdateCommand))
                {
                    errcode = (int)ErrcodeEnum.NxpUpdateCommandMessageAtFirst;
                    return false;
                }

                // 更新待ち
                if (isBootLoader == true || updateType == NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader)
                {
                    // In bootloader mode, or when updating the bootloader, the device is expected
                    // to report DataTransfer directly.
                    if (!WaitFWUpdateStatus(DATA_TX_WAITING_TIME_IN_BOOTLOADER_MODE, DATA_TX_WAIT_TIMEOUT_IN_BOOTLOADER_MODE, NxpUpdateStatusMessage.StatusEnum.DataTransfer))
                    {
                        errcode = (int)ErrcodeEnum.WaitFWUpdateStatusBootloaderMode;
                        return false;
                    }
                }
                else
                {
                    // In application mode with a firmware update, the device is expected to report
                    // WaitRequest first. The same command is then sent again before data goes out.
                    if (!WaitFWUpdateStatus(DATA_TX_WAITING_TIME_IN_FIRMWARE_MODE, DATA_TX_WAIT_TIMEOUT_IN_FIRMWARE_MODE, NxpUpdateStatusMessage.StatusEnum.WaitRequest))
                    {
                        errcode = (int)ErrcodeEnum.WaitFWUpdateStatusFirmwareMode;
                        return false;
                    }

                    // 起動コマンド再送信
                    if (!GToolsService.SendMessageWithAck(tokenSource, nxpUpdateCommand))
                    {
                        // The second send of the same request failed to get an acknowledgement.
                        errcode = (int)ErrcodeEnum.NxpUpdateCommandMessageAfterReboot;
                        return false;
                    }
                }

                // NxpUpdateデータ送信
                long sizeCount = size;
                // Sequence numbers start at 0 and rise by one after each acknowledged chunk.
                nxpUpdateData.SequenceNumber = 0;
                try
                {
                    // Reads back the file written by UnzipAssetsFileToLocalFile, so that call must
                    // have completed first.
                    using (FileStream stream = new FileStream(UnzippedLocalFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(stream))
                        {
                            // The file is sent in chunks of at most 512 bytes. For example, 1500
                            // bytes go out as 512, 512 and 476.
                            while (0 < sizeCount)
                            {
                                // Clears the previous chunk so a short last chunk carries no
                                // leftover bytes.
                                nxpUpdateData.ResetData();
                                // The last chunk is only as large as the bytes left.
                                long readCount = 512 < sizeCount ? 512 : sizeCount;
                                byte[] bytes = br.ReadBytes((int)readCount);
                                for (int i = 0; i < bytes.Length; i++)
                                {
                                    nxpUpdateData[i] = bytes[i];
                                }
                                // Tells the device how many of the data bytes in this frame are
                                // real.
                                nxpUpdateData.ValidDataSize = (ushort)readCount;

                                // SequenceNumberはデータ設定中に変更しない
                                nxpUpdateData.UpdateBinaryData();
                                // A missing acknowledgement for any chunk stops the transfer with
                                // NxpUpdateDataMessage, and no Abort command is sent.
                                if (!GToolsService.SendMessageWithAck(tokenSource, nxpUpdateData))
                                {
                                    errcode = (int)ErrcodeEnum.NxpUpdateDataMessage;
                                    return false;
                                }
                                // The counters advance only after the acknowledgement, so the
                                // sequence number of a failed chunk is not skipped.
                                sizeCount -= readCount;
                                nxpUpdateData.SequenceNumber++;

                                // Progress is the percentage already sent. For 1500 bytes it goes
                                // 35, 69, 100, since 988·100/1500 = 65 and 100 − 65 = 35.
                                GToolsBaseActivity.SetProgressPercent(100 - (int)(sizeCount * 100 / size));
                            }
                            // Pauses 200 ms after the last chunk before sending Completed.
                            Thread.Sleep(200);

                            // エンド
                            nxpUpdateCommand.ComandType = NxpUpdateCommandMessage.CommandTypeEnum.Completed;
                            nxpUpdateCommand.UpdateBinaryData();
                            // This send uses the overload without the cancellation token source.
                            // Its result alone decides success or the Completed error code.
                            if (GToolsService.SendMessageWithAck(nxpUpdateCommand))
                            {
                                errcode = (int)ErrcodeEnum.NoError;
                                return true;
                            }
                            else
                            {
                                errcode = (int)ErrcodeEnum.Completed;
                                return false;
                            }
                        }
                    }
                }
                catch
                {
                    // When an exception is thrown during the file transfer, an Abort command is
                    // sent, whose result is ignored. Execution then falls through to OtherErrors.
                    nxpUpdateCommand.ComandType = NxpUpdateCommandMessage.CommandTypeEnum.Abort;
                    nxpUpdateCommand.UpdateBinaryData();
                    GToolsService.SendMessageWithAck(nxpUpdateCommand);
                }
            }
            catch (Exception)
            {
            }

            // Reached only after an exception, whether or not an Abort was sent.
            errcode = (int)ErrcodeEnum.OtherErrors;
            return false;
        }

        /// <summary>
        /// NxpUpdateStatusメッセージで通知されるステータスが通知されるのを待つ
        /// </summary>
        /// <param name="waitingMSTime">待ち時間[ms]</param>
        /// <param name="timeoutSecond">タイムアウト時間[秒]</param>
        /// <param name="waitingStatus">待ち対象のステータス</param>
        /// <returns>true = 待ち対象のステータスを受信</returns>
        private bool WaitFWUpdateStatus(int waitingMSTime, double timeoutSecond, NxpUpdateStatusMessage.StatusEnum waitingStatus)
        {
            // Sleeps first, then clears the last status. Only a status that arrives after the
            // sleep ends the wait.
            Thread.Sleep(waitingMSTime);
            // Clearing the shared field means a status stored earlier cannot end this wait.
            GToolsService.LastNxpUpdateStatusMessage = null;
            DateTime start = DateTime.Now;
            TimeSpan span1;
            // Polls without sleeping until a status appears or timeoutSecond elapses. For example,
            // with 10 s it checks continuously for up to 10 seconds.
            do
            {
                if (GToolsService.LastNxpUpdateStatusMessage != null)
                {
                    break;
                }
                span1 = DateTime.Now - start;
            } while (span1.TotalSeconds < timeoutSecond);

            // The wait succeeds only if the status that arrived is the one expected; any other
            // status counts as failure.
            if (GToolsService.LastNxpUpdateStatusMessage != null && GToolsService.LastNxpUpdateStatusMessage.Status == waitingStatus)
            {
                return true;
            }
            return false;
        }
    }
}
