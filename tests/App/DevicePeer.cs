using System.Net;
using System.Net.Sockets;
using Aid.Messages;
using Aid.Messages.AgriBus;

namespace Aid.Tests.App;

/// <summary>
/// A G2/GMiniR on loopback for the app tests: answers each request with the value it holds for the request's type
/// and address, ACKs each command and keeps the command's payload as that value (when the lengths agree). Frames are
/// read here by hand: the library's decoder hands out shared message objects, which the app's decoder also uses.
/// </summary>
public sealed class DevicePeer : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly Dictionary<(MessageTypeEnum, AddressEnum), byte[]> _values = new();
    private readonly List<(MessageTypeEnum Type, AddressEnum Address, byte[] Payload)> _commands = new();
    private TcpClient? _client;

    public DevicePeer()
    {
        _listener.Start();
        _ = ServeAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public DevicePeer Value(MessageTypeEnum type, AddressEnum address, byte[] payload)
    {
        lock (_values) _values[(type, address)] = payload;
        return this;
    }

    public DevicePeer Text(MessageTypeEnum type, AddressEnum address, string text, int length)
    {
        var payload = new byte[length];
        System.Text.Encoding.ASCII.GetBytes(text).CopyTo(payload, 0);
        return Value(type, address, payload);
    }

    public (MessageTypeEnum Type, AddressEnum Address, byte[] Payload)[] Commands
    {
        get { lock (_commands) return _commands.ToArray(); }
    }

    /// <summary>Drops the link, as a device that is switched off.</summary>
    public void Dispose()
    {
        _listener.Stop();
        _client?.Dispose();
    }

    private async Task ServeAsync()
    {
        try
        {
            _client = await _listener.AcceptTcpClientAsync();
            var stream = _client.GetStream();
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            int n;
            while ((n = await stream.ReadAsync(chunk)) > 0)
            {
                buffer.AddRange(chunk.AsSpan(0, n).ToArray());
                while (buffer.Count > 0)
                {
                    int start = buffer.IndexOf(AgriBusMessage.Preamble);
                    buffer.RemoveRange(0, start < 0 ? buffer.Count : start);
                    if (buffer.Count < AgriBusMessage.MinBinaryDataSize) break;
                    int length = buffer[1] | buffer[2] << 8;
                    if (buffer.Count < AgriBusMessage.MinBinaryDataSize + length) break;
                    var type = (MessageTypeEnum)(buffer[3] | buffer[4] << 8);
                    var function = (MessageFunctionEnum)buffer[5];
                    var dst = (AddressEnum)buffer[6];
                    var src = (AddressEnum)buffer[7];
                    var payload = buffer.GetRange(AgriBusMessage.MessageHeaderSize, length).ToArray();
                    buffer.RemoveRange(0, AgriBusMessage.MinBinaryDataSize + length);
                    if (Answer(type, function, dst, src, payload) is { } reply)
                        await stream.WriteAsync(reply);
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException)
        {
        }
    }

    private byte[]? Answer(MessageTypeEnum type, MessageFunctionEnum function, AddressEnum dst, AddressEnum src, byte[] payload)
    {
        if (function == MessageFunctionEnum.Request)
        {
            lock (_values) return _values.TryGetValue((type, dst), out var value) ? Frame(type, MessageFunctionEnum.Value, src, dst, value) : null;
        }
        if (function != MessageFunctionEnum.Command) return null;
        lock (_commands) _commands.Add((type, dst, payload));
        lock (_values)
            if (_values.TryGetValue((type, dst), out var value) && value.Length == payload.Length)
                _values[(type, dst)] = payload;
        return Frame(type, MessageFunctionEnum.Ack, src, dst, [(byte)AckMessage.ResultEnum.NoError, 0]);
    }

    private static byte[] Frame(MessageTypeEnum type, MessageFunctionEnum function, AddressEnum dst, AddressEnum src, byte[] payload)
    {
        var frame = new byte[AgriBusMessage.MinBinaryDataSize + payload.Length];
        frame[0] = AgriBusMessage.Preamble;
        frame[1] = (byte)payload.Length;
        frame[2] = (byte)(payload.Length >> 8);
        frame[3] = (byte)(ushort)type;
        frame[4] = (byte)((ushort)type >> 8);
        frame[5] = (byte)function;
        frame[6] = (byte)dst;
        frame[7] = (byte)src;
        payload.CopyTo(frame, AgriBusMessage.MessageHeaderSize);
        uint crc = Crc24.CalcFrom(frame.AsSpan(0, AgriBusMessage.MessageHeaderSize + payload.Length));
        frame[^3] = (byte)(crc >> 16);
        frame[^2] = (byte)(crc >> 8);
        frame[^1] = (byte)crc;
        return frame;
    }
}
