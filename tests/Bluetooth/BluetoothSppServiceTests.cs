using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Android.Bluetooth;
using Android.OS;
using Android.StandIn;
using Bluetooth.Classic.SPP;

namespace Aid.Tests.Bluetooth;

/// <summary>001's SPP service through the Bluetooth stand-in: an RFCOMM socket is a loopback TCP connection.</summary>
public class BluetoothSppServiceTests
{
    /// <summary>
    /// Runs on the main looper so the service can post its state messages here; each message's What
    /// code is queued in arrival order.
    /// </summary>
    private sealed class Recorder() : Handler(Looper.MainLooper), IBluetoothSppRxDataHandler
    {
        private readonly BlockingCollection<int> _messages = new();
        public readonly BlockingCollection<byte> Received = new();

        public override void HandleMessage(Message msg) => _messages.Add(msg.What);

        public Task OnReceived(ReadOnlyMemory<byte> buffer)
        {
            foreach (var b in buffer.Span) Received.Add(b);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns -1 when no message arrives within five seconds.
        /// </summary>
        public int NextMessage() => _messages.TryTake(out var what, 5000) ? what : -1;
    }

    private static BluetoothDevice BondedDevice(int port)
    {
        var settings = Path.GetTempFileName();
        File.WriteAllText(settings, $"enabled on\nAGBG2-BT-0001 00:11:22:33:44:55 127.0.0.1:{port}\n");
        Host.LoadBluetooth(settings);
        // Single throws unless the loaded settings give exactly one bonded device.
        return BluetoothAdapter.DefaultAdapter.BondedDevices.Single();
    }

    [Fact]
    public async Task ConnectsCarriesBytesBothWaysAndReportsLostWhenThePeerCloses()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = BondedDevice(((IPEndPoint)listener.LocalEndpoint).Port);
        var recorder = new Recorder();
        var spp = new BluetoothSppService(recorder) { RxDataHandler = recorder };

        spp.Connect(device, validateProfile: true);
        using var peer = await listener.AcceptTcpClientAsync();
        // Stopping the listener after the accept leaves the accepted connection open.
        listener.Stop();
        Assert.Equal(BluetoothSppService.MESSAGE_CONNECTED, recorder.NextMessage());

        var stream = peer.GetStream();
        await stream.WriteAsync(new byte[] { 0xAA, 0x01, 0x02 });
        var received = Enumerable.Range(0, 3).Select(_ => recorder.Received.TryTake(out var b, 5000) ? b : -1).ToArray();
        Assert.Equal(new[] { 0xAA, 0x01, 0x02 }, received);

        // The write stream is set just after MESSAGE_CONNECTED is posted.
        Assert.True(SpinWait.SpinUntil(() => spp.Write(new byte[] { 0x55, 0x66 }), 5000));
        var sent = new byte[2];
        await stream.ReadExactlyAsync(sent);
        Assert.Equal(new byte[] { 0x55, 0x66 }, sent);

        peer.Close();
        Assert.Equal(BluetoothSppService.MESSAGE_LOST, recorder.NextMessage());
        Assert.True(SpinWait.SpinUntil(() => !spp.IsConnected, 5000));
    }

    [Fact]
    public void RefusedConnectionReportsFail()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The listener is started to take a free port and stopped at once, so nothing listens
        // there and the connect is refused.
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var recorder = new Recorder();
        var spp = new BluetoothSppService(recorder) { RxDataHandler = recorder };

        spp.Connect(BondedDevice(port));

        Assert.Equal(BluetoothSppService.MESSAGE_FAIL, recorder.NextMessage());
        Assert.False(spp.IsConnected);
    }
}
