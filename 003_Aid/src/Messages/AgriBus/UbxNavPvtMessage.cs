using System;
namespace Aid.Messages.AgriBus;

using Aid.Geometry;
using Aid.Navigation;

/// <summary>
/// Position, velocity and time frame; fields keep their defaults because this class does not parse
/// the body.
/// </summary>
public class UbxNavPvtMessage : AgriBusMessage
{
    #region Enums, structs
    public enum CarrierPhaseRangeSolutionStatusEnum : byte { No = 0x00, Floating = 0x01, Fixed = 0x02 }
    #endregion

    #region Constants
    public const byte UbxNavPvtMessagePayloadLength = 92;
    public const byte UbxNavPvtMessageLength = 100;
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
        // Timeout set to 5 s.
        TimeoutTimeMs = 5000;
    }
    #endregion

    #region Function

    public override void UpdateBinaryData() { }
    public override void OverWriteWith(AgriBusMessage msg)
    {
        // Type and total length 100 are checked first and throw; header bytes must also show body
        // length 92.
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
