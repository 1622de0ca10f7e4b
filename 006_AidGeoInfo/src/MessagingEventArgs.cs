namespace Aid.GeoInfo
{
    /// <summary>Base of the events a shape and its points raise.</summary>
    public class MessagingEventArgs : EventArgs
    {
    }

    /// <summary>An attribute was added to, removed from or renamed in a shape.</summary>
    public class NumericAttributeInfoMessagingEventArgs : MessagingEventArgs
    {
        public NumericAttributeInfoMessagingEventArgs(NumericAttributeInfo numericAttributeInfo)
        {
            NumericAttributeInfo = numericAttributeInfo;
        }

        public NumericAttributeInfo NumericAttributeInfo { get; }
    }

    /// <summary>The value of an attribute at a point changed from LastValue to Value.</summary>
    public class NumericAttributeChangedMessagingEventArgs : MessagingEventArgs
    {
        public NumericAttributeChangedMessagingEventArgs(GeoPoint point, NumericAttributeInfo numericAttributeInfo, float value, float lastValue)
        {
            Point = point;
            NumericAttributeInfo = numericAttributeInfo;
            Value = value;
            LastValue = lastValue;
        }

        public GeoPoint Point { get; }
        public NumericAttributeInfo NumericAttributeInfo { get; }
        public float Value { get; }
        public float LastValue { get; }
    }

    /// <summary>
    /// A point was added at, or is being removed from, Index. AttributeInfo and Attributes are the attributes the
    /// caller gave with the point (null when none).
    /// </summary>
    public class GeoPointMessagingEventArgs : MessagingEventArgs
    {
        public GeoPointMessagingEventArgs(int index, GeoPoint point,
            Dictionary<string, NumericAttributeInfo> attributeInfo, Dictionary<NumericAttributeInfo, float> attributes)
        {
            Index = index;
            Point = point;
            AttributeInfo = attributeInfo;
            Attributes = attributes;
        }

        public int Index { get; }
        public GeoPoint Point { get; }
        public Dictionary<string, NumericAttributeInfo> AttributeInfo { get; }
        public Dictionary<NumericAttributeInfo, float> Attributes { get; }
    }

    /// <summary>A point moved from LastUtmPoint to UtmPoint.</summary>
    public class GeoPointPositionChangedMessagingEventArgs : MessagingEventArgs
    {
        public GeoPointPositionChangedMessagingEventArgs(UtmPoint utmPoint, UtmPoint lastUtmPoint)
        {
            UtmPoint = utmPoint;
            LastUtmPoint = lastUtmPoint;
        }

        public UtmPoint UtmPoint { get; }
        public UtmPoint LastUtmPoint { get; }
    }

    /// <summary>A shape is about to drop all its points.</summary>
    public class ShapeClearingMessagingEventArgs : MessagingEventArgs
    {
    }
}
