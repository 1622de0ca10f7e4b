/*
 * Event data for TrackCreated, handing subscribers the newly created track module before the
 * caller has stored it.
 */
using System;

using Aid.GeoInfo;

namespace Aid.AgriBusNavi.Guidance
{
    public class TrackCreatedEventArgs : EventArgs
    {
        public GeoInfoModule CreatedTrackModule { get; private set; }

        public TrackCreatedEventArgs(GeoInfoModule createdTrackModule)
            : base()
        {
            this.CreatedTrackModule = createdTrackModule;
        }
    }
}
