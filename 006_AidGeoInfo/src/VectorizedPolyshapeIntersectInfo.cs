/*
 * Records one crossing found by Intersects: for each shape, the edge's start index and the
 * fraction along that edge where the edges meet.
 */
using Aid.Geometry;
using System.Runtime.Serialization;

namespace Aid.GeoInfo
{
    [DataContract]
    public struct VectorizedPolyshapeIntersectInfo
    {
        public VectorizedPolyline SourceShape { get; set; }

        public int SourceIndex { get; set; }

        public float SourceVectorRatio { get; set; }

        public int ParamIndex { get; set; }

        public float ParamVectorRatio { get; set; }
    }
}
