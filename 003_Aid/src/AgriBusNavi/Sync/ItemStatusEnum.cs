/*
 * Item states for sync, running from Empty (0) to Deleted (5).
 */
namespace Aid.AgriBusNavi.Sync
{
    public enum ItemStatusEnum : int
    {
        Empty = 0,
        Loaded = 1,
        Unloaded = 2,
        RemoteStoring = 3,
        RemoteStored = 4,
        Deleted = 5,
    }
}
