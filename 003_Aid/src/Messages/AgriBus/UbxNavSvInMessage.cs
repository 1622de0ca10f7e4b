/*
 * Decodes one fixed 48-byte UBX frame (40-byte body) into a mean accuracy and two status bytes.
 * OverWriteWith throws on a wrong type or length, and copies and decodes only when all six header
 * bytes match, including the body-length byte. Decoding is wrapped so that a short payload keeps
 * the previous values instead of throwing.
 */
using System;
namespace Aid.Messages.AgriBus;

using Aid.Geometry;
using Aid.Navigation;

public class UbxNavSvinMessage : AgriBusMessage
{
    #region Enums, structs
    /// <summary>
    /// Names the values of the raw Valid and Active bytes. The properties themselves stay typed as
    /// byte.
    /// </summary>
    public enum ValidEnum : byte { Invalid = 0, Valid = 1 }
    public enum ActiveEnum : byte { NotInProgress = 0, InProgress = 1 }
    #endregion

    #region Constants
    public const int UBLOX_MESSAGE_LENGTH = UbxPayloadLength;
    public const byte UbxPayloadLength = 40;
    /// <summary>
    /// 40 + 8 = 48. UBLOX_MESSAGE_LENGTH is the 40-byte body length, not the frame length.
    /// </summary>
    public const byte UbxMessageLength = UbxPayloadLength + 8;
    #endregion

    #region Fields
    // [00]    : version        : Message version [0:Current][1:Reserved]
    // [01-03] : reserved
    public uint MeanAcc { get; set; }        // Mean accuracy
    // [08-11] : duration
    // [12-15] : meanX
    // [16-19] : meanY
    // [20-23] : meanZ
    public byte Valid { get; set; }                  // Position validity flag
    /// <summary>
    /// Read from body byte 37, the byte after Valid at 36.
    /// </summary>
    public byte Active { get; set; }                 // Survey-in in progress flag
    #endregion

    #region Constructor
    public UbxNavSvinMessage() : base(UbxMessageLength) { }
    #endregion

    #region Function
    public override void UpdateBinaryData() { }
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        try
        {
            ReadOnlySpan<byte> _data = Payload[6..];
            // Body bytes 28..31 are assembled little-endian. Example: E8 03 00 00 gives 1000.
            MeanAcc = (uint)(_data[28] | _data[29] << 8 | _data[30] << 16 | _data[31] << 24);
            Valid = _data[36];
            Active = _data[37];
        }
        catch
        {
        }
    }
    /// <summary>
    /// Byte 4 must equal 40. Only type and length mismatches throw.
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
            && msg.Payload[3] == 0x3B
            && msg.Payload[4] == UbxPayloadLength
            && msg.Payload[5] == 0x00)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
    #endregion
}
