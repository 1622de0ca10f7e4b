/*
 * Models a tractor as six controlled channels: steering angle, speed, direction, PTO gear, hitch
 * and brake. Each channel has a local ControlledValue and a Remote twin. DoTasks first decides
 * which measured and target values count as valid for the current mode, then copies valid local
 * targets onto the remote twins. It then either simulates the vehicle or copies local targets into
 * measured values and calls the base UpdateMobileStatus. In simulation, measured values echo the
 * remote targets, and position and heading are stepped and written into both MobileStatus and the
 * handler's GNSS properties source.
 */
using System;
using Aid.Utility;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Navigation;
using System.Runtime.CompilerServices;

namespace Aid.AgriBusNavi.Guidance
{
	public class TractorModule : MobileModule
	{
		#region Public constants

		/// <summary>
		/// These defaults are the ranges passed to each ControlledValue constructor below; the
		/// local and remote instances of a channel share the same range.
		/// </summary>
		public const double DefaultMinVehicleSpeed = 0.0;
		public const double DefaultMaxVehicleSpeed = 2.0;
		public const double DefaultMinSteeringAngle = -80.0;
		public const double DefaultMaxSteeringAngle = 80.0;
		public const int DefaultMinDirection = -1;
		public const int DefaultMaxDirection = 1;
		public const int DefaultMinPtoGearPosition = 0;
		public const int DefaultMaxPtoGearPosition = 5;
		public const double DefaultMinHitchPosition = 0.0;
		public const double DefaultMaxHitchPosition = 100.0;
		public const double DefaultMinBrakePosition = 0.0;
		public const double DefaultMaxBrakePosition = 1.0;
		public const double DefaultWheelBase = 2.7;

		#endregion

		#region Public properties

		/// <summary>
		/// Sets IsModified only when the value actually changes. SimulateVehiclePosition uses it to
		/// turn steering into a heading change.
		/// </summary>
		public double WheelBase
		{
			get
			{
				return m_WheelBase;
			}
			set
			{
				if (value == m_WheelBase)
				{
					return;
				}
				m_WheelBase = value;
				IsModified = true;
			}
		}

		/// <summary>
		/// The local channel setters never replace the stored instance; they copy only target
		/// validity and, if valid, the target value. Assigning a value with an invalid target
		/// clears validity but keeps the old target value.
		/// </summary>
		public ControlledValue<double> SteeringAngle
		{
			get { return m_SteeringAngle; }
			set
			{
				m_SteeringAngle.IsTargetValueValid = value.IsTargetValueValid;
				if (value.IsTargetValueValid)
				{
					m_SteeringAngle.TargetValue = value.TargetValue;
				}
			}
		}

		public ControlledValue<double> VehicleSpeed
		{
			get { return m_VehicleSpeed; }
			set
			{
				m_VehicleSpeed.IsTargetValueValid = value.IsTargetValueValid;
				if (value.IsTargetValueValid)
				{
					m_VehicleSpeed.TargetValue = value.TargetValue;
				}
			}
		}

		public ControlledValue<int> Direction
		{
			get { return m_Direction; }
			set
			{
				m_Direction.IsTargetValueValid = value.IsTargetValueValid;
				if (value.IsTargetValueValid)
				{
					m_Direction.TargetValue = value.TargetValue;
				}
			}
		}

		public ControlledValue<int> PtoGearPosition
		{
			get { return m_PtoGearPosition; }
			set
			{
				m_PtoGearPosition.IsTargetValueValid = value.IsTargetValueValid;
				if (value.IsTargetValueValid)
				{
					m_PtoGearPosition.TargetValue = value.TargetValue;
				}
			}
		}

		public ControlledValue<double> HitchPosition
		{
			get { return m_HitchPosition; }
			set
			{
				m_HitchPosition.IsTargetValueValid = value.IsTargetValueValid;
				if (value.IsTargetValueValid)
				{
					m_HitchPosition.TargetValue = value.TargetValue;
				}
			}
		}

		public ControlledValue<double> BrakePosition
		{
			get { return m_BrakePosition; }
			set
			{
				m_BrakePosition.IsTargetValueValid = value.IsTargetValueValid;
				if (value.IsTargetValueValid)
				{
					m_BrakePosition.TargetValue = value.TargetValue;
				}
			}
		}

		/// <summary>
		/// The remote twins are read-only references. DoTasks overwrites their targets from any
		/// valid local target.
		/// </summary>
		public ControlledValue<double> SteeringAngleRemote
		{
			get { return m_SteeringAngleRemote; }
		}

		public ControlledValue<double> VehicleSpeedRemote
		{
			get { return m_VehicleSpeedRemote; }
		}

		public ControlledValue<int> DirectionRemote
		{
			get { return m_DirectionRemote; }
		}

		public ControlledValue<int> PtoGearPositionRemote
		{
			get { return m_PtoGearPositionRemote; }
		}

		public ControlledValue<double> HitchPositionRemote
		{
			get { return m_HitchPositionRemote; }
		}

		public ControlledValue<double> BrakePositionRemote
		{
			get { return m_BrakePositionRemote; }
		}

		#endregion

		#region Public methods

		public TractorModule()
			: base()
		{
		}

		/// <summary>
		/// In simulation, every measured value and every remote target counts as valid. Otherwise
		/// local measured values are invalid, remote measured values are valid, and remote targets
		/// are valid only in remote control mode.
		/// </summary>
		protected virtual void SetValueValidation()
		{
			if (IsInSimulationMode)
			{
				SteeringAngle.IsMeasuredValueValid = true;
				VehicleSpeed.IsMeasuredValueValid = true;
				Direction.IsMeasuredValueValid = true;
				PtoGearPosition.IsMeasuredValueValid = true;
				HitchPosition.IsMeasuredValueValid = true;
				BrakePosition.IsMeasuredValueValid = true;

				SteeringAngleRemote.IsMeasuredValueValid = true;
				VehicleSpeedRemote.IsMeasuredValueValid = true;
				DirectionRemote.IsMeasuredValueValid = true;
				PtoGearPositionRemote.IsMeasuredValueValid = true;
				HitchPositionRemote.IsMeasuredValueValid = true;
				BrakePositionRemote.IsMeasuredValueValid = true;

				SteeringAngleRemote.IsTargetValueValid = true;
				VehicleSpeedRemote.IsTargetValueValid = true;
				DirectionRemote.IsTargetValueValid = true;
				PtoGearPositionRemote.IsTargetValueValid = true;
				HitchPositionRemote.IsTargetValueValid = true;
				BrakePositionRemote.IsTargetValueValid = true;
			}
			else
			{
				SteeringAngle.IsMeasuredValueValid = false;
				VehicleSpeed.IsMeasuredValueValid = false;
				Direction.IsMeasuredValueValid = false;
				PtoGearPosition.IsMeasuredValueValid = false;
				HitchPosition.IsMeasuredValueValid = false;
				BrakePosition.IsMeasuredValueValid = false;

				SteeringAngleRemote.IsMeasuredValueValid = true;
				VehicleSpeedRemote.IsMeasuredValueValid = true;
				DirectionRemote.IsMeasuredValueValid = true;
				PtoGearPositionRemote.IsMeasuredValueValid = true;
				HitchPositionRemote.IsMeasuredValueValid = true;
				BrakePositionRemote.IsMeasuredValueValid = true;

				if (IsInRemoteControlMode)
				{
					SteeringAngleRemote.IsTargetValueValid = true;
					VehicleSpeedRemote.IsTargetValueValid = true;
					DirectionRemote.IsTargetValueValid = true;
					PtoGearPositionRemote.IsTargetValueValid = true;
					HitchPositionRemote.IsTargetValueValid = true;
					BrakePositionRemote.IsTargetValueValid = true;
				}
				else
				{
					SteeringAngleRemote.IsTargetValueValid = false;
					VehicleSpeedRemote.IsTargetValueValid = false;
					DirectionRemote.IsTargetValueValid = false;
					PtoGearPositionRemote.IsTargetValueValid = false;
					HitchPositionRemote.IsTargetValueValid = false;
					BrakePositionRemote.IsTargetValueValid = false;
				}
			}
		}

		/// <summary>
		/// Runs after SetValueValidation, so a channel with a valid local target ends up with a
		/// valid remote target even outside remote control mode.
		/// </summary>
		private void UpdateRemoteControlerStatus()
		{
			MixTargetValue<double>(SteeringAngleRemote, SteeringAngle);
			MixTargetValue<double>(VehicleSpeedRemote, VehicleSpeed);
			MixTargetValue<int>(DirectionRemote, Direction);
			MixTargetValue<int>(PtoGearPositionRemote, PtoGearPosition);
			MixTargetValue<double>(HitchPositionRemote, HitchPosition);
			MixTargetValue<double>(BrakePositionRemote, BrakePosition);
		}

		/// <summary>
		/// Copies only when the source target is valid; an invalid source never clears the
		/// destination.
		/// </summary>
		private void MixTargetValue<T>(ControlledValue<T> destination, ControlledValue<T> source)
		where T : IComparable<T>
		{
			if (source.IsTargetValueValid)
			{
				destination.IsTargetValueValid = true;
				destination.TargetValue = source.TargetValue;
			}
		}

		/// <summary>
		/// The order matters: validation flags first, then remote mixing, which may re-mark flags,
		/// then the update. Simulation is skipped when elapsedTime is 0 or negative, which keeps
		/// the per-second velocity division from dividing by zero; the non-simulation branch runs
		/// instead.
		/// </summary>
		public override void DoTasks(int elapsedTime, IPositionAndAttitudeHandler handler)
		{
			SetValueValidation();
			UpdateRemoteControlerStatus();

			if (IsInSimulationMode && 0 < elapsedTime)
			{
				SimulateVehicleStatus(elapsedTime);
				SimulateVehiclePosition(elapsedTime, handler);
			}
			else
			{
				UpdateVehicleStatus();
				UpdateMobileStatus(handler);
			}
		}

		/// <summary>
		/// Simulated measurements echo the remote targets, which after mixing hold any valid local
		/// target.
		/// </summary>
		protected void SimulateVehicleStatus(int elapsedTime)
		{
			SteeringAngle.MeasuredValue = SteeringAngleRemote.TargetValue;
			VehicleSpeed.MeasuredValue = VehicleSpeedRemote.TargetValue;
			Direction.MeasuredValue = DirectionRemote.TargetValue;
			PtoGearPosition.MeasuredValue = PtoGearPositionRemote.TargetValue;
			HitchPosition.MeasuredValue = HitchPositionRemote.TargetValue;
			BrakePosition.MeasuredValue = BrakePositionRemote.TargetValue;
		}

		/// <summary>
		/// Travel per step is elapsed seconds × measured speed × direction along the body Y axis;
		/// 500 ms at speed 2.0 in reverse (-1) gives -1.0. The step is rotated by the current
		/// heading (Angle.Z, in degrees) and added to the track point.
		/// </summary>
		protected void SimulateVehiclePosition(int elapsedTime, IPositionAndAttitudeHandler handler)
		{
			// 解析力学に基づいた、自転車モデルによる車両位置計算
			double vehicleSpeed = (double)elapsedTime / 1000.0 * VehicleSpeed.MeasuredValue * Direction.MeasuredValue;
			Vector3 vehicleVelocity = new Vector3(0.0, vehicleSpeed, 0.0);	// 車両ヘディングが基準の相対速度
			Matrix3 baseMatrix = Matrix3.RotateAroundAxisZ(MobileStatus.Angle.Z * Common.DegToRadC);
			UtmPoint nextPos = CurrentTrackPoint.UtmPoint + baseMatrix * vehicleVelocity;
			CurrentTrackPoint.UtmPoint = nextPos;
			Matrix3 steeringMatrix = Matrix3.RotateAroundAxisZ(SteeringAngle.MeasuredValue * Common.DegToRadC);
			// With zero steering the rotated and unrotated travel cancel, steeringVector is (0,
			// WheelBase), and Atan2 gives no heading change.
			Vector3 steeringVector = new Vector3(0.0, WheelBase, 0.0) + steeringMatrix * vehicleVelocity - vehicleVelocity;
			float nextHeading = (float)(MobileStatus.Angle.Z + Math.Atan2(-steeringVector.X, steeringVector.Y) * Common.RadToDegC) % 360.0f;
            // C# % keeps the sign of the dividend, so a result such as -10 is wrapped to 350 here.
            nextHeading = (0.0f <= nextHeading) ? nextHeading : nextHeading + 360.0f;

            handler.GnssPropertiesSource.MultiAntennaHeading = nextHeading;
			// The single-antenna heading is negated when the measured direction is negative; the
			// multi-antenna heading is not.
			handler.GnssPropertiesSource.SingleAntennaHeading = nextHeading * (0 <= Direction.MeasuredValue ? 1 : -1);
			handler.GnssPropertiesSource.GnssStatus = GnssProperties.GnssStatusEnum.Simulation;
			handler.GnssPropertiesSource.UtcTimeRaw = Convert.ToSingle(Common.DateTimeProxy.Now.ToUniversalTime().ToString("HHmmss.ff"));
			handler.GnssPropertiesSource.NumOfSats = 11;
			// The antenna offset is rotated by the attitude from before this step, because
			// MobileStatus.Angle is replaced only further down.
			Vector3 currentPosFromRefPoint = MobileStatus.Angle.MatrixZyx * handler.GnssAntennaPosFromRefPoint;
			handler.GnssPropertiesSource.UtmPoint = CurrentTrackPoint.UtmPoint + currentPosFromRefPoint;
			handler.GnssPropertiesSource.LatLonPoint = handler.GnssPropertiesSource.UtmPoint.ToLatLonPoint();
			handler.GnssPropertiesSource.PositionStatus.Update();

			MobileStatus.GnssStatus = GnssProperties.GnssStatusEnum.Simulation;
			MobileStatus.Position = nextPos;
			// Velocity scales the step back to per-second; elapsedTime is positive here because
			// DoTasks guards it.
			MobileStatus.Velocity = baseMatrix * vehicleVelocity * (1000.0 / elapsedTime);
			MobileStatus.Heading = nextHeading;
			MobileStatus.Angle = new Attitude(MobileStatus.Angle.X, MobileStatus.Angle.Y, nextHeading);
			handler.GnssPropertiesSource.UtcTimeEnabled = true;
			MobileStatus.IsActive = true;
		}

		/// <summary>
		/// Outside simulation, measured values are taken from the local targets, not the remote
		/// ones.
		/// </summary>
		protected void UpdateVehicleStatus()
		{
			SteeringAngle.MeasuredValue = SteeringAngle.TargetValue;
			VehicleSpeed.MeasuredValue = VehicleSpeed.TargetValue;
			Direction.MeasuredValue = Direction.TargetValue;
			PtoGearPosition.MeasuredValue = PtoGearPosition.TargetValue;
			HitchPosition.MeasuredValue = HitchPosition.TargetValue;
			BrakePosition.MeasuredValue = BrakePosition.TargetValue;
		}

		#endregion

		#region Privat eor protected data members

		#region Vehicle model parameters

		private double m_WheelBase = DefaultWheelBase;

		#endregion

		#region SteeringAngle

		/// <summary>
		/// Each channel below has a local instance and a Remote instance built with the same
		/// default range.
		/// </summary>
		private ControlledValue<double> m_SteeringAngle = new ControlledValue<double>(
			DefaultMinSteeringAngle, DefaultMaxSteeringAngle);

		#endregion

		#region VehicleSpeed

		private ControlledValue<double> m_VehicleSpeed = new ControlledValue<double>(
			DefaultMinVehicleSpeed, DefaultMaxVehicleSpeed);

		#endregion

		#region Direction

		private ControlledValue<int> m_Direction = new ControlledValue<int>(
			DefaultMinDirection, DefaultMaxDirection);

		#endregion

		#region PtoGearPosition

		private ControlledValue<int> m_PtoGearPosition = new ControlledValue<int>(
			DefaultMinPtoGearPosition, DefaultMaxPtoGearPosition);

		#endregion

		#region HitchPosition

		private ControlledValue<double> m_HitchPosition = new ControlledValue<double>(
			DefaultMinHitchPosition, DefaultMaxHitchPosition);

		#endregion

		#region BrakePosition

		private ControlledValue<double> m_BrakePosition = new ControlledValue<double>(
			DefaultMinBrakePosition, DefaultMaxBrakePosition);

		#endregion

		#region SteeringAngleRemote

		private ControlledValue<double> m_SteeringAngleRemote = new ControlledValue<double>(
			DefaultMinSteeringAngle, DefaultMaxSteeringAngle);

		#endregion

		#region VehicleSpeedRemote

		private ControlledValue<double> m_VehicleSpeedRemote = new ControlledValue<double>(
			DefaultMinVehicleSpeed, DefaultMaxVehicleSpeed);

		#endregion

		#region DirectionRemote

		private ControlledValue<int> m_DirectionRemote = new ControlledValue<int>(
			DefaultMinDirection, DefaultMaxDirection);

		#endregion

		#region PtoGearPositionRemote

		private ControlledValue<int> m_PtoGearPositionRemote = new ControlledValue<int>(
			DefaultMinPtoGearPosition, DefaultMaxPtoGearPosition);

		#endregion

		#region HitchPositionRemote

		private ControlledValue<double> m_HitchPositionRemote = new ControlledValue<double>(
			DefaultMinHitchPosition, DefaultMaxHitchPosition);

		#endregion

		#region BrakePositionRemote

		private ControlledValue<double> m_BrakePositionRemote = new ControlledValue<double>(
			DefaultMinBrakePosition, DefaultMaxBrakePosition);

		#endregion

		/// <summary>
		/// Copies the target's target value into sourcex when it is valid, the same rule as
		/// MixTargetValue.
		/// </summary>
		protected void MixMeasuredValue<T>(ControlledValue<T> sourcex, ControlledValue<T> target)
			where T : IComparable<T>
		{
			if (target.IsTargetValueValid)
			{
				sourcex.IsTargetValueValid = true;
				sourcex.TargetValue = target.TargetValue;
			}
		}

		/// <summary>
		/// Prefers the local steering target and falls back to the remote one only when the local
		/// target is invalid.
		/// </summary>
		protected virtual void OutputControlingValue()
		{
			ControlledValue<double> targetSteeringAngle = null;
			if (SteeringAngle.IsTargetValueValid)
			{
				targetSteeringAngle = SteeringAngle;
			}
			else if (SteeringAngleRemote.IsTargetValueValid)
			{
				targetSteeringAngle = SteeringAngleRemote;
			}
			if (targetSteeringAngle != null)
			{
				if (targetSteeringAngle.IsTargetValueValid)
				{
				}
			}
		}

		#endregion
	}


}
