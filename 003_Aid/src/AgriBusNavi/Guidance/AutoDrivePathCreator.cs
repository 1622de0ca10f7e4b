/*
 * Shared machinery for turning a field outline into an automatic driving path. Concrete subclasses
 * implement CreatePath and call the protected helpers, which append attributed points to a
 * settings polyline. Points are placed in the local frame of a VectorizedPolygon built from the
 * field boundary. They are given either as grid counts in WorkWidth units, measured from the
 * boundary's Min corner plus Margin, or as free vectors stepped along arcs. Each point is then
 * mapped back to UTM with GetOriginalPointOf and tagged with direction, implement switch, target
 * lock and driving mode. CreateReducedField separately yields a copy of a field shrunk inward.
 */
using System;
using System.Linq;
using Aid.Utility;
using Aid.GeoInfo;
using Aid.Geometry;
using Aid.AgriBusNavi.Sync;
using Aid.TelvoViaNavi.Guidance;

namespace Aid.AgriBusNavi.Guidance
{
	public abstract class AutoDrivePathCreator
	{
        public enum ImplementSwitchEnum
        {
            Off = 0,
            On =1
        }
        
        public enum DrivingModeEnum
        {
            Working = 0,
            Turning =1
        }
        #region Public properties 

        public double WorkWidth { get; set; }

        /// <summary>
        /// A zero or negative value is ignored and the old minimum kept. Raising the minimum above
        /// the maximum drags the maximum up with it: with both at 5, setting 8 leaves min 8 and max
        /// 8. Neither setter touches WorkWidth, which is what the path helpers scale by.
        /// </summary>
        public float MinWorkWidth
        {
            get
            {
                return m_MinWorkWidth;
            }
            set
            {
                if (value == m_MinWorkWidth)
                {
                    return;
                }
                m_MinWorkWidth = (0 < value) ? value : m_MinWorkWidth;
                if (m_MaxWorkWidth < m_MinWorkWidth)
                {
                    m_MaxWorkWidth = m_MinWorkWidth;
                }
            }
        }

        /// <summary>
        /// Non-positive values are ignored, and lowering the maximum below the minimum pulls the
        /// minimum down with it: from 5/5, setting 3 gives min 3 and max 3.
        /// </summary>
        public float MaxWorkWidth
        {
            get
            {
                return m_MaxWorkWidth;
            }
            set
            {
                if (value == m_MaxWorkWidth)
                {
                    return;
                }
                m_MaxWorkWidth = (0 < value) ? value : m_MaxWorkWidth;
                m_MinWorkWidth = Math.Min(m_MinWorkWidth, m_MaxWorkWidth);
            }
        }
        #endregion

        #region Public methods
        public double FrontOverhang { get; set; } = 0.7;
        public double RearOverhang { get; set; } = 0.9;
        public double RearImplementLength { get; set; } = 1.7000000000000002;
        public double RearTireSize { get; set; } = 1.3;
        public double WheelBase { get; set; } = 2.0;
        public double MinTurningRadius { get; set; } = 6.0;
        private float m_MinWorkWidth = 5.0F;
        private float m_MaxWorkWidth = 5.0F;
        /// <summary>
        /// Margin is added to both axes in GetPathPointVector, so grid point (0,0) sits Margin past
        /// the boundary's Min corner on X and on Y.
        /// </summary>
        public double Margin { get; set; } = 0.3;

        protected AutoDrivePathCreator()
		{
		}

		public abstract RefLineItem CreatePath(FieldItem field);

		/// <summary>
		/// Only a null field throws. A field that is not loaded, has no module or shape, or whose
		/// shape encloses zero area yields null. Math.Abs forces the offset negative whatever the
		/// sign of size, so 2 and -2 give the same result.
		/// </summary>
		public FieldItem CreateReducedField(FieldItem field, double size)
		{
			if (field == null)
			{
				throw new ArgumentNullException();
			}

			if (field.ItemStatus != ItemStatusEnum.Loaded || field.Module == null || field.Module.Shape == null)
			{
				return null;
			}

			Polygon polygon = field.Module.Shape as Polygon;
			if (Math.Abs(polygon.AreaXY) == 0.0)
			{
				return null;
			}

			VectorizedPolygon vpolygon = new VectorizedPolygon(polygon, false);
			VectorizedPolygon offsetMultiPolygon = vpolygon.GetOffsetPolygon(-1.0 * Math.Abs(size));
			Polygon offsetPolygon = offsetMultiPolygon.CreatePolygon();

			GeoInfoModule geoInfoModule = new GeoInfoModule(offsetPolygon);
			// The copy is named after the source field with a fixed label and today's short date
			// appended. It inherits the source's user, session, storage and sync behaviors, and
			// its demo flag.
			geoInfoModule.Name = field.Name + " 自動作業経路 : " + Common.DateTimeProxy.Now.ToShortDateString();
			FieldItem reducedFieldModule = new FieldItem(
				geoInfoModule,
				field.ConnectUsername,
				field.SessionId,
				field.BehaviorOnSaveToStorage,
				field.BehaviorOnSyncConnect,
				field.ForDemo);
			reducedFieldModule.Name = geoInfoModule.Name;

			return reducedFieldModule;
		}

		#endregion

		#region Privat eor protected data members

		/// <summary>
		/// Walks an arc in grid units around the given center with radius r, adding steps points at
		/// startDeg, startDeg+dDeg and so on; endDeg itself is never added. Angle 0 lies at +r on y
		/// and 90 lies at -r on x. For example, start 0, end 90 and steps 3 gives points at 0, 30
		/// and 60 degrees. With steps 0 the loop never runs, and every point that is added is
		/// Turning with forced pause 0.
		/// </summary>
		protected void AddCircularSettingsPointPath(
			Polyline settingsShape, VectorizedPolygon fieldBoundary,
			double startDeg, double endDeg, int steps, double centerXPathCount, double centerYPathCount, double r, int direction = 1, int implementswitch = 0, int targetlock = 1)
		{
			double dDeg = (endDeg - startDeg) / steps;

			for (int i = 0; i < steps; ++i)
			{
				double deg = startDeg + dDeg * i;
				double xPathCount = centerXPathCount - (Math.Sin(deg * Common.DegToRadC) * r);
				double yPathCount = centerYPathCount + (Math.Cos(deg * Common.DegToRadC) * r);
				AddSettingsPoint(
					settingsShape, fieldBoundary,
					xPathCount, yPathCount,
					direction, implementswitch, targetlock, 0,
					DrivingModeEnum.Turning);
			}
		}

		/// <summary>
		/// The same arc walk, but only the final point (i == steps-1) is tagged Working with target
		/// lock -1. All earlier points are Turning with lock 1.
		/// </summary>
		protected void AddCircularSettingsPointPathNew(
			Polyline settingsShape, VectorizedPolygon fieldBoundary,
			double startDeg, double endDeg, int steps, double centerXPathCount, double centerYPathCount, double r, int direction, int implementswitch)
		{
			double dDeg = (endDeg - startDeg) / steps;

			for (int i = 0; i < steps; ++i)
			{
				double deg = startDeg + dDeg * i;
				double xPathCount = centerXPathCount - (Math.Sin(deg * Common.DegToRadC) * r);
				double yPathCount = centerYPathCount + (Math.Cos(deg * Common.DegToRadC) * r);
				int targetlock = 1;
				DrivingModeEnum drivingMode = DrivingModeEnum.Turning;
				if (i == steps - 1)
				{
					targetlock = -1;
					drivingMode = DrivingModeEnum.Working;
				}
				AddSettingsPoint(
					settingsShape, fieldBoundary,
					xPathCount, yPathCount,
					direction, implementswitch, targetlock, 0,
					drivingMode);
			}
		}

		/// <summary>
		/// Converts grid counts to a UTM point and appends it with five numeric attributes. If
		/// GetPathPoint yields null, the cast to UtmPoint throws InvalidOperationException.
		/// </summary>
		protected void AddSettingsPoint(
			Polyline settingsShape, VectorizedPolygon fieldBoundary,
			double xPathCount, double yPathCount, int direction, int implementSwitch, int targetLock, int forcedPause, DrivingModeEnum drivingMode)
	    {
		    UtmPoint? pathPoint = GetPathPoint(fieldBoundary, xPathCount, yPathCount);
		    GeoPoint geoPoint = settingsShape.AddNew((UtmPoint)pathPoint);

            settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.DirectionInfo.Name, direction);
            settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.ImplementSwitchInfo.Name, implementSwitch);
            settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.TargetPointLockInfo.Name, targetLock);
            settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.ForcedPauseInfo.Name, forcedPause);
            settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.DrivingModeInfo.Name, (int)drivingMode);
	    }

		protected UtmPoint? GetPathPoint(VectorizedPolygon fieldBoundary, double x, double y)
		{
			return fieldBoundary.GetOriginalPointOf(GetPathPointVector(fieldBoundary, x, y));
		}

		/// <summary>
		/// Scales grid counts by WorkWidth and shifts by the boundary's Min corner plus Margin: x =
		/// 2, WorkWidth 5, Min.X 100 and Margin 0.3 give 110.3. The result is in the
		/// VectorizedPolygon's frame, not UTM.
		/// </summary>
		protected Vector3 GetPathPointVector(VectorizedPolygon fieldBoundary, double x, double y)
		{
			double dx = x * WorkWidth + fieldBoundary.Min.X + Margin;
			double dy = y * WorkWidth + fieldBoundary.Min.Y + Margin;
			return new Vector3(dx, dy, 0.0);
		}

		/// <summary>
		/// Builds a forward, reverse, forward turn from three arcs of radius r. The first circle's
		/// center sits r from the start, perpendicular to the start heading on the turnDir side.
		/// The last circle's center sits r from the end, rotated the other way. A middle circle is
		/// placed 2r from both, so neighbouring circles touch. Because consecutive arcs are driven
		/// in opposite directions, each next arc starts from the negated last heading.
		/// </summary>
		protected void AddTTurnSettingsPointPath(
			Polyline settingsShape, VectorizedPolygon fieldBoundary,
			Vector3 vStartPoint, Vector3 vHeadingAtStartPoint, Vector3 vEndPoint, Vector3 vHeadingAtEndPoint,
			double r, double degStepBase, int implementSwitch, bool addLastPoint)
		{
			Vector3 vStartToEnd = vEndPoint - vStartPoint;
			// The sign of the cross product tells which side of the start heading the end point
			// lies on. A collinear end defaults to 1.
			int turnDir = Math.Sign(Vector3.OuterProductXY(vHeadingAtStartPoint, vStartToEnd).Z);
			if (turnDir == 0)
			{
				turnDir = 1;
			}

			Vector3 v01 = r * Matrix3.RotateAroundAxisZ( turnDir * Common.PiC / 2) * vHeadingAtStartPoint.Normalize();
			Vector3 center0 = vStartPoint + v01;
			Vector3 v10 = r * Matrix3.RotateAroundAxisZ(-1 * turnDir * Common.PiC / 2) * vHeadingAtStartPoint.Normalize();
			Vector3 dStartToEnd = vEndPoint + v10 - center0;
			double dL = dStartToEnd.L;

			// A length of sqrt((2r)^2 - (L/2)^2) makes both v21 (first center to middle center)
			// and v12 (last center to middle center) exactly 2r long. The root is real only when L
			// is at most 4r; for example, r 6 and L 16 give sqrt(144-64) ≈ 8.94.
			Vector3 v02 = Math.Sqrt(Math.Pow(2 * r, 2) - Math.Pow(dStartToEnd.L / 2, 2)) * Matrix3.RotateAroundAxisZ(turnDir * Common.PiC / 2) * dStartToEnd.Normalize();
			Vector3 v21 = dStartToEnd / 2 + v02;
			Vector3 v12 = -1 * dStartToEnd / 2 + v02;

			Vector3 center2 = vStartPoint - dStartToEnd / 2 + v21;
			// Each arc angle is the acos of the normalized dot product between the radius at the
			// arc's start and the radius toward the next circle. It is signed by turnDir and
			// converted to degrees for step counting.
			double cross0 = Vector3.InnerProductXY(-1 * v01, v21) / (v01.L * v21.L);
			double degree0 = turnDir * Math.Acos(cross0);
			double deg0 = degree0 * Common.RadToDegC;
			double cross1 = Vector3.InnerProductXY(-1 * v21, -1 * v12) / (v21.L * v12.L);
			double degree1 = turnDir * Math.Acos(cross1);
			double deg1 = degree1 * Common.RadToDegC;
			double cross2 = Vector3.InnerProductXY(v12, -1 * v10) / (v12.L * v10.L);
			double degree2 = turnDir * Math.Acos(cross2);
			double deg2 = degree2 * Common.RadToDegC;

			int direction = 1;
			double rad = degree0;
			double deg = deg0;
			Vector3 vStartPos = vStartPoint;
			Vector3 vHeadingAtStartPos = vHeadingAtStartPoint;
			Vector3 vLastPos;
			Vector3 vLastHeading;
			// The first arc is driven forward, and its last point is flipped to reverse.
			AddArcSettingsPoints(
				settingsShape, fieldBoundary, r, r, degStepBase, implementSwitch, direction, turnDir, rad, deg, vStartPos, vHeadingAtStartPos,
				true, true, DrivingModeEnum.Turning,
				out vLastPos, out vLastHeading);

			direction = -1;
			rad = degree1;
			deg = deg1;
			vStartPos = vLastPos;
			vHeadingAtStartPos = -1 * vLastHeading;
			AddArcSettingsPoints(
				settingsShape, fieldBoundary, r, r, degStepBase, implementSwitch, direction, turnDir, rad, deg, vStartPos, vHeadingAtStartPos,
				true, true, DrivingModeEnum.Turning,
				out vLastPos, out vLastHeading);

			direction = 1;
			rad = degree2;
			deg = deg2;
			vStartPos = vLastPos;
			vHeadingAtStartPos = -1 * vLastHeading;
			// The final forward arc's last point is tagged Working and is added only if
			// addLastPoint; it is not flipped.
			AddArcSettingsPoints(
				settingsShape, fieldBoundary, r, r, degStepBase, implementSwitch, direction, turnDir, rad, deg, vStartPos, vHeadingAtStartPos,
				addLastPoint, false, DrivingModeEnum.Working,
				out vLastPos, out vLastHeading);
		}

		/// <summary>
		/// Steps along an arc as a chain of chords, turning the heading by dRad per step. Each
		/// chord is |radius*dRad| long, the arc length of one step. The step count is
		/// |floor(deg/degStepBase)|, so 90 with base 10 gives 9 steps and points for i = 1..8,
		/// while 45 gives 4 and -45 gives 5. Outputs are the last added position and normally the
		/// heading turned by the full rad; the T-turn feeds both into the next arc.
		/// </summary>
		protected void AddArcSettingsPoints(
			Polyline settingsShape, VectorizedPolygon fieldBoundary,
			double radius, double nextRadius, double degStepBase, int implementSwitch,
			int dir, int rotateDirection,
			double rad, double deg, Vector3 vStartPos, Vector3 vHeadingAtStartPos, bool addLastPoint, bool reverseAtLastPoint, DrivingModeEnum nextDrivingMode,
			out Vector3 vLastPos, out Vector3 vLastHeading)
		{
			vLastPos = vStartPos;
			vLastHeading = vHeadingAtStartPos;

			// A zero angle adds nothing and returns the inputs unchanged. The same happens when
			// the step count comes out 0, because the loop then never runs.
			if (deg == 0.0)
			{
				return;
			}

			int step = (int)Math.Abs(Math.Floor(deg / degStepBase));
			double dRad = rad / step;

			Vector3 vUnitHeading = vHeadingAtStartPos.Normalize() * Math.Abs(radius * dRad);
			for (int i = 1; i <= step; ++i)
			{
				vLastHeading = Matrix3.RotateAroundAxisZ(dRad * i) * vUnitHeading;

				// The last rotation only updates vLastHeading for the caller; no point is placed
				// at the arc's end.
				if (i == step)
				{
					break;
				}

				DrivingModeEnum drivingMode = DrivingModeEnum.Turning;
				// The point before the end takes nextDrivingMode and, when reverseAtLastPoint is
				// set, the opposite direction. Without addLastPoint that point is dropped, and
				// vLastPos stays one chord earlier.
				if (i == step - 1)
				{
					if (!addLastPoint)
					{
						break;
					}
					drivingMode = nextDrivingMode;

					if (reverseAtLastPoint)
					{
						dir = dir == 1 ? -1 : 1;
					}

					double xPathCount = dir * rotateDirection / nextRadius;
				}
				else
				{
					double xPathCount = dir * rotateDirection / radius;
				}

				vLastPos = vLastPos + vLastHeading;
				AddSettingsPointNew(
					settingsShape, fieldBoundary,
					vLastPos,
					dir, implementSwitch, 1,
					drivingMode);
			}
		}

		/// <summary>
		/// Takes a vector already in the boundary's local frame and throws ArgumentException if it
		/// has no UTM counterpart. Unlike AddSettingsPoint, it writes curvature 0 in place of a
		/// forced-pause attribute.
		/// </summary>
		protected void AddSettingsPointNew(
			Polyline settingsShape, VectorizedPolygon fieldBoundary,
			Vector3 vp,
			int direction, int implementSwitch, int targetLock, DrivingModeEnum drivingMode)
		{
			UtmPoint? pathPoint = fieldBoundary.GetOriginalPointOf(vp);
			if (pathPoint == null)
			{
				throw new ArgumentException();
			}
			GeoPoint geoPoint = settingsShape.AddNew((UtmPoint)pathPoint);

			settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.DirectionInfo.Name, direction);
			settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.ImplementSwitchInfo.Name, implementSwitch);
			settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.TargetPointLockInfo.Name, targetLock);
			settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.CurvatureInfo.Name, 0.0F);
			settingsShape.SetNumericAttributeValue(geoPoint, AutoDrivePathNumericAttributeInfo.DrivingModeInfo.Name, (int)drivingMode);
		}

		#endregion
	}
}
