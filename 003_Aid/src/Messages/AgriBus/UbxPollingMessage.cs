/*
 * Builds an 8-byte UBX poll request with an empty body, wrapped as an AgriBus serial-data command
 * from App to the chosen destination. The constructor writes the header and length, computes the
 * two-byte checksum, then calls UpdateBinaryData and UpdateCrc24 once the payload is final.
 */
namespace Aid.Messages.AgriBus;

using Aid.Messages.Ubx;

public class UbxPollingMessage : AgriBusMessage
{
    /// <summary>
    /// The public constructor takes only NAV message ids. The private one writes any class byte.
    /// </summary>
    public UbxPollingMessage(UbloxMessage.UbxNAV ubxId, AddressEnum dstAddress) : this(UbloxMessage.UbxClass.NAV, (byte)ubxId, dstAddress) { }
    private UbxPollingMessage(UbloxMessage.UbxClass ubxClass, byte ubxId, AddressEnum dstAddress) : base(8, MessageTypeEnum.SerialData, MessageFunctionEnum.Command, dstAddress, AddressEnum.App)
    {
        Payload[0] = 0xB5;
        Payload[1] = 0x62;
        Payload[2] = (byte)ubxClass;
        Payload[3] = ubxId;
        // Body length zero: a poll carries no body.
        Payload[4] = 0;
        Payload[5] = 0;

        // Fletcher checksum over bytes 2..5. Example: class 0x01, id 0x07 gives ck_a 0x08 and ck_b
        // 0x19 (1, 8, 8, 8 summed to 25).
        byte ck_a = 0;
        byte ck_b = 0;
        for (int i = 2; i < 6; i++)
        {
            ck_a += Payload[i];
            ck_b += ck_a;
        }

        Payload[6] = ck_a;
        Payload[7] = ck_b;

        // Runs after all eight bytes are written, so the outer CRC covers the checksum too.
        UpdateBinaryData();
        UpdateCrc24();
    }
}
