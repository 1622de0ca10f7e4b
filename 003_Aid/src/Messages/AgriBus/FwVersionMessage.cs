/*
 * Holds firmware and bootloader versions as four bytes each, read from an 8-byte payload: firmware
 * major, minor, build and revision, then the same four for the bootloader. UpdateFromBinaryData
 * fills the properties and sets Available, Reset clears them, and UpdateBinaryData writes them
 * back in the same order before UpdateCrc24. Versions are compared by packing the four bytes into
 * one uint, so the Check methods order versions by major first, then by minor, build and revision.
 * Only the firmware version takes part in those comparisons.
 */
using System.Buffers.Binary;

namespace Aid.Messages.AgriBus
{
    public class FwVersionMessage : AgriBusMessage
    {
        public const int FwVersionMessagePayloadLength = 8;

        public byte FwVerMajor
        {
            get; private set;
        }

        public byte FwVerMinor
        {
            get; private set;
        }

        public byte FwVerBuild
        {
            get; private set;
        }

        public byte FwVerRevision
        {
            get; private set;
        }

        public byte BootVerMajor
        {
            get; private set;
        }

        public byte BootVerMinor
        {
            get; private set;
        }

        public byte BootVerBuild
        {
            get; private set;
        }

        public byte BootVerRevision
        {
            get; private set;
        }

        public bool Available
        {
            get; private set;
        }

        /// <summary>
        /// Passes only the payload length to the base. This constructor does not set the type or
        /// the addresses, unlike the two-address constructor below.
        /// </summary>
        public FwVersionMessage() : base(FwVersionMessagePayloadLength)
        {
            TimeoutTimeMs = 5000;
        }

        public FwVersionMessage(AddressEnum dstAddress, AddressEnum srcAddress)
            : base(FwVersionMessagePayloadLength, MessageTypeEnum.DeviceFwVersion, MessageFunctionEnum.Value, dstAddress, srcAddress)
        {
            TimeoutTimeMs = 5000;
        }
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();
            Payload[0] = FwVerMajor;
            Payload[1] = FwVerMinor;
            Payload[2] = FwVerBuild;
            Payload[3] = FwVerRevision;
            Payload[4] = BootVerMajor;
            Payload[5] = BootVerMinor;
            Payload[6] = BootVerBuild;
            Payload[7] = BootVerRevision;
            UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();
            try
            {
                FwVerMajor = Payload[0];
                FwVerMinor = Payload[1];
                FwVerBuild = Payload[2];
                FwVerRevision = Payload[3];

                BootVerMajor = Payload[4];
                BootVerMinor = Payload[5];
                BootVerBuild = Payload[6];
                BootVerRevision = Payload[7];

                // Set only after all eight bytes are read. If a read throws, the catch swallows it
                // and Available keeps its earlier value, though any fields read before the failure
                // are already changed.
                Available = true;
            }
            catch { }
        }

        /// <summary>
        /// Overwrites all data fields with the given GenericMessage object
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Only the payload length is checked here, so a message of any type with an 8-byte
            // payload is accepted.
            if (msg.PayloadLength != FwVersionMessagePayloadLength)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        public static uint VersionValue(byte major, byte minor, byte build, byte revision)
        {
            return (uint)((major << 24) | (minor << 16) | (build << 8) | revision);
        }

        public uint FirmwareVersionValue => VersionValue(FwVerMajor, FwVerMinor, FwVerBuild, FwVerRevision);

        public string FirmwareVersionString => string.Format("{0}.{1}.{2}.{3}", FwVerMajor, FwVerMinor, FwVerBuild, FwVerRevision);

        public uint BootloaderVersionValue => VersionValue(BootVerMajor, BootVerMinor, BootVerBuild, BootVerRevision);

        public string BootloaderVersionString => string.Format("{0}.{1}.{2}.{3}", BootVerMajor, BootVerMinor, BootVerBuild, BootVerRevision);

        /// <summary>
        /// Clears every version byte and Available, so that a later UpdateFromBinaryData or
        /// OverWriteWith fills them anew.
        /// </summary>
        public void Reset()
        {
            Available = false;

            FwVerMajor = 0;
            FwVerMinor = 0;
            FwVerBuild = 0;
            FwVerRevision = 0;

            BootVerMajor = 0;
            BootVerMinor = 0;
            BootVerBuild = 0;
            BootVerRevision = 0;
        }

        public bool CheckVersionGreaterThan(byte major, byte minor, byte build, byte revision)
        {
            return FirmwareVersionValue > VersionValue(major, minor, build, revision);
        }

        public bool CheckVersionGreaterOrEqual(byte major, byte minor, byte build, byte revision)
        {
            return FirmwareVersionValue >= VersionValue(major, minor, build, revision);
        }

        public bool CheckVersionLessOrEqual(byte major, byte minor, byte build, byte revision)
        {
            return FirmwareVersionValue <= VersionValue(major, minor, build, revision);
        }

        public bool CheckVersionLessThan(byte major, byte minor, byte build, byte revision)
        {
            return FirmwareVersionValue < VersionValue(major, minor, build, revision);
        }

        public bool IsInBootloaderMode()
        {
            // Bootloader mode is reported as all four firmware version bytes equal to the ASCII
            // letter 'B'; any other byte returns false.
            if (FwVerMajor == (byte)'B')
            {
                if (FwVerMinor == (byte)'B')
                {
                    if (FwVerBuild == (byte)'B')
                    {
                        if (FwVerRevision == (byte)'B')
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }
    }
}
