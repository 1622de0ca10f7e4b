/*
 * Immutable per-vertex record built by the RefreshPointInfoList methods: vectors to the
 * neighbouring vertices, their lengths computed once in the constructor, and the running path
 * length from the first vertex. A zero vector marks a missing neighbour at an open end.
 */
using Aid.Geometry;
using System.Runtime.Serialization;

namespace Aid.GeoInfo
{
    /// Polyshape系クラスの各点周辺に関する情報を格納します。
    /// 本構造体のインスタンス生成はVectorizedPolylineのみが行うべきです。
    [DataContract]
    public struct VectorizedPolyshapePointInfo
    {
        public readonly Vector3 VectorToNext;
        public readonly double LengthToNext;
        public readonly Vector3 VectorToPrevious;
        public readonly double LengthToPrevious;
        public readonly double DistanceFromStartPoint;

        internal VectorizedPolyshapePointInfo (Vector3 vectorToPrevious, Vector3 vectorToNext, double distanceFromStartPoint)
        {
            VectorToPrevious = vectorToPrevious;
            LengthToPrevious = vectorToPrevious.L;
            VectorToNext = vectorToNext;
            LengthToNext = vectorToNext.L;
            DistanceFromStartPoint = distanceFromStartPoint;
        }
    }
}
