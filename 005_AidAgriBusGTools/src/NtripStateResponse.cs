/*
 * Models the NtripState response, whose single payload byte is State. OverWriteWith copies a
 * received frame and calls UpdateFromBinaryData to read State back out. UpdateBinaryData builds a
 * frame with that byte set to zero whatever State holds.
 */
using System;

namespace Aid.AgriBusGTools
{
    public class NtripStateResponse : AgriBusMessage
    {
        public const UInt16 NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH = 1;
        public const Int32 NTRIPSTATE_MESSAGE_BINARY_SIZE = HEADER_LENGTH + NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH + CRC_LENGTH;

        public Byte State { get; set; }

        public NtripStateResponse() : base(NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        public NtripStateResponse(
            AddressEnum dstAddress, AddressEnum srcAddress) :
            base(NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH,
                MsgTypeEnum.NtripState, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }

        public override void UpdateBinaryData()
        {
            // The zero is written before the base header update and the CRC, so the CRC covers it.
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0] = 0;
            base.UpdateBinaryData();
            UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                State = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0];
            }
            catch
            {
            }
        }

        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Frames with a payload length other than 1 throw ArgumentException and nothing is
            // copied.
            if (NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH != msg.PayloadLength)
            {
                throw new ArgumentException();
            }

            for (Int32 i = 0; i < NTRIPSTATE_MESSAGE_BINARY_SIZE; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }
            UpdateFromBinaryData();
        }
    }
}
