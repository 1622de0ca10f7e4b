/*
 * Selects 540 rpm (0) or 1000 rpm (1), with 3 meaning don't care.
 */
using System.Text.Json.Serialization;

namespace Aid.Messages.AgriBus
{
    public enum AutoDrivePtoModeCommandEnum : int
    {
        Rpm540 = 0,
        Rpm1000 = 1,
        DontCare = 3
    }
}
