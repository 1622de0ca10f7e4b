/*
 * Carries the reference line item that a reference-line event concerns, set once at construction.
 */
using System;

using Aid.Utility;
using Aid.Geometry;
using Aid.GeoInfo;

namespace Aid.AgriBusNavi.Guidance
{
    public class RefLineEventArgs : EventArgs
    {
        public RefLineItem RefLine { get; private set; }

        public RefLineEventArgs(RefLineItem refLine)
            : base()
        {
            this.RefLine = refLine;
        }
    }
}
