/*
 * Accepts one fixed UBX frame of 36 bytes (28-byte body) carried as AgriBus serial data, and
 * extracts only the 32-bit position accuracy. OverWriteWith throws on a wrong type or length,
 * copies only when the six header bytes match, then decodes.
 */
using System;
namespace Aid.Messages.AgriBus;

public class UbxNavHpposEcefMessage : AgriBusMessage
{
    #region Enums, structs
    #endregion

    #region Constants
    /// <summary>
    /// 28-byte body + 6 header + 2 checksum = 36. The header check compares byte 4 with 0x1C, which
    /// is 28.
    /// </summary>
    public const byte UbxPayloadLength = 28;
    public const byte UbxMessageLength = 36;
    #endregion

    #region field
    public uint PAcc { get; set; }
    #endregion

    #region Constructor
    /// <summary>
    /// Receive-side constructor: only sizes the payload.
    /// </summary>
    public UbxNavHpposEcefMessage() : base(UbxMessageLength) { }
    #endregion

    #region Function
    public override void UpdateBinaryData() { }
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        ReadOnlySpan<byte> _data = Payload[6..];
        // Body bytes 24..27 are assembled little-endian by hand. Example: 10 27 00 00 gives 0x2710
        // = 10000.
        PAcc = (uint)(_data[24] | _data[25] << 8 | _data[26] << 16 | _data[27] << 24);
    }
    /// <summary>
    /// A type or length mismatch throws. A header mismatch returns without copying, keeping the
    /// previous PAcc.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg)
    {
        if (msg.MessageType != MessageTypeEnum.SerialData)
        {
            throw new ArgumentException();
        }
        else if (msg.PayloadLength != UbxMessageLength)
        {
            throw new ArgumentException();
        }
        else if (msg.Payload[0] == 0xB5
            && msg.Payload[1] == 0x62
            && msg.Payload[2] == 0x01
            && msg.Payload[3] == 0x13
            && msg.Payload[4] == 0x1C
            && msg.Payload[5] == 0x00)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
    #endregion
}
