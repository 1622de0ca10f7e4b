using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Aid.Tests.Support;

/// <summary>
/// A real NTRIP v1 caster on loopback (str2str writes "STR;mountpoint;" before the source-table text given here): RTKLIB's str2str taking RTCM3 from a TCP server input (fed by <see cref="Send"/>)
/// and serving it as a mount point; GGA sent by clients is relayed back to the feeding connection.
/// </summary>
public sealed class Str2StrCaster : IDisposable
{
    private readonly Process _process;
    private readonly TcpClient _feed = new();
    private readonly MemoryStream _relayed = new();

    public int Port { get; }
    public string Mountpoint { get; }
    public const string User = "user";
    public const string Password = "pass";

    /// <summary>port 0: a free port; the app's own host names need 2101.</summary>
    public Str2StrCaster(string mountpoint = "RRSGD", int nmea = 1, int port = 0, string user = User, string password = Password)
    {
        Mountpoint = mountpoint;
        Port = port == 0 ? FreePort() : port;
        int feedPort = FreePort();
        string sourceTable = $"{mountpoint};RTCM 3.3;1005(10),1077(1);2;GPS+GLO;SNIP;JPN;35.00;139.00;{nmea};0;sNTRIP;none;B;N;0;";
        _process = Process.Start(new ProcessStartInfo("str2str",
            $"-in tcpsvr://:{feedPort} -out \"ntripc://{user}:{password}@:{Port}/{mountpoint}:{sourceTable}\" -b 1")
        {
            RedirectStandardError = true,
            RedirectStandardOutput = true,
        })!;
        _process.BeginErrorReadLine();
        _process.BeginOutputReadLine();
        var deadline = DateTime.UtcNow.AddSeconds(20);
        try
        {
            Retry(() => _feed.Connect(IPAddress.Loopback, feedPort), deadline);
            Retry(() => { using var probe = new TcpClient(); probe.Connect(IPAddress.Loopback, Port); }, deadline);
        }
        catch
        {
            Dispose();
            throw;
        }
        _ = Task.Run(async () =>
        {
            var buffer = new byte[1024];
            try
            {
                int n;
                while ((n = await _feed.GetStream().ReadAsync(buffer)) > 0)
                    lock (_relayed) _relayed.Write(buffer, 0, n);
            }
            catch { }
        });
    }

    /// <summary>Feeds bytes to the caster as its data source.</summary>
    public void Send(byte[] data) => _feed.GetStream().Write(data);

    /// <summary>What the caster's clients sent upstream (GGA sentences).</summary>
    public string Relayed
    {
        get { lock (_relayed) return Encoding.ASCII.GetString(_relayed.ToArray()); }
    }

    private static void Retry(Action connect, DateTime deadline)
    {
        while (true)
        {
            try
            {
                connect();
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        _feed.Dispose();
        try { _process.Kill(); _process.WaitForExit(3000); } catch { }
        _process.Dispose();
    }
}
