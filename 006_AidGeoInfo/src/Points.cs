namespace Aid.GeoInfo
{
    /// <summary>Loose points with attributes (a track, a point cloud).</summary>
    public class Points : Shape
    {
        public Points()
            : base(null)
        {
        }

        public Points(Dictionary<string, NumericAttributeInfo> numericAttributeInfo)
            : base(numericAttributeInfo)
        {
        }
    }

    /// <summary>Points laid out on a grid; read back from TSV by its type name.</summary>
    public class GridPoints : Points
    {
    }

    /// <summary>An open chain of points (a guidance line, a route).</summary>
    public class Polyline : Points
    {
        public Polyline()
        {
        }

        public Polyline(Dictionary<string, NumericAttributeInfo> numericAttributeInfo)
            : base(numericAttributeInfo)
        {
        }
    }

    /// <summary>A closed outline (a field boundary): the last point joins the first.</summary>
    public class Polygon : Polyline
    {
        /// <summary>Signed area in the UTM XY plane, m²: positive when the points run counter-clockwise.</summary>
        public double AreaXY => new VectorizedPolygon(this, true).Area;
    }
}
