using Aid.AgriBusNavi.Sync;
using Aid.GeoInfo;

namespace Aid.AgriBusNavi;

/// <summary>A field: a GeoInfoItem whose module holds the field boundary as a Polygon.</summary>
public class FieldItem : GeoInfoItem
{
    public FieldItem(GeoInfoModule mod, string connectUserName, string sessionId,
        BehaviorOnSyncEnum behaviorOnSaveToStorage, BehaviorOnSyncEnum behaviorOnSyncConnect, bool forDemo)
        : base(mod, connectUserName, sessionId, behaviorOnSaveToStorage, behaviorOnSyncConnect, forDemo)
    {
    }
}
