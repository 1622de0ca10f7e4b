/*
 * Message that exposes its raw bytes and the length of its raw data.
 */
namespace Aid.Messages
{
    public interface IBinaryMessage
    {
        public int RawDataLength { get; }
        public byte[] BinaryData { get; }

    }
}
