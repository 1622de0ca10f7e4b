/*
 * PTO engagement status with values 0 to 3, where 2 and 3 mean error and not available.
 */
using System.Text.Json.Serialization;

namespace Aid.Messages.AgriBus
{
    public enum AutoDrivePtoEngagementStatusEnum : int
    {
        Disengaged = 0,
        Engaged = 1,
        ErrorIndication = 2,
        NotAvailable = 3
    }
}
