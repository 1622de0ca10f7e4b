/*
 * Treats the stored points as an open chain of edges and keeps PointInfo, a per-vertex list of
 * neighbour vectors and running distance that the other methods read. GetDistance, GetIndex and
 * GetPosition use that list to turn distance along the line into an edge index plus ratio, and
 * back into a position. GetNearestPointIndexInternal finds the edge nearest a point by a bisector
 * side test and a perpendicular offset. Intersects compares the edges of two shapes after shifting
 * the other shape into this frame, optionally recording where each pair crosses. CountToCalc and
 * RefreshPointInfoList are virtual so VectorizedPolygon can close the ring.
 */
using Aid.Geometry;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Aid.GeoInfo
{
    [DataContract]
    public class VectorizedPolyline : VectorizedPoints
    {
        /// <summary>
        /// Index-aligned with the points. Add, Insert and the indexer setter do not touch it, so
        /// after such edits RefreshPointInfoList must run before the distance or nearest-point
        /// methods read it.
        /// </summary>
        public List<VectorizedPolyshapePointInfo> PointInfo { get; } = new List<VectorizedPolyshapePointInfo>();

        public VectorizedPolyline ()
            : this(null, UtmPoint.Zero, true)
        {
        }

        public VectorizedPolyline (UtmPoint refUtmPoint)
            : this(null, refUtmPoint, true)
        {
        }

        public VectorizedPolyline (Shape shape, bool allowOverlappedPoints)
            : this(shape, shape.RefPoint.UtmPoint, allowOverlappedPoints)
        {
        }

        public VectorizedPolyline (Shape shape, UtmPoint refUtmPoint, bool allowOverlappedPoints)
            : this(shape, refUtmPoint, Matrix3.Identity, allowOverlappedPoints)
        {
        }

        public VectorizedPolyline (Shape? shape, UtmPoint refUtmPoint, Matrix3 transformingMatrix, bool allowOverlappedPoints)
            : base(shape, refUtmPoint, transformingMatrix, allowOverlappedPoints)
        {
            RefreshPointInfoList();
        }

        protected VectorizedPolyline (VectorizedShape originalShape)
            : base(originalShape, true)
        {
            RefreshPointInfoList();
        }

        protected VectorizedPolyline (VectorizedShape originalShape, bool allowOverlappedPoints)
            : base(originalShape, allowOverlappedPoints)
        {
            RefreshPointInfoList();
        }

        /// <summary>
        /// The first vertex gets a zero vector to previous and the last a zero vector to next,
        /// while distance accumulates edge lengths; (0,0),(3,4),(3,10) gives 0, 5, 11.
        /// </summary>
        public virtual void RefreshPointInfoList ()
        {
            PointInfo.Clear();
            double distance = 0;
            for (int i = 0; i < Count; i++) {
                Vector3 point = this[i % Count];
                Vector3 vectorToPrevious;
                if (i == 0) {
                    vectorToPrevious = Vector3.Zero;
                }
                else {
                    vectorToPrevious = this[i - 1] - point;
                }

                Vector3 vectorToNext;
                if (i == Count - 1) {
                    vectorToNext = Vector3.Zero;
                }
                else {
                    vectorToNext = this[i + 1] - point;
                }

                PointInfo.Add(new VectorizedPolyshapePointInfo(vectorToPrevious, vectorToNext, distance));
                distance += vectorToNext.L;
            }
        }

        /// <summary>
        /// The loops in Intersects run to CountToCalc − 1, so Count yields Count − 1 segments and
        /// no closing edge.
        /// </summary>
        protected virtual int CountToCalc {
            get {
                return Count;
            }
        }

        /// <summary>
        /// True when any edge crosses polygon's edges or every vertex lies inside polygon.
        /// </summary>
        public bool IsIncludedIn (VectorizedPolygon polygon, Matrix3 transformingMatrix)
        {
            if (Intersects(polygon) || IsContainedIn(polygon)) {
                return true;
            }
            else {
                return false;
            }
        }

        /// 交差情報をリストに格納せずにVectorizedPolygonかVectorizedPolylineと交差判定します。
        public bool Intersects (VectorizedPolyline polyshape)
        {
            return Intersects(polyshape, null);
        }

        /// <summary>
        /// VectorizedPolygonかVectorizedPolylineと交差判定します。
        /// </summary>
        /// <param name="polyshape">このインスタンスから見て、交差判定の相手となる多角形</param>
        /// <param name="infoList">交差情報を格納するリスト。nullなら格納しません。</param>
        /// <returns>交差すればtrueを返します。infoListがnullのときは、最初の交差で他線分との交差判定を行わずに返します。</returns>
        public bool Intersects (VectorizedPolyline polyshape, List<VectorizedPolyshapeIntersectInfo>? infoList)
        {
            if (polyshape == null) {
                throw new ArgumentNullException();
            }

            if (Count == 0 || polyshape.Count == 0) {
                return false;
            }

            // 変換後の外接矩形
            var diffVectorToOther = TransformingMatrix * (RefUtmPoint - polyshape.RefUtmPoint);
            // diffVectorToOther shifts the other shape's points into this frame using only this
            // shape's matrix, so they line up when both shapes share that matrix. A gap between
            // the shifted boxes on X or Y means no crossing.
            var diffMin = Min - polyshape.Max + diffVectorToOther;
            var diffMax = Max - polyshape.Min + diffVectorToOther;

            if (diffMin.X > 0 || diffMax.X < 0 || diffMin.Y > 0 || diffMax.Y < 0) {
                return false;
            }

            bool isIntersected = false;
            // The outer loop walks this shape's edges and the inner loop the other's; the modulo
            // maps the end of a polygon's extra closing edge to vertex 0.
            for (int i = 0; i < CountToCalc - 1; i++) {
                Vector3 thisEdgePoint1 = this[i];
                Vector3 thisEdgePoint2 = this[(i + 1) % Count];
                Vector3 thisEdgeVector = thisEdgePoint2 - thisEdgePoint1;

                for (int j = 0; j < polyshape.CountToCalc - 1; j++) {
                    Vector3 otherEdgePoint1 = polyshape[j] - diffVectorToOther;
                    Vector3 otherEdgePoint2 = polyshape[(j + 1) % polyshape.Count] - diffVectorToOther;
                    Vector3 otherEdgeVector = otherEdgePoint2 - otherEdgePoint1;

                    Vector3 diffAmongPoints1_Other_This = otherEdgePoint1 - thisEdgePoint1;
                    Vector3 diffAmongPoints2_Other_This = otherEdgePoint2 - thisEdgePoint1;
                    Vector3 diffAmongPoints1_This_Other = thisEdgePoint1 - otherEdgePoint1;
                    Vector3 diffAmongPoints2_This_Other = thisEdgePoint2 - otherEdgePoint1;

                    // For flat XY input each cross product is pure Z, so each dot product is a
                    // product of Z values. A value ≤ 0 puts one edge's ends on opposite sides of,
                    // or on, the other edge's line, and both checks must hold.
                    Vector3 productOfThis_1 = Vector3.OuterProduct(thisEdgeVector, diffAmongPoints1_Other_This);
                    Vector3 productOfThis_2 = Vector3.OuterProduct(thisEdgeVector, diffAmongPoints2_Other_This);
                    Vector3 productOfOther_1 = Vector3.OuterProduct(otherEdgeVector, diffAmongPoints1_This_Other);
                    Vector3 productOfOther_2 = Vector3.OuterProduct(otherEdgeVector, diffAmongPoints2_This_Other);
                    double thisInnerProductXY = Vector3.InnerProduct(productOfThis_1, productOfThis_2);
                    double otherInnerProductXY = Vector3.InnerProduct(productOfOther_1, productOfOther_2);

                    if (thisInnerProductXY <= 0 && otherInnerProductXY <= 0) {
                        isIntersected = true;

                        if (infoList == null) {     // 情報を格納せずとも判定は成り立つ。
                            break;
                        }

                        // 交差情報記録

                        // 交差割合を計算
                        Vector3 thisEdgeVector2 = otherEdgePoint2 - thisEdgePoint2;
                        Vector3 diffAmongPoints1_Other_This2 = otherEdgePoint1 - thisEdgePoint2;
                        Vector3 diffAmongPoints1_This_Other2 = thisEdgePoint2 - otherEdgePoint2;
                        Vector3 diffAmongPoints2_This_Other2 = thisEdgePoint1 - otherEdgePoint2;
                        // Ratios come from triangle areas: the area for thisP1 with the other
                        // edge, over that plus the area for thisP2, is the fraction along this
                        // edge. For edges (0,0)–(4,0) and (1,−1)–(1,3), the areas are 4 and 12,
                        // giving 0.25, i.e. (1,0).
                        Vector3 productOfThis_1_2 = Vector3.OuterProduct(diffAmongPoints2_Other_This, diffAmongPoints1_Other_This);
                        Vector3 productOfThis_1_3 = Vector3.OuterProduct(thisEdgeVector2, diffAmongPoints1_Other_This2);
                        Vector3 productOfOther_1_2 = Vector3.OuterProduct(diffAmongPoints1_This_Other, diffAmongPoints2_This_Other);
                        Vector3 productOfOther_1_3 = Vector3.OuterProduct(diffAmongPoints1_This_Other2, diffAmongPoints2_This_Other2);

                        double thisIntersectVectorRatioOnThisEdge = productOfThis_1_2.L / (productOfThis_1_2.L + productOfThis_1_3.L);
                        double otherIntersectVectorRatioOnOtherEdge = productOfOther_1_2.L / (productOfOther_1_2.L + productOfOther_1_3.L);

                        if (!double.IsNaN(thisIntersectVectorRatioOnThisEdge) && !double.IsNaN(otherIntersectVectorRatioOnOtherEdge)) { // 線上で交差していないと、NaNが生じる。
                            VectorizedPolyshapeIntersectInfo info = new VectorizedPolyshapeIntersectInfo();
                            info.SourceShape = this;
                            info.SourceIndex = i;
                            info.SourceVectorRatio = (float)thisIntersectVectorRatioOnThisEdge;

                            info.ParamIndex = j;
                            info.ParamVectorRatio = (float)otherIntersectVectorRatioOnOtherEdge;

                            infoList.Add(info);
                        }
                    }
                }
                // Without a list the first crossing ends both loops; with a list every edge pair
                // is tested so all crossings are recorded.
                if (infoList == null) {
                    if (isIntersected) {
                        break;
                    }
                }
            }
            return isIntersected;
        }

        /// <summary>
        /// 最も近い点のインデックスを返す。
        /// </summary>
        /// <param name="point">距離の基準ベクトル。</param>
        /// <param name="startPointIndex">調査開始点インデックス。</param>
        /// <param name="endPointIndex">調査終了点インデックス。</param>
        public virtual void GetNearestPointIndex (Vector3 point, int startPointIndex, int endPointIndex, int step, bool detectFirstPeak, out int pointIndex, out double pointProjRatioToVectorToNext, out Vector3 offsetVector)
        {
            if (Count == 0) {
                throw new InvalidOperationException();
            }
            if (startPointIndex < 0 || startPointIndex >= Count) {
                throw new ArgumentOutOfRangeException();
            }
            if (endPointIndex < 0 || endPointIndex >= Count) {
                throw new ArgumentOutOfRangeException();
            }

            // Passing endPointIndex − 1 makes the scan cover start through end − 1. The internal
            // result can be start − 1, a candidate before the first scanned vertex, and is raised
            // back to start.
            GetNearestPointIndexInternal(point, startPointIndex, endPointIndex - 1, step, detectFirstPeak, out int? indextmp, out offsetVector, out pointProjRatioToVectorToNext);
            if (indextmp < startPointIndex) {
                indextmp = startPointIndex;
            }
            pointIndex = indextmp.Value;
        }

        /// <summary>
        /// 最も近い点のインデックスを返す。
        /// </summary>
        /// <param name="point">距離の基準ベクトル。</param>
        /// <param name="startPointIndex">調査開始点インデックス。</param>
        /// <param name="endPointIndex">調査終了点インデックス。</param>
        protected void GetNearestPointIndexInternal (Vector3 point, int startPointIndex, int endPointIndex, int step, bool detectFirstPeak, out int? minPointIndex, out Vector3 minOffsetVector, out double minPointProjRatioToVectorToNext)
        {
            Vector3 diffVector = Vector3.Zero, prevDiffVector = Vector3.Zero, prevVectorToNext = Vector3.Zero;
            VectorizedPolyshapePointInfo info = new VectorizedPolyshapePointInfo();
            Vector3 currentDiffV = Vector3.Zero, vectorToNext = Vector3.Zero, vectorToPrevious = Vector3.Zero;
            minPointIndex = null;
            minOffsetVector = Vector3.Zero;
            double minOffsetLength = 0;
            minPointProjRatioToVectorToNext = 0;
            // At each vertex, asks whether the target lies on the previous-edge side of the
            // vertex's bisector. If so, the edge from the previously visited vertex is a
            // candidate, measured by perpendicular offset. The smallest offset wins and is
            // recorded as i − 1, and detectFirstPeak stops at the first candidate.
            for (int i = startPointIndex; i <= endPointIndex; i += step) {
                prevDiffVector = diffVector;
                prevVectorToNext = vectorToNext;

                int iTmp = (i + Count) % Count;     // インデックスが範囲外となったとき
                info = PointInfo[iTmp];
                diffVector = point - this[iTmp];

                // 両端候補ある場合は最終端の前後も検査。
                vectorToNext = info.VectorToNext;
                // At an open end one neighbour vector is zero; mirroring the other makes the end
                // look like the middle of a straight line. A single-point line leaves both zero
                // and the check below ends the scan.
                if (vectorToNext == Vector3.Zero) {
                    vectorToNext = -1 * info.VectorToPrevious;
                }
                vectorToPrevious = info.VectorToPrevious;
                if (vectorToPrevious == Vector3.Zero) {
                    vectorToPrevious = -1 * vectorToNext;
                }

                if (vectorToNext == Vector3.Zero || vectorToPrevious == Vector3.Zero) {
                    break;
                }

                bool isNextSide = IsPreviousPointSide(diffVector, vectorToNext, vectorToPrevious);
                if (isNextSide) {
                    double currentPointProjRatio;
                    Vector3 currentOffsetVector = Vector3.Zero;
                    // On the first vertex nothing was visited before, so the offset is taken
                    // against this vertex's own next edge.
                    if (i == startPointIndex) {
                        currentOffsetVector = CalcOffsetVector(diffVector, vectorToNext, out currentPointProjRatio);
                    }
                    else {
                        currentOffsetVector = CalcOffsetVector(prevDiffVector, prevVectorToNext, out currentPointProjRatio);
                    }
                    if (minPointIndex == null || currentOffsetVector.L < minOffsetLength) {
                        minPointIndex = i - 1;
                        minOffsetVector = currentOffsetVector;
                        minOffsetLength = currentOffsetVector.L;
                        minPointProjRatioToVectorToNext = currentPointProjRatio;
                    }
                    if (detectFirstPeak) {
                        break;  // 1回目のピークが求まったので終了
                    }
                }
            }

            // With no candidate, falls back to endPointIndex, measured from the last visited
            // vertex along its next edge.
            if (minPointIndex == null) {
                minPointIndex = endPointIndex;
                minOffsetVector = CalcOffsetVector(diffVector, vectorToNext, out minPointProjRatioToVectorToNext);
            }
        }

        /// <summary>
        /// オフセットベクトルを計算する
        /// </summary>
        /// <param name="currentDiffV">次の点に向かわず、選択された点から目標の点(= 現在点。旧称)に向かって伸びるベクトル。</param>
        /// <param name="vectorToNext">頂点から次の頂点に向かって伸びてるベクトル。</param>
        /// <param name="currentPointProjRatio">currentDiffVをvectorToNextに射影したときの、vectorToNextに対する比率</param>
        /// <returns>currentDiffVからvectorToNextへの射影成分を除いたベクトル</returns>
        protected static Vector3 CalcOffsetVector (Vector3 currentDiffV, Vector3 vectorToNext, out double currentPointProjRatio)
        {
            double innerProduct = Vector3.InnerProduct(currentDiffV, vectorToNext);
            // For currentDiffV (2,3) and vectorToNext (4,0), the inner product is 8, the ratio
            // 8/16 = 0.5, the projection (2,0) and the offset (0,3); ratio 0 is the vertex and 1
            // the next one.
            currentPointProjRatio = innerProduct / Math.Pow(vectorToNext.L, 2.0);
            Vector3 vectorProj = vectorToNext * currentPointProjRatio;
            return currentDiffV - vectorProj;
        }

        /// <summary>
        /// currentDiffVがvectorToNextから伸びる平均ベクトルより、vectorToPreviousの伸びる方向に存在するかどうかを返す。
        /// </summary>
        /// <param name="currentDiffV">次の点に向かわず、選択された点から目標の点(= 現在点。旧称)に向かって伸びるベクトル。</param>
        /// <param name="vectorToNext">頂点から次の頂点に向かって伸びてるベクトル。</param>
        /// <param name="vectorToPrevious">頂点から前の頂点に向かって伸びてるベクトル。</param>
        protected static bool IsPreviousPointSide (Vector3 currentDiffV, Vector3 vectorToNext, Vector3 vectorToPrevious)
        {
            // The normalized sum of the two unit edge vectors bisects the corner; for collinear
            // edges it vanishes or lies along them, so vectorToNext turned 90° replaces it.
            var avgVector = (vectorToNext.Normalize() + vectorToPrevious.Normalize());
            var innerProductOfVectorsNextPrev = Vector3.InnerProductXY(vectorToNext, vectorToPrevious);
            var outerProductOfVectorsNextPrev = Vector3.OuterProductXY(vectorToNext, vectorToPrevious);
            if (outerProductOfVectorsNextPrev.Z == 0) {        // 直線状のとき
                avgVector = Matrix3.RotateAroundAxisZ(Math.PI / 2) * vectorToNext;
            }
            else {  // 折れ曲がっているとき
                avgVector = avgVector.Normalize();
            }
            var outerProductOfAvgAndLast = Vector3.OuterProductXY(avgVector, vectorToNext).Z;
            var outerProductOfAvgAndNow = Vector3.OuterProductXY(avgVector, currentDiffV).Z;      // 平均ベクトルを使って調べる場合
            // Negative when vectorToNext and currentDiffV lie on opposite sides of the dividing
            // line; a zero product gives false.
            if (outerProductOfAvgAndLast * outerProductOfAvgAndNow < 0) {      // 前の点より左
                return true;
            }
            return false;
        }

        /// <summary>
        /// With running distances 0, 5, 11, edge 1 has length 6, so (1, 0.5) gives 5 + 3 = 8.
        /// </summary>
        public double GetDistance (int pointIndex, double projRatio)
        {
            var info = PointInfo[pointIndex];
            return (info.DistanceFromStartPoint + info.LengthToNext * projRatio);
        }

        public void GetIndex (double distanceFromStart, out int index, out double indexProjection)
        {
            GetIndex(distanceFromStart, 0, PointInfo.Count - 1, out index, out indexProjection);
        }

        /// <summary>
        /// Inverse of GetDistance: finds the first vertex whose running distance reaches the target
        /// and steps back to that edge's start. With 0, 5, 11, distance 8 gives index 1 and ratio
        /// (8−5)/6 = 0.5. Beyond the end it keeps endIndex with ratio 0, and a negative distance
        /// gives index 0 with a negative ratio.
        /// </summary>
        public void GetIndex (double distanceFromStart, int startIndex, int endIndex, out int index, out double indexProjection)
        {
            if (Count == 0) {
                throw new InvalidOperationException();
            }

            bool determined = false;
            index = 0;
            VectorizedPolyshapePointInfo info;
            for (int i = startIndex; i <= endIndex; i++) {
                info = PointInfo[i];
                // A distance equal to a vertex's value stops there, so 5 yields edge 0 at ratio 1,
                // not vertex 1 at ratio 0.
                if (distanceFromStart <= info.DistanceFromStartPoint) {
                    index = (i <= 1) ? 0 : i - 1;           // 0か1を選ばず0と1の差で2番目にプロジェクションを採択するのは、PointInfo.Count > iで距離情報が無効データになる0が許容されてるから
                    determined = true;
                    break;
                }
            }
            index = (determined) ? index : endIndex;

            info = PointInfo[index];
            if (0 < info.LengthToNext) {
                indexProjection = (distanceFromStart - info.DistanceFromStartPoint) / info.LengthToNext;
            }
            else {
                indexProjection = 0;
            }
        }

        /// <summary>
        /// A ratio outside 0..1 extrapolates along that edge's line.
        /// </summary>
        public Vector3 GetPosition (int pointIndex, double projRatio)
        {
            return this[pointIndex] + PointInfo[pointIndex].VectorToNext * projRatio;
        }

        public Vector3 GetPositionFromDistance (double distanceFromStart)
        {
            return GetPositionFromDistance(distanceFromStart, 0, PointInfo.Count - 1);
        }

        /// <summary>
        /// With (0,0),(3,4),(3,10), distance 8 gives (3,4) + 0.5·(0,6) = (3,7); an empty line
        /// throws.
        /// </summary>
        public Vector3 GetPositionFromDistance (double distanceFromStart, int startIndex, int endIndex)
        {
            if (Count == 0) {
                throw new InvalidOperationException();
            }

            GetIndex(distanceFromStart, startIndex, endIndex, out int indexi, out double indexProjection);
            var info = PointInfo[indexi];
            return this[indexi] + indexProjection * info.VectorToNext;
        }
    }
}
