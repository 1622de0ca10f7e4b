/*
 * Records a track using attribute definitions supplied at construction, whose values come from the
 * public TrackPointAttribute dictionary. Each DoTasks recreates a missing track, refreshes the
 * status and appends points by the base rules, with no trimming.
 */
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.ModularComponent;
using Aid.Navigation;

namespace Aid.AgriBusNavi.Guidance
{
    public class TaskControllerModule : MobileModule
    {
        public GeoInfoModule FieldModule { get; set; } = null;

        public TaskControllerModule(NumericAttributeInfo[] attrInfo)
            : base(attrInfo)
        {
            this.CreateAndSetNewTrack();
        }

        public override void DoTasks(int elapsedTime, IPositionAndAttitudeHandler handler)
        {
            if (this.TrackModule == null)
            {
                this.CreateAndSetNewTrack();
            }

            this.UpdateMobileStatus(handler);
            this.UpdateTrackPoint();
        }
    }
}
