/*
 * Models the NtripConfigs response, a 168-byte payload. It holds a type byte, a GGA flag and four
 * reserved bytes, then fixed-width host, mountpoint, user name and password character arrays and a
 * 16-bit port. Received frames enter through OverWriteWith, which copies the raw bytes and then
 * calls UpdateFromBinaryData to unpack each field at its fixed offset. UpdateBinaryData builds an
 * outgoing frame by filling all 168 payload bytes with zeros; it does not read the properties.
 */
using System;

namespace Aid.AgriBusGTools
{
    public class NtripConfigsResponse : AgriBusMessage
    {
        /// <summary>
        /// 168 = 6 single bytes + 80 host + 2 port + 40 mountpoint + 20 user name + 20 password,
        /// which matches the offsets read in UpdateFromBinaryData.
        /// </summary>
        public const UInt16 NTRIP_CONFIGS_MESSAGE_PAYLOAD_LENGTH = 168;
        public const Int32 NTRIP_CONFIGS_MESSAGE_BINARY_SIZE = HEADER_LENGTH + NTRIP_CONFIGS_MESSAGE_PAYLOAD_LENGTH + CRC_LENGTH;

        const Int32 HOST_NAME_LENGTH = 80;
        const Int32 MNTPNT_NAME_LENGTH = 40;
        const Int32 USER_NAME_LENGTH = 20;
        const Int32 PASSWORD_LENGTH = 20;

        public Byte Type { get; set; }
        public Byte SendGga { get; set; }
        public Byte Reserved1 { get; set; }
        public Byte Reserved2 { get; set; }
        public Byte Reserved3 { get; set; }
        public Byte Reserved4 { get; set; }
        /// <summary>
        /// Each string property is a fixed-length array sized to its field. UpdateFromBinaryData
        /// fills every element, so unused positions keep whatever bytes were received and nothing
        /// is trimmed.
        /// </summary>
        public Char[] Host { get; set; } = new Char[HOST_NAME_LENGTH];
        public UInt16 Port { get; set; }
        public Char[] Mntpnt { get; set; } = new Char[MNTPNT_NAME_LENGTH];
        public Char[] Username { get; set; } = new Char[USER_NAME_LENGTH];
        public Char[] Password { get; set; } = new Char[PASSWORD_LENGTH];

        public NtripConfigsResponse() : base(NTRIP_CONFIGS_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        public NtripConfigsResponse(
            AddressEnum dstAddress, AddressEnum srcAddress) :
            base(NTRIP_CONFIGS_MESSAGE_PAYLOAD_LENGTH,
                MsgTypeEnum.NtripConfigs, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }

        public override void UpdateBinaryData()
        {
            for (Int32 i = 0; i < NTRIP_CONFIGS_MESSAGE_PAYLOAD_LENGTH; i++)
            {
                BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + i] = 0;
            }
            
            base.UpdateBinaryData();
            UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // Because the catch is empty, an exception part-way through leaves the fields already
            // read updated and the rest at their previous values.
            try
            {
                // Byte 0: Type
                Type = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0];

                // Byte 1: Send GGA
                SendGga = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 1];

                // Byte 2: Reserved 1
                Reserved1 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 2];

                // Byte 3: Reserved 2
                Reserved2 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 3];

                // Byte 4: Reserved 3
                Reserved3 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 4];

                // Byte 5: Reserved 4
                Reserved4 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 5];

                // Byte 6 ~ 85: Host name string
                for (Int32 i = 0; i < HOST_NAME_LENGTH; i++)
                {
                    // Each byte becomes a Char with the same code (0 to 255). No text encoding is
                    // applied, so multi-byte characters are not reassembled.
                    Host[i] = (Char)BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 6 + i];
                }

                // Byte 86 ~ 87: Port
                Port = (UInt16)(BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 86] | BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 87] << 8);

                // Byte 88 ~ 127: MntPnt string
                for (Int32 i = 0; i < MNTPNT_NAME_LENGTH; i++)
                {
                    Mntpnt[i] = (Char)BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 88 + i];
                }

                // Byte 128 ~ 147: Username string
                for (Int32 i = 0; i < USER_NAME_LENGTH; i++)
                {
                    Username[i] = (Char)BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 128 + i];
                }

                // Byte 148 ~ 167: Password string
                for (Int32 i = 0; i < PASSWORD_LENGTH; i++)
                {
                    Password[i] = (Char)BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 148 + i];
                }
            }
            catch
            {
            }            
        }

        public override void OverWriteWith(AgriBusMessage msg)
        {
            // A message whose payload length is not 168 is rejected before any byte is copied, so
            // the current contents stay unchanged.
            if (NTRIP_CONFIGS_MESSAGE_PAYLOAD_LENGTH != msg.PayloadLength)
            {
                throw new ArgumentException();
            }

            for (Int32 i = 0; i < NTRIP_CONFIGS_MESSAGE_BINARY_SIZE; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }
            UpdateFromBinaryData();
        }
    }
}
