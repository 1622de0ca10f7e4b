using Aid.Messages.AgriBus;

namespace Aid.AgriBusNavi
{
    /// <summary>
    /// 補正データサーバーの設定項目を保持するクラス。
    /// </summary>
    [FetchOrder("ORDER BY Name")]
    public class GnssCorrectionSettingsItem : SettingsItem
    {
        #region 固定値プロパティ宣言
        /// <summary>
        /// DBの表の名称。
        /// </summary>
        public const string TableName = "GnssCorrectionSettingsItems";
        /// <summary>
        /// レコード取得時のソート条件SQL(ORDER BYで指定)。
        /// </summary>
        public const string FetchOrder = "ORDER BY Name";
        #endregion

        #region 設定項目プロパティ宣言

        /// <summary>
        /// 設定項目一覧表示のバージョンコード。
        /// </summary>
        public override int VersionCode
        { get; set; }
        
        /// <summary>
        /// 補正データソース。
        /// </summary>
        public GnssCorrectionDataSourceEnum DataSource
        { get; set; }

        /// <summary>
        /// 補正データ配信サーバのホスト名を格納する。
        /// </summary>
        public string Host
        { get; set; }

        /// <summary>
        /// 補正データ配信サーバのパスを格納する。
        /// </summary>
        public string Path
        { get; set; }

        /// <summary>
        /// 接続に用いるユーザー名を格納する。
        /// </summary>
        public string UserName
        { get; set; }

        /// <summary>
        /// 補正データ配信サーバに接続するポート番号を格納する。
        /// </summary>
        public ushort Port
        { get; set; }

        /// <summary>
        /// GNSS受信機に送信する補正付位置情報形式データ(GGA)をサーバに送信するかどうか。
        /// </summary>
        public bool SendGga
        { get; set; }

        /// <summary>
        /// EGCastを使用するかどうか。
        /// </summary>
        public bool EGCast
        { get; set; }

        /// <summary>
        /// 共有マウントポイント。
        /// </summary>
        public string SharedMountPoint
        { get; set; }
        /// <summary>
        /// 共有マウントポイントを使用するかどうか。
        /// </summary>
        public bool UseSharedMountPoint
        { get; set; }

        /// <summary>
        /// 専用の補正データサービスを使用する場合の、
        /// 補正データ配信サーバのポート番号を格納する。
        /// </summary>
        public ushort VeldatraPort
        { get; set; }

        /// <summary>
        /// 専用の補正データサービスを使用する場合の、
        /// 接続に用いるユーザー名を格納する。
        /// </summary>
        public string VeldatraUserName
        { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 既定値設定項目でインスタンスを生成する。
        /// </summary>
        public GnssCorrectionSettingsItem() : base()
        { }

        /// <summary>
        /// デモ用の初期値設定項目でインスタンスを生成する。
        /// </summary>
        /// <param name="forDemo">デモ用の初期値のときはtrue、本番用の初期値のときはfalse。</param>
        public GnssCorrectionSettingsItem(bool forDemo) : base(forDemo)
        { }
        #endregion

        #region メソッド宣言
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
            // The cast throws InvalidCastException if item is of another settings type. The string
            // fields copy references, so both instances share the same string objects, which is
            // harmless because strings are immutable.
            OverWriteExceptIdWith(item);
            this.DataSource = ((GnssCorrectionSettingsItem)item).DataSource;
            this.Host = ((GnssCorrectionSettingsItem)item).Host;
            this.Path = ((GnssCorrectionSettingsItem)item).Path;
            this.UserName = ((GnssCorrectionSettingsItem)item).UserName;
            this.Port = ((GnssCorrectionSettingsItem)item).Port;
            this.SendGga = ((GnssCorrectionSettingsItem)item).SendGga;
            this.EGCast = ((GnssCorrectionSettingsItem)item).EGCast;
            this.SharedMountPoint = ((GnssCorrectionSettingsItem)item).SharedMountPoint;
            this.UseSharedMountPoint = ((GnssCorrectionSettingsItem)item).UseSharedMountPoint;
            this.VeldatraPort = ((GnssCorrectionSettingsItem)item).VeldatraPort;
            this.VeldatraUserName = ((GnssCorrectionSettingsItem)item).VeldatraUserName;
        }

        /// <summary>
        /// 値を初期値に戻す。
        /// </summary>
        public override void RestoreFactorySettings()
        {
            // Strings reset to empty rather than null, so code reading a restored record can use
            // them without null checks. A newly constructed instance keeps null until this runs or
            // values are assigned.
            this.DataSource = GnssCorrectionDataSourceEnum.None;
            this.Host = string.Empty;
            this.Path = string.Empty;
            this.UserName = string.Empty;
            // Port 0 is stored as is here. Unlike GnssSettingsItem, this class applies no minimum
            // or default to its ports.
            this.Port = 0;
            this.SendGga = false;
            this.EGCast = false;
            this.SharedMountPoint = string.Empty;
            this.UseSharedMountPoint = false;
            this.VeldatraPort = 0;
            // VeldatraUserName and VeldatraPort are kept apart from UserName and Port, so switching
            // the data source does not lose the other account's values.
            this.VeldatraUserName = string.Empty;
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
