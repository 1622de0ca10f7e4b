/*
 * Stores each UTM point as a Vector3 in a local frame, TransformingMatrix applied to its offset
 * from RefUtmPoint, and keeps an axis-aligned box Min/Max over them. Constructors build the list
 * from a Shape or copy another instance and then call Refresh. Later edits through Add, Insert,
 * SetUtmPointAt or the indexer leave the box stale until Refresh runs. Shapes with different
 * reference points are compared by shifting points by this shape's matrix times the difference of
 * the reference points, and the containment queries then call VectorizedPolygon.Contains.
 */
using Aid.Geometry;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;

namespace Aid.GeoInfo
{
    /// <summary>
    /// ポリゴン系クラスの基底クラス。与えられたUtm座標系の点を、与えられた行列を使って見やすくします。
    /// </summary>
    [DataContract]
    public abstract class VectorizedShape : IEnumerable
    {
        private List<Vector3> Points { get; set; }

        public UtmPoint RefUtmPoint { get; private set; }

        public Matrix3 TransformingMatrix { get; private set; }

        /// <summary>
        /// Stays at its default value for a shape built empty, since Refresh is not called then.
        /// </summary>
        public Vector3 Min { get; private set; }

        public Vector3 Max { get; private set; }

        public int Count {
            get {
                return Points.Count;
            }
        }

        public Vector3 this[int index] {
            get {
                return Points[index];
            }
            internal set {
                Points[index] = value;
            }
        }

        public VectorizedShape (Shape shape, UtmPoint refUtmPoint, bool allowOverlappedPoints)
            : this(shape, refUtmPoint, Matrix3.Identity, allowOverlappedPoints)
        {
        }

        /// <summary>
        /// Holds the source shape's lock while reading. With allowOverlappedPoints false, a point
        /// equal to the last kept point is skipped, so A, A, B, A becomes A, B, A; only neighbours
        /// are compared.
        /// </summary>
        public VectorizedShape (Shape? shape, UtmPoint refUtmPoint, Matrix3 transformingMatrix, bool allowOverlappedPoints)
        {
            RefUtmPoint = refUtmPoint;
            TransformingMatrix = transformingMatrix;
            if (shape == null || shape.Count == 0) {
                Points = new List<Vector3>();
                return;
            }
            lock (shape.GeoPointRemovingSyncRoot) {
                int count = shape.Count;
                Points = new List<Vector3>(count);
                Vector3? lastVector = null;
                for (int i = 0; i < count; i++) {
                    Vector3 v = GetVectoredPointOf(shape[i % count].UtmPoint);
                    if (lastVector.HasValue) {
                        var diffVector = v - lastVector.Value;
                        if (!allowOverlappedPoints && diffVector.L == 0) {
                            continue;
                        }
                        else {
                            lastVector = v;
                        }
                    }
                    else {
                        lastVector = v;
                    }
                    Points.Add(v);
                }
                Refresh();
            }
        }

        public object PointRemovingSyncRoot {
            get;
        } = new object();

        /// <summary>
        /// Copies the already-transformed vectors with the same reference point and matrix and the
        /// same duplicate rule; throws for a null or empty source.
        /// </summary>
        protected VectorizedShape (VectorizedShape originalShape, bool allowOverlappedPoints)
        {
            if (originalShape is null) {
                throw new ArgumentNullException("originalShape");
            }
            if (originalShape.Count == 0) {
                throw new ArgumentException();
            }

            RefUtmPoint = originalShape.RefUtmPoint;
            TransformingMatrix = originalShape.TransformingMatrix;
            int count = originalShape.Count;
            Points = new List<Vector3>(count);
            Vector3? lastVector = null;
            for (int i = 0; i < count; i++) {
                Vector3 v = originalShape[i];
                if (lastVector.HasValue) {
                    var diffVector = v - lastVector.Value;
                    if (!allowOverlappedPoints && diffVector.L == 0) {
                        continue;
                    }
                    else {
                        lastVector = v;
                    }
                }
                else {
                    lastVector = v;
                }
                Points.Add(v);
            }
            Refresh();
        }

        /// <summary>
        /// Maps the point into the local frame; the box and PointInfo are not updated here.
        /// </summary>
        public void SetUtmPointAt (int index, UtmPoint p)
        {
            if (index < 0 || Count <= index) {
                throw new ArgumentException();
            }
            this[index] = this.GetVectoredPointOf(p);
        }

        /// <summary>
        /// UTM座標基準点を更新します。
        /// 
        /// </summary>
        /// <param name="utmPoint">より身近なUTM座標基準点</param>
        public void UpdateRefUtmPoint (UtmPoint utmPoint)
        {
            // Subtracts the UTM difference from each stored vector, so with the identity matrix a
            // point stored as u − oldRef becomes u − newRef.
            var diff_utmP = utmPoint - RefUtmPoint;
            lock (PointRemovingSyncRoot) {
                for (int j = Count, i = 0; i < j; i++) {
                    Points[i] = Points[i] - diff_utmP;
                }
            }
            RefUtmPoint = utmPoint;
            Refresh();
        }

        /// <summary>
        /// Walks from last to first, seeding Min and Max from the first point visited and widening
        /// them per component; with no points the old box stays.
        /// </summary>
        public virtual void Refresh ()
        {
            lock (PointRemovingSyncRoot) {
                int count = Count;
                bool firstIsSet = true;
                for (int i = count - 1; -1 < i; i--) {
                    Vector3 point = Points[i];
                    if (firstIsSet) {
                        Max = Min = point;
                        firstIsSet = false;
                    }
                    else {
                        Min = new Vector3(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
                        Max = new Vector3(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
                    }
                }
            }
        }

        public int GetNearestPointIndex (UtmPoint utmPoint)
        {
            return GetNearestPointIndex(GetVectoredPointOf(utmPoint));
        }

        /// <summary>
        /// Returns 0 for an empty shape, and on ties keeps the lower index, since only a strictly
        /// smaller distance replaces the best.
        /// </summary>
        public int GetNearestPointIndex (Vector3 point)
        {
            int count = Points.Count;
            int returnIndex = 0;
            if (count > 0) {
                var diff = Points[0] - point;
                double minOfLength = diff.L;
                for (int i = 0; i < count; i++) {
                    var p = Points[i];
                    diff = p - point;
                    if (diff.L < minOfLength) {
                        returnIndex = i;
                        minOfLength = diff.L;
                    }
                }
            }
            return returnIndex;
        }

        /// <summary>
        /// The boundary is included: a point exactly r away is listed.
        /// </summary>
        public List<int> GetContainingPointIndexes (Vector3 point, double r)
        {
            List<int> indexes = new List<int>();
            for (int i = 0; i < Points.Count; i++) {
                if ((Points[i] - point).L <= r) {
                    indexes.Add(i);
                }
            }
            return indexes;
        }

        /// <summary>
        /// Each point is shifted into polygon's frame with this shape's matrix only, and the
        /// indexes polygon contains are collected.
        /// </summary>
        public List<int> GetContainingPointIndexes (VectorizedPolygon polygon)
        {
            // 相手ポリゴンの単位行列と見える条件下の自分のポイント単位行列を求める
            Vector3 diffVectorToOther = TransformingMatrix * (RefUtmPoint - polygon.RefUtmPoint);

            List<int> containingIndexes = new List<int>();
            for (int i = 0; i < Points.Count; i++) {
                // Points already carry the matrix, so they are used as stored.
                Vector3 vector = Points[i];
                if (polygon.Contains(vector + diffVectorToOther)) {
                    containingIndexes.Add(i);
                }
            }

            return containingIndexes;
        }

        /// <summary>
        /// An empty shape or polygon gives false, and a box gap rejects early.
        /// </summary>
        public bool IsIncludedIn (VectorizedPolygon polygon)
        {
            if (polygon is null) {
                throw new ArgumentNullException();
            }

            if (polygon.Count == 0 || Points.Count == 0) {
                return false;
            }

            var diffVectorToOther = TransformingMatrix * (RefUtmPoint - polygon.RefUtmPoint);
            var diffMin = Min - polygon.Max + diffVectorToOther;
            var diffMax = Max - polygon.Min + diffVectorToOther;

            if (diffMin.X > 0 || diffMax.X < 0 || diffMin.Y > 0 || diffMax.Y < 0) {
                return false;
            }

            bool isIncluded = true;
            for (int i = 0; i < Points.Count; i++) {
                Vector3 point = Points[i];
                // False as soon as one point is outside: every point must be inside.
                if (!polygon.Contains(point + diffVectorToOther)) {
                    isIncluded = false;
                    break;
                }
            }
            return isIncluded;
        }

        /// <summary>
        /// Same test as IsIncludedIn, reading points through the indexer;
        /// VectorizedPolyline.IsIncludedIn calls this virtual version.
        /// </summary>
        public virtual bool IsContainedIn (VectorizedPolygon? polygon)
        {
            if (polygon is null) {
                throw new ArgumentNullException();
            }

            if (polygon.Count == 0 || Count == 0) {
                return false;
            }

            var diffVectorToOther = TransformingMatrix * (RefUtmPoint - polygon.RefUtmPoint);
            var diffMin = Min - polygon.Max + diffVectorToOther;
            var diffMax = Max - polygon.Min + diffVectorToOther;

            if (diffMin.X > 0 || diffMax.X < 0 || diffMin.Y > 0 || diffMax.Y < 0) {
                return false;
            }

            bool isContained = true;
            for (int i = 0; i < Count; i++) {
                Vector3 point = this[i];
                if (!polygon.Contains(point + diffVectorToOther)) {
                    isContained = false;
                    break;
                }
            }
            return isContained;
        }

        /// <summary>
        /// GetOriginalPointOf reverses this mapping.
        /// </summary>
        public Vector3 GetVectoredPointOf (UtmPoint utmPoint)
        {
            var diffVectorToPoint = utmPoint - RefUtmPoint;
            return TransformingMatrix * diffVectorToPoint;
        }

        /// <summary>
        /// Returns null when the matrix has zero determinant; otherwise it applies the inverse and
        /// adds RefUtmPoint back.
        /// </summary>
        public UtmPoint? GetOriginalPointOf (Vector3 vector)
        {
            double delta = TransformingMatrix.Determinant;

            if (delta == 0) {
                return null;
            }

            Vector3 diffVectorToPoint = TransformingMatrix.Inverse * vector;
            return RefUtmPoint + diffVectorToPoint;
        }

        /// <summary>
        /// ポイントを追加します。
        /// </summary>
        /// <param name="utmPoint">追加するポイント</param>
        public virtual void Add (UtmPoint utmPoint)
        {
            Add(GetVectoredPointOf(utmPoint));
        }

        /// <summary>
        /// The vector must already be in the local frame.
        /// </summary>
        public virtual void Add (Vector3 v)
        {
            Points.Add(v);
        }

        /// <summary>
        /// ポイントを指定したインデックスに挿入します。
        /// </summary>
        /// <param name="index">挿入するインデックス</param>
        /// <param name="utmPoint">挿入するポイント</param>
        public virtual void Insert (int index, UtmPoint utmPoint)
        {
            Insert(index, GetVectoredPointOf(utmPoint));
        }

        public virtual void Insert (int index, Vector3 v)
        {
            Points.Insert(index, v);
        }

        /// <summary>
        /// Yields the stored local-frame vectors as boxed Vector3 values.
        /// </summary>
        public IEnumerator GetEnumerator ()
        {
            return ((IEnumerable)Points).GetEnumerator();
        }
    }
}
