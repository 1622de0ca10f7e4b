/*
 * Records the implement's track as GNSS points carrying work width, heading, index and
 * working-state attributes, and adds up the area covered between consecutive points. Each DoTasks
 * cycle copies the current property values into the shared TrackPointAttribute dictionary,
 * refreshes the position, lets the base class decide whether to append a point, then trims old
 * points. The overridden AddTrackPoint adds the area of the quadrilateral spanned by the two
 * newest points whenever the newest one is marked as working. Toggling IsWorking forces an extra
 * point. UpdateSectionSettings separately turns section widths into cumulative boundary ratios.
 */
using System;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Navigation;
using Aid.Utility;

namespace Aid.AgriBusNavi.Guidance
{
    public class ImplementModule : MobileModule
    {
        public const int MinIndex = 0;
        public const int MaxIndex = 100;
        public const float DefaultWorkWidth = 10.0f;
        public const float MaxWorkWidth = 500.0f;
        /// <summary>
        /// Upper bound for the area accumulators: their setters store value modulo this, so a sum
        /// of 1.0E+09 + 5 reads back as 5.
        /// </summary>
        public const double MaxWorkedArea = 1.0E+09;
        /// <summary>
        /// With these defaults, trimming starts once the track holds more than 100 points and then
        /// drops the 10 oldest, leaving 91.
        /// </summary>
        public const int DefaultMaxNumOfTrackPoints = 100;
        public const int DefaultRemovalNumOfTrackPointsOnTrimming = 10;
        /// <summary>
        /// Any single step area above this, in squared UTM units, is recorded as zero.
        /// </summary>
        public const double TrackPointAreaThreshold = 4000.0d;

        public NumericAttributeInfo WorkWidthInfo { get; private set; }
        public NumericAttributeInfo HeadingInfo { get; private set; }
        public NumericAttributeInfo IndexInfo { get; private set; }
        public NumericAttributeInfo IsWorkingInfo { get; private set; }

        public int WorkedAreaCounter { get; set; }
        public int OverlappedAreaCounter { get; set; }
        /// <summary>
        /// Result of the last AddTrackPoint: true when the new point lay within MaxTrackOffset of
        /// the previous one, and area is only added to the totals then.
        /// </summary>
        public bool IsValidOffset { get; private set; }
        /// <summary>
        /// Step area from the latest calculation. It is kept even when it was not added to the
        /// totals (demo mode or invalid offset), and it is 0 after a rejected value.
        /// </summary>
        public double LastCalcedArea { get; set; }

        public ImplementSectionSettings SectionSettings { get; } = new ImplementSectionSettings();

        private float _WorkWidth = DefaultWorkWidth;
        public virtual float WorkWidth
        {
            get
            {
                return this._WorkWidth;
            }

            set
            {
                // Passed through Calc.TrimValue with the limits 0 and MaxWorkWidth; DoTasks copies
                // the result into each track point's WorkWidth attribute.
                this._WorkWidth = Calc.TrimValue(value, 0f, MaxWorkWidth);
                this.IsModified = true;
            }
        }

        private bool _IsWorking = false;
        public virtual bool IsWorking
        {
            get
            {
                return this._IsWorking;
            }

            set
            {
                // Only a real change appends a point, so the place where work starts or stops is
                // recorded. That point carries the attribute values last written by DoTasks,
                // because this setter does not update TrackPointAttribute itself.
                if (this._IsWorking != value)
                {
                    this._IsWorking = value;
                    this.AddTrackPoint();
                }
            }
        }

        private int _Index = 0;
        public int Index
        {
            get
            {
                return this._Index;
            }

            set
            {
                // Passed through Calc.TrimValue with the limits MinIndex and MaxIndex.
                this._Index = Calc.TrimValue(value, MinIndex, MaxIndex);
                this.IsModified = true;
            }
        }

        private double _WorkedArea = 0.0d;
        public double WorkedArea
        {
            get
            {
                return this._WorkedArea;
            }

            set
            {
                // Wraps at MaxWorkedArea; the three area properties below follow the same modulo
                // rule.
                this._WorkedArea = value % MaxWorkedArea;
            }
        }

        private double _TotalWorkedArea = 0.0d;
        public double TotalWorkedArea
        {
            get
            {
                return this._TotalWorkedArea;
            }

            set
            {
                this._TotalWorkedArea = value % MaxWorkedArea;
            }
        }

        private double _OverlappedArea = 0.0d;
        public double OverlappedArea
        {
            get
            {
                return this._OverlappedArea;
            }

            set
            {
                this._OverlappedArea = value % MaxWorkedArea;
            }
        }

        private double _TotalOverlappedArea = 0.0d;
        public double TotalOverlappedArea
        {
            get
            {
                return this._TotalOverlappedArea;
            }

            set
            {
                this._TotalOverlappedArea = value % MaxWorkedArea;
            }
        }

        public ImplementModule()
            : base()
        {
            this.WorkWidthInfo = new NumericAttributeInfo("WorkWidth", "m", "0.0", "作業幅を示します。", 0, 1001);
            this.HeadingInfo = new NumericAttributeInfo("Heading", "°", "0.0", "作業方向を示します。", 1, 1000);
            this.IndexInfo = new NumericAttributeInfo("Index", "°", "0", "地点に関連付けてる番号（インデックス）を示します。", 2, 101);
            this.IsWorkingInfo = new NumericAttributeInfo("IsWorking", "", "0", "作業中かどうかを示します。", 3, 100);

            // Each attribute is registered both by name and with a starting value. This must
            // happen before CreateAndSetNewTrack, because the new track's shape receives exactly
            // the attributes registered at that moment.
            this.TrackPointAttributeInfo.Add(this.WorkWidthInfo.Name, this.WorkWidthInfo);
            this.TrackPointAttribute.Add(this.WorkWidthInfo, 0.0f);
            this.TrackPointAttributeInfo.Add(this.HeadingInfo.Name, this.HeadingInfo);
            this.TrackPointAttribute.Add(this.HeadingInfo, 0.0f);
            this.TrackPointAttributeInfo.Add(this.IndexInfo.Name, this.IndexInfo);
            this.TrackPointAttribute.Add(this.IndexInfo, 0.0f);
            this.TrackPointAttributeInfo.Add(this.IsWorkingInfo.Name, this.IsWorkingInfo);
            this.TrackPointAttribute.Add(this.IsWorkingInfo, 0.0f);

            // Setting a limit enables TrimTrackPoints, which the base class skips while the limit
            // is null.
            this.MaxNumOfTrackPoints = DefaultMaxNumOfTrackPoints;
            this.RemovalNumOfTrackPointsOnTrimming = DefaultRemovalNumOfTrackPointsOnTrimming;

            this.CreateAndSetNewTrack();
        }

        public override void DoTasks(int elapsedTime, IPositionAndAttitudeHandler handler)
        {
            if (this.TrackModule == null)
            {
                this.CreateAndSetNewTrack();
            }

            // These are written before the status update, so HeadingInfo receives the heading from
            // the previous cycle's MobileStatus while the point gets the freshly updated position.
            this.TrackPointAttribute[this.WorkWidthInfo] = this.WorkWidth;
            this.TrackPointAttribute[this.HeadingInfo] = this.MobileStatus.Heading;
            this.TrackPointAttribute[this.IndexInfo] = this.Index;
            this.TrackPointAttribute[this.IsWorkingInfo] = this.IsWorking ? 1.0f : 0.0f;

            // Order matters: the position must be refreshed before UpdateTrackPoint measures
            // movement, and trimming runs after any append.
            this.UpdateMobileStatus(handler);
            this.UpdateTrackPoint();
            this.TrimTrackPoints();
        }

        protected override GeoPoint AddTrackPoint()
        {
            bool vo;
            // The base call appends the point, updates distance and raises the events; the rest of
            // this method only adds area.
            GeoPoint gp = base.AddTrackPoint(out vo);
            this.IsValidOffset = vo;
            if (this.TrackModule != null &&
                this.TrackModule.Shape != null &&
                gp != null)
            {
                Shape posLayer = this.TrackModule.Shape;

                // Top, Last
                bool isDataAccessed;
                GeoPoint lastGP = null;
                GeoPoint topGP = null;
                // The two newest points are read under the removal lock, so a removal holding the
                // same lock cannot change Count between the check and the indexing.
                lock (posLayer.GeoPointRemovingSyncRoot)
                {
                    if (posLayer.Count < 2)
                    {
                        isDataAccessed = false;
                    }
                    else
                    {
                        isDataAccessed = true;

                        lastGP = posLayer[posLayer.Count - 1];
                        topGP = posLayer[posLayer.Count - 2];
                    }
                }
                if (!isDataAccessed)
                {
                    return gp;
                }

                // Area is counted only for steps whose newest point has IsWorking set. Because the
                // attribute is stored as exactly 1 or 0, an exact comparison with 0 works.
                if (posLayer.GetNumericAttributeValue(lastGP, this.IsWorkingInfo) == 0.0f)
                {
                    return gp;
                }

                // Data
                float lastWW = posLayer.GetNumericAttributeValue(lastGP, this.WorkWidthInfo);
                // Half widths on each side of the centre line; both ends of the step use the
                // newest point's width.
                float lastLeftW = lastWW / 2 + 0;
                float lastRightW = lastWW / 2 + 0;
                float lastHdg = posLayer.GetNumericAttributeValue(lastGP, this.HeadingInfo);

                float topWW = posLayer.GetNumericAttributeValue(topGP, this.WorkWidthInfo);
                float topHdg = posLayer.GetNumericAttributeValue(topGP, this.HeadingInfo);

                if (lastWW <= 0.0f)
                {
                    return gp;
                }

                // Calc
                double area = 0.0d;
                try
                {
                    // Corners are placed relative to the older point. The older point's corners
                    // use its own heading, while the newer point's corners are shifted by the step
                    // vector lastPointVec. Headings in degrees are converted to radians.
                    Matrix3 lastRot = Matrix3.RotateAroundAxisZ(lastHdg * (Math.PI / 180.0));
                    Vector3 lastPointVec = lastGP.UtmPoint - topGP.UtmPoint;
                    Vector3 lastRightPointVec = lastPointVec + lastRot * new Vector3(lastLeftW, 0.0d, 0.0d);
                    Vector3 lastLeftPointVec = lastPointVec + lastRot * new Vector3(-lastRightW, 0.0d, 0.0d);

                    Matrix3 topRot = Matrix3.RotateAroundAxisZ(topHdg * (Math.PI / 180.0));
                    Vector3 topRightPointVec = topRot * new Vector3(lastLeftW, 0.0d, 0.0d);
                    Vector3 topLeftPointVec = topRot * new Vector3(-lastRightW, 0.0d, 0.0d);

                    lastPointVec.Z = 0.0d;

                    // Starting from the older left corner, these vectors reach the older right,
                    // newer right and newer left corners. The quadrilateral is split along the
                    // diagonal to the newer right corner into two triangles, each worth half a
                    // cross product. Example with heading 0, width 10 and a step of (0,5): the
                    // corners (-5,0), (5,0), (5,5) and (-5,5) give 25 + 25 = 50.
                    Vector3 lastLeftVec = topRightPointVec - topLeftPointVec;
                    Vector3 lastRightVec = lastRightPointVec - topLeftPointVec;
                    Vector3 topRightVec = lastLeftPointVec - topLeftPointVec;
                    area += Vector3.OuterProduct(lastLeftVec, lastRightVec).Z / 2;
                    area += Vector3.OuterProduct(lastRightVec, topRightVec).Z / 2;
                    // The absolute value makes the result independent of which side the rotation
                    // places left and right.
                    area = Math.Abs(area);
                }
                catch (OverflowException) { }
                finally
                {
                    // NaN, infinite or oversized results become zero. This also runs after an
                    // OverflowException, filtering whatever partial sum had been reached.
                    if (double.IsNaN(area) ||
                        double.IsInfinity(area) ||
                        TrackPointAreaThreshold < area)
                    {
                        area = 0.0d;
                    }
                }

                // Record
                this.LastCalcedArea = area;
                // Demo-mode points and points whose offset exceeded MaxTrackOffset update
                // LastCalcedArea but not the totals or the counter.
                if (!this.IsInDemoMode &&
                    vo)
                {
                    this.WorkedArea += area;
                    this.TotalWorkedArea += area;
                    this.WorkedAreaCounter++;
                }
            }

            return gp;
        }

        /// <summary>
        /// Computes the same step area incrementally, with lastPoint carrying the previous point's
        /// position and corner offsets between calls. The first call (lastPoint null) only creates
        /// that state and returns 0. A zero or negative width returns 0 and leaves lastPoint
        /// unchanged, and an overflow resets lastPoint to null so the next call starts over. Unlike
        /// AddTrackPoint, each end uses its own work width.
        /// </summary>
        private double CalcPointArea(ref LastPoint lastPoint, Shape shape, GeoPoint geoPoint)
        {
            double thisWW = shape.GetNumericAttributeValue(geoPoint, this.WorkWidthInfo);
            double thisLeftW = thisWW / 2;
            double thisRightW = thisWW / 2;
            double thisHdg = shape.GetNumericAttributeValue(geoPoint, this.HeadingInfo);

            if (thisWW <= 0.0d)
            {
                return 0.0d;
            }

            double area = 0.0d;
            try
            {
                Matrix3 thisRot = Matrix3.RotateAroundAxisZ(thisHdg * (Math.PI / 180.0));
                Vector3 tipRight = thisRot * new Vector3(thisRightW, 0.0d, 0.0d);
                Vector3 tipLeft = thisRot * new Vector3(-thisLeftW, 0.0d, 0.0d);

                if (lastPoint != null)
                {
                    Vector3 lastPointVec = geoPoint.UtmPoint - lastPoint.UtmPoint;
                    lastPointVec.Z = 0.0d;
                    // These vectors run from the previous left corner to the previous right,
                    // current right and current left corners; the two half cross products cover
                    // the quadrilateral between the two cross-sections.
                    Vector3 tip1_P = lastPoint.Right - lastPoint.Left;
                    Vector3 tip2_P = lastPointVec + tipRight - lastPoint.Left;
                    Vector3 tip4_P = lastPointVec + tipLeft - lastPoint.Left;
                    area += Vector3.OuterProduct(tip1_P, tip2_P).Z / 2;
                    area += Vector3.OuterProduct(tip2_P, tip4_P).Z / 2;
                    area = Math.Abs(area);
                }
                else
                {
                    lastPoint = new LastPoint();
                }
                // Corners are stored relative to their own point, so the next call can shift them
                // by the step vector.
                lastPoint.UtmPoint = geoPoint.UtmPoint;
                lastPoint.Left = tipLeft;
                lastPoint.Right = tipRight;
            }
            catch (OverflowException)
            {
                lastPoint = null;
            }

            return area;
        }

        /// <summary>
        /// State passed between CalcPointArea calls; Left and Right are corner offsets from
        /// UtmPoint, not absolute positions.
        /// </summary>
        private class LastPoint
        {
            public UtmPoint UtmPoint { get; set; }
            public Vector3 Left { get; set; }
            public Vector3 Right { get; set; }
        }

        /// <summary>
        /// Converts section widths into cumulative boundary ratios across the implement. Without
        /// section control, the first entry of the caller's array is overwritten with workWidth and
        /// one section is used. The array must have at least numOfSections entries, and
        /// numOfSections must not exceed MaxSections, which is the room in PositionRatio. If the
        /// widths sum to zero or less, SectionSettings is left unchanged.
        /// </summary>
        public void UpdateSectionSettings(bool useSectionControl, int numOfSections, double[] sectionWidthList, double workWidth)
        {
            if (!useSectionControl)
            {
                numOfSections = 1;
                sectionWidthList[0] = workWidth;
            }

            float totalSectionWidth = 0.0f;

            for (int i = 0; i < numOfSections; i++)
            {
                totalSectionWidth += (float)sectionWidthList[i];
            }
            if (totalSectionWidth <= 0.0f)
            {
                numOfSections = 0;
                workWidth = 0.0d;
                return;
            }

            SectionSettings.NumOfSections = numOfSections;
            SectionSettings.PositionRatio[0] = 0;
            var sectionPosRatio = 0.0f;
            // Example: widths 2, 3 and 5 sum to 10 and give ratios 0, 0.2, 0.5 and 1.0. The clamp
            // keeps float rounding from pushing the last ratio above 1. Entries past index
            // numOfSections keep their values from earlier calls.
            for (int i = 0; i < numOfSections; i++)
            {
                sectionPosRatio += (float)sectionWidthList[i];
                var currentRatio = sectionPosRatio / totalSectionWidth;
                if (currentRatio > 1.0f) currentRatio = 1.0f;
                SectionSettings.PositionRatio[i + 1] = currentRatio;
            }
        }

        public class ImplementSectionSettings
        {
            public const int MinSections = 1;
            public const int MaxSections = 64;
            public const int DefaultNumOfSections = 1;

            public int NumOfSections { get; set; } = DefaultNumOfSections;
            /// <summary>
            /// Boundary ratios run from 0 at one edge to 1 at the other; section i spans
            /// PositionRatio[i] to PositionRatio[i + 1], hence MaxSections + 1 entries.
            /// </summary>
            public double[] PositionRatio { get; set; } = new double[MaxSections + 1];
        }
    }
}
