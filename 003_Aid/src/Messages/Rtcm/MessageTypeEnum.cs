/*
 * RTCM message numbers for the two stationary antenna reference point messages.
 */
namespace Aid.Messages.Rtcm
{
    public enum MessageTypeEnum : int
    {
        StationaryAntennaRefPointNoHeightInfo = 1005,
        StationaryAntennaRefPointWithHeightInfo = 1006,
    }
}
