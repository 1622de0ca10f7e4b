/*
 * Holds the settings for reaching a GNSS source: a USB-serial baud rate, a Bluetooth device
 * address, a TCP host and port, the source kind and a heading low-pass ratio. Several accessors
 * correct a value instead of rejecting it. The baud rate snaps down to an entry of
 * UsbSerialBaudrates, an unparsable TCP host becomes loopback, and the port is kept at or above
 * MinimumPortNum. The static helpers turn the baud-rate table into UI text and indices.
 * OverWriteWith and RestoreFactorySettings both go through these same setters, so their values get
 * the same corrections.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Aid.AgriBusNavi
{
    /// <summary>
    /// GNSSアクセスの設定項目を保持するクラス。
    /// </summary>
    [FetchOrder("ORDER BY Name")]
    public class GnssSettingsItem : SettingsItem
    {
        #region 固定値プロパティ宣言
        /// <summary>
        /// DBの表の名称。
        /// </summary>
        public const string TableName = "GnssSettingsItems";

        /// <summary>
        /// レコード取得時のソート条件SQL(ORDER BYで指定)。
        /// </summary>
        public const string FetchOrder = "ORDER BY Name";

        /// <summary>
        /// Logger出力に用いるタグ名。
        /// </summary>
        public const string Tag = "GnssSettings";

        /// <summary>
        /// USBシリアルで選択可能なボーレートの値。
        /// </summary>
        public static readonly int[] UsbSerialBaudrates = new int[] { 4800, 9600, 14400, 19200, 28800, 38400, 57600, 115200, 230400 };

        private const GnssSourceEnum DefaultGnssSource = GnssSourceEnum.Internal;

        /// <summary>
        /// USBシリアルのボーレートのデフォルト値。
        /// </summary>
        public const int DefaultUsbSerialBaudrate = 4800;

        /// <summary>
        /// ローカルホストを表すホスト名。
        /// </summary>
        public const string LocalHost = "localhost";

        /// <summary>
        /// GNSSアクセスのTCPポート番号のデフォルト値。
        /// </summary>
        public const int DefaultPortNum = 51020;

        /// <summary>
        /// 使用するポートのポート番号の最小値(ウェルノウンポートを回避するための値)。
        /// </summary>
        public const int MinimumPortNum = 1025;

        /// <summary>
        /// 単一アンテナ進行方向決定時のローパスフィルタ比率のデフォルト値。
        /// </summary>
        public const double DefaultSingleAntennaHeadingLowPassFilterRatio = 0.5;
        #endregion

        #region フィールド宣言
        /// <summary>
        /// Backing field for UsbSerialBaudrate. It starts at 0 and only becomes a table value when
        /// the property is read or written.
        /// </summary>
        private int _UsbSerialBaudrate;
        /// <summary>
        /// Backing field for TcpPortNum. It starts at 0, which the getter treats as unset.
        /// </summary>
        private ushort _GnssTcpPortNum;
        #endregion

        #region 設定項目プロパティ宣言

        /// <summary>
        /// 設定項目一覧表示のバージョンコード。
        /// </summary>
        public override int VersionCode
        { get; set; }
        
        /// <summary>
        /// USBシリアル接続を使用する場合のボーレート。
        /// </summary>
        public int UsbSerialBaudrate 
        { 
            get
            {
                // Reading also writes: the snapped value is stored back, so a field left at 0
                // becomes 4800 on the first read.
                _UsbSerialBaudrate = GetBaudrate(_UsbSerialBaudrate);
                return _UsbSerialBaudrate;
            }
            set 
            {
                // Any value is accepted and snapped down to a table entry. For example, 100000 is
                // stored as 57600.
                _UsbSerialBaudrate = GetBaudrate(value); 
            }
        }

        /// <summary>
        /// 使用するBluetoothデバイスのアドレス。
        /// </summary>
        public string BluetoothDeviceAddress
        { get; set; }

        /// <summary>
        /// TCP接続先ホストのIPアドレス。JSONシリアライズの対象外。
        /// </summary>
        [JsonIgnore]
        public IPAddress TcpHostIPAddress
        { get; set; }

        /// <summary>
        /// TCP接続を使用する場合のホストのIPアドレス表記。
        /// ループバックアドレスの場合は"localhost"を返す。
        /// 不正な値を設定した場合はループバックアドレスになる。
        /// </summary>
        public string TcpHost
        {
            get
            {
                // A null address reads as loopback, so an unset host shows as localhost.
                var addr = (TcpHostIPAddress == null) ? IPAddress.Loopback.ToString() : TcpHostIPAddress.ToString();
                return (addr == IPAddress.Loopback.ToString()) ? LocalHost : addr;
            }
            set
            {
                try
                {
                    // Only the exact text localhost, matched case-sensitively, is special. Any
                    // other host name, such as Localhost, goes to IPAddress.Parse, which throws,
                    // so it also ends up as loopback.
                    if (value == LocalHost)
                    {
                        TcpHostIPAddress = IPAddress.Loopback;
                    }
                    else
                    {
                        TcpHostIPAddress = IPAddress.Parse(value);
                    }
                }
                catch (Exception)
                {
                    // Handles the FormatException from unparsable text and the
                    // ArgumentNullException from null in the same way.
                    TcpHostIPAddress = IPAddress.Loopback; // 不正値の場合はlocalhost。
                }
            }
        }

        /// <summary>
        /// TCP接続を使用する場合のポート番号。
        /// </summary>
        public ushort TcpPortNum
        {
            get
            {
                if (_GnssTcpPortNum < MinimumPortNum)
                {  // 値が未設定(0)もしくは指定された最小値に満たない場合は既定値にする。
                    // The default is written back, so later reads return 51020 without being
                    // corrected again.
                    _GnssTcpPortNum = DefaultPortNum;
                }
                return _GnssTcpPortNum;
            }
            set
            {
                // The setter raises low values to the minimum, not to the default. Setting 80
                // reads back as 1025, whereas a field that was never set reads back as 51020.
                if (value < MinimumPortNum)
                {
                    _GnssTcpPortNum = MinimumPortNum;
                }
                else
                {
                    _GnssTcpPortNum = value;
                }
            }
        }

        /// <summary>
        /// GNSSアクセスリソースの種別。
        /// </summary>
        public GnssSourceEnum GnssSource
        { get; set; }

        /// <summary>
        /// 単一アンテナ進行方向決定時のローパスフィルタ比率。
        /// </summary>
        public double SingleAntennaHeadingLowPassFilterRatio
        { get; set; } = DefaultSingleAntennaHeadingLowPassFilterRatio;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 既定値設定項目でインスタンスを生成する。
        /// </summary>
        public GnssSettingsItem() : base()
        {}

        /// <summary>
        /// デモ用の初期値設定項目でインスタンスを生成する。
        /// </summary>
        /// <param name="forDemo">デモ用の初期値のときはtrue、本番用の初期値のときはfalse。</param>
        public GnssSettingsItem(bool forDemo) : base(forDemo)
        { }
        #endregion

        #region メソッド宣言
        /// <summary>
        /// 配列内の値のうち、引数以下で最大の値を返す。引数が最小値未満のときは最小値を返す。
        /// </summary>
        /// <param name="baseBaudrate">元のボーレート。</param>
        /// <returns>配列内のボーレート。</returns>
        public static int GetBaudrate(int baseBaudrate)
        {
            // Starts at the smallest entry, so any input below the table, including 0 and negative
            // numbers, returns 4800.
            int baudrate = UsbSerialBaudrates[0];
            foreach (var rate in UsbSerialBaudrates)
            {
                // Depends on the table being in ascending order: the first entry above the input
                // ends the scan, leaving the last entry that is not above it. For example, 20000
                // stops at 28800 and returns 19200, while 230400 or more runs to the end and
                // returns 230400.
                if (baseBaudrate < rate)
                {
                    break;
                }
                baudrate = rate;
            }
            return baudrate;
        }

        /// <summary>
        /// Seekbarやスピナーの設定用UIなどが用いるための文字列型配列。
        /// 値はUsbSerialBaudrate変数と連接していないので、値を更新したいときはthis.UsbSerialBaudrateで対応する必要がある。
        /// </summary>
        public static string[] UsbSerialBaudratesText
        {
            get
            {
                // A new array is built on each read, so callers may change the returned array
                // without touching UsbSerialBaudrates.
                var baudrates = new string[UsbSerialBaudrates.Length];
                for (int i = 0; i < UsbSerialBaudrates.Length; i++)
                {
                    baudrates[i] = UsbSerialBaudrates[i].ToString();
                }
                return baudrates;
            }
        }

        /// <summary>
        /// Seekbarなどで、UsbSerialBaudratesTextの値が現在のボーレートに対して何番目か確認したいときなどに使う。
        /// </summary>
        /// <param name="baudrate"></param>
        /// <returns></returns>
        public static int GetUsbSerialBaudrateIndex(int baudrate)
        {
            // After snapping, the value is always a table entry, so the loop below finds it. For
            // example, 20000 snaps to 19200 and gives index 3.
            baudrate = GetBaudrate(baudrate);    // とりあえず、実行可能な値に直しておく。
            for (int i = 0; i < UsbSerialBaudrates.Length; i++)
            {
                if (baudrate == UsbSerialBaudrates[i])
                {   // 配列の添え字を返すことで、UsbSerialBaudratesTextの値が現在のボーレートの添え字を参照することになる。
                    return i; 
                }
            }
            return 0; // 0が返ることは基本的に無い・・万一の安全対策用。
        }

        /// <summary>
        /// デフォルト値を保存用の変数に変換して代入する。入力文字列は事前にサニタイズしておくこと。
        /// </summary>
        public override void Update()
        {
        }
        /// <summary>
        /// 変数値をチェックし、範囲外だった場合はデフォルト値を代入する。
        /// </summary>
        public override void Validate()
        { }

        /// <summary>
        /// メンバーの値を渡された別のインスタンスで上書きする。
        /// </summary>
        /// <param name="item">上書き元となる別のインスタンス。</param>
        public override void OverWriteWith(SettingsItem item)
        {
            // Every property is read through a cast to GnssSettingsItem, so an argument of another
            // SettingsItem subtype throws InvalidCastException.
            OverWriteExceptIdWith(item);
            // Reading the source's UsbSerialBaudrate also snaps and stores that source's own
            // backing field.
            this.UsbSerialBaudrate = ((GnssSettingsItem)item).UsbSerialBaudrate;
            this.BluetoothDeviceAddress = ((GnssSettingsItem)item).BluetoothDeviceAddress;
            // The host is copied through its text form, so this instance gets a newly parsed
            // IPAddress, and a null source address arrives as loopback.
            this.TcpHost = ((GnssSettingsItem)item).TcpHost;
            // The source getter already returns at least 1025, so the setter keeps the value
            // unchanged.
            this.TcpPortNum = ((GnssSettingsItem)item).TcpPortNum;
            this.GnssSource = ((GnssSettingsItem)item).GnssSource;
            this.SingleAntennaHeadingLowPassFilterRatio = ((GnssSettingsItem)item).SingleAntennaHeadingLowPassFilterRatio;
        }

        /// <summary>
        /// 値を初期値に戻す。
        /// </summary>
        public override void RestoreFactorySettings()
        {
            // These assignments go through the setters, so the same corrections apply: 4800 is a
            // table entry, localhost becomes the loopback address and 51020 is above the port
            // minimum.
            this.UsbSerialBaudrate = DefaultUsbSerialBaudrate;
            this.BluetoothDeviceAddress = string.Empty;
            this.TcpHost = LocalHost;
            this.TcpPortNum = DefaultPortNum;
            this.GnssSource = GnssSourceEnum.Internal;
            this.SingleAntennaHeadingLowPassFilterRatio = DefaultSingleAntennaHeadingLowPassFilterRatio;
        }

        /// <summary>
        /// バージョン変更による入れ替えまたは機能の廃止によって不要になったパラメータがあればここで解消する。
        /// </summary>
        public override void OnVersionChanged(int currentVersionCode)
        {
        }
        #endregion
    }
}
