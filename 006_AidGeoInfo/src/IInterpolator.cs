namespace Aid.GeoInfo
{
    public interface IInterpolator
    {
        /// <summary>
        /// Returns a double for the point, given a shape and numeric attribute info.
        /// </summary>
        double Interpolate(
            Shape shape,
            UtmPoint point,
            NumericAttributeInfo numericAttributeInfo);
    }
}
