/*
 * Models a one-byte on/off response. UpdateBinaryData writes OffOn to the payload,
 * UpdateFromBinaryData reads it back, and OverWriteWith loads a received frame into this object.
 */
using System;

namespace Aid.AgriBusGTools
{
    public class OnOffResponse : AgriBusMessage
    {
        public const UInt16 ONOFF_MESSAGE_PAYLOAD_LENGTH = 1;
        public const Int32 ONOFF_MESSAGE_BINARY_SIZE = HEADER_LENGTH + ONOFF_MESSAGE_PAYLOAD_LENGTH + CRC_LENGTH;
        public Byte OffOn { get; set; }

        public OnOffResponse() : base(ONOFF_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        /// <summary>
        /// The addressed constructor tags the frame as MsgTypeEnum.ComSetting.
        /// ResponseQueue.GetMatched pairs replies with requests by this type.
        /// </summary>
        public OnOffResponse(
            AddressEnum dstAddress, AddressEnum srcAddress) :
            base(ONOFF_MESSAGE_PAYLOAD_LENGTH,
                MsgTypeEnum.ComSetting, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }

        /// <summary>
        /// Encodes OffOn as the payload byte; the CRC is computed after the header so it covers
        /// the final bytes.
        /// </summary>
        public override void UpdateBinaryData()
        {
            BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0] = OffOn;
            base.UpdateBinaryData();
            UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                // Any exception while reading the payload byte is swallowed, and OffOn keeps its
                // old value.
                OffOn = BinaryData[(Int32)MessageBinaryPosition.PAYLOAD_INDEX + 0];
            }
            catch
            {
            }
        }

        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (ONOFF_MESSAGE_PAYLOAD_LENGTH != msg.PayloadLength)
            {
                throw new ArgumentException();
            }

            // Copies ONOFF_MESSAGE_BINARY_SIZE bytes in all (header, the single payload byte and
            // the CRC) before re-parsing.
            for (Int32 i = 0; i < ONOFF_MESSAGE_BINARY_SIZE; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }
            UpdateFromBinaryData();
        }
    }
}
