/*
 * Decodes one fixed 44-byte UBX frame (36-byte body) into a velocity vector in m/s, 2D and 3D
 * speeds, and a heading in degrees. OverWriteWith throws on a wrong type or length, and copies and
 * decodes only when all six header bytes match. Values are read at fixed body offsets with
 * BitConverter.
 */
using System;
namespace Aid.Messages.AgriBus;

using Aid.Geometry;

public class UbxNavVelNedMessage : AgriBusMessage
{
    #region Enums, structs
    #endregion

    #region Constants
    public const byte UbxNavVelNedPayloadLength = 36;
    /// <summary>
    /// 36-byte body + 8 framing bytes = 44.
    /// </summary>
    public const byte UbxNavVelNedMessageLength = 44;
    #endregion

    #region Fields
    public Vector3 Velocity {  get; private set; }     // Vector3 (X, Y, Z) speed [m/s]
    public float ScalarVeocity2D { get; private set; } = 0;     // Scalar velocity [m/s]
    public float ScalarVeocity3D { get; private set; } = 0;     // Scalar velocity [m/s]
    public float Heading { get; private set; } = 0;              // Heading [degree]
    #endregion

    #region Constructor
    /// <summary>
    /// Default route: a Value message addressed to App from Gnss1. No timeout is set, unlike the
    /// other GNSS wrappers.
    /// </summary>
    public UbxNavVelNedMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Gnss1) { }
    public UbxNavVelNedMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(UbxNavVelNedMessageLength, MessageTypeEnum.ImuData, messageFunction, dstAddress, srcAddress)
    {
    }

    #endregion

    #region Function
    public override void UpdateBinaryData() { }  // Not necessary
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        ReadOnlySpan<byte> _data = Payload[6..];
        // Body offsets: north, east and down at 4, 8 and 12, 3D speed at 16, ground speed at 20
        // and heading at 24.
        int _velN = BitConverter.ToInt32(_data[4..]);
        int _velE = BitConverter.ToInt32(_data[8..]);
        int _velD = BitConverter.ToInt32(_data[12..]);
        uint _speed3D = BitConverter.ToUInt32(_data[16..]);
        uint _speed2D = BitConverter.ToUInt32(_data[20..]);
        int _headVeh = BitConverter.ToInt32(_data[24..]);


        // Reordered to east, north, up, with down negated, and scaled by 0.01. Example: velN 250
        // gives Y 2.5.
        this.Velocity = new Vector3(_velE * 0.01, _velN * 0.01, -_velD * 0.01);
        this.ScalarVeocity3D = (float)_speed3D / 100;
        this.ScalarVeocity2D = (float)_speed2D / 100;
        // Scaled by 1e-5 with no sign flip: 9000000 gives 90.0.
        this.Heading = _headVeh / 100000.0f;
    }
    /// <summary>
    /// Same check order as the other wrappers: type, length, then header. A header mismatch is
    /// ignored.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg)
    {
        if (msg.MessageType != MessageTypeEnum.SerialData)
        {
            throw new ArgumentException();
        }
        else if (msg.PayloadLength != UbxNavVelNedMessageLength)
        {
            throw new ArgumentException();
        }
        else if (msg.Payload[0] == 0xB5
            && msg.Payload[1] == 0x62
            && msg.Payload[2] == 0x01
            && msg.Payload[3] == 0x12
            && msg.Payload[4] == UbxNavVelNedPayloadLength
            && msg.Payload[5] == 0x00)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }

    #endregion
}
