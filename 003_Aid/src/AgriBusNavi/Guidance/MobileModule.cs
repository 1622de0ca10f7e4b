/*
 * Supplies the shared machinery for moving units that record a GNSS track into a GeoInfoModule. A
 * subclass's DoTasks calls UpdateMobileStatus, which takes the status from a parent module or from
 * the handler and copies the position into CurrentTrackPoint. It then calls UpdateTrackPoint,
 * which decides by distance and elapsed timer count whether AddTrackPoint appends a point.
 * Appending stores the current TrackPointAttribute values with the point, adds the horizontal step
 * to the distance totals, stamps the timer, raises TrackPointAdded, notifies TrackPointHandler,
 * and only then moves LastTrackPoint. Attributes must be registered before a track is created,
 * because CreateNewTrack copies them into the new shape.
 */
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.ModularComponent;
using Aid.Navigation;
using Aid.Utility;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Aid.AgriBusNavi.Guidance
{
    public abstract class MobileModule : Module
    {
        private bool m_SaveTrackPoint = true;

        private const float m_DefaultTrackOffset = 1.0f;
        public const float MaxTrackOffset = 1000.0f;

        private bool m_IsInDemoMode = false;

        private Vector3 m_RefPositionOffset = Vector3.Zero;

        private MobileModule m_ParentMobileModule = null;

        /// <summary>
        /// One dictionary holds attribute metadata keyed by name, the other the current value for
        /// each attribute. Both are filled together, and every appended point takes its attribute
        /// values from the second dictionary at that moment.
        /// </summary>
        private Dictionary<string, NumericAttributeInfo> m_TrackPointAttributeInfo = new Dictionary<string, NumericAttributeInfo>();
        private Dictionary<NumericAttributeInfo, float> m_TrackPointAttribute = new Dictionary<NumericAttributeInfo, float>();
        /// <summary>
        /// Minimum horizontal movement before UpdateTrackPoint appends a point. Zero or a negative
        /// value disables distance-based appending, so a point is appended on every call.
        /// </summary>
        private float m_TrackOffset = m_DefaultTrackOffset;
        private string m_TrackModuleParentKey = string.Empty;

        private GeoPoint m_CurrentTrackPoint = null;

        public ITrackPointHandler TrackPointHandler { get; set; } = null;

        public const ulong DefaultTrackPointAppendInterval = 10 * 1000; // 10s
        public ulong TrackPointAppendInterval { get; private set; } = DefaultTrackPointAppendInterval;

        public event EventHandler<TrackCreatedEventArgs> TrackCreated;
        public event EventHandler<TrackPointAddedEventArgs> TrackPointAdded;

        public MobileStatus MobileStatus { get; } = new MobileStatus();

        public bool SaveTrackPoint
        {
            get
            {
                return this.m_SaveTrackPoint;
            }

            set
            {
                this.m_SaveTrackPoint = value;
                this.IsModified = true;
            }
        }

        public bool IsInDemoMode
        {
            get
            {
                return this.m_IsInDemoMode;
            }

            set
            {
                this.m_IsInDemoMode = value;
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Null disables TrimTrackPoints. When trimming runs, RemovalNumOfTrackPointsOnTrimming
        /// must not exceed the track's point count.
        /// </summary>
        public int? MaxNumOfTrackPoints { get; set; } = null;
        public int RemovalNumOfTrackPointsOnTrimming { get; set; }

        public Vector3 RefPositionOffset
        {
            get
            {
                return this.m_RefPositionOffset;
            }

            set
            {
                this.m_RefPositionOffset = value;
                this.IsModified = true;
            }
        }

        public MobileModule ParentMobileModule
        {
            get
            {
                return this.m_ParentMobileModule;
            }

            set
            {
                this.m_ParentMobileModule = value;
            }
        }

        public float TrackOffset
        {
            get
            {
                return this.m_TrackOffset;
            }

            set
            {
                this.m_TrackOffset = value;
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Created on first access, so callers never see null; UpdateMobileStatus writes the
        /// position into it each cycle.
        /// </summary>
        public GeoPoint CurrentTrackPoint
        {
            get
            {
                if (this.m_CurrentTrackPoint == null)
                {
                    this.m_CurrentTrackPoint = new GeoPoint();
                }

                return this.m_CurrentTrackPoint;
            }

            set
            {
                this.m_CurrentTrackPoint = value;
            }
        }

        /// <summary>
        /// Position of the last point appended through AddTrackPoint; it is the reference for
        /// movement, distance and offset validity.
        /// </summary>
        public UtmPoint LastTrackPoint { get; protected set; }

        public Dictionary<string, NumericAttributeInfo> TrackPointAttributeInfo
        {
            get
            {
                return this.m_TrackPointAttributeInfo;
            }
        }

        public Dictionary<NumericAttributeInfo, float> TrackPointAttribute
        {
            get
            {
                return this.m_TrackPointAttribute;
            }
        }

        /// <summary>
        /// Builds a new list on every access, ordered by ascending SortIndex, so callers may change
        /// it without affecting the registered attributes.
        /// </summary>
        public List<NumericAttributeInfo> SortedTrackPointAttributeInfo
        {
            get
            {
                List<KeyValuePair<string, NumericAttributeInfo>> list =
                    new List<KeyValuePair<string, NumericAttributeInfo>>(this.m_TrackPointAttributeInfo);
                list.Sort((info1, info2) => info1.Value.SortIndex - info2.Value.SortIndex);

                return list.ConvertAll<NumericAttributeInfo>(pair => pair.Value);
            }
        }

        public GeoInfoModule TrackModule { get; protected set; } = null;

        private bool m_IsInSimulationMode = false;
        public bool IsInSimulationMode
        {
            get
            {
                return this.m_IsInSimulationMode;
            }

            set
            {
                // Only a real change marks the module as modified.
                if (value == this.m_IsInSimulationMode)
                {
                    return;
                }

                this.m_IsInSimulationMode = value;

                this.IsModified = true;
            }
        }

        private bool m_IsInRemoteControlMode = false;
        public bool IsInRemoteControlMode
        {
            get
            {
                return this.m_IsInRemoteControlMode;
            }

            set
            {
                if (value == this.m_IsInRemoteControlMode)
                {
                    return;
                }

                this.m_IsInRemoteControlMode = value;

                this.IsModified = true;
            }
        }

        private const float VELOCITYOFFSET = 0.2f;

        public const int MinHeadingCalculationDelay = 1;
        public const int MaxHeadingCalculationDelay = 50;

        public const double MaxDistance = 1.0E+09;
        private double _Distance = 0.0d;
        public double Distance
        {
            get
            {
                return this._Distance;
            }

            set
            {
                // Wraps at MaxDistance like the area totals: 1.0E+09 + 3 reads back as 3.
                this._Distance = value % MaxDistance;
            }
        }
        public double _TotalDistance = 0.0d;
        public double TotalDistance
        {
            get
            {
                return this._TotalDistance;
            }

            set
            {
                this._TotalDistance = value % MaxDistance;
            }
        }

        /// <summary>
        /// Timer count at the last successful append; UpdateTrackPoint compares the time since then
        /// with TrackPointAppendInterval.
        /// </summary>
        public ulong LastTrackPointAppendTimerCount { get; private set; } = 0;

        public MobileModule()
        {
            this.Initialize();
        }

        /// <summary>
        /// Each given attribute is registered with the value 0. A repeated name or info object
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public MobileModule(NumericAttributeInfo[] attrInfo)
        {
            this.Initialize();

            foreach (NumericAttributeInfo n in attrInfo)
            {
                this.TrackPointAttributeInfo.Add(n.Name, n);
                this.TrackPointAttribute.Add(n, 0.0f);
            }
        }

        private void Initialize()
        {
            this.IsModified = true;
        }

        public abstract void DoTasks(int elapsedTime, IPositionAndAttitudeHandler handler);

        /// <summary>
        /// A parent module's status takes precedence, in which case the handler and
        /// RefPositionOffset go unused; otherwise the handler fills the status and receives
        /// RefPositionOffset.
        /// </summary>
        protected virtual void UpdateMobileStatus(IPositionAndAttitudeHandler handler)
        {
            if (this.ParentMobileModule != null)
            {
                this.MobileStatus.OverwriteWith(this.ParentMobileModule.MobileStatus);
            }
            else
            {
                handler.UpdateMobileStatus(this.MobileStatus, this.RefPositionOffset);
            }
            this.CurrentTrackPoint.UtmPoint = this.MobileStatus.Position;
        }

        /// <summary>
        /// Detaches the track; both shown subclasses create a fresh one in DoTasks when they find
        /// it null.
        /// </summary>
        public void ClearTrackModule()
        {
            this.TrackModule = null;
        }

        /// <summary>
        /// Validates by attribute name only; on failure, TrackModule stays unchanged.
        /// </summary>
        public void SetExistingTrack(GeoInfoModule trackModule)
        {
            IEnumerable<NumericAttributeInfo> attInfoEnum =
                from key in this.TrackPointAttributeInfo.Keys
                orderby this.TrackPointAttributeInfo[key].AttributeIndex
                select this.TrackPointAttributeInfo[key];

            // Each of this module's attributes must be present in the track's shape.
            foreach (NumericAttributeInfo n in attInfoEnum)
            {
                if (!trackModule.Shape.ContainsNumericAttributeInfo(n.Name))
                {
                    throw new InvalidOperationException();
                }
            }

            this.TrackModule = trackModule;
        }

        /// <summary>
        /// Returns the new track without assigning it. TrackCreated fires before any caller stores
        /// the track, so handlers that read TrackModule still see the previous one.
        /// </summary>
        public GeoInfoModule CreateNewTrack()
        {
            IEnumerable<NumericAttributeInfo> attInfoEnum =
                from key in this.TrackPointAttributeInfo.Keys
                orderby this.TrackPointAttributeInfo[key].AttributeIndex
                select this.TrackPointAttributeInfo[key];

            GeoInfoModule trackModule = new GeoInfoModule(new Points());
            foreach (NumericAttributeInfo n in attInfoEnum)
            {
                trackModule.Shape.AddNumericAttributeInfoFrom(n);
            }

            this.TrackCreated?.Invoke(this, new TrackCreatedEventArgs(trackModule));

            return trackModule;
        }

        /// <summary>
        /// Closes the old track with a final point at the current position, then starts the new
        /// track with its first point. Either append is skipped when there is no valid fix.
        /// </summary>
        public GeoInfoModule CreateAndSetNewTrack()
        {
            if (this.TrackModule != null)
            {
                this.AddTrackPoint();
            }

            this.TrackModule = this.CreateNewTrack();

            this.AddTrackPoint();

            return this.TrackModule;
        }

        protected virtual void UpdateTrackPoint()
        {
            if (this.TrackModule == null ||
                this.TrackModule.Shape == null ||
                !this.m_SaveTrackPoint)
            {
                return;
            }

            // Movement is measured horizontally from the last appended point.
            Vector3 moved3D = this.CurrentTrackPoint.UtmPoint - this.LastTrackPoint;
            moved3D.Z = 0.0d;

            ulong timerDelta = TimerCountUtility.TimerCount - this.LastTrackPointAppendTimerCount;
            bool appendInterval = this.TrackPointAppendInterval <= timerDelta;
            // A point is appended when the interval has elapsed or TrackOffset is not positive.
            // Otherwise it is appended only for an empty track, or for a horizontal move of at
            // least TrackOffset and below MaxTrackOffset. Example with TrackOffset 1: a move of
            // 0.6 or of 1500 waits for the interval, while a move of 2.5 appends at once.
            if (0 < this.m_TrackOffset && !appendInterval)
            {
                if (this.TrackModule.Shape.Count == 0)
                {
                    this.AddTrackPoint();
                }
                else if (m_TrackOffset <= moved3D.L &&
                        moved3D.L < MaxTrackOffset)
                {
                    this.AddTrackPoint();
                }
            }
            else
            {
                this.AddTrackPoint();
            }
        }

        /// <summary>
        /// Appends to the given module without distance accounting, timer update or events.
        /// </summary>
        protected virtual GeoPoint AddTrackPointTo(GeoInfoModule mod)
        {
            NumericAttributeElement attrElems;
            bool validOffset;
            return this.AddTrackPointTo(mod, out attrElems, out validOffset);
        }

        protected virtual GeoPoint AddTrackPoint()
        {
            bool vo;
            return this.AddTrackPoint(out vo);
        }

        protected virtual GeoPoint AddTrackPoint(out bool validOffset)
        {
            NumericAttributeElement attrElems;
            GeoPoint gp = this.AddTrackPointTo(this.TrackModule, out attrElems, out validOffset);

            if (gp == null)
            {
                return null;
            }

            // Distance counts only points in normal mode that lie within MaxTrackOffset of the
            // previous point, so a large jump does not inflate the totals.
            if (!this.IsInDemoMode &&
                validOffset)
            {
                Vector3 moved = gp.UtmPoint - this.LastTrackPoint;
                moved.Z = 0.0d;
                this.Distance += moved.L;
                this.TotalDistance += moved.L;
            }

            // The timer is stamped even when the offset was invalid, which restarts the append
            // interval.
            this.LastTrackPointAppendTimerCount = TimerCountUtility.TimerCount;

            TrackPointAddedEventArgs tpa = new TrackPointAddedEventArgs(gp, attrElems);
            TrackPointAdded?.Invoke(this, tpa);
            TrackPointHandler?.OnAppendTrackPoint(this, tpa);

            // Updated after the events, so handlers still see the previous point in
            // LastTrackPoint.
            this.LastTrackPoint = gp.UtmPoint;

            return gp;
        }

        private GeoPoint AddTrackPointTo(GeoInfoModule mod, out NumericAttributeElement attrElems, out bool validOffset)
        {
            // No point is added without a module that has a shape, an active status and a positive
            // GNSS status value.
            if (mod == null ||
                mod.Shape == null ||
                !this.MobileStatus.IsActive ||
                (int)(this.MobileStatus.GnssStatus) <= 0) // 位置精度が無効の場合
            {
                attrElems = null;
                validOffset = false;
                return null;
            }

            // A position at latitude and longitude zero is treated as having no fix.
            if (this.CurrentTrackPoint.LatLonPoint == LatLonPoint.Zero)
            {
                attrElems = null;
                validOffset = false;
                return null;
            }

            GeoPoint gp = new GeoPoint(this.CurrentTrackPoint);
            mod.Shape.Add(gp, this.TrackPointAttributeInfo, this.TrackPointAttribute, out attrElems);

            // The point is stored either way. validOffset only tells callers whether to count the
            // step, and here the step is measured in 3D rather than horizontally.
            if ((gp.UtmPoint - this.LastTrackPoint).L <= MaxTrackOffset)
            {
                validOffset = true;
            }
            else
            {
                validOffset = false;
            }

            return gp;
        }

        protected virtual void TrimTrackPoints()
        {
            int maxTrackPoints;
            if (this.MaxNumOfTrackPoints == null)
            {
                return;
            }

            maxTrackPoints = (int)this.MaxNumOfTrackPoints;
            int trackPointsCount = this.TrackModule.Shape.Count;
            // Once the count exceeds the limit, removes the oldest
            // RemovalNumOfTrackPointsOnTrimming points in one call; with 100 and 10, a track of
            // 101 points drops to 91. An ArgumentException from Remove is swallowed and the points
            // stay.
            if (maxTrackPoints < trackPointsCount)
            {
                GeoPoint[] gpList = new GeoPoint[this.RemovalNumOfTrackPointsOnTrimming];
                for (int i = 0; i < this.RemovalNumOfTrackPointsOnTrimming; i++)
                {
                    gpList[i] = this.TrackModule.Shape[i];
                }
                try
                {
                    this.TrackModule.Shape.Remove(gpList);
                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>
        /// Adds a point built from basePoint, with the current attribute values, to any module,
        /// without events, distance accounting or a LastTrackPoint change.
        /// </summary>
        public GeoPoint AppendTrackPointInto(GeoInfoModule mod, GeoPoint basePoint)
        {
            if (mod == null || mod.Shape == null)
            {
                return null;
            }

            GeoPoint gp = new GeoPoint(basePoint);

            NumericAttributeElement attrElem;
            mod.Shape.Add(gp, this.TrackPointAttributeInfo, this.TrackPointAttribute, out attrElem);

            return gp;
        }
    }
}
