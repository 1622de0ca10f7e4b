/*
 * Auto-drive link state: no connection, not ready, connected or error, with values 0 to 3.
 */
namespace Aid.Messages.AgriBus
{
    public enum AutoDriveConnectionStatusEnum : int
    {
        NoConnection = 0,
        NotReady = 1,
        Connected = 2,
        Error = 3,
    }
}
