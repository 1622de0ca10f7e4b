// Stand-in for the ISO 11783 (ISOBUS) virtual terminal network library `Aid.IsoNetwork`, which is not in this tree.
// The device forwards VT working-set frames; here the VT server takes them and shows nothing.
namespace Aid.IsoNetwork
{
    /// <summary>An ISO 11783 transfer: its data bytes and their count.</summary>
    public class IsoMessage
    {
        /// <summary>Largest transport-protocol transfer (ISO 11783-3).</summary>
        public const int MaxDataSize = 1785;
        public int DataSize { get; set; }
        public byte[] BinaryData { get; } = new byte[MaxDataSize];
    }

    /// <summary>A transfer from a working set: which one sent it and which slice of the whole it holds.</summary>
    public class WSMessage : IsoMessage
    {
        public byte SourceAddress { get; set; }
        public byte WSIdentifier { get; set; }
        public uint StartPos { get; set; }
        public uint TransferDataSize { get; set; }
        public uint TransferActualDataSize { get; set; }
        public uint RemainingDataSize { get; set; }
    }

    /// <summary>Plain stand-in for the VT server: takes each message handed to it and shows nothing.</summary>
    public class VTServer
    {
        public void HandleMessage(IsoMessage message) { }
    }

    public class IsoNetworkProxy
    {
        public VTServer VTServer { get; } = new VTServer();
    }
}
