/*
 * Models the DeviceRtkMode response, whose 8-byte payload carries one meaningful byte, Mode.
 * Callers set Mode and call UpdateBinaryData to build a frame. A received message goes to
 * OverWriteWith, which copies its bytes and then calls UpdateFromBinaryData to refresh Mode.
 * Shared header fields and the CRC are left to the base AgriBusMessage methods this class calls.
 */
using System;

namespace Aid.AgriBusGTools
{
    public class DeviceRtkModeResponse : AgriBusMessage
    {
        public const UInt16 DEVICE_RTK_MODE_MESSAGE_PAYLOAD_LENGTH = 8;
        /// <summary>
        /// Full frame size in bytes: the header, the 8 payload bytes, then the CRC. OverWriteWith
        /// copies exactly this many bytes.
        /// </summary>
        public const Int32 DEVICE_RTK_MODE_MESSAGE_BINARY_SIZE = HEADER_LENGTH + DEVICE_RTK_MODE_MESSAGE_PAYLOAD_LENGTH + CRC_LENGTH;

        public Byte Mode { get; set; }

        public DeviceRtkModeResponse() : base(DEVICE_RTK_MODE_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        public DeviceRtkModeResponse(
            AddressEnum dstAddress, AddressEnum srcAddress) :
            base(DEVICE_RTK_MODE_MESSAGE_PAYLOAD_LENGTH,
                MsgTypeEnum.DeviceRtkMode, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }

        /// <summary>
        /// Encodes Mode in byte 0 and zeros in the rest of the payload; the header is written and the CRC is
        /// computed afterwards so it covers the payload.
        /// </summary>
        public override void UpdateBinaryData()
        {
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0] = Mode;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 1] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 2] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 3] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 4] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 5] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 6] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 7] = 0;

            base.UpdateBinaryData();
            UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            // The base class parses the shared header first. The try block then reads Mode, and
            // any exception there is swallowed, so Mode keeps its previous value.
            base.UpdateFromBinaryData();

            try
            {
                // Byte 0: Mode
                Mode = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0];
            }
            catch
            {
            }            
        }

        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Only the payload length is checked, not the message type, so any message with an
            // 8-byte payload is accepted and its byte 0 becomes Mode.
            if (DEVICE_RTK_MODE_MESSAGE_PAYLOAD_LENGTH != msg.PayloadLength)
            {
                throw new ArgumentException();
            }

            for (Int32 i = 0; i < DEVICE_RTK_MODE_MESSAGE_BINARY_SIZE; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }
            UpdateFromBinaryData();
        }
    }
}
