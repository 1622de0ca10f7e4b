/*
 * Builds a UBX CFG-VALGET poll for one configuration key, wrapped as an AgriBus serial-data
 * command from App to Gnss1, and decodes VALGET responses. The polling constructor writes the UBX
 * frame, then its two-byte checksum, then calls UpdateCrc24, so the outer CRC covers the finished
 * bytes. UpdateFromBinaryData walks the response's key/value list using the size code in each key.
 * It keeps only the TMODE mode, with its previous value, and the fixed-position accuracy.
 */
namespace Aid.Messages.AgriBus;

using System;
using Aid.Messages.Ubx;

public class UbxCfgValgetMessage : AgriBusMessage
{
    #region Enums, structs
    /// <summary>
    /// Names TMODE mode values 0 to 2. The decoded mode is stored as a raw byte in
    /// TmodeModeCurrentValue.
    /// </summary>
    public enum TmodeModeEnum : byte { Disabled = 0, SurveyIn = 1, FixedMode = 2 }
    #endregion
    #region Constants
    /// <summary>
    /// A 256-byte UBX body plus 6 header bytes and 2 checksum bytes gives the 264-byte receive
    /// size.
    /// </summary>
    public const int UbxPayloadLength = 256;
    public const int UbxMessageLength = 264;
    /// <summary>
    /// 6 header bytes + 8 body bytes (version, layer, position, key) + 2 checksum bytes = 16.
    /// </summary>
    private const int UbxCfgValGetPollingMessageLength = 16;
    #endregion
    #region field
    /// <summary>
    /// Stays null until the first response carrying the TMODE mode key. After that it trails
    /// TmodeModeCurrentValue by one response.
    /// </summary>
    public byte? TmodeModePreviousValue { get; set; }
    public byte TmodeModeCurrentValue { get; set; }
    public uint TmodeFixedPosAccValue { get; set; }

    #endregion

    #region Constructer
    /// <summary>
    /// Receive-side constructor: only sizes the payload, for use with OverWriteWith.
    /// </summary>
    public UbxCfgValgetMessage() : base(UbxMessageLength) { }
    public UbxCfgValgetMessage(UbxCfgKeyEnum pollingKey) : base(UbxCfgValGetPollingMessageLength, MessageTypeEnum.SerialData, MessageFunctionEnum.Command, AddressEnum.Gnss1, AddressEnum.App)
    {
        UpdateBinaryData();

        // UBX sync characters.
        Payload[0] = 0xB5;
        Payload[1] = 0x62;
        Payload[2] = (byte)UbloxMessage.UbxClass.CFG;
        Payload[3] = (byte)UbloxMessage.CFG.VALGET;
        // Body length 8, little-endian in bytes 4 and 5. Bytes 6 to 9 are version, layer and two
        // position bytes, all zero.
        Payload[4] = 8;
        Payload[5] = 0;
        Payload[6] = 0;
        Payload[7] = 0;
        Payload[8] = 0;
        Payload[9] = 0;
        // Key written little-endian, lowest byte first. For example, 0x10A0B0C0 becomes C0 B0 A0
        // 10 in bytes 10 to 13.
        Payload[10] = (byte)(((uint)pollingKey >> 0 * 8) & 0xFF);
        Payload[11] = (byte)(((uint)pollingKey >> 1 * 8) & 0xFF);
        Payload[12] = (byte)(((uint)pollingKey >> 2 * 8) & 0xFF);
        Payload[13] = (byte)(((uint)pollingKey >> 3 * 8) & 0xFF);

        // 8-bit Fletcher checksum over bytes 2..13 (class, id, length, body). Byte addition wraps
        // modulo 256.
        byte ck_a = 0;
        byte ck_b = 0;
        for (int i = 2; i < 14; i++)
        {
            ck_a += Payload[i];
            ck_b += ck_a;
        }

        Payload[14] = ck_a;
        Payload[15] = ck_b;

        UpdateCrc24();
    }
    #endregion
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        // Any slice past the payload end throws and is swallowed. Values decoded before that point
        // are kept, and later keys are skipped.
        try
        {
            // UBX length, then version, layer and position (4 bytes) before the key/value pairs.
            int payloadLength = Payload[4] | (Payload[5] << 8);
            // Pairs start at body offset 4 (payload 6 + 4). The loop stops once i reaches the UBX
            // length. Example: length 9 with one 1-byte value reads the key at payload 10 and the
            // value at 14, then i becomes 9 and the loop ends.
            for (int i = 4; i < payloadLength;)
            {
                uint key = BitConverter.ToUInt32(Payload[(6 + i)..]);
                // Bits 30:28 of the key give the value's size.
                uint data = 0;
                // key >> 28 is the size code. Codes 1 and 2 take one value byte, 3 two, 4 four and
                // 5 eight. An unknown code ends parsing, because the stride to the next key cannot
                // be known.
                switch (key >> 28)
                {
                    case 0x01:
                    case 0x02:
                        data = Payload[6 + i + 4];
                        i += 5;
                        break;
                    case 0x03:
                        data = BitConverter.ToUInt16(Payload[(6 + i + 4)..]);
                        i += 6;
                        break;
                    case 0x04:
                        data = BitConverter.ToUInt32(Payload[(6 + i + 4)..]);
                        i += 8;
                        break;
                    case 0x05:
                        // Eight-byte values are stepped over without being read, so data stays 0
                        // for them.
                        i += 12;
                        break;
                    default:
                        return;
                }

                switch ((UbxCfgKeyEnum)key)
                {
                    case UbxCfgKeyEnum.CFG_TMODE_MODE_KEY:
                        // First response: previous and current both take the new value. Later:
                        // previous takes the old current. Example: mode 1 then 2 gives previous 1,
                        // current 1, then previous 1, current 2.
                        TmodeModePreviousValue = TmodeModePreviousValue != null ? TmodeModeCurrentValue : (byte)data;
                        TmodeModeCurrentValue = (byte)data;
                        break;
                    case UbxCfgKeyEnum.CFG_TMODE_FIXED_POS_ACC_KEY:
                        TmodeFixedPosAccValue = data;
                        break;
                }
            }
        }
        catch { }
    }

    public override void OverWriteWith(AgriBusMessage msg)
    {
        // Only a non-SerialData type throws. A SerialData frame whose first four bytes do not
        // match sync, CFG and VALGET is ignored and leaves state unchanged. The payload length is
        // not checked here.
        if (msg.MessageType != MessageTypeEnum.SerialData)
        {
            throw new ArgumentException();
        }
        else if (msg.Payload[0] == 0xB5
            && msg.Payload[1] == 0x62
            && msg.Payload[2] == (byte)UbloxMessage.UbxClass.CFG
            && msg.Payload[3] == (byte)UbloxMessage.CFG.VALGET)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
}
