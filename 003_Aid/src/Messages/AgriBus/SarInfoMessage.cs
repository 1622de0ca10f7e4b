/*
 * Decodes an 81-byte payload sent from the Sar address to App into machine-state fields and four
 * process-data records. OverWriteWith accepts only a SarInfo message with exactly that payload
 * length, lets the base copy it in, then calls UpdateFromBinaryData. That method slices the
 * payload at fixed offsets and converts multi-byte fields with BitConverter in the platform's byte
 * order. The public fields are plain storage that each successful overwrite refills.
 */
namespace Aid.Messages.AgriBus;

using System;

public class SarInfoMessage : AgriBusMessage
{
    #region Constants

    /// <summary>
    /// 33 bytes of machine fields (offsets 0 to 32) plus four 12-byte process-data records give 33
    /// + 48 = 81.
    /// </summary>
    public const byte SarMessagePayloadLength = 81;
    #endregion

    public ulong TecuNameRaw;
    public ushort WheelBasedSpeed;
    public uint WheelBasedDistance;
    public byte ImplOperatingState;
    public byte KeySwState { get; set; }
    public byte MachineDir;
    public ushort EngineSpeed;
    public byte HitchPosition;
    public ushort PtoSpeed;
    public byte PtoEngagement;
    public ushort MachineSelectedSpeed;
    public ulong ImplNameRaw;
    /// <summary>
    /// ProcessData is a struct, so each array slot holds its own value. Assigning
    /// ProcessDataArray[i].Command changes the element in place, with no copy to write back.
    /// </summary>
    public ProcessData[] ProcessDataArray = new ProcessData[4];
    /// <summary>
    /// Default route: a Value message addressed to App from Sar.
    /// </summary>
    public SarInfoMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Sar) { }
    public SarInfoMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(SarMessagePayloadLength, MessageTypeEnum.SarInfo, messageFunction, dstAddress, srcAddress) { }
    public override void UpdateBinaryData()
    {
    }
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();
        // Offsets run back to back: 8-byte name at 0, speed at 8, distance at 10, then single
        // bytes and ushorts up to the second 8-byte name at 25..32.
        TecuNameRaw = BitConverter.ToUInt64(Payload[( 0)..( 0 + 8)]);
        WheelBasedSpeed = BitConverter.ToUInt16(Payload[( 8)..( 8 + 2)]);
        WheelBasedDistance = BitConverter.ToUInt32(Payload[(10)..(10 + 4)]);
        // Slicing one byte and taking [0] yields the same byte as Payload[14].
        ImplOperatingState = Payload[(14)..(14 + 1)][0];
        KeySwState = Payload[(15)..(15 + 1)][0];
        MachineDir = Payload[(16)..(16 + 1)][0];
        EngineSpeed = BitConverter.ToUInt16(Payload[(17)..(17 + 2)]);
        HitchPosition = Payload[(19)..(19 + 1)][0];
        PtoSpeed = BitConverter.ToUInt16(Payload[(20)..(20 + 2)]);
        PtoEngagement = Payload[(22)..(22 + 1)][0];
        MachineSelectedSpeed = BitConverter.ToUInt16(Payload[(23)..(23 + 2)]);
        ImplNameRaw = BitConverter.ToUInt64(Payload[(25)..(25 + 8)]);

        // Record i starts at 33 + 12 * i, so record 3 covers 69..80, the last byte of the 81-byte
        // payload. Within a record, bytes 1, 6 and 7 are not read.
        int e = 33;
        for (int i = 0; i < 4; i++)
        {
            ProcessDataArray[i].Command = Payload[(e + 0)..(e + 1)][0];
            ProcessDataArray[i].ElementNumber = BitConverter.ToUInt16(Payload[(e + 2)..(e + 2 + 2)]);
            ProcessDataArray[i].DDIdentifier = BitConverter.ToUInt16(Payload[(e + 4)..(e + 4 + 2)]);
            ProcessDataArray[i].Value = BitConverter.ToUInt32(Payload[(e + 8)..(e + 8 + 4)]);
            e += 12;
        }
    }
    public override void OverWriteWith(AgriBusMessage msg)
    {
        // A wrong type or a wrong length throws before anything is copied. Decoding runs only
        // after base.OverWriteWith has replaced the payload.
        if (msg.MessageType != MessageTypeEnum.SarInfo)
        {
            throw new ArgumentException();
        }
        else if (msg.PayloadLength != SarMessagePayloadLength)
        {
            throw new ArgumentException();
        }
        else
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
    /// <summary>
    /// One 12-byte process-data entry: command byte, element number, DD identifier and a 32-bit
    /// value.
    /// </summary>
    public struct ProcessData
    {
        public byte Command { get; set; }
        public ushort ElementNumber { get; set; }
        public ushort DDIdentifier { get; set; }
        public uint Value { get; set; }
    }
}
