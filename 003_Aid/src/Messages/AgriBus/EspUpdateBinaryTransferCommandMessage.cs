/*
 * Builds a firmware-transfer command whose payload is a 4-byte little-endian chunk index followed
 * by the binary bytes. The constructor sizes the payload to the binary length plus 4, fills it,
 * and runs UpdateCrc24 only after every byte is set.
 */
namespace Aid.Messages.AgriBus
{
    public class EspUpdateBinaryTransferCommandMessage : AgriBusMessage
    {
        #region Variables

        // Private properties
        private Span<byte> Binary => Payload.Slice(4, PayloadLength - 4);
        #endregion

        #region Constructors
        public EspUpdateBinaryTransferCommandMessage(uint index, ReadOnlySpan<byte> binary)
            : base(binary.Length + 4, MessageTypeEnum.EspUpdateBinaryTransfer, MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App)
        {
            base.UpdateBinaryData();

            Payload[0] = (byte)((index >> 0) & 0xff);
            Payload[1] = (byte)((index >> 8) & 0xff);
            Payload[2] = (byte)((index >> 16) & 0xff);
            Payload[3] = (byte)((index >> 24) & 0xff);

            binary.CopyTo(Binary);

            UpdateCrc24();
        }
        #endregion
    }
}
