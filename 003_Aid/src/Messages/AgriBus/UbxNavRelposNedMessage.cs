/*
 * Decodes a UBX relative-position frame in either version 0 (40-byte body) or version 1 (64-byte
 * body). OverWriteWith reads the version from payload byte 6 and derives the expected frame and
 * body lengths from it. It throws on an unknown version or a length mismatch, and copies and
 * decodes only when the header matches. UpdateFromBinaryData reads the flag word at a
 * version-specific offset, unpacks its bits into status properties, and maps the carrier solution
 * to a moving-baseline HeadingStatus. Only a fixed version-1 solution gets a heading, normalized
 * into [-180, 180] degrees and sign-flipped.
 */
using System;
namespace Aid.Messages.AgriBus;

using Aid.Navigation;

public class UbxNavRelposNedMessage : AgriBusMessage
{
    #region Enums, structs
    #endregion

    #region Constants
    /// <summary>
    /// Frame lengths are the body lengths plus 8: 40 gives 48 and 64 gives 72.
    /// </summary>
    public const byte UbxNavRelposNedMessagePayloadLengthV0 = 40;
    public const byte UbxNavRelposNedMessagePayloadLengthV1 = 64;
    public const byte UbxNavRelposNedMessageLengthV0 = 48;
    public const byte UbxNavRelposNedMessageLengthV1 = 72;
    #endregion

    #region Fields
    public bool GnssFixOK { get; private set; }             // A valid fix (i.e. within DOP & accuracy masks)
    public bool DiffSolution { get; private set; }          // Differential corrections were applied
    public bool RelativePosisionValid { get; private set; } // Relative position components and accuracies are valid
    public uint CarrerPhaseSolution { get; private set; }   // Carrier phase range solution status: 0:No, 1:Float, 2:Fix
    public bool IsMovingBaseLineMode { get; private set; }  // Moving base mode
    public bool RefPosisionMiss { get; private set; }       // Extrapolated reference position was used to compute moving baseline solution this epoch
    public bool RefObservationMiss { get; private set; }    // Extrapolated reference observations were used to compute moving baseline solution this epoch
    public GnssMblStatusEnum HeadingStatus { get; private set; }
    public float? Heading { get; private set; } = null;
    #endregion

    #region Constructor
    public UbxNavRelposNedMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Gnss1) { }
    /// <summary>
    /// Sized for the longer version-1 frame. Default route is a Value message addressed to App from
    /// Gnss1.
    /// </summary>
    public UbxNavRelposNedMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(UbxNavRelposNedMessageLengthV1, MessageTypeEnum.ImuData, messageFunction, dstAddress, srcAddress)
    {
        // Sets the inherited timeout to 2500 ms.
        TimeoutTimeMs = 2500;
    }
    #endregion

    #region Function
    public override void UpdateBinaryData() { }
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        ReadOnlySpan<byte> buffer = Payload[6..];
        // Version is body byte 0, the same byte OverWriteWith reads as payload byte 6.
        byte _version = buffer[0];
        // Body bytes 24 to 27 hold heading in 1e-5 degree units in version 1 only; version 0 has
        // an accuracy field there, so heading is not used for version 0.
        int _headVeh = BitConverter.ToInt32(buffer[24..]);

        // Flags sit at body 36 in version 0 and body 60 in version 1. Any other version keeps 0,
        // so every flag is false, HeadingStatus is None and Heading is null.
        uint _flags = 0;
        switch (_version)
        {
            case 0:
                _flags = BitConverter.ToUInt32(buffer[36..]);
                break;
            case 1:
                _flags = BitConverter.ToUInt32(buffer[60..]);
                break;
            default:
                break;

        }
        this.GnssFixOK = (_flags & 1) != 0x00;                              //[0]
        this.DiffSolution = (_flags & 2) != 0x00;                           //[1]
        this.RelativePosisionValid = (_flags & 4) != 0x00;                  //[2]
        // Bits 3 and 4 shifted down give 0 to 3.
        this.CarrerPhaseSolution = (_flags >> 3) & 3;                       //[3-4]
        this.IsMovingBaseLineMode = (_flags & 32) != 0x00;                  //[5]
        this.RefPosisionMiss = (_flags & 64) != 0x00;                       //[6]
        this.RefObservationMiss = (_flags & 128) != 0x00;                   //[7]
        // Reset first so that a frame with invalid relative position never keeps the previous
        // status.
        this.HeadingStatus = GnssMblStatusEnum.None;
        if (!RelativePosisionValid)
        {
            HeadingStatus = GnssMblStatusEnum.None;
        }
        else
        {
            // Carrier value 3 has no mapping and falls back to None.
            switch (CarrerPhaseSolution)
            {
                case 0: HeadingStatus = GnssMblStatusEnum.Diff; break;
                case 1: HeadingStatus = GnssMblStatusEnum.Float; break;
                case 2: HeadingStatus = GnssMblStatusEnum.Fixed; break;
                default: HeadingStatus = GnssMblStatusEnum.None; break;
            }
        }
        // From vehicle view
        this.Heading = null;
        // Heading is given only with a fixed carrier solution in version 1; float, differential
        // or version 0 leave it null.
        if (this.HeadingStatus == GnssMblStatusEnum.Fixed && _version == 1)
        {
            // Example: headVeh 27000000 gives 270, which is over 180, so 270 - 360 = -90, then
            // negated to 90. Example: -20000000 gives -200, so -200 + 360 = 160, then -160.
            // Exactly 180 is not over 180 and becomes -180.
            this.Heading = (_headVeh * 1e-5f) % 360;
            if (180 < Math.Abs((float)this.Heading))
            {
                // Math.Sign picks the direction: positive values lose 360 and negative values gain
                // 360.
                this.Heading = this.Heading + (-1) * Math.Sign((float)this.Heading) * 360;
            }
            // Flips the sign, as the NAV-PVT heading does.
            this.Heading = this.Heading * (-1);
        }
    }
    /// <summary>
    /// Checks run in order: type, a minimum of 48 bytes so payload[6] exists, version, the exact
    /// length for that version, then the header. Only a header mismatch returns silently.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg)
    {
        if (msg.MessageType != MessageTypeEnum.SerialData)
        {
            throw new ArgumentException();
        }
        else if (msg.PayloadLength < UbxNavRelposNedMessageLengthV0)
        {
            throw new ArgumentException();
        }
        else
        {
            int _payloadLength; int _messageLength;
            switch (msg.Payload[6])
            {
                case 0: // Version: 0
                    _messageLength = UbxNavRelposNedMessageLengthV0;
                    _payloadLength = UbxNavRelposNedMessagePayloadLengthV0; break;
                case 1: // Version: 1
                    _messageLength = UbxNavRelposNedMessageLengthV1;
                    _payloadLength = UbxNavRelposNedMessagePayloadLengthV1; break;
                default:
                    throw new ArgumentException();
            }
            if (msg.PayloadLength != _messageLength)
            {
                throw new ArgumentException();
            }
            else if (msg.Payload[0] == 0xB5
                && msg.Payload[1] == 0x62
                && msg.Payload[2] == 0x01
                && msg.Payload[3] == 0x3C
                && msg.Payload[4] == _payloadLength
                && msg.Payload[5] == 0x00)
            {
                base.OverWriteWith(msg);
                UpdateFromBinaryData();
            }
        }
    }
    #endregion
}
