/*
 * Sync action for an item: do nothing, add, update or delete, with values 0 to 3.
 */
namespace Aid.AgriBusNavi.Sync
{
    public enum BehaviorOnSyncEnum : int
    {
        DoNothing = 0,
        Add = 1,
        Update = 2,
        Delete = 3,
    }
}
