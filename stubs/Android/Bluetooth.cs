// Stand-in for Android.Bluetooth (BluetoothAdapter, BluetoothManager, BluetoothDevice, BluetoothSocket) and
// Android.OS.ParcelUuid. The phone's adapter reads its state and bonded devices from a settings file; an
// RFCOMM socket is a TCP connection to the loopback endpoint the file gives for that device. Settings file:
//   enabled on|off
//   NAME ADDRESS HOST:PORT        (one line per bonded device; '#' starts a comment)
using System.Net.Sockets;
using Android.OS;
using Java.Util;

namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(UUID uuid) => Uuid = uuid;
        public UUID Uuid { get; }
        public override string ToString() => Uuid.ToString();
    }
}

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        private static BluetoothAdapter? _default;
        private readonly List<BluetoothDevice> _bonded = new();

        /// <summary>
        /// This adapter is never null and, with no settings file, is on. Android's DefaultAdapter
        /// is null on a device without Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter =>
            _default ??= Load(Environment.GetEnvironmentVariable("PHONE_BLUETOOTH"));

        /// <summary>Reads the phone's Bluetooth settings file (no file: adapter on, nothing bonded).</summary>
        internal static BluetoothAdapter Load(string? settingsFile)
        {
            var adapter = new BluetoothAdapter { IsEnabled = true };
            if (settingsFile is not null)
                foreach (var raw in File.ReadAllLines(settingsFile))
                {
                    var f = raw.Split('#')[0].Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                    if (f is ["enabled", var state])
                        adapter.IsEnabled = state is "on" or "true";
                    else if (f is [var name, var address, var endpoint])
                        adapter._bonded.Add(new BluetoothDevice(name, address, endpoint, adapter));
                    else if (f.Length > 0)
                        throw new FormatException($"{settingsFile}: bad line \"{raw}\"");
                }
            return _default = adapter;
        }

        public bool IsEnabled { get; internal set; }

        /// <summary>Empty while the adapter is off, as on Android.</summary>
        public ICollection<BluetoothDevice> BondedDevices => IsEnabled ? _bonded.ToList() : new List<BluetoothDevice>();
    }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        private static readonly UUID Spp = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        private readonly string _endpoint;
        private readonly BluetoothAdapter _adapter;

        internal BluetoothDevice(string name, string address, string endpoint, BluetoothAdapter adapter)
        {
            Name = name;
            Address = address;
            _endpoint = endpoint;
            _adapter = adapter;
        }

        public string? Name { get; }
        public string? Address { get; }
        public Bond BondState => Bond.Bonded;

        /// <summary>The devices here offer the serial port profile only.</summary>
        public ParcelUuid[] GetUuids() => [new ParcelUuid(Spp)];

        /// <summary>
        /// The uuid is ignored and the socket reaches the device's TCP endpoint. On Android, the
        /// UUID selects the service record the RFCOMM connection is made to.
        /// </summary>
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid) => new(this);

        internal async Task<TcpClient> ConnectTcpAsync()
        {
            if (!_adapter.IsEnabled) throw new IOException("Bluetooth is off");
            var i = _endpoint.LastIndexOf(':');
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(_endpoint[..i], int.Parse(_endpoint[(i + 1)..]));
            }
            catch (SocketException e)
            {
                client.Dispose();
                throw new IOException($"connect failed: {e.Message}", e);
            }
            return client;
        }
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothDevice _device;
        private TcpClient? _client;

        internal BluetoothSocket(BluetoothDevice device) => _device = device;

        public bool IsConnected { get; private set; }
        public Stream? InputStream { get; private set; }
        public Stream? OutputStream { get; private set; }

        public async Task ConnectAsync()
        {
            _client = await _device.ConnectTcpAsync();
            var stream = _client.GetStream();
            InputStream = new SocketInputStream(stream);
            OutputStream = stream;
            IsConnected = true;
        }

        public void Close()
        {
            IsConnected = false;
            _client?.Dispose();
        }

        public override void Dispose() => Close();

        /// <summary>
        /// A Bluetooth socket's input stream throws when the link is closed rather than reporting the end of
        /// the stream, so a read that finds the peer gone throws IOException here too.
        /// </summary>
        private sealed class SocketInputStream(NetworkStream inner) : Stream
        {
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            public override int Read(byte[] buffer, int offset, int count) => Check(inner.Read(buffer, offset, count), count);

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
                Check(await inner.ReadAsync(buffer, cancellationToken), buffer.Length);

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
                ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

            private static int Check(int read, int asked) =>
                read == 0 && asked > 0 ? throw new IOException("the link is closed") : read;
        }
    }
}
