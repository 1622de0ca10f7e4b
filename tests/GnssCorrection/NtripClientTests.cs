/*
 * Tests the correction client against loopback servers: the Str2StrCaster helper for the source
 * table and NTRIP v1 sessions, and two bare TcpListeners standing in for the Hokuren login and
 * data ports. Each session test starts the client, polls in short delays until the expected result
 * shows or a retry count runs out, stops the client, then asserts. Lists filled from the client's
 * RTCM callback are locked on both sides, because the callback and the polling loop touch them
 * concurrently.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Aid.Tests.Support;
using Aid.Utility;
using GnssCorrection.Client;

namespace Aid.Tests.GnssCorrection;

public class NtripClientTests
{
    /// <summary>
    /// A GGA sentence with its checksum added by NmeaChecksum; tests set it before Start so the
    /// client has a position to send to the caster.
    /// </summary>
    private static readonly string Gga = NmeaChecksum.AddChecksum("$GPGGA,092741.00,3552.49502,N,13945.30800,E,4,10,0.89,35.1,M,0.0,M,5.0,5555");

    [Fact]
    public async Task SourceTableListsTheCastersMountPoints()
    {
        // nmea: 1 makes the caster list its mount point as wanting NMEA, which the test checks
        // through entry.nmea.
        using var caster = new Str2StrCaster("RRSGD", nmea: 1);
        var table = await GnssCorrectionClient.NtripGetSourcetableAsync("127.0.0.1", (ushort)caster.Port, CancellationToken.None);
        var entry = Assert.Single(table);
        Assert.Equal("RRSGD", entry.mountpoint);
        Assert.True(entry.nmea);
    }

    [Fact]
    public async Task NtripV1ClientReceivesRtcmAndSendsGga()
    {
        using var caster = new Str2StrCaster();
        var received = new List<int>();
        var client = new GnssCorrectionClient
        {
            Protocol = GnssCorrectionClient.ConnectionProtocol.NtripV1,
            Host = "127.0.0.1",
            Port = (ushort)caster.Port,
            Mountpoint = caster.Mountpoint,
            Username = Str2StrCaster.User,
            Password = Str2StrCaster.Password,
        };
        client.OnReceivedRtcmMessageAsync = m => { lock (received) received.Add(m.MessageType); return Task.CompletedTask; };
        client.NtripUpdateNmea(Gga);
        client.Start();
        try
        {
            // Frames are sent again each round, because the first ones can go out before the
            // client is connected; at most 100 rounds of 100 ms, ending early once type 1077 has
            // arrived and the caster has relayed a GGA line.
            for (int i = 0; i < 100 && !(Has(received, 1077) && caster.Relayed.Contains("$GPGGA")); i++)
            {
                caster.Send([.. Rtcm3.Frame(1005, 19), .. Rtcm3.Frame(1077, 200)]);
                await Task.Delay(100);
            }
        }
        finally
        {
            // Stop runs in finally, so the client is stopped even when the loop throws.
            client.Stop();
        }
        Assert.True(Has(received, 1005) && Has(received, 1077));
        Assert.Contains(Gga, caster.Relayed);
        Assert.True(client.IsMpOnline);
    }

    [Fact]
    public async Task WrongPasswordIsReportedUnauthorized()
    {
        using var caster = new Str2StrCaster();
        var client = new GnssCorrectionClient
        {
            Protocol = GnssCorrectionClient.ConnectionProtocol.NtripV1,
            Host = "127.0.0.1",
            Port = (ushort)caster.Port,
            Mountpoint = caster.Mountpoint,
            Username = Str2StrCaster.User,
            Password = "wrong",
        };
        var statuses = new List<GnssCorrectionClient.ConnectionStatus>();
        client.NtripUpdateNmea(Gga);
        client.Start();
        // Every status sample is kept, so Unauthorized counts even if it is seen only briefly; at
        // most 50 samples 50 ms apart.
        for (int i = 0; i < 50 && !statuses.Contains(GnssCorrectionClient.ConnectionStatus.Unauthorized); i++)
        {
            await Task.Delay(50);
            statuses.Add(client.Status);
        }
        client.Stop();
        Assert.Contains(GnssCorrectionClient.ConnectionStatus.Unauthorized, statuses);
    }

    // A Hokuren session on loopback (its host name points here): login, RTCM on the data port; Stop logs out.
    [Fact]
    public async Task HokurenSessionLogsOutWhenStopped()
    {
        // The client is given only the data port, so it is expected to resolve the Hokuren host
        // name to loopback and send its login to fixed port 7001.
        Assert.Contains(IPAddress.Loopback, Dns.GetHostAddresses("www.rtk.hokuren.or.jp"));
        var login = new TcpListener(IPAddress.Loopback, 7001);
        var data = new TcpListener(IPAddress.Loopback, 0);
        login.Start();
        data.Start();
        var requests = new List<string>();
        // Both login and logout open a new connection here; each connection is answered with "OK"
        // after its first read of up to 64 bytes is recorded.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var socket = await login.AcceptSocketAsync();
                var buffer = new byte[64];
                int n = await socket.ReceiveAsync(buffer);
                lock (requests) requests.Add(Encoding.ASCII.GetString(buffer, 0, n));
                await socket.SendAsync(Encoding.ASCII.GetBytes("OK"));
            }
        });
        // The data server reads one request, sends a single 1005 frame and then keeps the
        // connection open.
        _ = Task.Run(async () =>
        {
            using var socket = await data.AcceptSocketAsync();
            await socket.ReceiveAsync(new byte[64]);
            await socket.SendAsync(Rtcm3.Frame(1005, 19));
            await Task.Delay(Timeout.Infinite);
        });
        var received = new List<int>();
        var client = new GnssCorrectionClient
        {
            Protocol = GnssCorrectionClient.ConnectionProtocol.Hokuren,
            Port = (ushort)((IPEndPoint)data.LocalEndpoint).Port,
            Username = "user",
            Password = "pass",
        };
        client.OnReceivedRtcmMessageAsync = m => { lock (received) received.Add(m.MessageType); return Task.CompletedTask; };
        client.Start();
        for (int i = 0; i < 100 && !Has(received, 1005); i++) await Task.Delay(50);
        client.Stop();
        login.Stop();
        data.Stop();
        Assert.True(Has(received, 1005));
        // Exactly two requests are expected, in order: the login from Start and the logout from
        // Stop.
        lock (requests) Assert.Equal(new[] { "login,user,pass,2A", "logout,user,dummy" }, requests);
    }

    private static bool Has(List<int> list, int type)
    {
        lock (list) return list.Contains(type);
    }
}
