/*
 * Models the WiFiState response, a 13-byte payload holding a state byte followed by the IP
 * address, subnet mask and gateway, four bytes each in that order. Received frames are loaded
 * through OverWriteWith, which copies the raw bytes and then calls UpdateFromBinaryData to split
 * them into thirteen byte properties. UpdateBinaryData builds an outgoing frame with fixed payload
 * bytes and does not read the properties.
 */
using System;

namespace Aid.AgriBusGTools
{
    public class WiFiStateResponse : AgriBusMessage
    {
        /// <summary>
        /// 13 = 1 state byte + 4 IP bytes + 4 subnet mask bytes + 4 gateway bytes, at payload
        /// offsets 0, 1–4, 5–8 and 9–12 respectively.
        /// </summary>
        public const UInt16 WIFI_STATE_MESSAGE_PAYLOAD_LENGTH = 13;
        public const Int32 WIFI_STATE_MESSAGE_BINARY_SIZE = HEADER_LENGTH + WIFI_STATE_MESSAGE_PAYLOAD_LENGTH + CRC_LENGTH;

        public Byte State { get; set; }
        /// <summary>
        /// Ip1 is payload byte 1 and Ip4 is payload byte 4. SubnetMask1–4 and Gateway1–4 follow the
        /// same ascending byte order.
        /// </summary>
        public Byte Ip1 { get; set; }
        public Byte Ip2 { get; set; }
        public Byte Ip3 { get; set; }
        public Byte Ip4 { get; set; }
        public Byte SubnetMask1 { get; set; }
        public Byte SubnetMask2 { get; set; }
        public Byte SubnetMask3 { get; set; }
        public Byte SubnetMask4 { get; set; }
        public Byte Gateway1 { get; set; }
        public Byte Gateway2 { get; set; }
        public Byte Gateway3 { get; set; }
        public Byte Gateway4 { get; set; }

        public WiFiStateResponse() : base(WIFI_STATE_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        public WiFiStateResponse(
            AddressEnum dstAddress, AddressEnum srcAddress) :
            base(WIFI_STATE_MESSAGE_PAYLOAD_LENGTH,
                MsgTypeEnum.WiFiState, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }

        public override void UpdateBinaryData()
        {
            // Byte 0 is set to 255 and bytes 1 to 12 to zero, whatever the properties hold. The
            // CRC is computed only after the base header update, so it covers these bytes.
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0] = 255;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 1] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 2] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 3] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 4] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 5] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 6] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 7] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 8] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 9] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 10] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 11] = 0;
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 12] = 0;

            base.UpdateBinaryData();
            UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();
            // Because the catch block is empty, an exception while reading leaves later properties
            // at their previous values.
            try
            {

                State = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0];
                Ip1 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 1];
                Ip2 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 2];
                Ip3 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 3];
                Ip4 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 4];
                SubnetMask1 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 5];
                SubnetMask2 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 6];
                SubnetMask3 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 7];
                SubnetMask4 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 8];
                Gateway1 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 9];
                Gateway2 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 10];
                Gateway3 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 11];
                Gateway4 = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 12];
            }
            catch
            {
            }            
        }

        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Frames whose payload length is not 13 throw ArgumentException before any byte is
            // copied, leaving this object unchanged.
            if (WIFI_STATE_MESSAGE_PAYLOAD_LENGTH != msg.PayloadLength)
            {
                throw new ArgumentException();
            }

            // WIFI_STATE_MESSAGE_BINARY_SIZE bytes are copied, header through CRC, so
            // msg.BinaryData must hold at least that many or indexing throws.
            for (Int32 i = 0; i < WIFI_STATE_MESSAGE_BINARY_SIZE; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }
            UpdateFromBinaryData();
        }
    }
}
