/*
 * Reads a 384-byte NTRIP client status payload into mountpoint and connection states, the
 * mountpoint name, the host and the port. Byte 1 is the mountpoint status and byte 2 the
 * connection status. Bytes 3–103 hold the mountpoint text, bytes 104–359 the host text and bytes
 * 360–361 the port. Reset clears everything to Invalid or empty, and OverWriteWith checks type and
 * length before copying and re-parsing.
 */
using Aid.Utility;
using Aid.Messages;

using System;
using System.Text;

namespace Aid.Messages.AgriBus;

public class NtripClientStatusMessage : AgriBusMessage {
    public enum MountpointStatusEnum {
        Offline = 0x00,
        Online  = 0x01,
        Invalid = 0xff,
    }
    public enum ConnectionStatusEnum {
        Disconnected      = 0x00,
        Connected         = 0x01,
        ReceivingData     = 0x02,
        MountpointError   = 0x03,
        Unauthorized      = 0x04,
        ConnectionTimeout = 0x05,
        Invalid           = 0xFF,
    }

    private const ushort NtripClientStatusMessagePayloadLength = 384;
    private const int MountpointBinaryLength = 101;
    private const int HostBinaryLength = 256;

    public MountpointStatusEnum MountpointStatus { get; private set; } = MountpointStatusEnum.Invalid;
    public ConnectionStatusEnum ConnectionStatus { get; private set; } = ConnectionStatusEnum.Invalid;
    
    public string Mountpoint { get; private set; } = "";
    public string Host { get; private set; } = "";
    /// <summary>
    /// A public field with a public setter, unlike the other values, so code outside this class can
    /// also write it.
    /// </summary>
    public ushort Port;

    private ReadOnlySpan<byte> MountpointBinary => Payload.Slice(3, MountpointBinaryLength);
    private ReadOnlySpan<byte> HostBinary => Payload.Slice(3 + MountpointBinaryLength, HostBinaryLength);

    public NtripClientStatusMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.NtripSettings) { }
    public NtripClientStatusMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(NtripClientStatusMessagePayloadLength, MessageTypeEnum.NtripClientStatus, messageFunction, dstAddress, srcAddress) {
        TimeoutTimeMs = 5000;
    }

    public void Reset() {
        MountpointStatus = MountpointStatusEnum.Invalid;
        ConnectionStatus = ConnectionStatusEnum.Invalid;
        Mountpoint = "";
        Host = "";
        Port = 0;
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        MountpointStatus = (MountpointStatusEnum)(Payload[1]);
        ConnectionStatus = (ConnectionStatusEnum)Payload[2] ;
        // The fixed-width ASCII fields are decoded whole, then CR, LF and NUL are trimmed from
        // both ends, so NUL padding after a short name is removed.
        Mountpoint = Encoding.ASCII.GetString(MountpointBinary)
            .Trim("\r\n\0".ToArray());
        Host = Encoding.ASCII.GetString(HostBinary)
            .Trim("\r\n\0".ToArray());
        // Starts right after the host field (3 + 101 + 256 = 360) and is read as two bytes in
        // BitConverter host order.
        Port = BitConverter.ToUInt16(Payload[360..]);
    }

    /// <summary>
    /// Throws ArgumentException when the type or length differ, before the base copy, so a rejected
    /// message changes nothing here.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.MessageType != MessageTypeEnum.NtripClientStatus) throw new ArgumentException();

        if (msg.PayloadLength != NtripClientStatusMessagePayloadLength) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }
}
