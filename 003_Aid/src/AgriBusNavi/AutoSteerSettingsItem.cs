using Aid.AgriBusCore;
using Aid.Messages.AgriBus;

namespace Aid.AgriBusNavi
{
    /// <summary>
    /// オートステア設定項目クラス。
    /// </summary>
    [FetchOrder("ORDER BY Name")]
    public class AutoSteerSettingsItem : SettingsItem
    {
        #region 固定値プロパティ宣言

        /// <summary>
        /// DBの表の名称。
        /// </summary>
        public const string TableName = "AutoSteerSettingsItems";
        /// <summary>
        /// レコード取得時のソート条件SQL(ORDER BYで指定)。
        /// </summary>
        public const string FetchOrder = "ORDER BY Name";
        /// <summary>
        /// オートガイダンスタイプのデフォルト値: オートガイダンスは実行しない。
        /// </summary>
        public const AutoDriveSteerTypeEnum DefaultAutoDriveSteerType = AutoDriveSteerTypeEnum.None;
        /// <summary>
        /// ステア制御タイプのデフォルト値: 操舵角ベース制御を実行する。
        /// </summary>
        public const AutoDriveSteerControlTypeEnum DefaultAutoDriveSteerControlType = AutoDriveSteerControlTypeEnum.SteerAngleBase;
        /// <summary>
        /// ホイールベースのデフォルト値: 3メートル。
        /// </summary>
        public const double DefaultWheelBase = 3.0;
        /// <summary>
        /// 注視点オフセットのデフォルト値: 3メートル。
        /// </summary>
        public const double DefaultSightPointOffset = 3.0;
        /// <summary>
        /// 稼働中の最大操舵角(度)のデフォルト値。
        /// </summary>
        public const double DefaultMaxSteeringAngleOnWorking = 20.0;
        /// <summary>
        /// 角度差分補正のPゲインのデフォルト値(高)。
        /// </summary>
        public const double DefaultParamPGainHigh = 0.8;
        /// <summary>
        /// 角度差分補正のPゲインのデフォルト値。
        /// </summary>
        public const double DefaultParamPGain = 1;
        /// <summary>
        /// 角度差分補正のIゲインのデフォルト値(高)。
        /// </summary>
        public const double DefaultParamIGainHigh = 0.15;
        /// <summary>
        /// 角度差分補正のIゲインのデフォルト値。
        /// </summary>
        public const double DefaultParamIGain = 0.3;
        /// <summary>
        /// 角度差分補正のDゲインのデフォルト値。
        /// </summary>
        public const double DefaultParamDGain = 0.05;
        /// <summary>
        /// 目標位置相対方向先行時間(秒)のデフォルト値。
        /// </summary>
        public const double DefaultForecastingTime = 1.0;
        /// <summary>
        /// 不感帯(度)のデフォルト値。
        /// </summary>
        public const double DefaultDeadZone = 1.0;
        /// <summary>
        /// センターオフセットのデフォルト値。
        /// </summary>
        public const double DefaultCenterOffset = 0.0;
        /// <summary>
        /// Keyaオーバーライド閾値(度/秒)のデフォルト値。
        /// </summary>
        public const double DefaultKeyaOverrideThreshold = 20.0;
        /// <summary>
        /// Hxgnオーバーライド閾値(度/秒)のデフォルト値。
        /// </summary>
        public const double DefaultHxgnOverrideThreshold = 10.0;
        /// <summary>
        /// Hxgnモータゲインのデフォルト値(低)。
        /// </summary>
        public const AutoDriveHxgnMotorGainTypeEnum DefaultHxgnMotorGain = AutoDriveHxgnMotorGainTypeEnum.Low;
        /// <summary>
        /// 可変レート補正値利用のデフォルト値(可変)。
        /// </summary>
        public const bool DefaultVariableRateParams = true;
        /// <summary>
        /// センター自動設定(開始時)のデフォルト値。
        /// </summary>
        public const bool DefaultCenterAutoSetAtStarted = false;
        /// <summary>
        /// センター自動調整のデフォルト値。
        /// </summary>
        public const bool DefaultCenterAutoAdjustment = true;
        /// <summary>
        /// 最大操舵角自動調整のデフォルト値。
        /// </summary>
        public const bool DefaultMaxSteeringAngleAutoAdjustment = true;

        #endregion

        #region 設定項目プロパティ宣言

        /// <summary>
        /// 設定項目一覧表示のバージョンコード。
        /// </summary>
        public override int VersionCode
        { get; set; }
       
        /// <summary>
        /// オートガイダンスタイプ。
        /// </summary>
        public AutoDriveSteerTypeEnum AutoDriveType
        { get; set; }
        
        /// <summary>
        /// ステア制御タイプ。
        /// </summary>
        public AutoDriveSteerControlTypeEnum ContolType
        { get; set; }

        /// <summary>
        /// ホイールベース。
        /// </summary>
        public double WheelBase
        { get; set; } = DefaultWheelBase;

        /// <summary>
        /// 注視点オフセット。
        /// </summary>
        public double SightPointOffset
        { get; set; } = DefaultSightPointOffset;

        /// <summary>
        /// 稼働中の最大操舵角(度)。
        /// </summary>
        public double MaxSteeringAngleOnWorking
        { get; set; } = DefaultMaxSteeringAngleOnWorking;

        /// <summary>
        /// 角度差分補正のPゲイン(高)。
        /// </summary>
        public double ParamPGainHigh
        { get; set; } = DefaultParamPGainHigh;

        /// <summary>
        /// 角度差分補正のPゲイン。
        /// </summary>
        public double ParamPGain
        { get; set; } = DefaultParamPGain;

        /// <summary>
        /// 角度差分補正のIゲイン(高)。
        /// </summary>
        public double ParamIGainHigh
        { get; set; } = DefaultParamIGainHigh;

        /// <summary>
        /// 角度差分補正のIゲイン。
        /// </summary>
        public double ParamIGain
        { get; set; } = DefaultParamIGain;

        /// <summary>
        /// 角度差分補正のDゲイン。
        /// </summary>
        public double ParamDGain
        { get; set; } = DefaultParamDGain;

        /// <summary>
        /// 目標位置相対方向先行時間(秒)。
        /// </summary>
        public double ForecastingTime
        { get; set; } = DefaultForecastingTime;

        /// <summary>
        /// 不感帯(度)。
        /// </summary>
        public double DeadZone
        { get; set; } = DefaultDeadZone;

        /// <summary>
        /// センターオフセット。
        /// </summary>
        public double CenterOffset
        { get; set; } = DefaultCenterOffset;

        /// <summary>
        /// Keyaオーバーライド閾値(度/秒)。
        /// </summary>
        public double KeyaOverrideThreshold
        { get; set; } = DefaultKeyaOverrideThreshold;

        /// <summary>
        /// Hxgnオーバーライド閾値(度/秒)。
        /// </summary>
        public double HxgnOverrideThreshold
        { get; set; } = DefaultHxgnOverrideThreshold;

        /// <summary>
        /// Hxgnモータゲイン。
        /// </summary>
        public AutoDriveHxgnMotorGainTypeEnum HxgnMotorGain
        { get; set; } = AutoDriveHxgnMotorGainTypeEnum.Low;

        /// <summary>
        /// 可変レート補正値を利用するかどうか。
        /// </summary>
        public bool VariableRateParams
        { get; set; } = DefaultVariableRateParams;

        /// <summary>
        /// センター自動設定(開始時)を行うかどうか。
        /// </summary>
        public bool CenterAutoSetAtStarted
        { get; set; } = DefaultCenterAutoSetAtStarted;

        /// <summary>
        /// センター自動調整。
        /// </summary>
        public bool CenterAutoAdjustment
        { get; set; } = DefaultCenterAutoAdjustment;

        /// <summary>
        /// 最大操舵角の自動調整。
        /// </summary>
        public bool MaxSteeringAngleAutoAdjustment
        { get; set; } = DefaultMaxSteeringAngleAutoAdjustment;

        /// <summary>
        /// 安全装置有無。
        /// </summary>
        public bool SafetySensorEnabled
        { get; set; }

        /// <summary>
        /// 車速制御有無。
        /// </summary>
        public bool VehicleSpeedControlEnabled
        { get; set; }

        /// <summary>
        /// 前部リフト制御有無。
        /// </summary>
        public bool FrontHitchControlEnabled
        { get; set; }

        /// <summary>
        /// 後部リフト制御有無。
        /// </summary>
        public bool RearHitchControlEnabled
        { get; set; }

        /// <summary>
        /// 前部PTO制御有無。
        /// </summary>
        public bool FrontPtoControlEnabled
        { get; set; }

        /// <summary>
        /// 後部PTO制御有無。
        /// </summary>
        public bool RearPtoControlEnabled
        { get; set; }


        /// <summary>
        /// オートガイダンス稼働時の車速指令値(km/h)。
        /// </summary>
        public float VehicleSpeedOnWorking
        { get; set; }

        /// <summary>
        /// 経路接続やUターン中の車速指令値(km/h)。
        /// </summary>
        public float VehicleSpeedOnMoving
        { get; set; }

        /// <summary>
        /// 旋回中の車速減比率(%)。
        /// </summary>
        public float VehicleSpeedRatioOnTurning
        { get; set; }

        /// <summary>
        /// バック中の車速減比率(%)。
        /// </summary>
        public float VehicleSpeedRatioOnBackward
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の前部リフト指令値(%)。
        /// </summary>
        public float FrontHitchPosOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の前部リフト指令値(%)。
        /// </summary>
        public float FrontHitchPosOnMoving
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の後部リフト指令値(%)。
        /// </summary>
        public float RearHitchPosOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の後部リフト指令値(%)。
        /// </summary>
        public float RearHitchPosOnMoving
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の前部PTO接続指令値。
        /// </summary>
        public AutoDrivePtoEngagementCommandEnum FrontPtoEngagementCommandOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の前部PTOモード指令値。
        /// </summary>
        public AutoDrivePtoModeCommandEnum FrontPtoModeCommandOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の前部PTOエコモード指令値。
        /// </summary>
        public AutoDrivePtoEcoModeCommandEnum FrontPtoEcoModeCommandOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の前部PTO接続指令値。
        /// </summary>
        public AutoDrivePtoEngagementCommandEnum FrontPtoEngagementCommandOnMoving
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の前部PTOモード指令値。
        /// </summary>
        public AutoDrivePtoModeCommandEnum FrontPtoModeCommandOnMoving
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の前部PTOエコモード指令値。
        /// </summary>
        public AutoDrivePtoEcoModeCommandEnum FrontPtoEcoModeCommandOnMoving
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の後部PTO接続指令値。
        /// </summary>
        public AutoDrivePtoEngagementCommandEnum RearPtoEngagementCommandOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の後部PTOモード指令値。
        /// </summary>
        public AutoDrivePtoModeCommandEnum RearPtoModeCommandOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス稼働時の後部PTOエコモード指令値。
        /// </summary>
        public AutoDrivePtoEcoModeCommandEnum RearPtoEcoModeCommandOnWorking
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の後部PTO接続指令値。
        /// </summary>
        public AutoDrivePtoEngagementCommandEnum RearPtoEngagementCommandOnMoving
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の後部PTOモード指令値。
        /// </summary>
        public AutoDrivePtoModeCommandEnum RearPtoModeCommandOnMoving
        { get; set; }

        /// <summary>
        /// オートガイダンス経路接続中およびUターン中の後部PTOエコモード指令値。
        /// </summary>
        public AutoDrivePtoEcoModeCommandEnum RearPtoEcoModeCommandOnMoving
        { get; set; }

        /// <summary>
        /// 基準点の種類。
        /// </summary>
        public AutoDriveRefPointTypeEnum RefPointType
        { get; set; }

        /// <summary>
        /// ステアリングシステム種別。
        /// </summary>
        public AutoDriveSteeringSystemEnum SteeringSystem
        { get; set; }

        /// <summary>
        /// ステアリングジャイロの比率。
        /// </summary>
        public double SteerGyroRatio
        { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 既定値設定項目でインスタンスを生成する。
        /// </summary>
        public AutoSteerSettingsItem() : base()
        { }

        /// <summary>
        /// デモ用の初期値設定項目でインスタンスを生成する。
        /// </summary>
        /// <param name="forDemo">デモ用の初期値のときはtrue、本番用の初期値のときはfalse。</param>
        public AutoSteerSettingsItem(bool forDemo) : base(forDemo)
        {}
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
        {
        }

        /// <summary>
        /// メンバーの値を渡された別のインスタンスで上書きする。
        /// </summary>
        /// <param name="item">上書き元となる別のインスタンス。</param>
        public override void OverWriteWith(SettingsItem item)
        {
            // The base class copies its own members first. Every line after that reads the
            // argument through a cast to AutoSteerSettingsItem, so if that call returns, an
            // argument of another SettingsItem subtype throws InvalidCastException at the first
            // cast, after the base members have already been overwritten.
            OverWriteExceptIdWith(item);
            // The steering mode and control mode come first; RestoreFactorySettings resets them to
            // None and SteerAngleBase.
            this.AutoDriveType = ((AutoSteerSettingsItem)item).AutoDriveType;
            this.ContolType = ((AutoSteerSettingsItem)item).ContolType;
            // The geometry values, wheelbase and sight-point offset, are doubles copied by value;
            // both default to 3.0 through their constants.
            this.WheelBase = ((AutoSteerSettingsItem)item).WheelBase;
            this.SightPointOffset = ((AutoSteerSettingsItem)item).SightPointOffset;
            // The working steering-angle limit is copied as is. Any range checking would belong in
            // Validate, which leaves values untouched.
            this.MaxSteeringAngleOnWorking = ((AutoSteerSettingsItem)item).MaxSteeringAngleOnWorking;
            this.ParamPGainHigh = ((AutoSteerSettingsItem)item).ParamPGainHigh;
            this.ParamPGain = ((AutoSteerSettingsItem)item).ParamPGain;
            this.ParamIGainHigh = ((AutoSteerSettingsItem)item).ParamIGainHigh;
            this.ParamIGain = ((AutoSteerSettingsItem)item).ParamIGain;
            // The D gain has only one value; unlike P and I, it has no high counterpart.
            this.ParamDGain = ((AutoSteerSettingsItem)item).ParamDGain;
            // The forecasting time, dead zone and center offset are copied as plain doubles with
            // no unit conversion. The units in their summaries are seconds, degrees and an
            // unspecified offset.
            this.ForecastingTime = ((AutoSteerSettingsItem)item).ForecastingTime;
            this.DeadZone = ((AutoSteerSettingsItem)item).DeadZone;
            this.CenterOffset = ((AutoSteerSettingsItem)item).CenterOffset;
            // Each steering-drive variant keeps its own override threshold, 20.0 and 10.0 by
            // default, so both must be copied even if only one variant is in use.
            this.KeyaOverrideThreshold = ((AutoSteerSettingsItem)item).KeyaOverrideThreshold;
            this.HxgnOverrideThreshold = ((AutoSteerSettingsItem)item).HxgnOverrideThreshold;
            // The motor gain enum is copied with the Hxgn threshold above; OnVersionChanged resets
            // both for older items.
            this.HxgnMotorGain = ((AutoSteerSettingsItem)item).HxgnMotorGain;
            // These four switches are the automatic-behavior flags that OnVersionChanged also
            // resets to their defaults for older versions.
            this.VariableRateParams = ((AutoSteerSettingsItem)item).VariableRateParams;
            this.CenterAutoSetAtStarted = ((AutoSteerSettingsItem)item).CenterAutoSetAtStarted;
            this.CenterAutoAdjustment = ((AutoSteerSettingsItem)item).CenterAutoAdjustment;
            this.MaxSteeringAngleAutoAdjustment = ((AutoSteerSettingsItem)item).MaxSteeringAngleAutoAdjustment;
            // The six enable flags decide which optional controls are switched on. They have no
            // initializer, so they are false on a fresh instance.
            this.SafetySensorEnabled = ((AutoSteerSettingsItem)item).SafetySensorEnabled;
            this.VehicleSpeedControlEnabled = ((AutoSteerSettingsItem)item).VehicleSpeedControlEnabled;
            this.FrontHitchControlEnabled = ((AutoSteerSettingsItem)item).FrontHitchControlEnabled;
            this.RearHitchControlEnabled = ((AutoSteerSettingsItem)item).RearHitchControlEnabled;
            this.FrontPtoControlEnabled = ((AutoSteerSettingsItem)item).FrontPtoControlEnabled;
            this.RearPtoControlEnabled = ((AutoSteerSettingsItem)item).RearPtoControlEnabled;
            // The speed commands are in km/h and the turning and backward values are percentage
            // ratios; all four are floats.
            this.VehicleSpeedOnWorking = ((AutoSteerSettingsItem)item).VehicleSpeedOnWorking;
            this.VehicleSpeedOnMoving = ((AutoSteerSettingsItem)item).VehicleSpeedOnMoving;
            this.VehicleSpeedRatioOnTurning = ((AutoSteerSettingsItem)item).VehicleSpeedRatioOnTurning;
            this.VehicleSpeedRatioOnBackward = ((AutoSteerSettingsItem)item).VehicleSpeedRatioOnBackward;
            // The hitch position commands are percentages, with separate values for the working
            // phase and for the moving phase (path connection and U-turns).
            this.FrontHitchPosOnWorking = ((AutoSteerSettingsItem)item).FrontHitchPosOnWorking;
            this.FrontHitchPosOnMoving = ((AutoSteerSettingsItem)item).FrontHitchPosOnMoving;
            this.RearHitchPosOnWorking = ((AutoSteerSettingsItem)item).RearHitchPosOnWorking;
            this.RearHitchPosOnMoving = ((AutoSteerSettingsItem)item).RearHitchPosOnMoving;
            // The twelve PTO commands form a grid of front or rear, working or moving, and
            // engagement, mode or eco mode. RestoreFactorySettings has a block in the same order,
            // so a new PTO command needs a line in both places.
            this.FrontPtoEngagementCommandOnWorking = ((AutoSteerSettingsItem)item).FrontPtoEngagementCommandOnWorking;
            this.FrontPtoModeCommandOnWorking = ((AutoSteerSettingsItem)item).FrontPtoModeCommandOnWorking;
            this.FrontPtoEcoModeCommandOnWorking = ((AutoSteerSettingsItem)item).FrontPtoEcoModeCommandOnWorking;
            this.FrontPtoEngagementCommandOnMoving = ((AutoSteerSettingsItem)item).FrontPtoEngagementCommandOnMoving;
            this.FrontPtoModeCommandOnMoving = ((AutoSteerSettingsItem)item).FrontPtoModeCommandOnMoving;
            this.FrontPtoEcoModeCommandOnMoving = ((AutoSteerSettingsItem)item).FrontPtoEcoModeCommandOnMoving;
            this.RearPtoEngagementCommandOnWorking = ((AutoSteerSettingsItem)item).RearPtoEngagementCommandOnWorking;
            this.RearPtoModeCommandOnWorking = ((AutoSteerSettingsItem)item).RearPtoModeCommandOnWorking;
            this.RearPtoEcoModeCommandOnWorking = ((AutoSteerSettingsItem)item).RearPtoEcoModeCommandOnWorking;
            this.RearPtoEngagementCommandOnMoving = ((AutoSteerSettingsItem)item).RearPtoEngagementCommandOnMoving;
            this.RearPtoModeCommandOnMoving = ((AutoSteerSettingsItem)item).RearPtoModeCommandOnMoving;
            this.RearPtoEcoModeCommandOnMoving = ((AutoSteerSettingsItem)item).RearPtoEcoModeCommandOnMoving;
            // The reference-point type, steering system and gyro ratio close the copy, in the same
            // order as the property declarations.
            this.RefPointType = ((AutoSteerSettingsItem)item).RefPointType;
            this.SteeringSystem = ((AutoSteerSettingsItem)item).SteeringSystem;
            this.SteerGyroRatio = ((AutoSteerSettingsItem)item).SteerGyroRatio;
        }

        /// <summary>
        /// 値を初期値に戻す。
        /// </summary>
        public override void RestoreFactorySettings()
        {
            // Assigns values in the same order as OverWriteWith. The first twenty come from the
            // Default constants, so a reset gives the same values as the property initializers on
            // a new instance.
            this.AutoDriveType = DefaultAutoDriveSteerType;
            this.ContolType = DefaultAutoDriveSteerControlType;
            this.WheelBase = DefaultWheelBase;
            this.SightPointOffset = DefaultSightPointOffset;
            this.MaxSteeringAngleOnWorking = DefaultMaxSteeringAngleOnWorking;
            this.ParamPGainHigh = DefaultParamPGainHigh; // 為念。
            this.ParamPGain = DefaultParamPGain;
            this.ParamIGainHigh = DefaultParamIGainHigh; // 為念。
            this.ParamIGain = DefaultParamIGain;
            this.ParamDGain = DefaultParamDGain;
            this.ForecastingTime = DefaultForecastingTime;
            this.DeadZone = DefaultDeadZone;
            this.CenterOffset = DefaultCenterOffset;
            this.KeyaOverrideThreshold = DefaultKeyaOverrideThreshold;
            this.HxgnOverrideThreshold = DefaultHxgnOverrideThreshold;
            // This uses DefaultHxgnMotorGain, which holds Low, the same value as the literal in
            // the HxgnMotorGain initializer.
            this.HxgnMotorGain = DefaultHxgnMotorGain;
            this.VariableRateParams = DefaultVariableRateParams;
            this.CenterAutoSetAtStarted = DefaultCenterAutoSetAtStarted;
            this.CenterAutoAdjustment = DefaultCenterAutoAdjustment;
            this.MaxSteeringAngleAutoAdjustment = DefaultMaxSteeringAngleAutoAdjustment;
            // All six optional-control flags go to false, matching a new instance, because these
            // bools have no initializer.
            this.SafetySensorEnabled = false;
            this.VehicleSpeedControlEnabled = false;
            this.FrontHitchControlEnabled = false;
            this.RearHitchControlEnabled = false;
            this.FrontPtoControlEnabled = false;
            this.RearPtoControlEnabled = false;
            // The speed, ratio and hitch commands return to 0. That is also their value on a new
            // instance, because these floats have no initializer.
            this.VehicleSpeedOnWorking = 0;
            this.VehicleSpeedOnMoving = 0;
            this.VehicleSpeedRatioOnTurning = 0;
            this.VehicleSpeedRatioOnBackward = 0;
            this.FrontHitchPosOnWorking = 0;
            this.FrontHitchPosOnMoving = 0;
            this.RearHitchPosOnWorking = 0;
            this.RearHitchPosOnMoving = 0;
            // Each of the four PTO positions, front or rear while working or moving, gets the same
            // three values: Disengaged engagement, Rpm540 mode and Disengaged eco mode.
            this.FrontPtoEngagementCommandOnWorking = AutoDrivePtoEngagementCommandEnum.Disengaged;
            this.FrontPtoModeCommandOnWorking = AutoDrivePtoModeCommandEnum.Rpm540;
            this.FrontPtoEcoModeCommandOnWorking = AutoDrivePtoEcoModeCommandEnum.Disengaged;
            this.FrontPtoEngagementCommandOnMoving = AutoDrivePtoEngagementCommandEnum.Disengaged;
            this.FrontPtoModeCommandOnMoving = AutoDrivePtoModeCommandEnum.Rpm540;
            this.FrontPtoEcoModeCommandOnMoving = AutoDrivePtoEcoModeCommandEnum.Disengaged;
            this.RearPtoEngagementCommandOnWorking = AutoDrivePtoEngagementCommandEnum.Disengaged;
            this.RearPtoModeCommandOnWorking = AutoDrivePtoModeCommandEnum.Rpm540;
            this.RearPtoEcoModeCommandOnWorking = AutoDrivePtoEcoModeCommandEnum.Disengaged;
            this.RearPtoEngagementCommandOnMoving = AutoDrivePtoEngagementCommandEnum.Disengaged;
            this.RearPtoModeCommandOnMoving = AutoDrivePtoModeCommandEnum.Rpm540;
            this.RearPtoEcoModeCommandOnMoving = AutoDrivePtoEcoModeCommandEnum.Disengaged;
            // The gyro ratio goes back to 0.0, the same as on a new instance.
            this.SteerGyroRatio = 0.0;
        }

        /// <summary>
        /// バージョン変更による入れ替えまたは機能の廃止によって不要になったパラメータがあればここで解消する。
        /// </summary>
        public override void OnVersionChanged(int currentVersionCode)
        {
            // Each block compares the item's own VersionCode with a fixed threshold, and the
            // blocks add up. An item at 180 passes every `<=` test below: VariableRateParams,
            // HxgnMotorGain, both override thresholds and the three auto-adjust flags take their
            // defaults, and both high gains are copied from the normal ones. An item above 262
            // meets no condition and keeps all its values.
            if (VersionCode <= 180)
            {// バージョン1.0.2までのデフォルト値は、可変レート補正値利用 = true、Hxgnモータゲイン = 低。
                // Forces the stored value to true whatever it was. Items at 180 or below are also
                // at or below 227, so the block at 227 sets the same value again.
                VariableRateParams = true;
            }

            // Items from 181 to 202 get only the later blocks from here on. For example, 200 gets
            // the Low motor gain here and the 227-and-below fixes after it.
            if (VersionCode <= 202)
            {// バージョン1.0.4までのデフォルト値は、Hxgnモータゲイン = 低。
                // Puts back Low whatever gain was stored.
                HxgnMotorGain = DefaultHxgnMotorGain;
            }

            if (VersionCode <= 227)
            {// バージョン1.0.6の新規項目。前回設定がないケースに備えておく。
                // Overwrites any stored value with 10.0.
                HxgnOverrideThreshold = DefaultHxgnOverrideThreshold;
            }

            if (VersionCode <= 227)
            {// バージョン1.0.6の新規項目。前回設定がないケースに備えておく。
                // Copies the user's normal P gain instead of using DefaultParamPGainHigh. For
                // example, a stored ParamPGain of 1.2 gives ParamPGainHigh 1.2, not 0.8.
                ParamPGainHigh = ParamPGain;
            }

            if (VersionCode <= 227)
            {// バージョン1.0.6以前のデフォルト値は、可変パラメータ利用 = true。
                VariableRateParams = true;
            }

            if (VersionCode <= 232)
            {// バージョン1.0.7以前のKeyaオーバーライド閾値のデフォルト値。
                // Items at 232 or below get the Keya threshold reset to 20.0, whatever they
                // stored.
                KeyaOverrideThreshold = DefaultKeyaOverrideThreshold;
            }

            if (VersionCode <= 255)
            {// バージョン1.0.12以前のデフォルト値は、センター自動調整 = true。
             // バージョン1.0.13の新規項目。前回設定がないケースに備えておく。
                CenterAutoAdjustment = DefaultCenterAutoAdjustment;
            }

            if (VersionCode <= 255)
            {// バージョン1.0.12以前のデフォルト値は、センター自動設定(開始時) = false。
             // バージョン1.0.13の新規項目。前回設定がないケースに備えておく。
                CenterAutoSetAtStarted = DefaultCenterAutoSetAtStarted;
            }

            if (VersionCode <= 256)
            {// バージョン1.0.13以前のデフォルト値は、最大操舵角自動調整 = true。
             // バージョン1.0.14の新規項目。前回設定がないケースに備えておく。
                MaxSteeringAngleAutoAdjustment = DefaultMaxSteeringAngleAutoAdjustment;
            }

            if (VersionCode == 261 || VersionCode == 262)
            {
                ParamIGain = ParamIGain / DefaultHxgnOverrideThreshold;
            }

            // Example for VersionCode 262 with ParamIGain 3.0: the block above makes it 0.3, and
            // here ParamIGainHigh becomes 0.3 as well. For 250 with ParamIGain 0.3, no division
            // happens and ParamIGainHigh becomes 0.3.
            if (VersionCode <= 262)
            {// バージョン1.0.20以前。
             // バージョン1.0.21の新規項目。前回設定がないケースに備えておく。
                ParamIGainHigh = ParamIGain;
            }
         }
        #endregion
    }
}
