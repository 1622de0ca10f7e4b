/*
 * Each cycle, computes a steering-angle target that guides the vehicle along a straight, curved or
 * path reference line, then shapes that target into the command handed out. DoTasks refreshes the
 * status and track, and predicts the heading, rotation and translation AdvanceTime ahead through
 * the handler. It then picks measurement, prediction and steering origin points by steering
 * system, reference point type and travel direction, and runs the line routine once on the current
 * pose for the actual error and once on the predicted pose. CalcSteeringAngle turns the angle
 * between heading and sight point into SteeringAngle.TargetValue and accumulates
 * GainedOffsetIntegral. GetSteeringAngleTargetValue later adds dead zone, rate limiting, the
 * integral and the centre offset; AutoDriveModule20240926 replaces only the integral weighting.
 */
using Aid.AgriBusCore;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Messages.AgriBus;
using Aid.Navigation;
using Aid.Utility;
using System;
using System.IO;
using System.Linq;

namespace Aid.AgriBusNavi.Guidance
{
    /// <summary>
    /// 自動操舵モジュール
    /// </summary>
    public class AutoDriveModule20221111b : AutoDriveModule
    {

        /// <summary>
        /// 基本クラスAutoSteeringModuleの新しいインスタンスを生成する
        /// </summary>
        public AutoDriveModule20221111b(IAgriBusNaviService naviService) : base(naviService) { }

        /// <inheritdoc />
        public override void DoTasks(int elapsedTime, IPositionAndAttitudeHandler handler)
        {
            // The track module is created on the first call only; later cycles keep using the same
            // instance.
            if (TrackModule == null)
            {
                TrackModule = CreateNewTrack();
            }
            // The heading is read before UpdateMobileStatus refreshes the status, so this
            // attribute holds the value from before this cycle's update.
            TrackPointAttribute[HeadingInfo] = MobileStatus.Heading;
            UpdateMobileStatus(handler);
            UpdateTrackPoint();

            // インプリメント位置座標決定
            double x = TractorImplmentHitchPointRear.X + ImplmentCenterPointFromTractorHitchRear.X;
            double y = TractorImplmentHitchPointRear.Y + ImplmentCenterPointFromTractorHitchRear.Y;
            double z = TractorImplmentHitchPointRear.Z + ImplmentCenterPointFromTractorHitchRear.Z;
            // ImplmentOffset is the per-axis sum of hitch point and implement centre offset in
            // vehicle coordinates; its y is reused below to lengthen the look-ahead for the rear
            // implement reference point.
            ImplmentOffset = new Vector3(x, y, z);

            //移動量・姿勢角推定
            handler.EstimatePositionAndAttitude(AdvanceTime, out float estimatedHeading, out _, out _,
                out Matrix3 estimatedCoordRotationMtx, out Vector3 estimatedTransitionVector);
            //推定方位算出
            EstimatedHeading = estimatedHeading;

            // インプリメントオフセット算出
            EstimatedImplmentOffset = estimatedCoordRotationMtx * ImplmentOffset;

            //GPS精度等による移動ばらつき近辺の以外への移動を考慮した予測地点算出
            UtmPoint positionNowVariable = MobileStatus.Position;
            // The predicted point is the measured position plus the translation the handler
            // estimates over AdvanceTime; positionNowVariable stays the measured point and feeds
            // the actual cross-track error.
            UtmPoint positionAfterVariable = MobileStatus.Position + estimatedTransitionVector;

            // 終了条件
            if (RefLine == null || !RefLine.RefLineExists || !MobileStatus.IsActive)
            {
                // With no usable reference line or an inactive status, the cycle ends after
                // prediction. A null steering target makes GetSteeringAngleTargetValue return null
                // once the vehicle is moving.
                IsValidOffset = false;
                SteeringAngle.TargetValue = null;
                return;
            }

            // 実効のホイールベース算出
            double effectiveWheelBase = Math.Max(WheelBase, MinWheelBase);

            // サイトポイントオフセット算出
            double sightPointOffset = SightPointOffset;
            // With VariableRateParams the setting is scaled by speed and floored at the effective
            // wheel base: setting 1.5 at 2 gives 3, and at 1 with a wheel base of 2.2 gives 2.2.
            if (VariableRateParams == true)
            {
                // 直進用サイトオフセットの場合、速度が低い場合でもＷ/Ｂ分の距離を確保する。
                // 旋回用サイトオフセットが設定されている場合は、こちらサイトオフセットが全てとなることもありうる。
                sightPointOffset = Math.Max(sightPointOffset * MobileStatus.Velocity.L, effectiveWheelBase);
            }
            else
            {
                // 旋回中のサイトポイントを操舵中心点から見て前輪を跨がないようにする。
                // 通常、RSの場合は前輪がRefPointより後位、RSの場合は旋回時の挙動を維持するため。
                sightPointOffset = Math.Max(sightPointOffset, effectiveWheelBase);
            }

            MobileStatus.DirectionEnum direction = MobileStatus.Direction;
            Vector3 refPointOffset = Vector3.Zero;
            UtmPoint refPointInFH, refPointInVH, steeringRefPointInVH;
            // Vectors lie along vehicle Y, the heading-zero forward axis used in
            // CalcSteeringAngle; the first is one wheel base ahead and the second is the
            // look-ahead distance.
            Vector3 frontWheelSteerCenterOffset = new Vector3(0, WheelBase, 0);
            Vector3 sightPointOffsetv = new Vector3(0, sightPointOffset, 0);
            // The same wheel-base vector in two forms: mapped by the handler for the current pose,
            // and rotated by the estimated rotation for the predicted pose. Rear wheel steering
            // adds each to the matching measured or predicted point.
            Vector3 rearWheelSteerCenterOffset = handler.CalcPositionOffset(frontWheelSteerCenterOffset);
            Vector3 estimatedRearWheelSteerCenterOffset = estimatedCoordRotationMtx * frontWheelSteerCenterOffset;

            // Each case sets refPointInFH (measured point), refPointInVH (predicted point for
            // guidance) and steeringRefPointInVH (origin of the steering vector); refPointOffset
            // points backward when reversing. Every front and rear steering branch uses the
            // predicted position as the steering origin.
            switch (SteeringSystem)
            {
                case AutoDriveSteeringSystemEnum.FrontWheelSteering:
                    switch (RefPointType)
                    {
                        case AutoDriveRefPointTypeEnum.TractorRefPoint:
                            refPointInFH = positionNowVariable;
                            refPointInVH = positionAfterVariable;
                            if (direction == MobileStatus.DirectionEnum.Backward) {
                                refPointOffset = new Vector3(0, -1 * sightPointOffset * 1, 0);
                                steeringRefPointInVH = positionAfterVariable;                            }
                            else
                            {
                                refPointOffset = sightPointOffsetv;
                                steeringRefPointInVH = positionAfterVariable;
                            }

                            break;
                        case AutoDriveRefPointTypeEnum.RearImplementCenter:
                            refPointInFH = positionNowVariable;
                            if (direction == MobileStatus.DirectionEnum.Backward)
                            {
                                refPointInVH = positionAfterVariable;
                                refPointOffset = new Vector3(0, -1 * sightPointOffset * 1, 0);
                                steeringRefPointInVH = positionAfterVariable;
                            } 
                            else
                            {
                                // Only forward travel with the rear implement moves the prediction
                                // point to the implement centre; the measured point stays at the
                                // vehicle position.
                                refPointInVH = positionAfterVariable + EstimatedImplmentOffset;
                                // The look-ahead grows by -y, so sight 5 with y = -2 gives an
                                // offset of 7.
                                refPointOffset = sightPointOffsetv + new Vector3(0, -y, 0);
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            break;
                        default:
                            refPointInFH = positionNowVariable;
                            refPointInVH = positionAfterVariable;
                            if (direction == MobileStatus.DirectionEnum.Backward)
                            {
                                refPointOffset = new Vector3(0, -1 * sightPointOffset * 1, 0);
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            else
                            {
                                refPointOffset = sightPointOffsetv;
                                steeringRefPointInVH = positionAfterVariable;

                            }
                            break;
                    }
                    break;
                case AutoDriveSteeringSystemEnum.RearWheelSteering:
                    switch (RefPointType)
                    {
                        case AutoDriveRefPointTypeEnum.TractorRefPoint:
                            // Both points move one wheel base along the vehicle axis, using the
                            // current-pose and predicted-pose forms of that vector respectively.
                            refPointInFH = positionNowVariable + rearWheelSteerCenterOffset;
                            refPointInVH = positionAfterVariable + estimatedRearWheelSteerCenterOffset;
                            if (direction == MobileStatus.DirectionEnum.Backward)
                            {
                                refPointOffset = -1 * sightPointOffsetv;
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            else
                            {
                                refPointOffset = new Vector3(0, sightPointOffset * 1, 0);
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            break;
                        case AutoDriveRefPointTypeEnum.RearImplementCenter:
                            refPointInFH = positionNowVariable + rearWheelSteerCenterOffset;
                            refPointInVH = positionAfterVariable + estimatedRearWheelSteerCenterOffset;
                            if (direction == MobileStatus.DirectionEnum.Backward)
                            {
                                refPointOffset = -1 * sightPointOffsetv;
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            else
                            {
                                refPointOffset = new Vector3(0, sightPointOffset * 1, 0);
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            break;
                        default:
                            refPointInFH = positionNowVariable + rearWheelSteerCenterOffset;
                            refPointInVH = positionAfterVariable + estimatedRearWheelSteerCenterOffset;
                            if (direction == MobileStatus.DirectionEnum.Backward)
                            {
                                refPointOffset = -1 * sightPointOffsetv;
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            else
                            {
                                refPointOffset = new Vector3(0, sightPointOffset * 1, 0);
                                steeringRefPointInVH = positionAfterVariable;
                            }
                            break;
                    }
                    break;
                // Any other steering system keeps refPointOffset at zero (no look-ahead) and
                // steers from a point one wheel base off the predicted position.
                default:
                    refPointInFH = positionNowVariable;
                    refPointInVH = positionAfterVariable;
                    steeringRefPointInVH = positionAfterVariable + estimatedRearWheelSteerCenterOffset;
                    break;
            }


            //操舵計算に使う予測地点（基準点）
            EstimatedRefPoint = refPointInVH; //自動操舵を行わない場合、旋回中の軌跡表示等が斜めにならないためにも常にセットしておく。

            //自動操舵計算に使う予測地点（描画表示用とは別にしている。）
            EstimatedSteeringRefPoint = steeringRefPointInVH;

            // 2024-09-26 操舵角度Ｐゲイン計算（外側に膨らみやすいといわれたので追加）
            const double MaxSpeed = 3.333; // 3.333m/sec->12km/h
            const double MinSpeed = 0.5;   // 0.5m/sec->1.8km/h
            int loSpeedRange = 2;
            int hiSpeedRange = 1;
            double actualSpeed;
            // Speed is clamped to 0.5..3.333, so gains stop changing outside that band.
            actualSpeed = Calc.TrimValue(MobileStatus.Velocity.L, MinSpeed, MaxSpeed);

            // The divisor is 2 - 1 = 1, so the gain equals SteeringAnglePGain at speed 1 and
            // SteeringAnglePGainHigh at speed 2, extrapolated linearly. With 1.0 and 1.5 at 3.333
            // it gives 0.5 × 2.333 + 1 ≈ 2.17, then trimmed to 0..5.
            var gainPerSpeed = (SteeringAnglePGainHigh - SteeringAnglePGain) / (loSpeedRange - hiSpeedRange);
            double steeringAnglePGain = Calc.TrimValue((gainPerSpeed * (actualSpeed - hiSpeedRange)) + SteeringAnglePGain, 0, 5);

            // 経路計算をしてハンドルを操作する
            int quadrant = 0;
            double headingOffset = 0.0f;
            bool valid = false;
            double xtrackError = 0.0f;
            Vector3 xtrackErrorV = Vector3.Zero;
            UtmPoint sightPoint = UtmPoint.Zero;
            double refLineHeading = 0.0;

            switch (RefLine.RefLineType)
            {
                case RefLineItem.RefLineTypeEnum.Straight:
                    // The first call uses the measured heading and point only to record the actual
                    // cross-track error; the second call, on the predicted pose, overwrites every
                    // out value used afterwards.
                    DoTaskForStraightRefLine(MobileStatus.Heading, refPointInFH, refPointOffset,
                        out quadrant, out headingOffset, out valid, out xtrackError, out xtrackErrorV, out sightPoint, out refLineHeading);
                    CrossTrackErrorActual = xtrackError;
                    CrossTrackErrorActualV = xtrackErrorV;
                    DoTaskForStraightRefLine(estimatedHeading, refPointInVH, refPointOffset,
                        out quadrant, out headingOffset, out valid, out xtrackError, out xtrackErrorV, out sightPoint, out refLineHeading);
                    if (valid == true)
                    {
                        // The integral accumulates only while the auto-steer command is On and the
                        // vehicle is not turning; it is fed the measured error, not the predicted
                        // one.
                        CalcSteeringAngle(steeringRefPointInVH, sightPoint, steeringAnglePGain + SteeringAnglePGainAdjustment,
                            CrossTrackErrorActual, MaxSteeringAngleOnWorking,
                            estimatedHeading, (float)headingOffset, direction,
                            AutoSteerControlCommand == AutoDriveControlCommandEnum.On && IsTurning == false);
                        // Implement switch and gear targets are set to 1 only when the
                        // predicted-pose call reports a valid offset.
                        ImplementSwitch.TargetValue = 1;
                        GearPosition.TargetValue = 1;
                    }
                    break;
                case RefLineItem.RefLineTypeEnum.Curved:
                    DoTaskForCurvedRefLine(MobileStatus.Heading, refPointInFH, refPointOffset,
                        out quadrant, out headingOffset, out valid, out xtrackError, out xtrackErrorV, out sightPoint, out refLineHeading);
                    CrossTrackErrorActual = xtrackError;
                    CrossTrackErrorActualV = xtrackErrorV;
                    DoTaskForCurvedRefLine(estimatedHeading, refPointInVH, refPointOffset,
                        out quadrant, out headingOffset, out valid, out xtrackError, out xtrackErrorV, out sightPoint, out refLineHeading);
                    if (valid == true)
                    {
                        CalcSteeringAngle(steeringRefPointInVH, sightPoint, steeringAnglePGain + SteeringAnglePGainAdjustment,
                            CrossTrackErrorActual, MaxSteeringAngleOnWorking,
                            estimatedHeading, (float)headingOffset, direction,
                            AutoSteerControlCommand == AutoDriveControlCommandEnum.On && IsTurning == false);
                        ImplementSwitch.TargetValue = 1;
                        GearPosition.TargetValue = 1;
                    }
                    break;
                case RefLineItem.RefLineTypeEnum.Path:
                    // Path tracking takes both points in one call and does not call
                    // CalcSteeringAngle here; quadrant and refLineHeading stay 0.
                    DoTaskForPathTracking(elapsedTime, estimatedHeading, refPointInFH, refPointInVH,
                        out headingOffset, out valid, out xtrackError, out xtrackErrorV, out sightPoint);
                    CrossTrackErrorActual = xtrackError;
                    CrossTrackErrorActualV = xtrackErrorV;
                    break;
                // Other line types leave every result at its initial value, so IsValidOffset
                // becomes false.
                default:
                    break;
            }

            // The published values come from the predicted-pose call; only
            // CrossTrackErrorActual(V) holds the measured-pose result.
            Quadrant = quadrant;
            HeadingOffset = headingOffset;
            IsValidOffset = valid;
            CrossTrackError = xtrackError;
            CrossTrackErrorV = xtrackErrorV;
            SightPoint = sightPoint;
            RefLineHeading = refLineHeading;
        }

        /// <inheritdoc />
        public override float? GetSteeringAngleTargetValue(bool enableDGain, bool enableIGain, bool isMam = false)
        {
            // Below 0.0277 the command is frozen at the last output, or 0 when there is none, and
            // the stored target is ignored.
            if (MobileStatus.Velocity.L < 0.0277f)
            {
                return LastSteeringAngle ?? 0.0f;
            }
            else
            {
                var targetValue = SteeringAngle.TargetValue;
                if (targetValue == null)
                {
                    return null;
                }
                else
                {
                    float target = (float)targetValue;
                    // 方向取得
                    int dir = Math.Sign(target - LastAutoSteeringAngleTarget);
                    if (dir == 0)
                    {
                        dir = LastAutoSteeringDirection;
                    }
                    LastAutoSteeringDirection = dir;
                    LastAutoSteeringAngleTarget = target;

                    // 不感帯が存在する場合は、方向を判定した上で角度を加算する。
                    target += SteerDeadZone * dir;

                    // Ｄゲイン計算
                    if (LastSteeringAngle == null)
                    {
                        // The first moving cycle only seeds the history, so no rate limiting is
                        // applied.
                        LastSteeringAngle = target;
                    }
                    else
                    {
                        if (enableDGain == true)
                        {
                            // 2022.10.1 変化量制御をＤゲインに実装
                            float diff = target - (float)LastSteeringAngle;
                            float autoSteeringAngleDiffGain = (float)SteeringAngleDGain;
                            // The D gain is clamped to 0..0.2 before any speed scaling.
                            autoSteeringAngleDiffGain = Calc.TrimValue<float>(autoSteeringAngleDiffGain, 0, 0.2f);
                            if (autoSteeringAngleDiffGain != 0)
                            {
                                // 0.09.2 高速帯ではＤゲインの変化量を上げる。（直進時の振動抑制のため②）
                                if (this.VariableRateParams == true)
                                {
                                    double speed = MobileStatus.Velocity.L;
                                    if (speed > 1f)
                                    {
                                        // Above speed 1 the gain is raised by half per unit of
                                        // speed: at 3 the multiplier is 2, so 0.2 becomes 0.4.
                                        double gainMultiplier = 1f + ((speed - 1f) / 1f * 0.5f);
                                        autoSteeringAngleDiffGain *= (float)gainMultiplier;
                                    }
                                }
                                // 最低速時（実質停止時等のみ行う）のみ切り戻し角を瞬間的に大きくする。
                                if (isMam == true)
                                {
                                    autoSteeringAngleDiffGain = 1f;
                                }
                                // The step fraction falls as the jump grows and is clamped to
                                // [gain, 1]. With gain 0.1, a change of 0.2 gives 0.2 − 0.04 =
                                // 0.16, so the output moves 0.032; a change of 1 gives 0, clamped
                                // up to 0.1.
                                float diffScale = ((autoSteeringAngleDiffGain * 2f) - (autoSteeringAngleDiffGain * 2f * Math.Abs(diff / 1f)));
                                diffScale = Calc.TrimValue(diffScale, autoSteeringAngleDiffGain, 1f);
                                target = (float)LastSteeringAngle + (diff * diffScale);
                            }
                            else
                            {
                                // A zero D gain holds the output at the last angle, so the command
                                // cannot change while D gain is enabled.
                                target = (float)LastSteeringAngle;
                            }
                        }
                        // The history is stored before the integral and the centre offset are
                        // added, so later rate limiting works on the smoothed, dead-zoned angle
                        // only.
                        LastSteeringAngle = target;
                    }

                    if (enableIGain == true)
                    {
                        // GainedOffsetIntegral is accumulated in CalcSteeringAngle and is applied
                        // at 1/100 of its value.
                        target += (float)(GainedOffsetIntegral * 0.01);
                    }

                    target += SteeringCenterOffset;

                    // When isMam is true the min/max limits set by CalcSteeringAngle are not
                    // applied.
                    if (isMam == false)
                    {
                        target = Calc.TrimValue(target, (float)SteeringAngle.MinTargetValue, (float)SteeringAngle.MaxTargetValue);
                    }

                    return target;
                }
            }
        }

        /// <inheritdoc />
        public override void CalcSteeringAngle(UtmPoint steeringRefPoint, UtmPoint sightPoint,
            double pgain, double crossTrackError,
            double maxSteeringAngle, float heading, float headingOffset, MobileStatus.DirectionEnum direction, bool calcIntegral)
        {
            // These limits are the ones GetSteeringAngleTargetValue clamps to; this call sets them
            // to ±maxSteeringAngle.
            SteeringAngle.MaxTargetValue = maxSteeringAngle;
            SteeringAngle.MinTargetValue = -maxSteeringAngle;

            if (calcIntegral == true)
            {
                // At or below 0.0277 the increment is multiplied by zero, so the integral does not
                // grow while standing.
                int isValidVelocity = (0.0277f < MobileStatus.Velocity.L) ? 1: 0;

                // iGain算出（後段の角度補正系で使用）
                const double MaxSpeed = 3.333; // 3.333m/sec->12km/h
                const double MinSpeed = 0.5;   // 0.5m/sec->1.8km/h
                int loSpeedRange = 2;
                int hiSpeedRange = 1;
                double actualSpeed;
                actualSpeed = Calc.TrimValue(MobileStatus.Velocity.L, MinSpeed, MaxSpeed);
                var gainPerSpeed = (SteeringAngleIGainHigh - SteeringAngleIGain) / (loSpeedRange - hiSpeedRange);
                double gainIntegral = Calc.TrimValue((gainPerSpeed * (actualSpeed - hiSpeedRange)) + SteeringAngleIGain, 0.01, 1);

                // The error is weighted through CenterWeightedValue with these bounds, and its
                // sign is applied afterwards.
                double offsetWeight = Calc.CenterWeightedValue(crossTrackError, 0, 0, 0.03, 0, 1) * Math.Sign(crossTrackError);
                double valuetoIntegral = gainIntegral * isValidVelocity * offsetWeight * 1;
                // The integral is only ever added to in this method.
                GainedOffsetIntegral += valuetoIntegral;
            }

            Vector3 sightProjectedVector = sightPoint - steeringRefPoint;
            // Height is dropped so that the angle is measured in the horizontal plane only.
            sightProjectedVector.Z = 0;

            // サイトポイントが近いときは操舵量算出しない（ふらつき対策）
            // ゼロ操舵角度はＧＰＳ受信状態によっては誤操舵を指令する可能性がある。
            if (sightProjectedVector.L > 0.01)
            {
                // 現在の進行方向ベクトル（回頭角＝０の進行方向）
                Vector3 headingVector = Matrix3.RotateAroundAxisZ(heading * Calc.DegreeToRadian) * new Vector3(0, 1, 0);

                // 操舵角度計算
                double diff = 0;
                // The cosine is trimmed to ±1 so rounding cannot push Acos out of range. A sight
                // vector (1,1) at heading 0 gives acos(1/√2) = 45°, and with pgain 1.5 a target of
                // 67.5 before GetSteeringAngleTargetValue clamps it.
                diff = Math.Acos(Calc.TrimValue(Vector3.InnerProductXY(sightProjectedVector, headingVector) / (sightProjectedVector.L * headingVector.L), -1.0, 1.0)) * Calc.RadianToDegree;
                // The sign of the cross product's Z gives the steering side, so a straight-ahead
                // sight point yields 0.
                diff *= -Math.Sign(Vector3.OuterProductXY(sightProjectedVector, headingVector).Z);
                // 車両外周描画用の操舵角補正処理（車両挙動とは連動していない。）
                diff = UpdateSteerAngleWithDirection(direction, diff);
                // 置き換え
                SteeringAngle.TargetValue = diff * pgain;
            }
            else
            {
                // A sight point within 0.01 of the steering origin produces a zero target rather
                // than an angle from a near-zero vector.
                SteeringAngle.TargetValue = 0;
            }
        }
    }

    //
    //2024.9.26 AutoDriveModule20221111bからの主な変更点
    //  ○直進中、輪間に達した時に内側に侵入しやすく、振動→飛び出しとならないよう、
    //    補正を入れる。
    //
    /// <summary>
    /// 自動操舵モジュール
    /// </summary>
    public class AutoDriveModule20240926 : AutoDriveModule20221111b
    {

        /// <summary>
        /// 基本クラスAutoSteeringModuleの新しいインスタンスを生成する
        /// </summary>
        public AutoDriveModule20240926(IAgriBusNaviService naviService) : base(naviService) { }

        /// <inheritdoc />
        public override void CalcSteeringAngle(UtmPoint steeringRefPoint, UtmPoint sightPoint,
            double pgain, double crossTrackError,
            double maxSteeringAngle, float heading, float headingOffset, MobileStatus.DirectionEnum direction, bool calcIntegral)
        {
            // Apart from the integral weighting, this override repeats the base calculation step
            // for step.
            SteeringAngle.MaxTargetValue = maxSteeringAngle;
            SteeringAngle.MinTargetValue = -maxSteeringAngle;

            if (calcIntegral == true)
            {
                int isValidVelocity = (0.0277f < MobileStatus.Velocity.L) ? 1 : 0;

                // iGain算出（後段の角度補正系で使用）
                const double MaxSpeed = 3.333; // 3.333m/sec->12km/h
                const double MinSpeed = 0.5;   // 0.5m/sec->1.8km/h
                int loSpeedRange = 2;
                int hiSpeedRange = 1;
                double actualSpeed;
                actualSpeed = Calc.TrimValue(MobileStatus.Velocity.L, MinSpeed, MaxSpeed);
                var gainPerSpeed = (SteeringAngleIGainHigh - SteeringAngleIGain) / (loSpeedRange - hiSpeedRange);
                double gainIntegral = Calc.TrimValue((gainPerSpeed * (actualSpeed - hiSpeedRange)) + SteeringAngleIGain, 0, 1);

                double offsetWeight = Calc.CenterWeightedValue(crossTrackError, 0, 0, 0.03, 0.5, 1);
                // Unlike the base version, the heading offset is used here, weighting the
                // increment through CenterWeightedValue with these bounds; the final product
                // carries the error's sign.
                double headingWeight = Calc.CenterWeightedValue(headingOffset, 0, 3.0, 9, 1.0, 0.0);
                double valuetoIntegral = offsetWeight * headingWeight * Math.Sign(crossTrackError);
                double gainedValue = gainIntegral * isValidVelocity * valuetoIntegral * 1;
                GainedOffsetIntegral += gainedValue;
            }

            Vector3 sightProjectedVector = sightPoint - steeringRefPoint;
            sightProjectedVector.Z = 0;

            // サイトポイントが近いときは操舵量算出しない（ふらつき対策）
            // ゼロ操舵角度はＧＰＳ受信状態によっては誤操舵を指令する可能性がある。
            if (sightProjectedVector.L > 0.01)
            {
                // 現在の進行方向ベクトル（回頭角＝０の進行方向）
                Vector3 headingVector = Matrix3.RotateAroundAxisZ(heading * Calc.DegreeToRadian) * new Vector3(0, 1, 0);

                // 操舵角度計算
                double diff = 0;
                diff = Math.Acos(Calc.TrimValue(Vector3.InnerProductXY(sightProjectedVector, headingVector) / (sightProjectedVector.L * headingVector.L), -1.0, 1.0)) * Calc.RadianToDegree;
                diff *= -Math.Sign(Vector3.OuterProductXY(sightProjectedVector, headingVector).Z);
                // 車両外周描画用の操舵角補正処理（車両挙動とは連動していない。）
                diff = UpdateSteerAngleWithDirection(direction, diff);
                // 置き換え
                SteeringAngle.TargetValue = diff * pgain;
            }
            else
            {
                SteeringAngle.TargetValue = 0;
            }
        }
    }
}
