/*
 * Computes automatic-steering guidance for a vehicle against a reference line that is straight,
 * curved or a recorded path, and builds those reference lines from recorded track points. Each
 * cycle DoTasks records a track point and asks the position handler for a pose AdvanceTime ahead.
 * It then places the reference, steering and sight points according to SteeringSystem and
 * RefPointType, and dispatches to the straight, curved or path routine for cross-track error,
 * heading offset and sight point. CalcSteeringAngle turns the sight point into a target angle and
 * accumulates an integral term, and GetSteeringAngleTargetValue later adds dead zone, D smoothing,
 * integral and centre offset. Curved guidance reads per-point attributes that
 * UpdateRefLineAttributes writes, and path tracking advances TargetSearchStartIndex under a lock
 * shared with RecalcTargetSearchStartIndexForResume.
 */
using System;
using Aid.AgriBusCore;
using Aid.GeoInfo;
using Aid.Geometry;
using Aid.Messages.AgriBus;
using Aid.Navigation;
using Aid.Utility;
using Newtonsoft.Json;

namespace Aid.AgriBusNavi.Guidance
{
  /// <summary>
  /// Guidance module whose outputs are SteeringAngle, GearPosition and ImplementSwitch targets plus
  /// the offset and sight-point properties assigned at the end of DoTasks.
  /// </summary>
  public class AutoDriveModule : GuidanceModule
  {
    #region 定数フィールド
    /// <summary>
    /// Names under which per-point numeric attributes are stored on shapes. The first five are
    /// registered in the constructor and written by UpdateRefLineAttributes. Direction,
    /// ImplementSwitch, TargetPointLock, DrivingMode and ForcedPause are only read, from the points
    /// of a path reference line, in DoTaskForPathTracking.
    /// </summary>
    public const string HeadingInfoName = "Heading";
    public const string SideOffsetOfCurveInfoName = "SideOffsetOfCurve";
    public const string NextSideOffsetOfCurveInfoName = "NextSideOffsetOfCurve";
    public const string DistanceTotalInPathInfoName = "DistanceTotalInPath";
    public const string NextDistanceTotalInPathInfoName = "NextDistanceTotalInPath";
    public const string DirectionInfoName = "Direction";
    public const string ImplementSwitchInfoName = "ImplementSwitch";
    public const string TargetPointLockInfoName = "TargetPointLock";
    public const string CurvatureInfoName = "Curvature";
    public const string DrivingModeInfoName = "DrivingMode";
    public const string ForcedPauseInfoName = "ForcedPause";

    /// <summary>
    /// Floor applied to WheelBase in DoTasks, so that the look-ahead distance is never shorter than
    /// this even if WheelBase is zero or negative.
    /// </summary>
    public const double MinWheelBase = 0.1;

    /// <summary>
    /// Initial AdvanceTime, which is the look-ahead passed to EstimatePositionAndAttitude to
    /// predict where the vehicle will be.
    /// </summary>
    private const double DefaultAdvanceTime = 0.5;

    /// <summary>
    /// Angular tolerances in degrees used by FindRefLine. A recorded point whose heading differs
    /// from the running average by more than this ends a straight run. Curved mode uses the wider
    /// value, and any other type uses the straight one.
    /// </summary>
    public const double HeadingOffsetThresholdForStraightRefLine = 4.0;
    public const double HeadingOffsetThresholdForCurvedRefLine = 12.0;

    /// <summary>
    /// Initial values of WheelBase and SightPointOffset. With VariableRateParams the sight offset
    /// is multiplied by speed, so 3.75 at 2 m/s gives 7.5.
    /// </summary>
    public const double DefaultWheelBase = 2.5;
    public const double DefaultSightPointOffsetBase = 3.75;

    /// <summary>
    /// FindRefLine needs more than this many consecutive matching points before it reports a line,
    /// which with the default means six points after the newest one.
    /// </summary>
    public const int DefaultRefLineDetectCount = 5;

    /// <summary>
    /// Clamp range for GuidanceInterval, the spacing between parallel copies of the reference line.
    /// The lower bound keeps the divisions by the interval in the straight and curved routines away
    /// from zero.
    /// </summary>
    public const float MaxGuidanceInterval = 500;
    public const float MinGuidanceInterval = 0.1f;

    /// <summary>
    /// Passed to the base track handling as the point limit and the number of points removed when
    /// that limit is reached.
    /// </summary>
    public const int DefaultMaxNumOfTrackPoints = 5000;
    public const int DefaultRemovalNumOfTrackPointsOnTrimming = 500;

    /// <summary>
    /// The High gains are the values reached at speed 2 and the plain gains the values at speed 1.
    /// DoTasks and CalcSteeringAngle interpolate linearly between them.
    /// </summary>
    public const float DefaultSteeringAnglePGainHigh = 0.8f;
    public const float DefaultSteeringAnglePGain = 1.0f;
    public const float DefaultSteeringAnglePGainAdjustment = 1.0f;
    public const float DefaultSteeringAngleIGainHigh = 0.15f;
    public const float DefaultSteeringAngleIGain = 0.3f;
    public const float DefaultSteeringAngleDGain = 0.05f;

    /// <summary>
    /// SteeringAngle starts with ±80 limits. CalcSteeringAngle overwrites them on every call with
    /// its maxSteeringAngle argument, which is 10 while working or 20 otherwise in path tracking.
    /// </summary>
    public const float DefaultMaxSteeringAngle = 80f;
    public const float DefaultMaxSteeringAngleOnWorking = 10f;

    /// <summary>
    /// With VariableRateParams the D gain is scaled above this speed by 1 + (v − 1) × 0.5. For
    /// example, v = 3 doubles it.
    /// </summary>
    public const double DGainRefVelocity = 1.0;
    public const double DGainVariableRatio = 0.5;

    /// <summary>
    /// Final multiplier on each integral increment in CalcSteeringAngle.
    /// </summary>
    public const double SteeringAngleIGainOverallRatio = 1.0;
    
    /// <summary>
    /// Scales the backward look-ahead vector. At 1.0 the sight point lies as far behind the vehicle
    /// as it would lie ahead when driving forward.
    /// </summary>
    public const double SightPointOffsetRatioOnBackward = 1.0;
    #endregion 定数フィールド

    #region フィールド変数
    /// <summary>
    /// Backing field, clamped by the GuidanceInterval setter and copied into RefLine whenever
    /// either changes.
    /// </summary>
    private float _GuidanceInterval;
    /// <summary>
    /// Current reference line. Set it only through RefLine so that the attributes and the tracking
    /// path are rebuilt.
    /// </summary>
    private RefLineItem _RefLine;
    #endregion 変数定義

    #region プロパティー定義
    /// <summary>
    /// 基準線
    /// </summary>
    public RefLineItem RefLine
    {
      get { return (this._RefLine); }
      // Assigning the same instance again does nothing, so UpdateRefLineAttributes and
      // InitNavigation run only on a real change. Null is accepted, and both helpers then return
      // without work.
      set {
        if (value != this._RefLine) {
          this._RefLine = value;
          // The new line takes this module's interval, so lines created earlier with another
          // spacing follow the current setting.
          if (this._RefLine != null) {
            this._RefLine.GuidanceInterval = this.GuidanceInterval;
          }
          // Attributes are recalculated before the tracking path is built, so heading, side offset
          // and distance attributes are ready for the first curved-guidance cycle.
          this.UpdateRefLineAttributes();
          this.InitNavigation();
        }
      }
    }

    /// <summary>
    /// 基準線の方位
    /// </summary>
    public double RefLineHeading { get; set; }

    /// <summary>
    /// 基準線を検出するための直進部分の長さ
    /// </summary>
    public int RefLineDetectCount { get; private set; }

    /// <summary>
    /// 基準線を検出するまでの進捗状況
    /// </summary>
    public int RefLineDetectingPercentage { get; private set; }

    /// <summary>
    /// もうすぐ基準線が検出できる見込みです。
    /// </summary>
    public bool MayFindRefLine { get; private set; }

    /// <summary>
    /// データ生成シミュレータ・デモ用
    /// </summary>
    public bool ForDemo { get; set; }

    /// <summary>
    /// ガイダンスエリア上での作業方向
    /// </summary>
    public NumericAttributeInfo HeadingInfo { get; private set; }

    /// <summary>
    /// 曲線ガイダンスでの基準線からの横方向のオフセット
    /// </summary>
    public NumericAttributeInfo SideOffsetOfCurveInfo { get; private set; }

    /// <summary>
    /// 曲線ガイダンスで前のポイントに対する基準線からの横方向のオフセット
    /// </summary>
    public NumericAttributeInfo NextSideOffsetOfCurveInfo { get; private set; }

    /// <summary>
    /// 基準線上の総距離
    /// </summary>
    public NumericAttributeInfo DistanceTotalInPathInfo { get; private set; }

    /// <summary>
    /// 次のポイントに対する、前ポイントにおける基準線上の総距離
    /// </summary>
    public NumericAttributeInfo NextDistanceTotalInPathInfo { get; private set; }

    /// <summary>
    /// オートステアリング・モードの切り替え
    /// </summary>
    public AutoDriveControlCommandEnum AutoSteerControlCommand { get; set; }

    /// <summary>
    /// 前回算出したステアリング角度を保持します。
    /// </summary>
    public float? LastSteeringAngle { get; set; }

    #region 現在値（自動操舵ECUが認識している値
    /// <summary>
    /// Both are added in GetSteeringAngleTargetValue. The dead zone is applied in the direction the
    /// raw target last moved, and the centre offset is added after smoothing and the integral.
    /// </summary>
    public float SteeringCenterOffset { get; set; } = 0f;
    public float SteerDeadZone { get; set; } = 0f;

    /// <summary>
    /// When true, DoTasks multiplies the sight offset by speed and GetSteeringAngleTargetValue
    /// raises the D gain above DGainRefVelocity.
    /// </summary>
    public bool VariableRateParams { get; set; }
    public bool MaxSteeringAngleAutoAdjustment { get; set; }

    /// <summary>
    /// Running integral in degrees. CalcSteeringAngle adds to it, GetSteeringAngleTargetValue adds
    /// it to the output when enableIGain is set, and ResetGainedOffsetIntegral returns it to zero.
    /// </summary>
    public double GainedOffsetIntegral { get; set; }
    #endregion 現在値

    /// <summary>
    /// 基準点の種類
    /// </summary>
    public AutoDriveRefPointTypeEnum RefPointType { get; set; }

    /// <summary>
    /// アタッチメントの外部突出情報から算出したオフセット値を保持します。
    /// </summary>
    public Vector3 ImplmentOffset { get; set; }

    /// <summary>
    /// アタッチメントの外部突出情報から算出し、推定姿勢で回転させたオフセット値を保持します。
    /// </summary>
    public Vector3 EstimatedImplmentOffset { get; set; }

    /// <summary>
    /// Reference point at the predicted pose. DoTasks reassigns it every cycle and, for some
    /// steering systems, moves it to the implement or to the front axle.
    /// </summary>
    public UtmPoint EstimatedRefPoint { get; set; }

    /// <summary>
    /// Point from which CalcSteeringAngle measures the angle to the sight point. Depending on
    /// configuration it is the predicted reference point or that point moved forward by the wheel
    /// base.
    /// </summary>
    public UtmPoint EstimatedSteeringRefPoint { get; set; }

    /// <summary>
    /// Heading predicted AdvanceTime ahead. Straight and curved guidance steer from this heading,
    /// not from MobileStatus.Heading.
    /// </summary>
    public float EstimatedHeading { get; set; } = 0f;

    /// <summary>
    /// ステアリングシステムの指定
    /// </summary>
    public AutoDriveSteeringSystemEnum SteeringSystem { get; set; }

    /// <summary>
    /// Value clamped to [0.1, 500], so 0 becomes 0.1 and 600 becomes 500, and the result is pushed
    /// into the current reference line.
    /// </summary>
    public float GuidanceInterval
    {
      get {return (this._GuidanceInterval);}
      set {
        // Comparing after clamping means that setting an out-of-range value twice does not touch
        // the reference line again.
        float newValue = Calc.TrimValue(value, AutoDriveModule.MinGuidanceInterval, AutoDriveModule.MaxGuidanceInterval);
        if (this._GuidanceInterval != newValue) {
          this._GuidanceInterval = newValue;
          if (this.RefLine != null) {
            this.RefLine.GuidanceInterval = this._GuidanceInterval;
          }
        }
      }
    }

    /// <summary>
    /// 操舵角度[degree]
    /// </summary>
    public ControllingValue<double> SteeringAngle { get; } = new ControllingValue<double>(-1 * DefaultMaxSteeringAngle, DefaultMaxSteeringAngle);

    /// <summary>
    /// 作業中の操舵角度の上限値
    /// </summary>
    public float MaxSteeringAngleOnWorking { get; set; } = DefaultMaxSteeringAngleOnWorking;

    /// <summary>
    /// 高速域における PID 制御の構成要素「P」のゲイン
    /// </summary>
    public double SteeringAnglePGainHigh { get; set; } = DefaultSteeringAnglePGainHigh;

    /// <summary>
    /// PID制御の構成要素「P」のゲイン
    /// </summary>
    public double SteeringAnglePGain { get; set; } = DefaultSteeringAnglePGain;

    /// <summary>
    /// PID制御の構成要素「P」のゲインの補正量
    /// </summary>
    public double SteeringAnglePGainAdjustment { get; set; } = DefaultSteeringAnglePGainAdjustment;

    /// <summary>
    /// 高速域における PID 制御の構成要素「I」のゲイン
    /// </summary>
    public double SteeringAngleIGainHigh { get; set; } = DefaultSteeringAngleIGainHigh;

    /// <summary>
    /// PID制御の構成要素「I」のゲイン
    /// </summary>
    public double SteeringAngleIGain { get; set; } = DefaultSteeringAngleIGain;

    /// <summary>
    /// PID制御の構成要素「D」のゲイン
    /// </summary>
    public double SteeringAngleDGain { get; set; } = DefaultSteeringAngleDGain;

    /// <summary>
    /// 基準線に対する進行方向の象限（0～3）
    /// </summary>
    public int Quadrant { get; set; } = 0;

    /// <summary>
    /// ターン作業中かどうか？
    /// </summary>
    public bool IsTurning { get; set; } = false;

    /// <summary>
    /// アタッチメントの接続の異常状態
    /// </summary>
    private int ImplementErrorStatus { get; set; }

    /// <summary>
    /// First point index of the window searched in path tracking. It only moves forward inside
    /// DoTaskForPathTracking, InitNavigation resets it to 0, and
    /// RecalcTargetSearchStartIndexForResume may move it anywhere. All writes outside
    /// InitNavigation hold TargetSearchStartIndexSyncRoot.
    /// </summary>
    public int TargetSearchStartIndex { get; private set; }

    /// <summary>
    /// Copy of the reference line's polyline in a local vector frame with every Z set to 0, built
    /// by InitNavigation. Path tracking requires it to have as many points as the reference shape.
    /// </summary>
    private VectorizedPolyline TrackingPath { get; set; } = null;
    /// <summary>
    /// Projection of the actual reference point onto the path, converted back to map coordinates.
    /// </summary>
    public UtmPoint CurrentPointOnPath { get; set; }

    /// <summary>
    /// Latch set when the nearest point passes the end of the path. While it is set, path tracking
    /// forces all three targets to zero, and only InitNavigation clears it.
    /// </summary>
    private bool Finished { get; set; } = false;
    /// <summary>
    /// Pause state for the gear. PauseCount is in milliseconds and is reduced by elapsedTime each
    /// path cycle; a pause with a count of 0 stays active until a Pause call gives it a count or
    /// InitNavigation clears it.
    /// </summary>
    public bool Paused { get; private set; } = false;
    private int PauseCount { get; set; } = 0;

    /// <summary>
    /// Separate pause for the implement switch. Pause sets its count to half the gear pause, so the
    /// implement resumes first.
    /// </summary>
    public bool ImplementPaused { get; private set; } = false;
    private int ImplementPauseCount { get; set; } = 0;

    /// <summary>
    /// Last point whose ForcedPause attribute caused a pause, so the same point does not pause the
    /// vehicle again on every cycle it stays the target.
    /// </summary>
    public GeoPoint LastPausedPoint { get; private set; }
    /// <summary>
    /// Direction and raw value of the previous steering target. GetSteeringAngleTargetValue uses
    /// them to choose the side on which the dead zone is added.
    /// </summary>
    public int LastAutoSteeringDirection { get; set; }
    public double LastAutoSteeringAngleTarget { get; set; }
    /// <summary>
    /// Target implement state and direction of the previous path cycle. A change in either starts a
    /// 3000 ms pause.
    /// </summary>
    private int LastTargetImplementSwitch { get; set; } = 0;
    public int LastTargetDirection { get; private set; } = 0;

    private double _WheelBase = DefaultWheelBase;
    private double _SightPointOffset = DefaultSightPointOffsetBase;
    private double _AdvanceTime = DefaultAdvanceTime;

    private Vector3 _MeshRefPointOffset = Vector3.Zero;

    #region ギヤポジション、作業機スイッチ
    /// <summary>
    /// ギヤポジション
    /// - 整数値 1 以上　：前進
    /// - 整数値 0       ：中立
    /// - 負の整数値      ：後進
    /// </summary>
    public ControllingValue<int> GearPosition { get; } = new ControllingValue<int>(-1, 1);

    /// <summary>
    /// 作業機スイッチ状態
    /// - 値 1 ：作業中。
    /// - 値 0 ：作業停止。
    /// </summary>
    public ControllingValue<int> ImplementSwitch { get; } = new ControllingValue<int>(0, 1);

    /// <summary>
    /// Guards TargetSearchStartIndex between the path-tracking cycle and
    /// RecalcTargetSearchStartIndexForResume.
    /// </summary>
    private object TargetSearchStartIndexSyncRoot { get; } = new object();
    #endregion ギヤポジション、作業機スイッチ

    /// <summary>
    /// トラクタ後方のトラクタ・アタッチメント連結部（3点リンク）先端の位置
    /// </summary>
    public Vector3 TractorImplmentHitchPointRear { get; set; } = Vector3.Zero;

    /// <summary>
    /// トラクタ後方のトラクタ・アタッチメント連結部（3点リンク）先端から、アタッチメントオフセットポイントまでのオフセット
    /// </summary>
    public Vector3 ImplmentCenterPointFromTractorHitchRear { get; set; } = Vector3.Zero;
    #endregion プロパティー定義

    #region イベント
    public event EventHandler<EventArgs> AutoiDriveStateChanged;
    #endregion イベント

    #region コンストラクター
    /// <summary>
    /// Registers the five curve attributes on the base track so every recorded point carries them,
    /// and hooks new tracks so their points can feed a curved or path reference line while it is
    /// being recorded.
    /// </summary>
    public AutoDriveModule(IAgriBusNaviService naviService)
    {
      this.NaviService = naviService;

      // Each info is added both to the info table by name and to the current attribute set with
      // value 0. UpdateRefLineAttributes and CalcSideOffsetIfFound later read the values through
      // these same info objects.
      this.HeadingInfo = new NumericAttributeInfo(AutoDriveModule.HeadingInfoName, "°", "0.0", "作業方向を示します。"
        , 0, 1000);
      this.TrackPointAttributeInfo.Add(this.HeadingInfo.Name, this.HeadingInfo);
      this.TrackPointAttribute.Add(this.HeadingInfo, 0.0f);

      this.SideOffsetOfCurveInfo = new NumericAttributeInfo(AutoDriveModule.SideOffsetOfCurveInfoName, "m", "0.00",
          "曲線ガイダンス基準線のための基準線からの左右方向のオフセット。"
          , 1, 1001);
      this.TrackPointAttributeInfo.Add(this.SideOffsetOfCurveInfo.Name, this.SideOffsetOfCurveInfo);
      this.TrackPointAttribute.Add(this.SideOffsetOfCurveInfo, 0.0f);

      this.NextSideOffsetOfCurveInfo = new NumericAttributeInfo(AutoDriveModule.NextSideOffsetOfCurveInfoName, ""
          , "", "", 2, 1001);
      this.TrackPointAttributeInfo.Add(this.NextSideOffsetOfCurveInfo.Name, this.NextSideOffsetOfCurveInfo);
      this.TrackPointAttribute.Add(this.NextSideOffsetOfCurveInfo, 0.0f);

      this.DistanceTotalInPathInfo = new NumericAttributeInfo(AutoDriveModule.DistanceTotalInPathInfoName, ""
          , "", "", 3, 1001);
      this.TrackPointAttributeInfo.Add(this.DistanceTotalInPathInfo.Name, this.DistanceTotalInPathInfo);
      this.TrackPointAttribute.Add(this.DistanceTotalInPathInfo, 0.0f);

      this.NextDistanceTotalInPathInfo = new NumericAttributeInfo(AutoDriveModule.NextDistanceTotalInPathInfoName
          , "", "", "", 4, 1001);
      this.TrackPointAttributeInfo.Add(this.NextDistanceTotalInPathInfo.Name, this.NextDistanceTotalInPathInfo);
      this.TrackPointAttribute.Add(this.NextDistanceTotalInPathInfo, 0.0f);

      // Initial detection progress: 0 percent, with the default count of matching points needed.
      this.IsInGuidanceMode = true;

      this.RefLineDetectingPercentage = 0;
      this.RefLineDetectCount = DefaultRefLineDetectCount;

      this.MaxNumOfTrackPoints = DefaultMaxNumOfTrackPoints;
      this.RemovalNumOfTrackPointsOnTrimming = DefaultRemovalNumOfTrackPointsOnTrimming;
      // For every newly created track, each added point is mirrored into the current reference
      // line while that line has a start and no end yet, so driving between SetPointA and
      // SetPointB builds its shape. Straight lines are skipped because two points define them.
      this.TrackCreated += (sender, e) => {
        e.CreatedTrackModule.Shape.PointAdded += (s, ee) => {
          if (this.RefLineType != RefLineItem.RefLineTypeEnum.Straight) {
            if (this.RefLine != null) {
              if (this.RefLine.Module != null) {
                if (this.RefLine.RefLineStart.HasValue) {
                  // 終点が未確定の間だけ基準線に点を追加する
                  if (this.RefLine.RefLineEnd.HasValue == false) {
                    // Attributes are copied with the point when the event carries them, so
                    // recorded heading, direction or implement values reach the reference line.
                    if (ee.AttributeInfo != null && ee.Attributes != null) {
                      this.RefLine.Module.Shape.Add(ee.Point, ee.AttributeInfo, ee.Attributes);
                    }
                    else {
                      this.RefLine.Module.Shape.Add(ee.Point);
                    }
                  }
                }
              }
            }
          }
        };
      };
    }
    #endregion コンストラクター

    /// <summary>
    /// Supplies user, session and document identifiers for new reference lines, and receives the
    /// created, updated and clearing notifications.
    /// </summary>
    private IAgriBusNaviService NaviService { get; set; }

    #region プロパティー定義
    /// <summary>
    /// ホイールベース
    /// </summary>
    public double WheelBase
    {
      get { return _WheelBase; }
      // Marks the module modified only when the value actually changes. AdvanceTime, in contrast,
      // marks it on every assignment.
      set {
        if (value == this._WheelBase) return;
        this._WheelBase = value;
        this.IsModified = true;
      }
    }

    /// <summary>
    /// ガイダンスに用いる注視点までのオフセット
    /// </summary>
    public double SightPointOffset
    {
      get { return (this._SightPointOffset); }
      set {
        if (value == this._SightPointOffset) return;
        this._SightPointOffset = value;
        this.IsModified = true;
      }
    }

    /// <summary>
    /// 位置・姿勢を推定する先読み時間
    /// </summary>
    public double AdvanceTime
    {
      get { return (this._AdvanceTime); }
      set {
        this._AdvanceTime = value;
        this.IsModified = true;
      }
    }

    /// <summary>
    /// 基準線の種類
    /// </summary>
    public RefLineItem.RefLineTypeEnum RefLineType { get; set; } = RefLineItem.RefLineTypeEnum.Path;
    #endregion プロパティー定義

    #region メソッド定義
    /// <summary>
    /// ヨーレートと速度から操舵角を推定する。
    /// </summary>
    public static double? EstimateSteerAngleFromGyroValue(double gyroz, double velocity, Navigation.MobileStatus.DirectionEnum direction, double wheelBase)
    {
      // Bicycle-model estimate of the steering angle from yaw rate. Zero speed returns null
      // because the turning radius is undefined, and zero yaw rate returns 0 to avoid dividing by
      // it. The result is multiplied by the integer value of direction.
      if (velocity == 0.0) {
        return (null);
      }
      if (gyroz == 0.0) {
        return (0.0);
      }
      // Example: gyroz = 10°/s, velocity 2, wheel base 2.5 gives a yaw rate of 0.1745 rad/s and a
      // radius of 11.46, so atan(2.5 / 11.46) = 12.3°.
      double yawRate = gyroz * (Math.PI / 180.0);
      double turningRadius = velocity / yawRate;
      return ((180.0 / Math.PI) * Math.Atan(wheelBase / turningRadius) * (int)direction);
    }

    /// <summary>
    /// Each reference line gets its own new track module and is stamped with the service's
    /// identifiers, the current guidance interval and the demo flag.
    /// </summary>
    private RefLineItem CreateNewRefLine(RefLineItem.RefLineTypeEnum refLineType)
    {
      var module = this.CreateNewTrack();
      string userName = this.NaviService.GetConnectUsername();
      string sessionId = this.NaviService.GetSessionId();
      string documentId = this.NaviService.GenerateDocumentId();
      return (new RefLineItem(module, userName, sessionId, documentId, this.GuidanceInterval, this.ForDemo) { RefLineType = refLineType });
    }

    /// <summary>
    /// The service is told before the line is dropped, while it can still read the line. Setting
    /// RefLine to null then runs the setter with nothing to rebuild.
    /// </summary>
    public void ClearRefLine()
    {
      if (this.RefLine != null) {
        this.NaviService.OnRefLineClearing(this.RefLine);
        this.RefLine = null;
      }
    }

    /// <summary>
    /// 現在位置・方位を更新し、基準線に対する偏差と操舵角度を算出する。
    /// </summary>
    /// <param name="handler">現在位置・方位 のデータを提供する IPositionAndAttitudeHandler。</param>
    public override void DoTasks(int elapsedTime, IPositionAndAttitudeHandler handler)
    {
      // Recording track points needs a track module, so one is created on the first cycle.
      if (this.TrackModule == null) {
        this.TrackModule = this.CreateNewTrack();
      }
      // The heading attribute is filled from MobileStatus before UpdateMobileStatus and
      // UpdateTrackPoint run. FindRefLine later reads this attribute from the recorded points.
      this.TrackPointAttribute[this.HeadingInfo] = this.MobileStatus.Heading;
      this.UpdateMobileStatus(handler);
      this.UpdateTrackPoint();
      #region ImplmentOffset
      // The implement offset in the vehicle frame is the hitch point plus the implement centre
      // measured from the hitch. Its Y is reused below to cancel the longitudinal offset of the
      // sight point.
      var x = this.TractorImplmentHitchPointRear.X + this.ImplmentCenterPointFromTractorHitchRear.X;
      var y = this.TractorImplmentHitchPointRear.Y + this.ImplmentCenterPointFromTractorHitchRear.Y;
      var z = this.TractorImplmentHitchPointRear.Z + this.ImplmentCenterPointFromTractorHitchRear.Z;
      this.ImplmentOffset = new Vector3(x, y, z);

      // Predicts heading, attitude and position offset AdvanceTime ahead. The implement offset is
      // rotated by the predicted attitude so it can be added to the predicted map position.
      handler.EstimatePositionAndAttitude(this.AdvanceTime, out float estHeading, out _, out _, out Matrix3 estimatedAttitudeMatrix, out Vector3 estimatedPositionOffset);
      EstimatedHeading = estHeading;
      EstimatedImplmentOffset = estimatedAttitudeMatrix * this.ImplmentOffset;

      var mcrPoint = this.MobileStatus.Position;

      // The current position is used for the actual cross-track error, and the predicted position
      // is used for steering.
      var estMcrPoint = this.MobileStatus.Position + estimatedPositionOffset;
      #endregion ImplmentOffset
      // Without an existing reference line or an active status, the offset is invalid and the
      // steering target is cleared.
      if (this.RefLine == null || this.RefLine.RefLineExists == false || this.MobileStatus.IsActive == false) {
        this.IsValidOffset = false;
        this.SteeringAngle.TargetValue = null;
      }
      else {
        // Look-ahead distance. With VariableRateParams it is the base times speed, otherwise the
        // base alone, and never less than the wheel base. For example, 3.75 × 0.4 = 1.5 is raised
        // to 2.5.
        var wb = Math.Max(this.WheelBase, MinWheelBase);
        var sightPointOffsetBase = this.SightPointOffset;
        var sightPointOffset = 0.0;
        if (this.VariableRateParams) {
          sightPointOffset = Math.Max(sightPointOffsetBase * this.MobileStatus.Velocity.L, wb);
        }
        else {
          sightPointOffset = Math.Max(sightPointOffsetBase, wb);
        }

        var direction = this.MobileStatus.Direction;
        Vector3 sightPointOffsetInMcr = Vector3.Zero;
        UtmPoint actualRefPoint;

        // postTrans points forward along the vehicle's Y axis by the wheel base. It is rotated
        // once by the measured attitude, through the handler, and once by the predicted attitude
        // matrix.
        var postTrans = new Vector3(0.0, this.WheelBase, 0.0);
        var sightTrans = new Vector3(0.0, sightPointOffset, 0.0);
        var actualWheelBaseTrans = handler.CalcPositionOffset(postTrans);
        var estimatedWheelBaseTrans = estimatedAttitudeMatrix * postTrans;

        // Front-wheel steering keeps the reference point at the position source. Going forward on
        // straight lines, the sight offset is extended by the wheel base and steering is measured
        // from the predicted front axle. On curved lines both stay at the reference point.
        if (SteeringSystem == AutoDriveSteeringSystemEnum.FrontWheelSteering) {
          switch (this.RefPointType) {
            case AutoDriveRefPointTypeEnum.TractorRefPoint:
              actualRefPoint = mcrPoint;
              EstimatedRefPoint = estMcrPoint;
              // When reversing, the sight point is placed behind the vehicle and steering is
              // measured from the predicted reference point itself.
              if (direction == Navigation.MobileStatus.DirectionEnum.Backward) {
                sightPointOffsetInMcr = new Vector3(0.0, -1 * sightPointOffset * SightPointOffsetRatioOnBackward, 0.0);
                EstimatedSteeringRefPoint = estMcrPoint;
              }
              else if (this.RefLine.RefLineType != RefLineItem.RefLineTypeEnum.Curved) {
                sightPointOffsetInMcr = (sightTrans + postTrans);
                EstimatedSteeringRefPoint = estMcrPoint + estimatedWheelBaseTrans;
              }
              else {
                sightPointOffsetInMcr = (sightTrans);
                EstimatedSteeringRefPoint = estMcrPoint;
              }
              break;
            // The implement variant moves only the predicted reference point to the implement
            // centre. The actual reference point, and so CrossTrackErrorActual, stays at the
            // position source.
            case AutoDriveRefPointTypeEnum.RearImplementCenter:
              actualRefPoint = mcrPoint;
              if (direction == Navigation.MobileStatus.DirectionEnum.Backward) {
                EstimatedRefPoint = estMcrPoint;
                sightPointOffsetInMcr = new Vector3(0.0, -1 * sightPointOffset * SightPointOffsetRatioOnBackward, 0.0);
                EstimatedSteeringRefPoint = estMcrPoint;
              }
              else {
                EstimatedRefPoint = estMcrPoint + EstimatedImplmentOffset;
                // hitchTrans subtracts the implement's longitudinal offset from the sight offset,
                // so the sight point is not pulled back by the distance between vehicle and
                // implement.
                var hitchTrans = new Vector3(0.0, -y, 0.0);
                if (this.RefLine.RefLineType != RefLineItem.RefLineTypeEnum.Curved) {
                  sightPointOffsetInMcr = sightTrans + postTrans + hitchTrans;
                  EstimatedSteeringRefPoint = estMcrPoint + estimatedWheelBaseTrans;
                }
                else {
                  sightPointOffsetInMcr = sightTrans + hitchTrans;
                  EstimatedSteeringRefPoint = estMcrPoint;
                }
              }
              break;
            default:
              actualRefPoint = mcrPoint;
              EstimatedRefPoint = estMcrPoint;
              if (direction == Navigation.MobileStatus.DirectionEnum.Backward) {
                sightPointOffsetInMcr = new Vector3(0.0, -1 * sightPointOffset * SightPointOffsetRatioOnBackward * 1, 0.0);
                EstimatedSteeringRefPoint = estMcrPoint;
              }
              else if (this.RefLine.RefLineType != RefLineItem.RefLineTypeEnum.Curved) {
                sightPointOffsetInMcr = sightTrans + postTrans;
                EstimatedSteeringRefPoint = estMcrPoint + estimatedWheelBaseTrans;
              }
              else {
                sightPointOffsetInMcr = sightTrans;
                EstimatedSteeringRefPoint = estMcrPoint;
              }
              break;
          }
        }
        else if(SteeringSystem == AutoDriveSteeringSystemEnum.RearWheelSteering) {
          switch (this.RefPointType) {
            case AutoDriveRefPointTypeEnum.TractorRefPoint:
              actualRefPoint = mcrPoint + actualWheelBaseTrans;
              EstimatedRefPoint = estMcrPoint + estimatedWheelBaseTrans;
              if (direction == Navigation.MobileStatus.DirectionEnum.Backward) {
                sightPointOffsetInMcr = -1.0 * sightTrans;
              }
              else {
                sightPointOffsetInMcr = new Vector3(0.0, sightPointOffset * 1, 0.0);
              }
              EstimatedSteeringRefPoint = estMcrPoint;
              break;
            case AutoDriveRefPointTypeEnum.RearImplementCenter:
              actualRefPoint = mcrPoint + actualWheelBaseTrans;
              EstimatedRefPoint = estMcrPoint + estimatedWheelBaseTrans;
              if (direction == Navigation.MobileStatus.DirectionEnum.Backward) {
                sightPointOffsetInMcr = -1.0 * sightTrans;
              }
              else {
                sightPointOffsetInMcr = new Vector3(0.0, sightPointOffset * 1, 0.0);
              }
              EstimatedSteeringRefPoint = estMcrPoint;
              break;
            default:
              actualRefPoint = mcrPoint + actualWheelBaseTrans;
              EstimatedRefPoint = estMcrPoint + estimatedWheelBaseTrans;
              if (direction == Navigation.MobileStatus.DirectionEnum.Backward) {
                sightPointOffsetInMcr = -1.0 * sightTrans;
              }
              else {
                sightPointOffsetInMcr = new Vector3(0.0, sightPointOffset * 1, 0.0);
              }
              EstimatedSteeringRefPoint = estMcrPoint;
              break;
          }
        }
        else {
          // Other steering systems leave sightPointOffsetInMcr at zero, so straight and curved
          // guidance put the sight point on the line beside the reference point.
          actualRefPoint = mcrPoint;
          EstimatedRefPoint = estMcrPoint;
          EstimatedSteeringRefPoint = estMcrPoint + estimatedWheelBaseTrans;
        }
        UtmPoint estimatedRefPoint = this.EstimatedRefPoint;
        UtmPoint steeringRefPoint = this.EstimatedSteeringRefPoint;
        // P gain interpolated linearly in speed, with speed clamped to [0.5, 3.333]. With the
        // defaults, 0.5 gives 1.1, 1.5 gives 0.9 and 3.333 gives 0.533, and the result is limited
        // to [0, 5]. The adjustment gain is added at the call.
        double maxVelocityLimit = 3.333;
        double minVelocityLimit = 0.5;
        int highValue = 2;
        int lowValue = 1;
        double clampedVelocity = Calc.TrimValue(MobileStatus.Velocity.L, minVelocityLimit, maxVelocityLimit);
        double pGainBeforeConvert = (SteeringAnglePGainHigh - SteeringAnglePGain) / (highValue - lowValue) * (clampedVelocity - lowValue) + SteeringAnglePGain;
        double pGain = Calc.TrimValue(pGainBeforeConvert, 0.0, 5.0);

        int quadrant = 0;
        double headingOffset = 0.0;
        bool isValidOffset = false;
        double crossTrackError = 0.0;
        Vector3 crossTrackErrorV = Vector3.Zero;
        UtmPoint steeringPoint = UtmPoint.Zero;
        double refLineHeading = 0.0;
        // The straight and curved routines run twice: first with the measured heading and point to
        // record CrossTrackErrorActual, then with the predicted values, whose outputs drive
        // steering and overwrite the locals.
        switch (this.RefLine.RefLineType) {
          case RefLineItem.RefLineTypeEnum.Straight:
            this.DoTaskForStraightRefLine(this.MobileStatus.Heading, actualRefPoint, sightPointOffsetInMcr,
                    out quadrant, out headingOffset, out isValidOffset, out crossTrackError, out crossTrackErrorV,
                    out steeringPoint, out refLineHeading);
            this.CrossTrackErrorActual = crossTrackError;
            this.CrossTrackErrorActualV = crossTrackErrorV;
            this.DoTaskForStraightRefLine(estHeading, estimatedRefPoint, sightPointOffsetInMcr,
                    out quadrant, out headingOffset, out isValidOffset, out crossTrackError, out crossTrackErrorV,
                    out steeringPoint, out refLineHeading);
            // Steering is computed only in quadrants 0 and 2. The integral advances only while
            // auto steer is On and the vehicle is not turning. Gear and implement targets are then
            // set to forward and working.
            if (isValidOffset)
            {
              CalcSteeringAngle(steeringRefPoint, steeringPoint, pGain + this.SteeringAnglePGainAdjustment, this.CrossTrackErrorActual, this.MaxSteeringAngleOnWorking, estHeading, (float)headingOffset, direction, this.AutoSteerControlCommand == AutoDriveControlCommandEnum.On && IsTurning == false);
              this.ImplementSwitch.TargetValue = 1;
              this.GearPosition.TargetValue = 1;
            }
            break;
          case RefLineItem.RefLineTypeEnum.Curved:
            DoTaskForCurvedRefLine(this.MobileStatus.Heading, actualRefPoint, sightPointOffsetInMcr,
                    out quadrant, out headingOffset, out isValidOffset, out crossTrackError, out crossTrackErrorV,
                    out steeringPoint, out refLineHeading);
            this.CrossTrackErrorActual = crossTrackError;
            this.CrossTrackErrorActualV = crossTrackErrorV;
            DoTaskForCurvedRefLine(estHeading, estimatedRefPoint, sightPointOffsetInMcr,
                    out quadrant, out headingOffset, out isValidOffset, out crossTrackError, out crossTrackErrorV,
                    out steeringPoint, out refLineHeading);
            if (isValidOffset)
            {
                CalcSteeringAngle(steeringRefPoint, steeringPoint, pGain + this.SteeringAnglePGainAdjustment, this.CrossTrackErrorActual, this.MaxSteeringAngleOnWorking, estHeading, (float)headingOffset, direction, this.AutoSteerControlCommand == AutoDriveControlCommandEnum.On && IsTurning == false);
                this.ImplementSwitch.TargetValue = 1;
                this.GearPosition.TargetValue = 1;
            }
            break;
          // Path tracking handles both the actual and the predicted points in one call and sets
          // steering, gear and implement targets itself.
          case RefLineItem.RefLineTypeEnum.Path:
            DoTaskForPathTracking(elapsedTime, estHeading, actualRefPoint, estimatedRefPoint,
                    out headingOffset, out isValidOffset, out crossTrackError, out crossTrackErrorV, out steeringPoint);
            this.CrossTrackErrorActual = crossTrackError;
            this.CrossTrackErrorActualV = crossTrackErrorV;
            break;
        }

        // For path lines quadrant and refLineHeading keep their initial 0, so Quadrant and
        // RefLineHeading read 0 in that mode.
        this.Quadrant = quadrant;
        this.HeadingOffset = headingOffset;
        this.IsValidOffset = isValidOffset;
        this.CrossTrackError = crossTrackError;
        this.CrossTrackErrorV = crossTrackErrorV;
        this.SightPoint = steeringPoint;
        this.RefLineHeading = refLineHeading;
      }
    }

    /// <summary>
    /// Rebuilds TrackingPath from the reference line and restarts path progress. It returns early
    /// if the shape is not a polyline or has no points, leaving any earlier TrackingPath in place.
    /// </summary>
    private void InitNavigation()
    {
      if (this.RefLine == null || this.RefLine.Module == null) {
        return;
      }
      var shape = this.RefLine.Module.Shape as Aid.GeoInfo.Polyline;
      if (shape == null || shape.Count == 0) {
        return;
      }
      // Each point is converted into the vector frame, its Z is zeroed and it is stored back
      // through the original-point conversion, so every distance along the path is horizontal.
      this.TrackingPath = new VectorizedPolyline(shape, shape.RefPoint.UtmPoint, Matrix3.Identity, true);
      for (int i = 0; i < this.TrackingPath.Count; i++) {
        Vector3 v = this.TrackingPath[i];
        v.Z = 0;
        this.TrackingPath.SetUtmPointAt(i, this.TrackingPath.GetOriginalPointOf(v).Value);
      }
      this.TrackingPath.Refresh();
      this.TrackingPath.RefreshPointInfoList();
      // Progress restarts at the first point and clears the finished and paused states. The pause
      // counters and LastPausedPoint are left as they are.
      this.TargetSearchStartIndex = 0;
      this.Finished = false;
      this.Paused = false;
    }

    /// <summary>
    /// True while a steering target exists, meaning the last cycle had a usable reference line and
    /// the vehicle was active.
    /// </summary>
    public bool SteeringAngleTargetValueEnabled { get { return this.SteeringAngle.TargetValue.HasValue; } }

    /// <summary>
    /// Post-processes the raw target into the command: dead zone, D smoothing, integral, centre
    /// offset and limits. It updates LastSteeringAngle and the last-direction fields, so it should
    /// be called once per command cycle.
    /// </summary>
    public virtual float? GetSteeringAngleTargetValue(bool enableDGain, bool enableIGain, bool isMam = false)
    {
      // Below this speed the last command, or 0 if there is none, is returned unchanged, and no
      // history is updated.
      if (this.MobileStatus.Velocity.L < 0.0277f) {
        return (this.LastSteeringAngle ?? 0f);
      }
      var newValue = this.SteeringAngle.TargetValue;
      if (newValue == null) {
        return (null);
      }
      float autoSteeringAngleTarget = (float)newValue.Value;
      // The dead zone is added on the side the raw target is moving toward. For example, a move
      // from 2.0 to 3.0 with a 0.5 dead zone gives 3.5. An unchanged target keeps the previous
      // side.
      int autoSteeringDirection = Math.Sign(autoSteeringAngleTarget - this.LastAutoSteeringAngleTarget);
      if (autoSteeringDirection == 0) {
        autoSteeringDirection = this.LastAutoSteeringDirection;
      }
      this.LastAutoSteeringDirection = autoSteeringDirection;
      this.LastAutoSteeringAngleTarget = autoSteeringAngleTarget;
      autoSteeringAngleTarget += this.SteerDeadZone * autoSteeringDirection;
      // The first call seeds the history without smoothing.
      if (this.LastSteeringAngle == null) {
        this.LastSteeringAngle = autoSteeringAngleTarget;
      }
      else {
        // The fraction of the step taken is 2d − 2d|Δ|, limited to [d, 1]. With d = 0.05, a step
        // of Δ = 0.5 or more moves only 5 %. With isMam, d is 1 and the limits collapse to 1, so
        // the full step is taken.
        if (enableDGain == true) {
          float deltaSteeringAngle = (autoSteeringAngleTarget - this.LastSteeringAngle.Value);
          float dGain = (float)this.SteeringAngleDGain;
          // The configured D gain is limited to [0, 0.2] before any speed scaling.
          dGain = Calc.TrimValue(dGain, 0f, 0.2f);
          if (dGain != 0) {
            if (this.VariableRateParams) {
              double velocity = this.MobileStatus.Velocity.L;

              if (DGainRefVelocity < velocity) {
                double fVariableRatio = 1 + (velocity - DGainRefVelocity) / 1 * DGainVariableRatio;
                dGain *= (float)fVariableRatio;
              }
            }
            // mam仕様では dGain を 1 とする
            if (isMam == true) {
              dGain = 1f;
            }
            float mvrDB = (float)(dGain * 2 - dGain * 2 * Math.Abs(deltaSteeringAngle / 1f));
            mvrDB = Calc.TrimValue(mvrDB, dGain, 1f);
            autoSteeringAngleTarget = (float)(this.LastSteeringAngle.Value + deltaSteeringAngle * mvrDB);
          }
          else {
            // A zero D gain holds the previous command, so the output does not follow the target
            // until the gain is raised.
            autoSteeringAngleTarget = (float)(this.LastSteeringAngle.Value);
          }
        }
        this.LastSteeringAngle = autoSteeringAngleTarget;
      }

      // The integral and the centre offset are added after LastSteeringAngle is stored, so
      // smoothing always works on the value without them.
      if (enableIGain == true) {
        autoSteeringAngleTarget += (float)this.GainedOffsetIntegral;
      }

      autoSteeringAngleTarget += this.SteeringCenterOffset;

      // Limited to the range set by the most recent CalcSteeringAngle call. The mam variant is
      // returned unlimited.
      if (isMam == false) {
        float minSteeringAngle = (float)this.SteeringAngle.MinTargetValue;
        float maxSteeringAngle = (float)this.SteeringAngle.MaxTargetValue;
        autoSteeringAngleTarget = Calc.TrimValue(autoSteeringAngleTarget, minSteeringAngle, maxSteeringAngle);
      }
      return (autoSteeringAngleTarget);
    }

    /// <summary>
    /// Sets the steering limits, advances the integral, and sets SteeringAngle.TargetValue from the
    /// angle between the heading and the direction to the sight point, scaled by pgain.
    /// </summary>
    public virtual void CalcSteeringAngle(UtmPoint steeringRefPoint, UtmPoint sightPoint, double pgain, double crossTrackError, double maxSteeringAngle, float heading, float headingOffset, Navigation.MobileStatus.DirectionEnum direction, bool calcIntegral)
    {
      this.SteeringAngle.MaxTargetValue = maxSteeringAngle;
      this.SteeringAngle.MinTargetValue = -maxSteeringAngle;

      // The integral grows by a speed-interpolated gain times the sign of the cross-track error on
      // each call, so its rate depends on how often this is called. A zero error or a speed at or
      // below the threshold adds nothing.
      if (calcIntegral == true) {
        int enableIntegral = 0.0277f < MobileStatus.Velocity.L ? 1 : 0;
        int sigOfCrossTrackError = Math.Sign(crossTrackError);

        double maxVelocityLimit = 3.333;
        double minVelocityLimit = 0.5;
        int highValue = 2;
        int lowValue = 1;
        double clampedVelocity = Calc.TrimValue(MobileStatus.Velocity.L, minVelocityLimit, maxVelocityLimit);
        // With the defaults at speed 1.5 this gives 0.3 + (0.15 − 0.3) × 0.5 = 0.225 per call,
        // limited to [0.01, 1].
        double iGainBeforeConvert = (SteeringAngleIGainHigh - SteeringAngleIGain) / (highValue - lowValue) * (clampedVelocity - lowValue) + SteeringAngleIGain;
        double iGain = Calc.TrimValue(iGainBeforeConvert, 0.01, 1.0) * enableIntegral * sigOfCrossTrackError * SteeringAngleIGainOverallRatio;

        this.GainedOffsetIntegral += iGain;
      }

      // Only the horizontal direction matters. Below 1 cm the direction to the sight point is
      // undefined, so the target falls back to 0.
      Vector3 deltaSightHeadingVector = (sightPoint - steeringRefPoint);
      deltaSightHeadingVector.Z = 0;
      if (0.01 < deltaSightHeadingVector.L) {
        Vector3 vectorTowardHeading = Matrix3.RotateAroundAxisZ(heading * (Math.PI / 180.0)) * new Vector3(0, 1, 0);
        double reqSteerAng = 0.0;
        // Unsigned angle from the normalised dot product. Clamping to [−1, 1] keeps rounding from
        // making Acos return NaN. Example: a sight point 10 m ahead and 1 m aside gives 5.71°,
        // which becomes 10.9° with pgain 1.9.
        reqSteerAng = Math.Acos(Calc.TrimValue(Vector3.InnerProductXY(deltaSightHeadingVector, vectorTowardHeading) / (deltaSightHeadingVector.L * vectorTowardHeading.L), -1.0, 1.0)) * (180.0 / Math.PI);
        // The side comes from the sign of the Z cross product. A sight point exactly on the
        // heading gives a sign of 0 and an angle of 0.
        reqSteerAng *= -1.0 * Math.Sign(Vector3.OuterProductXY(deltaSightHeadingVector, vectorTowardHeading).Z);
        reqSteerAng = this.UpdateSteerAngleWithDirection(direction, reqSteerAng);
        this.SteeringAngle.TargetValue = reqSteerAng * pgain;
      }
      else {
        this.SteeringAngle.TargetValue = 0.0;
      }
    }
    /// <summary>
    /// Only Backward changes the angle. Neutral and Forward pass it through.
    /// </summary>
    public double UpdateSteerAngleWithDirection(Navigation.MobileStatus.DirectionEnum direction, double refSteerAngle)
    {
      switch (direction) {
        case Navigation.MobileStatus.DirectionEnum.Backward:
          refSteerAngle = ReverseSteeringAngleForBackward(refSteerAngle);
          break;
        case Navigation.MobileStatus.DirectionEnum.Neutral:
          break;
        case Navigation.MobileStatus.DirectionEnum.Forward:
          break;
      }

      return refSteerAngle;
    }
    /// <summary>
    /// Re-expresses an angle measured from the forward heading as one measured from the rearward
    /// heading. For example, 170 becomes −10 and then 10, and −170 becomes 10 and then −10, so a
    /// sight point straight behind gives 0.
    /// </summary>
    private static double ReverseSteeringAngleForBackward(double steerAngle)
    {
      if (steerAngle < 0.0) {
        steerAngle += 180.0;
      }
      else {
        steerAngle -= 180.0;
      }

      steerAngle *= -1.0;

      return steerAngle;
    }

    /// <summary>
    /// Guidance against a family of parallel straight lines spaced GuidanceInterval apart. It
    /// reports the quadrant, heading offset, signed error to the nearest line, and a sight point
    /// projected onto that line.
    /// </summary>
    public void DoTaskForStraightRefLine(double heading, UtmPoint refPoint, Vector3 sightPointOffsetFromRefPoint,
      out int quadrant, out double headingOffset, out bool isValidOffset, out double crossTrackError, out Vector3 crossTrackErrorV,
      out UtmPoint sightPoint, out double refLineHeading)
    {
      refLineHeading = this.RefLine.TrimmedRefDirection;
      CalcHeadingOffset(heading, refLineHeading, out headingOffset, out quadrant);
      // Quadrants 0 and 2 mean driving along or against the line. In quadrants 1 and 3 the offset
      // is invalid and the error is 0.
      if (quadrant == 0 || quadrant == 2) {
        isValidOffset = true;
      }
      else {
        isValidOffset = false;
      }

      // The position relative to the trimmed start is rotated into the line frame, where X is
      // across the line.
      var offsetInMasterAxis = refPoint - this.RefLine.TrimmedRefPoint.Value;
      var offsetInRefLineAxis = Matrix3.RotateAroundAxisZ(- this.RefLine.TrimmedRefDirection * (Math.PI / 180.0)) * offsetInMasterAxis;
      // Example with an interval of 3: X = 7.4 gives index 2 and a distance of 1.4, and X = 8
      // gives index 3 and a distance of −1.
      double pathIndex = Math.Round(offsetInRefLineAxis.X / this.GuidanceInterval); // 最も近いガイドライン上のX座標を求める。
      double distanceFromNearestPathInMasterAxis = offsetInRefLineAxis.X - pathIndex * this.GuidanceInterval;
      // The sign is flipped in quadrant 2, so the error keeps the same meaning for the driver in
      // both travel directions.
      crossTrackError = quadrant == 0 ? distanceFromNearestPathInMasterAxis : quadrant == 2 ? -distanceFromNearestPathInMasterAxis : 0.0;
      var crossTrackErrorLine = new Vector3(distanceFromNearestPathInMasterAxis, 0, 0);
      crossTrackErrorV = Matrix3.RotateAroundAxisZ(this.RefLine.TrimmedRefDirection * (Math.PI / 180.0)) * crossTrackErrorLine;
      var anglularOffsetInMasterAxis = this.RefLine.TrimmedRefDirection + (quadrant == 2 ? 180 : 0);
      // The look-ahead is rotated by the line direction, plus 180° when driving against it, so it
      // points the way the vehicle is travelling along the line.
      var sightPointOffsetInMasterAxis = Matrix3.RotateAroundAxisZ(anglularOffsetInMasterAxis * (Math.PI / 180.0)) * sightPointOffsetFromRefPoint;
      // Subtracting the error vector drops the reference point onto the nearest line before the
      // look-ahead is added.
      sightPoint = refPoint - crossTrackErrorV + sightPointOffsetInMasterAxis;
    }

    /// <summary>
    /// Curved counterpart of the straight routine. The lateral offset comes from the curve's stored
    /// side-offset attributes, and copies of the curve are spaced GuidanceInterval apart across the
    /// master direction.
    /// </summary>
    public void DoTaskForCurvedRefLine(double heading, UtmPoint refPoint, 
      Vector3 sightPointOffsetFromRefPoint,
      out int quadrant, out double headingOffset, out bool isValidOffset, out double crossTrackError, out Vector3 crossTrackErrorV,
      out UtmPoint sightPoint, out double refLineHeading)
    {
      // With these fixed at 0, each CalcSideOffset call searches forward from the first point of
      // the curve.
      int lastPointIndex = 0;
      double lastPositionInRefLine = 0.0;

      int pointIndex;
      double positionInRefLine;
      float refLineHeadingF;
      double sideOffset=CalcSideOffset(this.RefLine, refPoint, lastPointIndex, lastPositionInRefLine,
        out pointIndex, out positionInRefLine, out refLineHeadingF);
      refLineHeading = refLineHeadingF;
      CalcHeadingOffset(heading, refLineHeading, out headingOffset, out quadrant);
      if (quadrant == 0 || quadrant == 2) {
        isValidOffset = true;
      }
      else {
        isValidOffset = false;
      }

      // The nearest copy of the curve is chosen exactly as for straight lines, with the interval
      // rounding applied to the curve-relative side offset.
      double pathIndex = Math.Round(sideOffset / this.GuidanceInterval); // 最も近いガイドライン上のX座標を求める。
      double distanceFromNearestPathInMasterAxis = sideOffset - pathIndex * this.GuidanceInterval;
      crossTrackError = quadrant == 0 ? distanceFromNearestPathInMasterAxis : quadrant == 2 ? -distanceFromNearestPathInMasterAxis : 0.0;
      var crossTrackErrorLine = new Vector3(distanceFromNearestPathInMasterAxis, 0, 0);
      crossTrackErrorV = Matrix3.RotateAroundAxisZ(refLineHeadingF * (Math.PI / 180.0)) * crossTrackErrorLine;
      // Here the look-ahead is rotated by the vehicle heading, not by the line direction as in the
      // straight case.
      var sightPointOffsetInMasterAxis = Matrix3.RotateAroundAxisZ(heading * (Math.PI / 180.0)) * sightPointOffsetFromRefPoint;
      // The side offset is measured again at the look-ahead point so the sight point falls on that
      // copy of the curve. Only the local heading there is used.
      double sideOffsetFromReferencePointF = CalcSideOffset(this.RefLine, refPoint + sightPointOffsetInMasterAxis, lastPointIndex, lastPositionInRefLine,
        out _, out _, out float sightRefLineHeading);
      double pathIndexF = Math.Round(sideOffsetFromReferencePointF / this.GuidanceInterval); // 最も近いガイドライン上のX座標を求める。
      double distanceFromNearestPathInMasterAxisF = sideOffsetFromReferencePointF - pathIndexF * this.GuidanceInterval;
      var crossTrackErrorLineF = new Vector3(distanceFromNearestPathInMasterAxisF, 0, 0);
      var crossTrackErrorVF = Matrix3.RotateAroundAxisZ(sightRefLineHeading * (Math.PI / 180.0)) * crossTrackErrorLineF;
      // The look-ahead point is pulled sideways onto its nearest copy of the curve, which becomes
      // the sight point.
      sightPoint = refPoint + sightPointOffsetInMasterAxis - crossTrackErrorVF;
    }

    protected static void CalcHeadingOffset(double heading, double refLineHeading, out double headingOffset, out int quadrant)
    {
      // C# % keeps the sign of the dividend, so negative differences are shifted into [0, 360).
      double diffAngle = (heading - refLineHeading) % 360.0;
      diffAngle = diffAngle < 0 ? diffAngle + 360.0 : diffAngle;
      // Rounding puts the quadrant boundaries at 45°, 135°, 225° and 315°, and % 4 maps 360 back
      // to 0.
      quadrant = (int)(Math.Round(diffAngle / 90.0) % 4);
      headingOffset = 180.0 < diffAngle ? diffAngle - 360.0 : diffAngle;
      // Past 90° the offset is taken against the reverse direction, so driving the line backwards
      // yields a small offset.
      if (90.0 < Math.Abs(headingOffset)) {
        headingOffset = headingOffset - 180 * Math.Sign(headingOffset);
      }
    }

    /// <summary>
    /// Finds the path point nearest the current position over the whole path and restarts the
    /// forward-only search window there. This lets tracking resume after the vehicle has left its
    /// previous place on the path.
    /// </summary>
    public void RecalcTargetSearchStartIndexForResume()
    {
      if (this.TrackingPath == null) {
        return;
      }
      TrackingPath.GetNearestPointIndex(TrackingPath.GetVectoredPointOf(this.MobileStatus.Position), 0, (TrackingPath.Count - 1), 1, false,
          out int nearestIndex, out double positionInPath, out Vector3 crossTrackErrorV);
      lock (TargetSearchStartIndexSyncRoot) {
        TargetSearchStartIndex = nearestIndex;
      }
    }

    /// <summary>
    /// Follows a recorded path point by point. Direction, implement, lock, pause and driving-mode
    /// attributes on the points control the window, gear, implement, pauses and gain. It ends by
    /// setting steering, gear and implement targets.
    /// </summary>
    public void DoTaskForPathTracking(int elapsedTime, double heading, UtmPoint actualRefPoint, UtmPoint estimatedRefPoint,
      out double headingOffset, out bool isValidOffset, out double crossTrackError, out Vector3 crossTrackErrorV,
      out UtmPoint sightPoint)
    {
      // Every early return leaves the offset invalid with zero values.
      headingOffset = 0;
      isValidOffset = false;
      crossTrackError = 0;
      crossTrackErrorV = Vector3.Zero;
      sightPoint = UtmPoint.Zero;
      if (this.RefLine == null || this.RefLine.Module == null) {
        return;
      }
      var refLineShape = this.RefLine.Module.Shape;
      if (refLineShape == null || refLineShape.Count < 2) {
        return;
      }
      if (this.TrackingPath == null || this.TrackingPath.Count < 2) {
        return;
      }
      // A count mismatch means the reference shape changed after InitNavigation built
      // TrackingPath. Indices into the two must match, so the cycle is skipped.
      if (refLineShape.Count != this.TrackingPath.Count) {
        return;
      }


      // The measured values are taken from the previous targets, and nulls are replaced by 0, so
      // the code below can use .Value.
      this.SteeringAngle.MeasuredValue = this.SteeringAngle.TargetValue;

      this.GearPosition.MeasuredValue = this.GearPosition.TargetValue;
      this.ImplementSwitch.MeasuredValue = this.ImplementSwitch.TargetValue;

      if (this.SteeringAngle.TargetValue == null) {
        this.SteeringAngle.TargetValue = 0.0;
      }
      if (this.SteeringAngle.MeasuredValue == null) {
        this.SteeringAngle.MeasuredValue = 0.0;
      }

      if (this.GearPosition.MeasuredValue == null) {
        this.GearPosition.MeasuredValue = 0;
      }
      if (this.ImplementSwitch.MeasuredValue == null) {
        this.ImplementSwitch.MeasuredValue = 0;
      }

      // A nonzero implement error status pauses the vehicle. Because no count is set, the pause
      // holds until Pause or InitNavigation.
      if (this.ImplementErrorStatus != 0) {
        this.Paused = true;
      }

      // These values are overwritten from the path attributes below. baseDirection is replaced at
      // the target point.
      var baseDirection = this.GearPosition.MeasuredValue.Value;
      var baseDirectionSignal = (0 <= baseDirection) ? 1 : 0;
      var baseImplementSwitch = this.ImplementSwitch.MeasuredValue.Value;

      // Both points are converted into the path's frame and flattened, so nearest-point searches
      // are horizontal.
      var positionOfRefPointInPath = this.TrackingPath.GetVectoredPointOf(actualRefPoint);
      positionOfRefPointInPath.Z = 0.0;
      var positionOfSightPointInPath = this.TrackingPath.GetVectoredPointOf(estimatedRefPoint);
      positionOfSightPointInPath.Z = 0.0;

      int nextDirectionSignal = baseDirectionSignal;
      // The whole window search and index update runs under the lock, so a resume request cannot
      // move the index in the middle of a cycle.
      lock (this.TargetSearchStartIndexSyncRoot) {
        // Direction at the window start: an attribute ≥ 0 means forward and a negative one
        // reverse; a missing attribute counts as forward.
        if (refLineShape.TryGetNumericAttributeValueAsInt32(refLineShape[this.TargetSearchStartIndex], DirectionInfoName,
                out nextDirectionSignal) == true) {
          baseDirectionSignal = (0 <= nextDirectionSignal) ? 1 : -1;
        }
        else {
          baseDirectionSignal = 1;
        }


        // The window extends forward until the travel direction changes, a point lacks
        // TargetPointLock, or a point with nonzero length to its predecessor has a nonzero lock.
        // Example: directions 1, 1, 1, −1 from index 0 end the window at 3, so the search never
        // jumps onto a reversing leg.
        int targetSearchEndIndex = this.TargetSearchStartIndex;
        for (; targetSearchEndIndex < (this.TrackingPath.Count - 1); targetSearchEndIndex++) {
          var nextPoint = refLineShape[targetSearchEndIndex];
          var nextPointInfo = this.TrackingPath.PointInfo[targetSearchEndIndex];
          nextDirectionSignal = baseDirectionSignal;
          if (refLineShape.TryGetNumericAttributeValueAsInt32(nextPoint, DirectionInfoName,
                  out nextDirectionSignal) == true) {
            nextDirectionSignal = (0 <= nextDirectionSignal) ? 1 : -1;
          }
          else {
            nextDirectionSignal = 1;
          }
          if (nextDirectionSignal != baseDirectionSignal) {
            break;
          }
          // The start point is checked only for direction and never ends the window through its
          // lock.
          if (targetSearchEndIndex == this.TargetSearchStartIndex) {
            continue;
          }
          if (refLineShape.TryGetNumericAttributeValueAsInt32(nextPoint, TargetPointLockInfoName,
                  out int targetPointLock) == false) {
            break;
          }

          if (0 < nextPointInfo.LengthToPrevious && targetPointLock != 0) {
            break;
          }
        }

        // Nearest position of the actual reference point within the window, as segment index plus
        // ratio.
        this.TrackingPath.GetNearestPointIndex(positionOfRefPointInPath, this.TargetSearchStartIndex,
            targetSearchEndIndex, 1, true, out int targetIndexForCrossTrackError, out double targetRatioForCrossTrackError, out Vector3 crossTrackErrorVector);

        // The start moves past the segment once the vehicle projects beyond it, and never past
        // Count − 2. Example: start 5 with nearest 6 and ratio 0.3 moves to 7, while nearest 5
        // with ratio 0.9 stays at 5.
        if (this.TargetSearchStartIndex < (int)(targetIndexForCrossTrackError + targetRatioForCrossTrackError)) {
          this.TargetSearchStartIndex = targetIndexForCrossTrackError + 1;
          this.TargetSearchStartIndex = Math.Min(this.TargetSearchStartIndex, (this.TrackingPath.Count - 2));
        }

        int targetIndex = this.TargetSearchStartIndex;
        targetIndex = Calc.TrimValue(targetIndex, 0, (this.TrackingPath.Count - 1));

        // The predicted point is projected on the same window. Its distance along the path is the
        // base for the look-ahead.
        this.TrackingPath.GetNearestPointIndex(positionOfSightPointInPath, this.TargetSearchStartIndex,
            targetSearchEndIndex, 1, true, out int targetIndexForSightPoint, out double targetRatioForSightPoint, out Vector3 crossTrackErrorVectorForSightPoint);

        var distanceByTarget = this.TrackingPath.GetDistance(targetIndexForSightPoint,
            targetRatioForSightPoint);

        this.CurrentPointOnPath = this.TrackingPath.GetOriginalPointOf(
              this.TrackingPath.GetPosition(targetIndexForCrossTrackError, targetRatioForCrossTrackError)).Value;

        // In contrast to the window scan, a missing direction here gives 0, which is later sent as
        // the gear target. A missing implement value means off.
        var targetPoint = refLineShape[targetIndex];
        if (refLineShape.TryGetNumericAttributeValueAsInt32(targetPoint, DirectionInfoName, out baseDirectionSignal) == true) {
          baseDirectionSignal = (0 <= baseDirectionSignal) ? 1 : -1;
        }
        else {
          baseDirectionSignal = 0;
        }
        if (refLineShape.TryGetNumericAttributeValueAsInt32(targetPoint, ImplementSwitchInfoName, out baseImplementSwitch) == false) {
          baseImplementSwitch = 0;
        }
        // A ForcedPause point pauses once. Remembering the point stops it from pausing again while
        // it remains the target.
        if (refLineShape.TryGetNumericAttributeValueAsInt32(targetPoint, ForcedPauseInfoName, out int forcedPause) == true) {
          if (0 < forcedPause && targetPoint != this.LastPausedPoint) {
            this.Paused = true;
            this.LastPausedPoint = targetPoint;
          }
        }

        baseDirection = baseDirectionSignal;
        // The implement is forced off whenever the target point is reversing.
        if (baseDirectionSignal < 0) {
          baseImplementSwitch = 0;
        }

        // A change of direction or of implement state pauses the gear for 3000 ms and the
        // implement for 1500 ms. If both change in one cycle, only the direction is recorded, so
        // the implement change pauses again on the next cycle.
        if (this.LastTargetDirection != baseDirectionSignal) {
          this.Pause(3000);
          this.LastTargetDirection = baseDirectionSignal;
        }
        else if (this.LastTargetImplementSwitch != baseImplementSwitch) {
          this.Pause(3000);
          this.LastTargetImplementSwitch = baseImplementSwitch;
        }


        // Path direction at the target segment, reversed when backing, against which the side of
        // the error is judged.
        var crossTrackErrorRefVector = baseDirectionSignal
          * (this.TrackingPath.PointInfo[targetIndex].VectorToNext);

        // The nearest-point vector is negated before use. Its length gives the magnitude of the
        // error.
        crossTrackErrorV = -1 * crossTrackErrorVector;
        // Sign of the error from the cross product with the path direction.
        crossTrackError = crossTrackErrorV.L * Math.Sign(Vector3.OuterProductXY(crossTrackErrorRefVector, crossTrackErrorV).Z);

        isValidOffset = true;
        Navigation.MobileStatus.DirectionEnum direction;
        double wheelBaseWithOffset;
        UtmPoint refPoint;
        // When reversing, the look-ahead is SightPointOffset from the predicted point. When going
        // forward, it is wheel base plus sight offset from a point moved forward by the wheel base
        // along the heading.
        if (baseDirectionSignal < 0) {
          direction = Navigation.MobileStatus.DirectionEnum.Backward;
          wheelBaseWithOffset = this.SightPointOffset;
          refPoint = estimatedRefPoint;
        }
        else {
          direction = Navigation.MobileStatus.DirectionEnum.Forward;
          wheelBaseWithOffset = this.WheelBase + this.SightPointOffset;
          refPoint = estimatedRefPoint + Matrix3.RotateAroundAxisZ(heading * (Math.PI / 180.0)) * new Vector3(0, this.WheelBase, 0);
        }
        // Distance along the path such that the sight point lies about wheelBaseWithOffset from
        // the vehicle. Example: √(6.25² − 1.75²) = 6.0. If the lateral distance exceeds the
        // look-ahead, the result is 0.
        double targetDistanceFromRef = Math.Sqrt(Math.Max(Math.Pow(wheelBaseWithOffset, 2) - Math.Pow(crossTrackErrorVectorForSightPoint.L, 2), 0.0));
        var distanceByWheelBase = distanceByTarget + targetDistanceFromRef;
        // The look-ahead search stops one point before the window end, so the sight point cannot
        // cross a direction change or a lock.
        this.TrackingPath.GetIndex(distanceByWheelBase, this.TargetSearchStartIndex, targetSearchEndIndex - 1, out var indexByDistanceFromRef, out var ratioByDisatanceFromRef);
        var positionOfSightPointByWheelBase = this.TrackingPath.GetPosition(indexByDistanceFromRef, ratioByDisatanceFromRef);

        // vectorized points => non-vectorized points.
        sightPoint = this.TrackingPath.GetOriginalPointOf(positionOfSightPointByWheelBase).Value;

        #region Max steer angle for Imp
        double maxSteeringAngle;
        bool isWorking;
        // Steering is limited to MaxSteeringAngleOnWorking while the implement works and to twice
        // that value otherwise. Only working cycles advance the integral.
        if (baseImplementSwitch != 0) {
          maxSteeringAngle = this.MaxSteeringAngleOnWorking;
          isWorking = true;
        }
        else {
          maxSteeringAngle = this.MaxSteeringAngleOnWorking * 2;
          isWorking = false;
        }
        #endregion Max steer angle for Imp

        #region Pgain for PID
        // With the defaults the gain is 2.0. DrivingMode 1 doubles it to 4.0, and any other value
        // leaves it as it is.
        var pGain = this.SteeringAnglePGain + this.SteeringAnglePGainAdjustment;
        if (refLineShape.TryGetNumericAttributeValueAsInt32(
              targetPoint, DrivingModeInfoName,
              out var drivingMode) == true) {
          if (drivingMode != 0) {
            if (drivingMode == 1) {
              pGain *= 2.0;
            }
          }
        }
        #endregion Pgain for PID

        CalcSteeringAngle(refPoint, sightPoint, pGain, crossTrackError, maxSteeringAngle, (float)heading, (float)headingOffset, direction, isWorking);

        #region 終了判定と一時停止判定
        // 目標軌跡の最後尾を過ぎた場合は終了と判断する
        if (Finished || (((refLineShape.Count - 2) <= targetIndexForCrossTrackError)
                        && (1.0 <= targetRatioForCrossTrackError))) {
          Finished = true;
          this.ImplementSwitch.TargetValue = 0;
          this.GearPosition.TargetValue = 0;
          this.SteeringAngle.TargetValue = 0.0;
          return;
        }
        // While paused the gear is neutral. Example: Pause(3000) with 100 ms cycles holds for 30
        // cycles.
        if (this.Paused == false) {
          this.GearPosition.TargetValue = baseDirection;
        }
        else {
          this.GearPosition.TargetValue = 0;
          if (0 < this.PauseCount) {
            this.PauseCount -= elapsedTime;
            if (this.PauseCount <= 0) {
              this.Paused = false;
              this.PauseCount = 0;
            }
          }
          else {
            this.PauseCount = 0;
          }
        }

        // The implement pause counts down separately, so the implement may stay off after the gear
        // has resumed, but not longer than the gear pause.
        if (this.ImplementPaused == false)
        {
            this.ImplementSwitch.TargetValue = baseImplementSwitch;
        }
        else
        {
            this.ImplementSwitch.TargetValue = 0;
            if (0 < this.ImplementPauseCount)
            {
                this.ImplementPauseCount -= elapsedTime;
                if (this.ImplementPauseCount <= 0)
                {
                    this.ImplementPaused = false;
                    this.ImplementPauseCount = 0;
                }
            }
            else
            {
                this.ImplementPauseCount = 0;
            }
        }
        #endregion 終了判定と一時停止判定
      }
    }

    /// <summary>
    /// Starts both pauses at once. The implement gets half the gear duration.
    /// </summary>
    public void Pause(int msec)
    {
      this.PauseCount = msec;
      this.Paused = true;

      this.ImplementPauseCount = msec / 2;
      this.ImplementPaused = true;
    }

    /// <summary>
    /// Lateral offset of a point from the curved line, measured across the trimmed master
    /// direction. It also returns the point's station along that direction and the local heading of
    /// the matching segment. Points before the start or past the end use the end point's heading.
    /// </summary>
    private double CalcSideOffset(RefLineItem refLine, UtmPoint mobilePoint, int lastPointIndex, double lastPositionInRefLine,
      out int pointIndex, out double positionInRefLine, out float refLineHeading)
    {
      double sideOffset = 0;

      // Station along the line is the projection of the point's offset from the trimmed start onto
      // the trimmed direction.
      var refLineDirection = Matrix3.RotateAroundAxisZ(refLine.TrimmedRefDirection * (Math.PI / 180.0)) * Vector3.IdentityY;
      var offsetInRefLine = mobilePoint - refLine.TrimmedRefPoint.Value;
      positionInRefLine = Vector3.InnerProductXY(refLineDirection, offsetInRefLine);
      refLineHeading = 0;

      var pointList = refLine.Module.Shape;
      if (positionInRefLine < 0.0) {
        #region before the start of ref line
        pointIndex = 0;
        var point = pointList[pointIndex];

        refLineHeading = pointList.GetNumericAttributeValue(point, HeadingInfo);
        // Before the start, the first point's heading is reversed, which puts the cross product on
        // the same side as past the end, where the sign is negated instead.
        var direction = Matrix3.RotateAroundAxisZ((refLineHeading + 180.0f) * (Math.PI / 180.0)) * Vector3.IdentityY;
        var offset = mobilePoint - point.UtmPoint - refLine.RefPointTrim;
        // Z 値が左右方向を示す（左方向が正）
        sideOffset = Vector3.OuterProductXY(direction, offset).Z;
        #endregion before the start of ref line
      }
      else if (refLine.Length <= positionInRefLine) {
        #region after the end of ref line
        pointIndex = pointList.Count - 1;
        var point = pointList[pointIndex];

        refLineHeading = pointList.GetNumericAttributeValue(point, HeadingInfo);
        var direction = Matrix3.RotateAroundAxisZ(refLineHeading * (Math.PI / 180.0)) * Vector3.IdentityY;
        var offset = mobilePoint - point.UtmPoint - refLine.RefPointTrim;
        // Z 値が左右方向を示す（左方向が正）
        sideOffset = -1 * Vector3.OuterProductXY(direction, offset).Z;
        #endregion after the end of ref line
      }
      else {
        #region Update sideOffset
        // The segment search runs backward or forward from lastPointIndex depending on the side of
        // the point. If no segment's range contains the station, the interpolated part stays 0 and
        // the heading is that of the last point examined.
        if (positionInRefLine - lastPositionInRefLine < 0) {
          pointIndex = lastPointIndex;
          for (; 0 <= pointIndex; pointIndex--) {
            if (CalcSideOffsetIfFound(pointList, pointIndex, (float)positionInRefLine, ref refLineHeading, ref sideOffset)) {
              break;
            }
          }
        }
        else {
          pointIndex = lastPointIndex;
          for (; pointIndex < pointList.Count - 1; pointIndex++) {
            if (CalcSideOffsetIfFound(pointList, pointIndex, (float)positionInRefLine, ref refLineHeading, ref sideOffset)) {
              break;
            }
          }
        }
        // The stored curve offset minus the point's own lateral offset, using the same sign
        // convention, gives the distance from the point to the curve. For example, 2.0 − 0.5 =
        // 1.5.
        var sideOffsetWithTrim = -1 * Vector3.OuterProductXY(refLineDirection, offsetInRefLine).Z;
        sideOffset = sideOffset + sideOffsetWithTrim;
        #endregion Update sideOffset
      }
      return (sideOffset);
    }

    /// <summary>
    /// Checks whether the station lies in the half-open range from this point to the next and, if
    /// so, interpolates the side offset linearly. The heading is written whether or not the range
    /// matches.
    /// </summary>
    private bool CalcSideOffsetIfFound(Shape shape, int pointIndex,
                                            float positionInBaseLine,  ref float heading, ref double sideOffset)
    {
      bool isFound = false;
      var point = shape[pointIndex];

      heading = shape.GetNumericAttributeValue(point, HeadingInfo);
      float sideOffsetOfCurve = shape.GetNumericAttributeValue(point, SideOffsetOfCurveInfo);
      float nextSideOffsetOfCurve = shape.GetNumericAttributeValue(point, NextSideOffsetOfCurveInfo);
      float distanceTotalInPath = shape.GetNumericAttributeValue(point, DistanceTotalInPathInfo);
      float nextDistanceTotalInPath = shape.GetNumericAttributeValue(point, NextDistanceTotalInPathInfo);
      if (distanceTotalInPath <= positionInBaseLine && positionInBaseLine < nextDistanceTotalInPath) {
        // Example: stations 10 to 14 with offsets 1.0 to 2.0 and position 11 give a ratio of 0.25
        // and an offset of 1.25.
        float ratio = (positionInBaseLine - distanceTotalInPath) / (nextDistanceTotalInPath - distanceTotalInPath);
        sideOffset = sideOffsetOfCurve + (nextSideOffsetOfCurve - sideOffsetOfCurve) * ratio;
        isFound = true;
      }
      return isFound;
    }

    /// <summary>
    /// 現在地を始点とし、指定した方位の直線基準線を生成する。
    /// </summary>
    [Obsolete]
    public RefLineItem CreateRefLineFromDirection(float refDirection)
    {
      // Builds a straight line from the current track point to a point 10 m further along the
      // given direction. Unlike the overload below, it does not notify the service.
      var refLine = this.CreateNewRefLine(RefLineItem.RefLineTypeEnum.Straight);
      var pnt = this.AddTrackPointTo(refLine.Module);
      refLine.Module.Shape.AddNew(pnt.UtmPoint);
      refLine.RefLineStartIndex = (refLine.Module.Shape.Count - 1);
      refLine.Module.Shape.AddNew(pnt.UtmPoint + Matrix3.RotateAroundAxisZ(Math.PI / 180.0 * refDirection) * new Vector3(0, 10, 0));
      refLine.RefLineEndIndex = (refLine.Module.Shape.Count - 1);

      refLine.RefDirection = refDirection;

      return (refLine);
    }
    /// <summary>
    /// 指定した地点を始点とし、指定した方位の直線基準線を生成する。
    /// </summary>
    public RefLineItem CreateRefLineFromDirection(float refDirection, UtmPoint utmPoint)
    {
      // Same construction from a given point, after which the service is told about the new line.
      var refLine = this.CreateNewRefLine(RefLineItem.RefLineTypeEnum.Straight);
      refLine.Module.Shape.AddNew(utmPoint);
      refLine.RefLineStartIndex = (refLine.Module.Shape.Count - 1);
      refLine.Module.Shape.AddNew(utmPoint + Matrix3.RotateAroundAxisZ(Math.PI / 180.0 * refDirection) * new Vector3(0, 10, 0));
      refLine.RefLineEndIndex = (refLine.Module.Shape.Count - 1);

      refLine.RefDirection = refDirection;
      this.NaviService.OnRefLineCreated(refLine, null, true);

      return (refLine);
    }

    /// <summary>
    /// 現在地を新しい基準線の始点とする。
    /// </summary>
    /// <returns>正常に処理できたかどうか。</returns>
    public bool SetPointA()
    {
      // Starts a line of the current RefLineType at the present point, recording it in both the
      // track and the new line. The line is handed to the service; it is not assigned to RefLine
      // here. It returns false if either point could not be added.
      RefLineItem refLine = this.CreateNewRefLine(this.RefLineType);

      var pnt1 = this.AddTrackPoint();
      var pnt2 = this.AddTrackPointTo(refLine.Module);
      if (pnt1 != null && pnt2 != null) {
        refLine.RefLineStartIndex = (refLine.Module.Shape.Count - 1);
        this.NaviService.OnRefLineCreated(refLine, null, false);
        return (true);
      }
      return (false);
    }

    /// <summary>
    /// 現在地を RefLine の終点とする。
    /// </summary>
    /// <returns>正常に処理できたかどうか。</returns>
    public bool SetPointB()
    {
      // Needs a line with a start. The end is recorded at the current point, trims are cleared,
      // and attributes are recalculated before the service is told.
      if (this.RefLine == null || this.RefLine.RefLineStart.HasValue == false) {
        return (false);
      }

      var pnt1 = this.AddTrackPoint();
      var pnt2 = this.AddTrackPointTo(this.RefLine.Module);
      if (pnt1 != null && pnt2 != null) {
        this.RefLine.RefLineEndIndex = (this.RefLine.Module.Shape.Count - 1);
        this.RefLine.RefDirectionTrim = 0.0f;
        this.RefLine.RefPointTrim = Vector3.Zero;

        this.UpdateRefLineAttributes();
        this.NaviService.OnRefLineUpdated(this.RefLine);
        return (true);
      }
      return (false);
    }


    /// <summary>
    /// 基準線の RefLine の角度、および MinSideOffset,MaxSideOffsetを再計算する。RefLineOffsetには影響しない。
    /// </summary>
    private void UpdateRefLineAttributes()
    {
      this.UpdateRefLineAttributes(this.RefLine);
    }
    /// <summary>
    /// Recomputes per-point heading, the length-weighted line direction, and each point's station
    /// and side offset across that direction, together with line length and side-offset extremes.
    /// Shapes with fewer than two points are only suspended and resumed.
    /// </summary>
    public void UpdateRefLineAttributes(RefLineItem refLine)
    {
      if (refLine == null) {
        return;
      }
      var shape = refLine.Module.Shape;
      // Updates are suspended so that the many attribute writes below are applied together, and
      // ResumeUpdating at the end runs on every path.
      shape.SuspendUpdating();
      if (2 <= shape.Count) {
        #region 基準線の絶対角度（長さ加重平均）を算出する
        /*
         * 基準線の絶対角度を平均する。
         * 
         * cos, sin だと、単純に加算すると　a: -178° と、b: 178° を平均して 0° になってしまう
         * そこで、各区間の方位と最初の区間の方位との差を求め、
         * その差を区間の長さで重みづけして平均をとる方法で基準線の絶対角度を求める。
         */
        double rotAbs = 0;
        double refDirection = 0.0;
        double refDirection2 = 0.0;
        double sum = 0.0;
        {
          for (int i = 0; i < shape.Count - 1; i++) {
            GeoPoint pnt1 = shape[i];
            GeoPoint pnt2 = shape[i + 1];
            var vec = pnt2.UtmPoint - pnt1.UtmPoint;
            vec.Z = 0.0;
            sum += vec.L;
            double heading;
            if (0 < vec.L) {
              // Heading in degrees from the segment vector: along +Y gives 0° and along +X gives
              // −90°. A zero-length segment reuses the previous heading.
              heading = (float)(-1 * Math.Atan2(vec.X, vec.Y) * (180.0 / Math.PI));
            }
            else {
              heading = refDirection2;
            }
            // Each point first gets the heading of the segment ending at it, then that of the
            // segment starting at it. Only the last point keeps the incoming one.
            shape.SetNumericAttributeValue(pnt1, this.HeadingInfo, (float)heading);
            shape.SetNumericAttributeValue(pnt2, this.HeadingInfo, (float)heading);
            if (i == 0) {
              refDirection = heading;
              refDirection2 = heading;
            }

            // Each difference from the first heading is wrapped into (−180, 180] and weighted by
            // length. Example: 10 m at 178 and 10 m at −178 average to 180.
            var diff = heading - refDirection;
            // 360 で一度 fmod
            diff = diff % 360;
            diff = (diff <= -180) ? (diff + 360) : diff;
            diff = (180 < diff) ? (diff - 360) : diff;
            rotAbs += diff * vec.L;
            refDirection2 = heading;
          }
        }
        rotAbs /= sum;
        rotAbs += refDirection;
        refLine.RefDirection = (float)rotAbs;
        // For a straight line with both ends, the chord direction replaces the average. The side
        // offsets below still use the average, rotAbs.
        if (refLine.RefLineExists == true) {
          if (refLine.RefLineType == RefLineItem.RefLineTypeEnum.Straight) {
            var refLineVector = refLine.RefLineEnd - refLine.RefLineStart;
            var refLineHeading = (float)(-1 * Math.Atan2(refLineVector.Value.X, refLineVector.Value.Y) * (180.0 / Math.PI));
            refLine.RefDirection = refLineHeading;
          }
        }
        #endregion 基準線の絶対角度（長さ加重平均）を算出する

        #region 各ポイントに対する左右方向オフセットを算出する
        GeoPoint nextPoint = null;
        double refLineLength = 0.0;
        double minSideOffsetOfCurve = 0.0;
        double maxSideOffsetOfCurve = 0.0;
        UtmPoint refLineStart = shape[0].UtmPoint;
        // Unit vector of the averaged direction, measured from the first point. Every station and
        // side offset below is relative to it.
        var masterRefDirection = Matrix3.RotateAroundAxisZ(Math.PI / 180.0 * (rotAbs)) * Vector3.IdentityY;
        for (int i = 0; i < shape.Count; i++) {
          GeoPoint point = shape[i];
          var distanceInMasterAxis = point.UtmPoint - refLineStart;
          distanceInMasterAxis.Z = 0.0;

          // パス形状の基本線方向べき距離（ RefLineStart からのべき距離）
          var distanceTotalInPath = Vector3.InnerProductXY(masterRefDirection, distanceInMasterAxis);
          // Side offset is the Z of the cross product. Dividing by the length of a unit vector
          // leaves it unchanged.
          var distanceFromRefLineInMasterAxis = Vector3.OuterProductXY(masterRefDirection, distanceInMasterAxis).Z / masterRefDirection.L;
          minSideOffsetOfCurve = Math.Min(distanceFromRefLineInMasterAxis, minSideOffsetOfCurve);
          maxSideOffsetOfCurve = Math.Max(distanceFromRefLineInMasterAxis, maxSideOffsetOfCurve);
          shape.SetNumericAttributeValue(point, SideOffsetOfCurveInfo, (float)distanceFromRefLineInMasterAxis);
          shape.SetNumericAttributeValue(point, DistanceTotalInPathInfo, (float)distanceTotalInPath);
          // Each point's Next attributes receive the following point's values, giving
          // CalcSideOffsetIfFound both ends of each segment.
          if (nextPoint != null) {
            shape.SetNumericAttributeValue(nextPoint, NextSideOffsetOfCurveInfo, (float)distanceFromRefLineInMasterAxis);
            shape.SetNumericAttributeValue(nextPoint, NextDistanceTotalInPathInfo, (float)distanceTotalInPath);
          }
          nextPoint = point;
          refLineLength = distanceTotalInPath;
        }

        // The length is the station of the last point, not the summed path length.
        refLine.Length = refLineLength;

        refLine.MinSideOffset = minSideOffsetOfCurve;
        refLine.MaxSideOffset = maxSideOffsetOfCurve;
        #endregion 各ポイントに対する左右方向オフセットを算出する
      }
      shape.ResumeUpdating();
    }

    /// <summary>
    /// Detects a straight run in the recorded track and turns it into a straight or curved line.
    /// For a Path type nothing is created.
    /// </summary>
    public void CreateRefLineInAutoMode()
    {
      if (this.FindRefLine(out int refLineStartIndex,
        out UtmPoint? refLineStart,
        out int refLineEndIndex,
        out UtmPoint? refLineEnd) == true) {
        RefLineItem refLine = null;
        switch (this.RefLineType) {
          case RefLineItem.RefLineTypeEnum.Straight:
            refLine = this.CreateNewStraightRefLineFrom(refLineStart.Value, refLineEnd.Value);
            break;
          case RefLineItem.RefLineTypeEnum.Curved:
            refLine = this.CreateNewCurvedRefLineFrom(refLineStartIndex, refLineStart.Value, refLineEndIndex, refLineEnd.Value);
            break;
        }
        if (refLine != null) {
          this.NaviService.OnRefLineCreated(refLine, null, true);
        }
      }
    }

    /// <summary>
    /// Two-point straight line. Its direction is the chord heading, or 0 when both ends coincide.
    /// </summary>
    public RefLineItem CreateNewStraightRefLineFrom(UtmPoint refLineStart, UtmPoint refLineEnd)
    {
      var refLine = this.CreateNewRefLine(RefLineItem.RefLineTypeEnum.Straight);
      refLine.Module.Shape.AddNew(refLineStart);
      refLine.RefLineStartIndex = refLine.Module.Shape.Count - 1;
      refLine.Module.Shape.AddNew(refLineEnd);
      refLine.RefLineEndIndex = refLine.Module.Shape.Count - 1;
      var vec = refLineEnd - refLineStart;
      if (vec.L == 0) {
        refLine.RefDirection = 0;
      }
      else {
        refLine.RefDirection = (float)(-1 * Math.Atan2(vec.X, vec.Y) * (180.0 / Math.PI));
      }
      refLine.RefPointTrim = Vector3.Zero;
      return (refLine);
    }

    /// <summary>
    /// Copies recorded track points from start to end inclusive, with their attributes, into a new
    /// curved line, and sets its direction from the chord. It requires TrackModule to exist.
    /// </summary>
    public RefLineItem CreateNewCurvedRefLineFrom(int refLineStartIndex, UtmPoint refLineStart,
      int refLineEndIndex, UtmPoint refLineEnd)
    {
      var shape = this.TrackModule.Shape;
      // An end before the start wraps around the track. Example: with 100 points, start 95 and end
      // 3 copy points 95 to 99 and then 0 to 3.
      if (refLineEndIndex < refLineStartIndex) {
        refLineEndIndex += shape.Count;
      }
      var refLine = this.CreateNewRefLine(RefLineItem.RefLineTypeEnum.Curved);
      for (int i = refLineStartIndex; i <= refLineEndIndex; i++) {
        var point = shape[i % shape.Count];
        var attributes = shape.GetNumericAttributes(point);
        refLine.Module.Shape.Add(point, shape.NumericAttributeInfo, attributes);
      }
      refLine.RefLineStartIndex = 0;
      refLine.RefLineEndIndex = (refLine.Module.Shape.Count - 1);
      var vec = refLineEnd - refLineStart;
      if (vec.L == 0) {
        refLine.RefDirection = 0;
      }
      else {
        refLine.RefDirection = (float)(-1 * Math.Atan2(vec.X, vec.Y) * (180.0 / Math.PI));
      }
      refLine.RefPointTrim = Vector3.Zero;
      return (refLine);
    }


    /// <summary>
    /// Moves the line sideways by xTrim along the X axis of the trimmed direction. Repeated calls
    /// add up.
    /// </summary>
    public void SetXTrim(double xTrim)
    {
      if (this.RefLine == null) {
        return;
      }
      Matrix3 rot2 = Matrix3.RotateAroundAxisZ(this.RefLine.TrimmedRefDirection * (Math.PI / 180.0));
      var trimVector = new Vector3(xTrim, 0, 0);
      this.RefLine.RefPointTrim = this.RefLine.RefPointTrim + (rot2 * trimVector);
      this.NaviService.OnRefLineUpdated(this.RefLine);
    }
    /// <summary>
    /// Shifts the line onto the vehicle's measured position by adding the last actual error vector
    /// to the trim. This is allowed only when the offset is valid and the vehicle is along or
    /// against the line.
    /// </summary>
    public void SetRefPoint()
    {
      if ((this.RefLine == null) || (this.RefLine.RefLineExists == false) || (this.IsValidOffset == false) || (this.Quadrant % 2 != 0)) {
        return;
      }
      this.RefLine.RefPointTrim = this.RefLine.RefPointTrim + this.CrossTrackErrorActualV;
      this.NaviService.OnRefLineUpdated(this.RefLine);
    }
    /// <summary>
    /// Clears both trims and notifies the service. The recorded points are unchanged.
    /// </summary>
    public void ResetTrims()
    {
      if (this.RefLine == null) {
        return;
      }
      this.RefLine.RefPointTrim = Vector3.Zero;
      this.RefLine.RefDirectionTrim = 0.0f;
      this.NaviService.OnRefLineUpdated(this.RefLine);
    }

    /// <summary>
    /// Clears the integral that GetSteeringAngleTargetValue adds to the command.
    /// </summary>
    public void ResetGainedOffsetIntegral()
    {
      this.GainedOffsetIntegral = 0;
    }

    /// <summary>
    /// Scans the recorded track from the newest point backward for a run of consistent heading. It
    /// returns the run's oldest point as start and newest as end, and updates the detection
    /// progress. Both indices are −1 and the points null unless a line is found.
    /// </summary>
    public bool FindRefLine(out int refLineStartIndex, out UtmPoint? refLineStart,
                            out int refLineEndIndex, out UtmPoint? refLineEnd)
    {
      refLineStartIndex = -1;
      refLineStart = null;
      refLineEndIndex = -1;
      refLineEnd = null;
      // Straight and Curved choose their threshold explicitly. Any other type keeps the straight
      // value.
      double headingOffsetThreshold = AutoDriveModule.HeadingOffsetThresholdForStraightRefLine;
      switch (this.RefLineType) {
        case RefLineItem.RefLineTypeEnum.Straight:
          {
            headingOffsetThreshold = AutoDriveModule.HeadingOffsetThresholdForStraightRefLine;
            break;
          }
        case RefLineItem.RefLineTypeEnum.Curved:
          {
            headingOffsetThreshold = AutoDriveModule.HeadingOffsetThresholdForCurvedRefLine;
            break;
          }
      }

      if (this.TrackModule == null) {
        return (false);
      }
      int count = 0;
      double estimatedHeading = 0.0;
      var shape = this.TrackModule.Shape;
      var headingInfo = shape.GetNumericAttributeInfo(this.HeadingInfo.Name);
      UtmPoint previousPoint = UtmPoint.Zero;
      int detectedPercentage = 0;
      bool refLineFound = false;
      // The count is read once under the shape's point-removal lock, and every index in the scan
      // is derived from it.
      lock (shape.GeoPointRemovingSyncRoot) {
        for (int i = 0, icnt = shape.Count; i < icnt; i++) {
          var no = (icnt - (i + 1));
          var point = shape[no];

          var heading = shape.GetNumericAttributeValue(point, headingInfo);
          // The newest point seeds the average and becomes the candidate end.
          if (i == 0) {
            estimatedHeading = heading;
            count = 0;
            refLineEndIndex = no;
            refLineEnd = point.UtmPoint;
            previousPoint = point.UtmPoint;
            continue;
          }
          // The difference is wrapped into [−180, 180], so 359 against 1 counts as −2.
          var diff = heading - estimatedHeading;
          // 360 で一度 fmod
          diff = diff % 360;
          if (180 < Math.Abs(diff)) {
            diff = diff + (-1 * Math.Sign(diff) * 360);
          }

          // 直進線の境界が探知された場合
          if (headingOffsetThreshold < Math.Abs(diff)) {
            // A deviation after a line has been found ends the scan. A deviation before that
            // restarts the run with this point as the new end.
            if (refLineFound == true) {
              // すでに境界が探知されている場合は終了
              break;
            }
            else {
              estimatedHeading = heading;
              count = 0;
              refLineEndIndex = no;
              refLineEnd = point.UtmPoint;
              previousPoint = point.UtmPoint;
            }
          }
          // 直進線とみなす場合
          else {
            count += 1;
            // Running mean over count + 1 headings, with count already incremented for the current
            // point.
            estimatedHeading = (estimatedHeading * count + heading) / (count + 1);
            previousPoint = point.UtmPoint;
            #region 作業中であることを伝える為の進捗を演算する。
            {
              var lineNum = count;
              // With the default of 5, the line is found at the sixth matching point after the
              // newest. Later matching points keep moving the start further back.
              if (this.RefLineDetectCount < lineNum) {
                refLineStartIndex = no;
                refLineStart = point.UtmPoint;
                refLineFound = true;
              }
              else {
                // Progress toward detection. For example, three matches out of five gives 60
                // percent.
                detectedPercentage = (lineNum * 100) / this.RefLineDetectCount;
              }
            }
            #endregion 作業中であることを伝える為の進捗を演算する。
          }
        }
      }

      if (refLineFound == true) {
        this.MayFindRefLine = true;
        this.RefLineDetectingPercentage = 100;
        return (true);
      }
      else {
        this.MayFindRefLine = false;
        this.RefLineDetectingPercentage = detectedPercentage;
      }
      return (false);
    }
    #endregion メソッド定義

    #region placeholder
    
    private void MakeSmoothingGuidanceLine()
    {

    }
    #endregion placeholder
    /// <summary>
    /// Serialisable snapshot of a guidance setup. The track module itself is skipped by
    /// Newtonsoft.Json, so only its key is stored.
    /// </summary>
    public class GuidanceSettings
    {
      public GuidanceModeEnum GuidanceMode { get; set; }
      public bool RefLineExists { get; set; }
      public float RefDirection { get; set; }
      public float RefDirectionTrim { get; set; }
      public Vector3 RefPointTrim { get; set; }
      public UtmPoint? RefLineStart { get; set; }
      public UtmPoint? RefLineEnd { get; set; }
      public UtmPoint GuidanceRefPoint { get; set; }
      public String GuidanceRefTrackModuleKey { get; set; }

      [JsonIgnore]
      public GeoInfoModule GuidanceRefTrackModule { get; set; }

      public GuidanceSettings()
      {
        this.RefLineStart = null;
        this.RefLineEnd = null;
        this.GuidanceRefPoint = UtmPoint.Zero;
        this.RefDirection = 0;
        this.RefDirectionTrim = 0;
        this.RefPointTrim = Vector3.Zero;
      }
      /// <summary>
      /// Copies every field except GuidanceMode, so each object keeps its own mode.
      /// </summary>
      public void OverwriteWith(GuidanceSettings settings)
      {
        this.RefLineExists = settings.RefLineExists;
        this.RefLineStart = settings.RefLineStart;
        this.RefLineEnd = settings.RefLineEnd;
        this.GuidanceRefPoint = settings.GuidanceRefPoint;
        this.RefDirection = settings.RefDirection;
        this.RefDirectionTrim = settings.RefDirectionTrim;
        this.RefPointTrim = settings.RefPointTrim;
        this.GuidanceRefTrackModuleKey = settings.GuidanceRefTrackModuleKey;
        this.GuidanceRefTrackModule = settings.GuidanceRefTrackModule;
      }
      /// <summary>
      /// Exchanges the copied fields through a temporary object, using the same field set as
      /// OverwriteWith.
      /// </summary>
      public void SwapWith(GuidanceSettings settings)
      {
        var work = new GuidanceSettings();
        work.OverwriteWith(this);
        this.OverwriteWith(settings);
        settings.OverwriteWith(work);
        work = null;
      }
      /// <summary>
      /// Multi-line diagnostic text. Null start or end points print as empty text.
      /// </summary>
      public override string ToString()
      {
        return (string.Format(
          "Guidance Settings  \r\n" +
          "RefPointExists: {0}\r\n  RefLineStartPoint: {1}\r\n  RefLineEndPoint: {2}\r\n" +
          "  GuidanceRefPoint: {3}\r\n  RefDirection: {4}\r\n  RefDirectionTrim: {5}\r\n" +
          "  RefPointTrim: {6}\r\n  GuidanceBaseTrackModuleKey: {7}\r\n",
          this.RefLineExists,
          this.RefLineStart.ToString(),
          this.RefLineEnd.ToString(),
          this.GuidanceRefPoint.ToString(),
          this.RefDirection,
          this.RefDirectionTrim,
          this.RefPointTrim.ToString(),
          this.GuidanceRefTrackModuleKey));
      }
    }
    /// <summary>
    /// Guidance modes stored in GuidanceSettings.
    /// </summary>
    public enum GuidanceModeEnum
    {
      Straight = 0,
      Curve,
    }
  }
}
