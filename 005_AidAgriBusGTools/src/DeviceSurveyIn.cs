/*
 * Reads and sets the device's survey-in configuration. GetSurveyIn sends a payload-less request.
 * SetSurveyIn packs mode, duration, accuracy limit, a reference position and accuracy into a
 * 32-byte command payload, then waits for the device's acknowledgement. Coordinates are turned
 * into scaled integers by LLH1eX, which works on the decimal text of the value rather than by
 * multiplying. This keeps exactly the digits printed.
 */
using AgriBusConnectCommons;
using Aid.Utility;
using System;
using System.Threading;
using System.Timers;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// 端末SurveyIn関連クラス
    /// </summary>
    public class DeviceSurveyIn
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

        public DeviceSurveyIn(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
        }

        #endregion

        /// <summary>
        /// 端末SurveyIn設定要求
        /// </summary>
        public void GetSurveyIn()
        {
            // Payload 0, addressed to the device node itself.
            AgriBusMessage msg = new AgriBusMessage(
                0,
                MsgTypeEnum.DeviceSurveyIn,
                MsgFuncEnum.Request,
                AddressEnum.AgriBusDevice,
                AddressEnum.APP);

            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            GToolsService.SendMessageWithResponse(msg);// タイムアウト1秒
        }

        /// <summary>
        /// SurverInモードを有効化する
        /// </summary>
        /// <returns>true = 処理終了、false = コマンド応答エラー</returns>
        public bool SetSurveyIn(
            CancellationTokenSource tokenSource,
            int mode,
            uint svinMinDur,
            uint svinAccLimit,
            double lat,
            double lon,
            double height,
            double acc)
        {
            // コマンドメッセージ送信
            AgriBusMessage msg = new AgriBusMessage(
                32,
                MsgTypeEnum.DeviceSurveyIn,
                MsgFuncEnum.Command,
                AddressEnum.AgriBusDevice,
                AddressEnum.APP);

            // Payload layout from index 12: mode (1 byte), minimum duration (4 bytes,
            // little-endian), then accuracy limit (4 bytes, little-endian). Values wider than a
            // byte or an int are truncated to their low bits.
            msg.BinaryData[0 + 12] = (byte)mode;
            msg.BinaryData[1 + 12] = (byte)(svinMinDur & 0xFF);
            msg.BinaryData[2 + 12] = (byte)((svinMinDur >> 8) & 0xFF);
            msg.BinaryData[3 + 12] = (byte)((svinMinDur >> 16) & 0xFF);
            msg.BinaryData[4 + 12] = (byte)((svinMinDur >> 24) & 0xFF);
            msg.BinaryData[5 + 12] = (byte)(svinAccLimit & 0xFF);
            msg.BinaryData[6 + 12] = (byte)((svinAccLimit >> 8) & 0xFF);
            msg.BinaryData[7 + 12] = (byte)((svinAccLimit >> 16) & 0xFF);
            msg.BinaryData[8 + 12] = (byte)((svinAccLimit >> 24) & 0xFF);

            // Index 21 is always set to 1 in this command.
            msg.BinaryData[9 + 12] = (byte)0x01;

            // Latitude and longitude are scaled by 10^7 and height keeps its integer part only.
            // Each is written as 4 little-endian bytes, so only the low 32 bits of the long are
            // sent.
            long llh1eXlat = LLH1eX(lat, 7);
            long llh1eXlon = LLH1eX(lon, 7);
            long llh1eXHeight = LLH1eX(height, 0);

            msg.BinaryData[10 + 12] = (byte)(llh1eXlat & 0xFF);
            msg.BinaryData[11 + 12] = (byte)((llh1eXlat >> 8) & 0xFF);
            msg.BinaryData[12 + 12] = (byte)((llh1eXlat >> 16) & 0xFF);
            msg.BinaryData[13 + 12] = (byte)((llh1eXlat >> 24) & 0xFF);

            msg.BinaryData[14 + 12] = (byte)(llh1eXlon & 0xFF);
            msg.BinaryData[15 + 12] = (byte)((llh1eXlon >> 8) & 0xFF);
            msg.BinaryData[16 + 12] = (byte)((llh1eXlon >> 16) & 0xFF);
            msg.BinaryData[17 + 12] = (byte)((llh1eXlon >> 24) & 0xFF);

            msg.BinaryData[18 + 12] = (byte)(llh1eXHeight & 0xFF);
            msg.BinaryData[19 + 12] = (byte)((llh1eXHeight >> 8) & 0xFF);
            msg.BinaryData[20 + 12] = (byte)((llh1eXHeight >> 16) & 0xFF);
            msg.BinaryData[21 + 12] = (byte)((llh1eXHeight >> 24) & 0xFF);

            // The next two digits beyond 10^7 for lat/lon, and the first decimal of height, are
            // extracted separately. For example, lat 35.681234567 gives 3568123456, wait — digit 9
            // gives "35" + "681234567" = 35681234567, and % 100 gives 67.
            long llh1eX01lat = LLH1eX(lat, 9);
            long llh1eX01lon = LLH1eX(lon, 9);
            long llh1eX01height = LLH1eX(height, 1);
            // For height 45.67 at digit 1, the value 456 % 10 gives 6, the first decimal digit.
            long llh1FX01Lat = llh1eX01lat % 100;
            long llh1FX01Lon = llh1eX01lon % 100;
            long llh1FX01Height = llh1eX01height % 10;
            // For a negative value the C# remainder is zero or negative (for example -67), so it
            // is negated. This stores the magnitude, 67, in one unsigned byte.
            llh1FX01Lat = llh1eX01lat > 0 ? llh1FX01Lat : -llh1FX01Lat;
            llh1FX01Lon = llh1eX01lon > 0 ? llh1FX01Lon : -llh1FX01Lon;
            llh1FX01Height = llh1eX01height > 0 ? llh1FX01Height : -llh1FX01Height;

            // Indexes 34, 35 and 36 hold the extra lat digits, lon digits and height decimal, one
            // byte each.
            msg.BinaryData[22 + 12] = (byte)((llh1FX01Lat) & 0xFF);

            msg.BinaryData[23 + 12] = (byte)((llh1FX01Lon) & 0xFF);

            msg.BinaryData[24 + 12] = (byte)((llh1FX01Height) & 0xFF);


            // Accuracy is scaled by 10 using its first decimal. For example, 1.25 becomes 12. It
            // is written as 4 little-endian bytes at indexes 37–40.
            long llh1eXAcc = LLH1eX(acc, 1);
            msg.BinaryData[25 + 12] = (byte)((llh1eXAcc) & 0xFF);
            msg.BinaryData[26 + 12] = (byte)((llh1eXAcc >> 8) & 0xFF);
            msg.BinaryData[27 + 12] = (byte)((llh1eXAcc >> 16) & 0xFF);
            msg.BinaryData[28 + 12] = (byte)((llh1eXAcc >> 24) & 0xFF);

            // The last three payload bytes (indexes 41–43) are zero, which fills the 32-byte
            // payload.
            msg.BinaryData[29 + 12] = 0x00;
            msg.BinaryData[30 + 12] = 0x00;
            msg.BinaryData[31 + 12] = 0x00;

            // The header is written after the payload is filled and before the CRC, so the CRC
            // covers the final bytes.
            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            // Returns false when the service reports no acknowledgement. The device's reply
            // content is not inspected here.
            if (!GToolsService.SendMessageWithAck(tokenSource, msg))// タイムアウト2秒、確認まで
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the digits from the value's decimal string: the integer part followed by exactly
        /// `digit` fractional digits, padded with '0' or cut. For example, 139.5 with digit 7 gives
        /// "139" + "5000000", which is 1395000000. With digit 0 the integer part alone is returned.
        /// </summary>
        private long LLH1eX(double d, int digit)
        {
            // Splitting on both ',' and '.' accepts either decimal separator in the formatted
            // number.
            string[] strarray = d.ToString().Split(new char[] { ',', '.' });
            string str1 = strarray[0];

            string str2;
            if (1 >= strarray.Length)
            {
                str2 = "0";
            }
            else
            {
                str2 = strarray[1];
            }
            // A negative value keeps its '-' in the integer part, so -139.5 with digit 7 parses to
            // -1395000000.
            string str3 = str1 + str2.PadRight(digit, '0').Substring(0, digit);

            long result;
            // If the text cannot be parsed as a long, TryParse leaves result at 0, and 0 is
            // returned.
            long.TryParse(str3, out result);
            return result;
        }
    }
}
