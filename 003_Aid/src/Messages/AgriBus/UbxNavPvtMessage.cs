/*
 * Decodes one fixed 100-byte UBX frame (92-byte body) into fix flags, satellite count, DOP,
 * velocity, heading and horizontal accuracy. It also derives a single GnssStatus from the fix,
 * carrier-solution and differential bits. OverWriteWith validates the type, length and all six
 * header bytes, copies the message through the base, then decodes at fixed body offsets.
 */
using System;
namespace Aid.Messages.AgriBus;

using Aid.Geometry;
using Aid.Navigation;

/// <summary>
/// Position, velocity and time frame (UBX-NAV-PVT): fix state, satellites, DOP, heading of motion and velocity.
/// </summary>
public class UbxNavPvtMessage : AgriBusMessage
{
    #region Enums, structs
    /// <summary>
    /// Cast directly from the 2-bit carrSoln field. FixedSolution is an alias of Fixed, and value 3
    /// has no name.
    /// </summary>
    public enum CarrierPhaseRangeSolutionStatusEnum : byte { No = 0x00, Floating = 0x01, Fixed = 0x02, FixedSolution = Fixed }
    #endregion

    #region Constants
    public const byte UbxNavPvtMessagePayloadLength = 92;
    /// <summary>
    /// 92-byte body + 8 framing bytes = 100. UBLOX_MESSAGE_LENGTH equals the body length, not the
    /// frame length.
    /// </summary>
    public const byte UbxNavPvtMessageLength = 100;
    public const int UBLOX_MESSAGE_LENGTH = UbxNavPvtMessagePayloadLength;
    #endregion

    #region Fields
    public GnssProperties.GnssStatusEnum GnssStatus { get; private set; }
    public byte NumOfSats { get; private set; } = 0;
    public float Hdop { get; private set; } = 0;
    public float Heading { get; private set; } = 0;
    public float Velocity { get; private set; } = 0;
    public Vector3 VelocityVector { get; private set; }
    public uint HorizontalAccuracyEstimate { get; private set; } = 0;
    public CarrierPhaseRangeSolutionStatusEnum CarrierPhaseRangeSolutionStatus { get; private set; } = CarrierPhaseRangeSolutionStatusEnum.No;
    public bool GnssFixOk { get; private set; } = false;
    #endregion

    #region Constructor
    public UbxNavPvtMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Gnss1) { }
    public UbxNavPvtMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(UbxNavPvtMessageLength, MessageTypeEnum.ImuData, messageFunction, dstAddress, srcAddress)
    {
        // Sets the inherited timeout to 5000 ms.
        TimeoutTimeMs = 5000;
    }
    #endregion

    #region Function

    public override void UpdateBinaryData() { }

    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        // The UBX body starts after the 6-byte UBX header.
        ReadOnlySpan<byte> data = Payload[6..];
        // Body byte 21 holds the flags and byte 23 the satellite count. Velocities follow at 48,
        // 52 and 56, ground speed at 60 and heading of motion at 64.
        byte flags = data[21];
        NumOfSats = data[23];
        int velNorth = BitConverter.ToInt32(data[48..]);
        int velEast = BitConverter.ToInt32(data[52..]);
        int velDown = BitConverter.ToInt32(data[56..]);
        int gndSpeed = BitConverter.ToInt32(data[60..]);
        int headMot = BitConverter.ToInt32(data[64..]);
        HorizontalAccuracyEstimate = BitConverter.ToUInt32(data[40..]);
        // pDOP is scaled by 0.01; Hdop takes it.
        Hdop = BitConverter.ToUInt16(data[76..]) / 100.0f;
        // mm/s north, east, down into m/s east, north, up.
        VelocityVector = new Vector3(velEast / 1000.0, velNorth / 1000.0, -velDown / 1000.0);
        // mm/s to m/s: 1500 gives 1.5.
        Velocity = gndSpeed / 1000.0f;
        // headMot is clockwise in 1e-5 deg; headings here are counter-clockwise.
        Heading = -(headMot / 100000f);

        // Bit 0 gnssFixOK, bit 1 diffSoln, bits 7:6 carrSoln. An RTK solution reports 4 or 5 even with diffSoln set.
        GnssFixOk = (flags & 0x01) != 0;
        // Example: flags 0x83 has bit 0 set, bit 1 set and bits 7:6 equal to 2, so GnssFixOk is
        // true and the status is RtkFixed.
        int diffSoln = (flags >> 1) & 0x01;
        int carrSoln = (flags >> 6) & 0x03;
        CarrierPhaseRangeSolutionStatus = (CarrierPhaseRangeSolutionStatusEnum)carrSoln;
        // Order sets priority: no fix gives Invalid whatever the other bits say, and a carrier
        // solution outranks the differential flag. Example: headMot 9000000 gives Heading -90.
        GnssStatus = !GnssFixOk ? GnssProperties.GnssStatusEnum.Invalid
            : carrSoln == 2 ? GnssProperties.GnssStatusEnum.RtkFixed
            : carrSoln == 1 ? GnssProperties.GnssStatusEnum.RtkFloat
            : diffSoln == 1 ? GnssProperties.GnssStatusEnum.Dgps
            : GnssProperties.GnssStatusEnum.Single;
    }

    /// <summary>
    /// Type and length mismatches throw. Byte 4 must equal the 92-byte body length. A header
    /// mismatch leaves state unchanged.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg)
    {
        if (msg.MessageType != MessageTypeEnum.SerialData)
        {
            throw new ArgumentException();
        }
        else if (msg.PayloadLength != UbxNavPvtMessageLength)
        {
            throw new ArgumentException();
        }
        else if (msg.Payload[0] == 0xB5
            && msg.Payload[1] == 0x62
            && msg.Payload[2] == 0x01
            && msg.Payload[3] == 0x07
            && msg.Payload[4] == UbxNavPvtMessagePayloadLength
            && msg.Payload[5] == 0x00)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
    #endregion
}
