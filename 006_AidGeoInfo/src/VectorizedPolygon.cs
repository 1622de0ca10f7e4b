/*
 * Treats the stored points as a closed ring, where every neighbour lookup wraps modulo Count so
 * the last vertex links back to the first. RefreshPointInfoList rebuilds PointInfo in that ring
 * form. GetInsertingPointIndex, GetNearestPointIndex and GetOffsetPolygon read PointInfo, so it
 * must be current before they run. Area gives the signed shoelace area, and GetOffsetPolygon uses
 * its sign to pick its walking direction. Contains answers point-in-polygon with a box check and a
 * crossing count, and CreatePolygon maps the vertices back to UTM.
 */
using Aid.Geometry;
using System;
using System.Runtime.Serialization;

namespace Aid.GeoInfo
{
    [DataContract]
    public class VectorizedPolygon : VectorizedPolyline
    {
        public VectorizedPolygon ()
            : this(null, UtmPoint.Zero, true)
        {
        }

        public VectorizedPolygon (UtmPoint refUtmPoint)
            : this(null, refUtmPoint, true)
        {
        }

        public VectorizedPolygon (Shape shape, bool allowOverlappedPoints)
            : this(shape, shape.RefPoint.UtmPoint, allowOverlappedPoints)
        {
        }

        public VectorizedPolygon (Shape shape, UtmPoint refUtmPoint, bool allowOverlappedPoints)
            : this(shape, refUtmPoint, Matrix3.Identity, allowOverlappedPoints)
        {
        }

        public VectorizedPolygon (Shape? shape, UtmPoint refUtmPoint, Matrix3 transformingMatrix, bool allowOverlappedPoints)
            : base(shape, refUtmPoint, transformingMatrix, allowOverlappedPoints)
        {
            RefreshPointInfoList();
        }

        protected VectorizedPolygon (VectorizedShape originalShape, bool overlappedPoints)
            : base(originalShape, overlappedPoints)
        {
        }

        /// <summary>
        /// Neighbours wrap around, so vertex 0 gets vectors to vertex Count−1 and vertex 1, and the
        /// last vertex's next vector points back to 0; on a unit square the running distances are
        /// 0, 1, 2, 3.
        /// </summary>
        public override void RefreshPointInfoList ()
        {
            PointInfo.Clear();
            double distance = 0;
            for (int i = 0; i < Count; i++) {
                distance = RefreshPointInfo(distance, i);
            }
        }

        private double RefreshPointInfo (double distance, int i)
        {
            Vector3 vectorToPrevious = (this[(i - 1 + Count) % Count] - this[i % Count]);
            Vector3 vectorToNext = (this[(i + 1) % Count] - this[i % Count]);
            PointInfo.Add(new VectorizedPolyshapePointInfo(vectorToPrevious, vectorToNext, distance));
            distance += vectorToNext.L;
            return distance;
        }

        /// <summary>
        /// Finds the vertex closest to point, keeping the first on ties. It then uses the bisector
        /// of that vertex's two edges to decide which adjacent edge point falls beside, and returns
        /// the index at which Insert would place it. Throws on an empty polygon.
        /// </summary>
        public int GetInsertingPointIndex (Vector3 point)
        {
            if (Count == 0) {
                throw new InvalidOperationException();
            }
            int index = 0;
            double minOfLength = 0;
            for (int i = 0; i < Count; i++) {
                Vector3 diffV = point - this[i];
                if (i == 0) {
                    index = 0;
                    minOfLength = diffV.L;
                } else {
                    if (diffV.L < minOfLength) {
                        index = i;
                        minOfLength = diffV.L;
                    }
                }
            }

            var info = PointInfo[index];
            var avgVector = (info.VectorToNext.Normalize() + info.VectorToPrevious.Normalize());
            var innerProductOfVectorsNextPrev = Vector3.InnerProductXY(info.VectorToNext, info.VectorToPrevious);
            var outerProductOfVectorsNextPrev = Vector3.OuterProductXY(info.VectorToNext, info.VectorToPrevious);
            // Collinear edges make the normalized sum vanish or lie along the line, so a
            // perpendicular to the next edge serves as the dividing line instead.
            if (outerProductOfVectorsNextPrev.Z == 0) {        // 直線状のとき
                avgVector = Matrix3.RotateAroundAxisZ(Math.PI / 2) * info.VectorToNext;
            }
            else {  // 折れ曲がっているとき
                avgVector = avgVector.Normalize();
            }
            var vectorTest = point - this[index];
            var outerProductOfAvgAndLast = Vector3.OuterProductXY(avgVector, info.VectorToNext);
            var outerProductOfAvgAndNow = Vector3.OuterProductXY(avgVector, vectorTest);      // 平均ベクトルを使って調べる場合
            // Opposite signs put point and the next edge on different sides of the dividing line,
            // so point belongs to the previous edge and the slot moves back one.
            if (outerProductOfAvgAndLast.Z * outerProductOfAvgAndNow.Z < 0) {      // 前の点より左
                index--;
            }

            // Adding Count keeps −1 non-negative: nearest vertex 0 on its previous side gives
            // (−1+1+Count)%Count = 0, and nearest vertex Count−1 on its next side also gives 0,
            // the slot between last and first.
            index = (index + 1 + Count) % Count;
            return index;
        }

        /// <summary>
        /// Start and end are not range-checked here, and end is passed on unchanged; the scan index
        /// wraps, and the result is folded into 0..Count−1, so −1 becomes Count−1.
        /// </summary>
        public override void GetNearestPointIndex (Vector3 point, int startPointIndex, int endPointIndex, int step, bool detectFirstPeak, out int pointIndex, out double pointProjRatioToVectorToNext, out Vector3 offsetVector)
        {
            if (Count == 0) {
                throw new InvalidOperationException();
            }

            GetNearestPointIndexInternal(point, startPointIndex, endPointIndex, step, detectFirstPeak, out int? indextmp, out offsetVector, out pointProjRatioToVectorToNext);
            // The internal search falls back to endPointIndex when it finds no candidate, so it
            // never leaves the index null.
            pointIndex = (indextmp.GetValueOrDefault() + Count) % Count;
        }

        /// <summary>
        /// Shoelace formula: positive for counter-clockwise XY order, negative for clockwise; unit
        /// square (0,0),(1,0),(1,1),(0,1) gives (0+1+1+0)/2 = 1.
        /// </summary>
        public double Area {
            get {
                double area = 0;
                for (int i = 0; i < Count; i++) {
                    var p1 = this[i];
                    var p2 = this[(i + 1) % Count];
                    var product = Vector3.OuterProduct(p1, p2);
                    area += product.Z / 2;
                }
                return area;
            }
        }

        protected override int CountToCalc {
            get {
                // Intersects loops i < CountToCalc − 1, so Count + 1 yields Count edges; the extra
                // one runs from the last vertex to (Count−1+1)%Count = 0, the closing side.
                return Count + 1;           // なぜにCount + 1なのか不明。from.VectororizedPolyine
            }
        }

        public virtual bool Contains (UtmPoint utmPoint)
        {
            return Contains(GetVectoredPointOf(utmPoint));
        }

        /// <summary>
        /// Counts edges crossed by a ray from point toward +X; an odd count means inside.
        /// </summary>
        public virtual bool Contains (Vector3 point)
        {
            if (Count == 0) {
                return false;
            }

            Vector3 diffMin = Min - point;
            Vector3 diffMax = Max - point;
            if (diffMin.X > 0 || diffMax.X < 0 || diffMin.Y > 0 || diffMax.Y < 0) {
                return false;
            }

            int countOfCross = 0;
            for (int i = 0; i < Count; i++) {
                Vector3 point1 = this[i];
                Vector3 point2 = this[(i + 1) % Count];

                // The half-open rule counts a vertex lying exactly at point.Y for only one of its
                // edges and skips horizontal edges, which also keeps the division below away from
                // zero.
                if ((point1.Y <= point.Y && point2.Y > point.Y) ||
                    (point1.Y > point.Y && point2.Y <= point.Y)) {
                    double proj = (point.Y - point1.Y) / (point2.Y - point1.Y);
                    if (point.X < point1.X + proj * (point2.X - point1.X)) {
                        countOfCross++;
                    }
                }
            }
            return (countOfCross % 2 == 1);
        }

        /// <summary>
        /// Moves each vertex so its distance to both adjacent edge lines equals offset. Returns
        /// null for fewer than two points or zero area. It also returns null when no more than two
        /// vertices had two nonzero neighbour vectors.
        /// </summary>
        public virtual VectorizedPolygon? GetOffsetPolygon (double offset)
        {
            if (Count < 2) {
                return null;
            }

            int areaSign = Math.Sign(Area);
            if (areaSign == 0) {
                return null;
            }

            // The copy drops consecutive repeated points, and its constructor fills PointInfo; the
            // loop reads those unmoved edge vectors throughout and refreshes only at the end.
            VectorizedPolygon offsetPolygon = new VectorizedPolygon(this, false);
            int countDeformationAttempt = 0;    // オフセットポリゴンが、オフセット値を考慮せずとも意味があるか調べるためのカウンター
            for (int i = 0; i < offsetPolygon.Count; i++) {
                Vector3 vectorFrom, vectorTo;
                double lengthFrom = 0, lengthTo = 0;
                int index;
                if (0 < areaSign) {
                    index = i;
                    var info = offsetPolygon.PointInfo[index];
                    vectorFrom = info.VectorToNext;
                    vectorTo = info.VectorToPrevious;
                }
                else {
                    index = offsetPolygon.Count - 1 - i;
                    var info = offsetPolygon.PointInfo[index];
                    vectorFrom = info.VectorToPrevious;      // 反時計回りら、落差が正の方向に進んでるのを落差が負の方向に進んでるものとベクトル計算したい
                    vectorTo = info.VectorToNext;            // 落差が正の前提で計算してたから合わせる
                }
                lengthFrom = vectorFrom.L;
                lengthTo = vectorTo.L;

                if (0 < lengthFrom && 0 < lengthTo) {
                    double cosTheta = Vector3.InnerProduct(vectorTo, vectorFrom) / (lengthTo * lengthFrom);    // セミドット
                    var crossProduct = Vector3.OuterProduct(vectorTo, vectorFrom);
                    int sign = Math.Sign(crossProduct.Z);
                    // Moving c along each unit edge direction puts the vertex c·sinθ from both
                    // edge lines, so c = offset/√(1−cos²θ) gives distance offset; a right angle
                    // moves it offset along each edge. Parallel edges stay put.
                    if (Math.Abs(cosTheta) < 1) {
                        double offsetCoefficient = sign * offset / Math.Sqrt(1 - Math.Pow(cosTheta, 2.0));
                        var offsetVector = vectorFrom.Normalize() * offsetCoefficient;
                        var offsetVectoToPrev = vectorTo.Normalize() * offsetCoefficient;
                        offsetPolygon[index] = offsetPolygon[index] + offsetVector + offsetVectoToPrev;
                    }
                    countDeformationAttempt++;
                }
            }

            if (2 < countDeformationAttempt) {
                offsetPolygon.RefreshPointInfoList();
                return offsetPolygon;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// With a singular matrix GetOriginalPointOf returns null and .Value throws
        /// InvalidOperationException.
        /// </summary>
        public Polygon CreatePolygon ()
        {
            Polygon polygon = new Polygon();
            polygon.RefPoint.UtmPoint = RefUtmPoint;
            for (int i = 0; i < Count; i++) {
                polygon.AddNew(GetOriginalPointOf(this[i])!.Value);
            }
            return polygon;
        }
    }
}
