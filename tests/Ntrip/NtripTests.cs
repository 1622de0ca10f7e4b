using Aid.AgriBusConnect;
using Aid.AgriBusGTools;
using Aid.Tests.Support;
using Android.StandIn;
using Device.StandIn;
using GnssCorrection.Client;

namespace Aid.Tests.Ntrip;

/// <summary>
/// The correction relay and "my base station" (in the settings screen and as the scheduled job), in the app on the
/// phone stand-in signed in as farmer1, against str2str on 2101 (the app's caster host names resolve to 127.0.0.1).
/// </summary>
[Collection("Phone")]
public class NtripTests : IDisposable
{
    private const string DeviceName = "AGBG2-BT-0001";
    // A G2 base that is neither surveying in nor fixed, whose caster mount point is the user's name.
    private const string Seed = "product G2\nrtk_mode Base\nntrip_status Connected\ncaster.host caster.ntrip-service.example\ncaster.port 2101\ncaster.path farmer1\ntmode Disabled\n";
    /// <summary>
    /// The relay test expects exactly this sentence, checksum included, to arrive at the caster.
    /// </summary>
    private const string Gga = "$GPGGA,023000.00,4303.72600,N,14121.26400,E,4,12,0.8,20.5,M,31.2,M,1.0,0000*7B";
    // NAV-HPPOSECEF, the base's current position accuracy (15.7 mm).
    private const string HpposEcef = "B5 62 01 13 1C 00 00 00 00 00 40 54 89 00 80 B2 47 EA A0 43 38 11 A0 BC D9 19 00 00 00 00 9D 00 00 00 C7 02";

    private readonly PhoneApp _app = new();
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own directory, app and
    /// device.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ntrip-test-" + Guid.NewGuid());
    private readonly DeviceStandIn _device = new(Seed);
    /// <summary>
    /// Stays null until Caster is called; Dispose and Caster both allow for that.
    /// </summary>
    private Str2StrCaster? _caster;

    /// <summary>
    /// The service is reached through the application context, so it is only available after the
    /// app has started.
    /// </summary>
    private static AgriBusGToolsService Service => ((AgriBusGToolsApplication)global::Android.App.Application.Context).GToolsService;

    public NtripTests()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "files"));
        // The user and password in this line match the ones Caster passes to str2str, so the app
        // can sign in to the caster.
        File.WriteAllText(Path.Combine(_dir, "accounts.txt"), "rt-farmer-1 farmer1 casterpw1\n");
        Environment.SetEnvironmentVariable("PHONE_ACCOUNTS", Path.Combine(_dir, "accounts.txt"));
        Environment.SetEnvironmentVariable("PHONE_NETWORK", "on");
        // This token file is what lets Start's wait for IsSignedIn succeed.
        File.WriteAllText(Path.Combine(_dir, "files", "user-token-info.local"), "rt-farmer-1");
        // A GGA without a fix (empty fields) comes first: the link must take it.
        File.WriteAllText(Path.Combine(_dir, "stream.txt"), $"$GPGGA,,,,,,,,,,,,,,*56\n\n{Gga}\n{HpposEcef}\n");
        // The device has to be running before it is given the stream to replay.
        _device.Start();
        _device.StartStream(Path.Combine(_dir, "stream.txt"));
    }

    private void Caster(string mountpoint)
    {
        // The old caster is disposed first, so its str2str process releases port 2101 before the
        // new one binds it.
        _caster?.Dispose();
        _caster = new Str2StrCaster(mountpoint, port: 2101, user: "farmer1", password: "casterpw1");
    }

    private void Start(bool connect)
    {
        // Start waits for sign-in; with connect set, it taps the device button and waits for the
        // "Base" mode that Seed's rtk_mode reports.
        _app.Start(_dir, DeviceName, _device.Port);
        WaitUntil(() => Service.ConnectSession.IsSignedIn, "signed in");
        if (connect)
        {
            Assert.True(Host.Tap("buttonDevice"));
            WaitUntil(() => Host.Screen().Contains("textViewModeState TextView \"Base\""), "base mode");
        }
    }

    /// <summary>
    /// Every wait in these tests allows 15 seconds instead of PhoneApp's default of 10.
    /// </summary>
    private static void WaitUntil(Func<bool> done, string what) => PhoneApp.WaitUntil(done, what, 15);

    public void Dispose()
    {
        // The app leaves first, so its link to the device is closed before the device is disposed.
        PhoneApp.Leave();
        _device.Dispose();
        _caster?.Dispose();
        Environment.SetEnvironmentVariable("PHONE_ACCOUNTS", null);
        Environment.SetEnvironmentVariable("PHONE_NETWORK", null);
    }

    [Fact]
    public void SignedInTheRelayCarriesRtcmToTheDeviceAndGgaToTheCasterUntilTheScreenIsLeft()
    {
        // RRSGD is a mount point the relay can use, unlike the user's own name in Seed.
        Caster("RRSGD");
        Start(connect: true);
        WaitUntil(() => Service.GnssCorrectionClient.IsWorking, "relay started");

        byte[][] sent = [Rtcm3.Frame(1005, 19), Rtcm3.Frame(1077, 200)];
        // Frames are resent on every poll, so frames fed before the app's client attached do not
        // matter; the loop ends once the device holds two frames and the caster has relayed the
        // exact GGA.
        WaitUntil(() =>
        {
            _caster!.Send([.. sent[0], .. sent[1]]);
            return _device.RtcmFrames.Count >= 2 && _caster.Relayed.Contains(Gga);
        }, "RTCM3 at the device and GGA at the caster");

        Assert.Equal(0, _device.RtcmFramesBroken);
        // Every frame the device received matches one of the sent frames byte for byte.
        Assert.All(_device.RtcmFrames, f => Assert.Contains(sent, s => s.SequenceEqual(f)));
        Assert.Equal(GnssCorrectionClient.ConnectionStatus.ReceivingData, Service.GnssCorrectionClient.Status);
        // Going back from the screen has to stop the relay.
        Host.Back();
        WaitUntil(() => !Service.GnssCorrectionClient.IsWorking, "relay stopped");
    }

    [Fact]
    public void MyBaseStationRowShowsWhetherTheDevicesMountPointIsServed()
    {
        // The caster serves "farmer1", the path in Seed's caster settings, so the row reads as
        // listed.
        Caster("farmer1");
        Start(connect: true);
        WaitUntil(() => Host.Screen().Contains("textViewMyBaseStationState TextView \"Listed on the caster\""), "listed");

        // Only the caster changes here; the open screen has to notice on its own that the mount
        // point is gone.
        Caster("RRSGD");
        WaitUntil(() => Host.Screen().Contains("textViewMyBaseStationState TextView \"Not listed on the caster\""), "not listed");
    }

    [Fact]
    public void TheScheduledJobStoresOfflineAndNotifiesWhenTheMountPointGoesAway()
    {
        Caster("farmer1");
        Start(connect: false);

        // Exactly one scheduled job runs, and its finish message is awaited before the stored
        // status is read.
        Assert.Equal(1, Host.RunJobs());
        WaitUntil(() => _app.Posted("JOB 1 finished"), "job finished");
        Assert.Equal(CheckMyBaseStationStatus.MyBaseStationStatusEnum.online, CheckMyBaseStationStatus.GetPreferenceMyBaseStationStatus());

        Caster("RRSGD");
        // Clearing the events makes the next "finished" wait match only the second run.
        _app.ClearEvents();
        Host.RunJobs();
        WaitUntil(() => _app.Posted("JOB 1 finished"), "job finished");
        Assert.Equal(CheckMyBaseStationStatus.MyBaseStationStatusEnum.offline, CheckMyBaseStationStatus.GetPreferenceMyBaseStationStatus());
        Assert.True(_app.Posted("NOTIFICATION 1000 [My base station]: My base station | Your base station is no longer on the caster."));

        Host.Back();
        // Tapping notification 1000 opens the main activity.
        Assert.True(Host.TapNotification(1000));
        Assert.StartsWith("[AgriBusGToolsMainActivity]", Host.Screen());
    }
}
