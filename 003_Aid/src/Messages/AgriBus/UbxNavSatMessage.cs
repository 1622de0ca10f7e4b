using System;
namespace Aid.Messages.AgriBus;

using Aid.Navigation;

/// <summary>
/// Decodes a variable-length UBX satellite frame: an 8-byte body header followed by up to 255
/// satellite blocks of 12 bytes each. The constructor fills a fixed array of 255 reusable
/// UbxNavSatInfo objects. Each decode refills the first NumOfSats entries from the body and marks
/// the rest invalid, so stale entries from an earlier, longer frame are flagged. It then counts
/// entries with the used-for-navigation bit and averages their carrier-to-noise ratio. One special
/// pattern in entry 0 instead supplies both totals directly.
/// </summary>
public class UbxNavSatMessage : AgriBusMessage
{
    #region Enums, structs
    /// <summary>
    /// One satellite block, decoded in place so the same object is reused across frames.
    /// </summary>
    public class UbxNavSatInfo : GnssSatelliteInfo
    {
        #region const
        public const int BinarySize = 12;
        #endregion

        #region fields
        //[8]     : gnssId
        //[9]     : svId
        //[10]    : cno
        //[11]    : elev
        public byte GnssId { get; private set; }                    // GNSS identifier 255:Mix
        //[12-13] : azim
        public short PseudorangeResidual { get; private set; }      // Pseudorange residual [0.1 m] (not use)
        /// <summary>
        /// Raw 32-bit flags. QualityIndicator takes bits 2:0 and SvUsed takes bit 3.
        /// </summary>
        public uint Flags { get; private set; }                     // Bitfield of flags
        /*
        [14-15] : prRes
        [16-19] : flags
            - [2-0] : quality indicator
            - [3]   : Signal is currently being used for navigation
        */
        public int QualityIndicator => (int)Flags & 0x7;            // Quality indicator
        /// <summary>
        /// Available is defined as SvUsed, so "available" and "used for navigation" always agree.
        /// </summary>
        public bool SvUsed => (Flags & (1 << 3)) != 0;              // Signal is currently being used for navigation
        public bool Available => SvUsed;                            // Available for position calculation
        #endregion

        #region fuction
        public void UpdateFromBinaryData(byte[] binaryData, int startIndex) => UpdateFromBinaryData(binaryData.AsSpan(), startIndex);
        /// <summary>
        /// The array and offset overloads narrow to exactly 12 bytes. A slice past the end of the
        /// span throws rather than reaching the length check.
        /// </summary>
        public void UpdateFromBinaryData(ReadOnlySpan<byte> binaryData, int startIndex) => UpdateFromBinaryData(binaryData[startIndex..(startIndex + UbxNavSatInfo.BinarySize)]);
        public void UpdateFromBinaryData(ReadOnlySpan<byte> binaryData)
        {
            // A span shorter than 12 bytes changes nothing, including IsValid.
            if (binaryData.Length >= UbxNavSatInfo.BinarySize)
            {
                this.IsValid = true;
                this.GnssId = binaryData[0];
                this.SatelliteId = binaryData[1];
                this.CarrerToNoiseRatio = binaryData[2];
                // Reinterpreted as signed: 0xF6 gives -10.
                this.Elevation = (sbyte)binaryData[3];
                this.Azimuth = BitConverter.ToInt16(binaryData[4..]);
                this.PseudorangeResidual = BitConverter.ToInt16(binaryData[6..]);
                this.Flags = BitConverter.ToUInt32(binaryData[8..]);
            }
        }
        #endregion

        #region Constructor
        public UbxNavSatInfo() { }
        #endregion

    }
    #endregion

    #region Constants
    public const byte UbxMaxNumOfSats = 255;
    public const ushort UbxNavSatMessageHeaderLength = 8;
    /// <summary>
    /// 255 * 12 + 8 = 3068 bytes of body. Adding 8 framing bytes gives a 3076-byte maximum frame.
    /// </summary>
    public const ushort UbxNavSatMessageMaxPayloadLength = UbxNavSatInfo.BinarySize * UbxMaxNumOfSats + UbxNavSatMessageHeaderLength;
    public const ushort UbxNavSatMessageMaxLength = UbxNavSatMessageMaxPayloadLength + 8;
    #endregion

    #region Fields
    public uint iTOW { get; private set; }                              //[0-3]   : GPS time of week
    public byte Version { get; private set; }                           //[4]     : Message version
    public byte NumOfSats { get; private set; }                         //[5]     : Number of satellites visible (informative), to NOTE: This number can be larger than valid SatInfoArray size
    //[6]     : reserved0
    //[7]     : reserved1
    public int AvailableSats { get; private set; }                         //[-]     : Number of satellites in use (informative)
    public byte AverageCarrerToNoiseRatio { get; private set; } = 0;    //[-]     : Average Carrer To NoiseRatio
    #endregion

    #region Constructor
    public UbxNavSatMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Gnss1) { }
    /// <summary>
    /// Allocated once and filled in the constructor. Callers should check IsValid, because entries
    /// past the current count keep old data.
    /// </summary>
    public UbxNavSatInfo[] SatInfo { get; } = new UbxNavSatInfo[UbxMaxNumOfSats];

    public UbxNavSatMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(UbxNavSatMessageMaxLength, MessageTypeEnum.ImuData, messageFunction, dstAddress, srcAddress)
    {
        // Sets the inherited timeout to 20000 ms.
        TimeoutTimeMs = 20000;
        for (int i = 0; i < SatInfo.Length; i++)
        {
            SatInfo[i] = new UbxNavSatInfo();
        }
    }
    #endregion

    #region Function
    public override void UpdateBinaryData() { }
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        ReadOnlySpan<byte> data = Payload[6..];
        iTOW = BitConverter.ToUInt32(data[..]);                                     //[0-3]   : GPS time of week
        Version = data[(4)];                                                //[4]     : Message version
        NumOfSats = data[(5)];                                              //[5]     : Number of satellites visible (informative)
        int numOfSatsInfo = NumOfSats <= UbxMaxNumOfSats ? NumOfSats : UbxMaxNumOfSats;
        //[6]     : reserved0
        //[7]     : reserved1
        //[8-11]  : gnssId, svId, cno, elev
        //[12-19] : azim, prRes, flags
        //[20-31] : gnssId, svId, cno, elev, azim, prRes, flags
        //[...]   : gnssId, svId, cno, elev, azim, prRes, flags

        int count = 0;              //[-]     : count
        int avg = 0;
        // All 255 entries are visited, so invalidating the tail happens on every decode. Entry i
        // reads body offset 8 + 12 * i, so entry 1 starts at 20.
        for (int i = 0; i < SatInfo.Length; i++)
        {
            UbxNavSatInfo sat = SatInfo[i];
            if (i < numOfSatsInfo)
            {
                sat.UpdateFromBinaryData(data, 8 + i * UbxNavSatInfo.BinarySize);
                if (sat.Available)
                {
                    count++;
                    avg += sat.CarrerToNoiseRatio;
                }
            }
            else
            {
                sat.IsValid = false;
            }
        }
        // With no used satellites, both totals are zeroed instead of dividing by zero.
        if (count == 0)
        {
            AvailableSats = 0;
            AverageCarrerToNoiseRatio = 0;
        }
        else if (count == 1 & SatInfo[0].GnssId == 0xFF & SatInfo[0].Flags == 0xFFFFFFFF)
        {
            AvailableSats = SatInfo[0].SatelliteId;
            AverageCarrerToNoiseRatio = (byte)SatInfo[0].CarrerToNoiseRatio;
        }
        else
        {
            AvailableSats = count;
            // Integer division truncates: ratios 40, 41 and 43 sum to 124, giving 41.
            AverageCarrerToNoiseRatio = (byte)(avg / count);
        }
    }
    /// <summary>
    /// No length check, since the frame length varies. Only a wrong type throws. A mismatch in the
    /// first four bytes is ignored without copying.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg)
    {
        if (msg.MessageType != MessageTypeEnum.SerialData)
        {
            throw new ArgumentException();
        }
        else if (msg.Payload[0] == 0xB5
            && msg.Payload[1] == 0x62
            && msg.Payload[2] == 0x01
            && msg.Payload[3] == 0x35)
        {
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
    #endregion
}
