/*
 * Eco-mode command: 0 is disengaged, 1 is engaged and 3 is don't care.
 */
using System.Text.Json.Serialization;

namespace Aid.Messages.AgriBus
{
    public enum AutoDrivePtoEcoModeCommandEnum : int
    {
        Disengaged = 0,
        Engaged = 1,
        DontCare = 3
    }
}
