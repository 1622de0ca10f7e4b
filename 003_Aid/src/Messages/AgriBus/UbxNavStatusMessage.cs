/*
 * Accepts one fixed 24-byte UBX frame (16-byte body) as AgriBus serial data and keeps only the
 * two-bit carrier-solution field from body byte 7. OverWriteWith throws on a wrong type or length,
 * and copies and decodes only when all six header bytes match.
 */
using System;
namespace Aid.Messages.AgriBus;

using Aid.Navigation;

public class UbxNavStatusMessage : AgriBusMessage
{
    #region Enums, structs
    #endregion

    #region Constants
    public const byte UbxPayloadLength = 16;
    /// <summary>
    /// 16-byte body + 8 framing bytes = 24. The header check compares byte 4 with 0x10, which is
    /// 16.
    /// </summary>
    public const byte UbxMessageLength = 24;
    #endregion

    #region Fields
    // [0-3]   : iTOW
    // [4]     : gpsFix
    // [5]     : flags
    /*
        [5]  : gpsFxOk
        [5]  : diffSoln
        [5]  : wknSet
        [5]  : towSet
    */
    // [6]     : fixStat
    // [7]     : flags2
    public byte CarrSoln { get; private set; }    // Carrier phase range solution status
    /*
        [7]  : psmState
        [7]  : spoofDetState
        [7]  : reserved1
        [7]  : carrSoln
    */
    // [8-11]  : ttff
    // [12-15] : msss

    #endregion

    #region Constructor
    public UbxNavStatusMessage() : base(UbxMessageLength) { }
    #endregion

    #region Function
    public override void UpdateBinaryData() { }
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();
        ReadOnlySpan<byte> _data = Payload[6..];
        // Masks bits 7:6, then shifts them down. Example: 0x80 gives 2 and 0xC0 gives 3.
        this.CarrSoln = (byte)((_data[7] & 0b11000000) >> 6);     //[7] : carrSoln
    }
    /// <summary>
    /// A type or length mismatch throws. A header mismatch leaves CarrSoln unchanged.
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
            && msg.Payload[3] == 0x03
            && msg.Payload[4] == 0x10
            && msg.Payload[5] == 0x00)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
    #endregion
}
