/*
 * Describes a trailer-type implement by its hitch geometry: pivot offsets on the tractor and the
 * trailer, the fixed axle center offset, the pivot angle and its allowance. The geometry setters
 * raise IsModified only on an actual change. The trailer's mobile status is not computed on its
 * own; each update copies the parent mobile module's status, so it reports the same position and
 * attitude as its parent.
 */
using Aid.Utility;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Navigation;

namespace Aid.AgriBusNavi.Guidance
{
	public class TrailerImplementModule : ImplementModule
	{
		#region Public constants

		/// <summary>
		/// The instance fields below start from these defaults.
		/// </summary>
		public static Vector3 DefaultPivotOffsetOfTractor = new Vector3(0.0, -0.50, 0.0);
		public static Vector3 DefaultPivotOffsetOfTrailer = new Vector3(0.0, 5.0, 0.0);
		public static Vector3 DefaultFixedAxleCenterOffsetOfTrailer = new Vector3(0.0, 2.0, 0.0);
		public const double DefaultPivotAngleAllowance = 120.0;

		#endregion

		#region Public properties

		public Vector3 PivotOffsetOfTrailer
		{
			get { return m_PivotOffsetOfTrailer; }
			set {
				if (value == m_PivotOffsetOfTrailer)
				{
					return;
				}
				m_PivotOffsetOfTrailer = value;
				IsModified = true;
			}
		}

		public Vector3 FixedAxleCenterOffsetOfTrailer
		{
			get { return m_FixedAxleCenterOffsetOfTrailer; }
			set {
				if (value == m_FixedAxleCenterOffsetOfTrailer)
				{
					return;
				}
				m_FixedAxleCenterOffsetOfTrailer = value;
				IsModified = true;
			}
		}

		public Vector3 PivotOffsetOfTractor
		{
			get { return m_PivotOffsetOfTractor; }
			set {
				if (value == m_PivotOffsetOfTractor)
				{
					return;
				}
				m_PivotOffsetOfTractor = value;
				IsModified = true;
			}
		}

		public double PivotAngle
		{
			get { return m_PivotAngle; }
			set {
				if (value == m_PivotAngle)
				{
					return;
				}
				m_PivotAngle = value;
				IsModified = true;
			}
		}

		public double PivotAngleAllowance
		{
			get { return m_PivotAngleAllowance; }
			set {
				if (value == m_PivotAngleAllowance)
				{
					return;
				}
				m_PivotAngleAllowance = value;
				IsModified = true;
			}
		}

		public UtmPoint PivotPoint
		{
			get
			{
				return m_PivotPoint;
			}
		}

		public UtmPoint FixedAxleCenterPoint
		{
			get
			{
				return m_FixedAxleCenterPoint;
			}
		}

		#endregion

		#region Public methods

		public TrailerImplementModule()
			: base()
		{
		}

		/// <summary>
		/// With no parent module the status is left as it was; otherwise it is overwritten as a
		/// whole from the parent's.
		/// </summary>
		protected override void UpdateMobileStatus(IPositionAndAttitudeHandler handler)
		{
			if (ParentMobileModule != null)
			{
				MobileStatus.OverwriteWith(ParentMobileModule.MobileStatus);
			}
		}

		#endregion

		#region Privat eor protected data members

		private double m_PivotAngle;
		private Vector3 m_PivotOffsetOfTractor = DefaultPivotOffsetOfTractor;
		private Vector3 m_PivotOffsetOfTrailer = DefaultPivotOffsetOfTrailer;
		private Vector3 m_FixedAxleCenterOffsetOfTrailer = DefaultFixedAxleCenterOffsetOfTrailer;
		private double m_PivotAngleAllowance = DefaultPivotAngleAllowance;
		private MobileStatus m_TrailerApplicatorMobileStatus = new MobileStatus();
		private UtmPoint m_PivotPoint = UtmPoint.Zero;
		private UtmPoint m_FixedAxleCenterPoint = UtmPoint.Zero;

		#endregion
	}
}
