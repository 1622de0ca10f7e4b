/*
 * Decodes a digital-input report whose payload lists up to eight channels, each with a state byte
 * and two little-endian 16-bit totals. The constructor creates one reusable element per channel
 * slot. UpdateFromBinaryData refills the first NumOfChannels of them from Payload. OverWriteWith
 * checks the message type, passes the message to base.OverWriteWith and then re-parses.
 * UpdateBinaryData writes nothing, so this type is only parsed, never encoded.
 */
using System.Buffers.Binary;

namespace Aid.Messages.AgriBus
{
    public class DigitalInDataMessage : AgriBusMessage
    {
        public const byte DigitalInMessageMaxPayloadLength = 50;

        public const int MaxDigitalInChannels = 8;


        public class DigitalInDataElement
        {
            public byte State { get; set; }

            public ushort LowTotalTime { get; set; }

            public ushort HighTotalTime { get; set; }

            public DigitalInDataElement()
            {

            }
        }

        #region Variables

        // Public properties
        public int NumOfChannels { get; set; }

        /// <summary>
        /// Always eight elements, created once by the constructor and overwritten in place on each
        /// parse; slots at or above NumOfChannels keep the values of an earlier parse.
        /// </summary>
        public DigitalInDataElement[] Data { get; } = new DigitalInDataElement[MaxDigitalInChannels];
        #endregion

        #region Constructors

        public DigitalInDataMessage()
            : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.DigitalIn)
        {

        }

        public DigitalInDataMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(DigitalInMessageMaxPayloadLength, MessageTypeEnum.DigitalInData, messageFunction, dstAddress, srcAddress)
        {
            TimeoutTimeMs = 2000;

            for (int i = 0; i < MaxDigitalInChannels; i++)
            {
                this.Data[i] = new DigitalInDataElement();
            }
        }
        #endregion

        #region Public methods
        public override void UpdateBinaryData()
        {
        }

        /// <summary>
        /// Method to read the data from the byte array to the local variables
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // Byte 0 is the channel count; byte 1 is not read. A count of 12 is capped to 8 below,
            // so the loop never passes the end of the array.
            int length = Payload[0];

            length = length <= MaxDigitalInChannels ? length : MaxDigitalInChannels;

            NumOfChannels = length;

            for (int i = 0; i < NumOfChannels; i++)
            {
                // Each channel takes 6 bytes from offset 2: the state at j, the low total at
                // j+2..j+3 and the high total at j+4..j+5, while j+1 is skipped. Channel 7 gives j
                // = 44 and ends at byte 49, the last byte of the 50-byte maximum payload.
                int j = (2 + i * 6);

                Data[i].State = Payload[j];

                Data[i].LowTotalTime = BinaryPrimitives.ReadUInt16LittleEndian(Payload[(j + 2)..]);

                Data[i].HighTotalTime = BinaryPrimitives.ReadUInt16LittleEndian(Payload[(j + 4)..]);
            }
        }


        /// <summary>
        /// Overwrites all data fields with the given GenericMessage object
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.MessageType != MessageTypeEnum.DigitalInData)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        #endregion
    }
}
