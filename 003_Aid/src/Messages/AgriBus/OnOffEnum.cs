/*
 * Byte on/off flag whose upper-case and mixed-case names share the values 0 and 1.
 */
namespace Aid.Messages.AgriBus
{
    public enum OnOffEnum : byte
    {
        OFF = 0x00,
        ON = 0x01,
        Off = OFF,
        On = ON,
    }
}
