/*
 * Adds no members of its own: both constructors pass their arguments straight to VectorizedShape,
 * and VectorizedPolyline and VectorizedPolygon build on this class.
 */
using Aid.Geometry;
using System.Runtime.Serialization;

namespace Aid.GeoInfo
{
    [DataContract]
    public class VectorizedPoints : VectorizedShape
    {
        public VectorizedPoints (Shape? shape, UtmPoint refUtmPoint, Matrix3 transformingMatrix, bool allowOverlappedPoints)
            : base(shape, refUtmPoint, transformingMatrix, allowOverlappedPoints)
        {
        }

        protected VectorizedPoints (VectorizedShape originalShape, bool allowOverlappedPoints)
            : base(originalShape, allowOverlappedPoints)
        {
        }
    }
}
