/*
 * Accepts one fixed 44-byte UBX frame (36-byte body, header length byte 0x24) carried as AgriBus
 * serial data, and otherwise relies on the base for decoding. OverWriteWith throws on a wrong type
 * or length, and copies and calls UpdateFromBinaryData only when all six header bytes match.
 * LatLonPoint and UtmPoint start at Zero.
 */
using System;
namespace Aid.Messages.AgriBus;

using Aid.GeoInfo;

public class UbxNavHpposLlhMessage : AgriBusMessage
{
    #region Enums, structs
    #endregion

    #region Constants
    public const byte UbxNavHpposLlhMessagePayloadLength = 36;
    /// <summary>
    /// 36-byte body + 6 header + 2 checksum = 44.
    /// </summary>
    public const byte UbxNavHpposLlhMessageLength = 44;
    #endregion

    #region Fields
    public LatLonPoint LatLonPoint { get;private set; } = LatLonPoint.Zero;        // Observed position
    public UtmPoint UtmPoint { get; private set; } = UtmPoint.Zero;             // Observed position
    #endregion

    #region Constructor
    /// <summary>
    /// Default route: a Value message addressed to App from Gnss1.
    /// </summary>
    public UbxNavHpposLlhMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Gnss1) { }
    public UbxNavHpposLlhMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(UbxNavHpposLlhMessageLength, MessageTypeEnum.ImuData, messageFunction, dstAddress, srcAddress)
    {
        // Sets the inherited timeout to 3000 ms.
        TimeoutTimeMs = 3000;
    }
    #endregion

    #region Function
    public override void UpdateBinaryData() { }
    /// <summary>
    /// Same check order as the other UBX wrappers: type, exact length, then header bytes. A header
    /// mismatch is ignored without throwing.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg)
    {
        if (msg.MessageType != MessageTypeEnum.SerialData)
        {
            throw new ArgumentException();
        }
        else if (msg.PayloadLength != UbxNavHpposLlhMessageLength)
        {
            throw new ArgumentException();
        }
        else if (msg.Payload[0] == 0xB5
            && msg.Payload[1] == 0x62
            && msg.Payload[2] == 0x01
            && msg.Payload[3] == 0x14
            && msg.Payload[4] == 0x24
            && msg.Payload[5] == 0x00)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
    #endregion
}
