/*
 * Status with values 0 to 3: off, on, error indication and not available.
 */
namespace Aid.Messages.AgriBus
{
    public enum AutoDriveControlStatusEnum : int
    {
        Off = 0,
        On = 1,
        ErrorIndication = 2,
        NotAvailable = 3
    }
}
