/*
 * Event data for a newly appended track point, pairing the point with the attribute elements that
 * the shape produced when the point was added.
 */
using System;
using Aid.GeoInfo;

namespace Aid.AgriBusNavi.Guidance
{
    public class TrackPointAddedEventArgs : EventArgs
    {
        public GeoPoint Point { get; private set; }
        public NumericAttributeElement AttributeElements { get; set; }

        public TrackPointAddedEventArgs(GeoPoint p, NumericAttributeElement attrElems)
        {
            this.Point = p;
            this.AttributeElements = attrElems;
        }
    }
}
