using AccountService.StandIn;
using Aid.AgriBusConnect;
using Aid.AgriBusGTools;
using Aid.Messages.AgriBus;
using Aid.Tests.App;
using Android.StandIn;
using Device.StandIn;
using Aid.Tests.Support;
using static Aid.Tests.Support.PhoneApp;
using Connect.Manager.Client.Model;

namespace Aid.Tests.Connect;

/// <summary>Sign-in through the navigation app's link, the page rows, remote config and the caster's account checks.</summary>
[Collection("Phone")]
public class ConnectTests : IDisposable
{
    /// <summary>
    /// Navi is the caller package the link is accepted from; from any other caller the token is not
    /// saved.
    /// </summary>
    private const string Device = "AGBG2-BT-0001", Address = "00:11:22:33:44:01", Navi = "com.example.AgriBusNavi";
    private readonly PhoneApp _app = new();
    // A G2 in base mode: ESP 1.2.0.0, NXP 1.1.0.0, bootloader 1.0.0.5.
    private readonly DeviceStandIn _device = new("product G2\nfw.ESP 1.2.0.0\nfw.NXP 1.1.0.0\nboot.NXP 1.0.0.5\nrtk_mode Base\nntrip_status Connected\n");
    /// <summary>
    /// A new GUID per instance keeps each test's files apart.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "connect-test-" + Guid.NewGuid());

    /// <summary>
    /// The link stores the refresh token here, and writing the file directly also leads to a
    /// sign-in, as the caster test shows.
    /// </summary>
    private string TokenFile => Path.Combine(_dir, "files", "user-token-info.local");

    private static ConnectSession Session => ((AgriBusGToolsApplication)global::Android.App.Application.Context).GToolsService.ConnectSession;

    public ConnectTests()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "files"));
        // The accounts line ties refresh token rt-farmer-1 to the caster credentials farmer1 and
        // casterpw1, which the sign-in test reads back.
        Setting("PHONE_ACCOUNTS", "accounts.txt", "rt-farmer-1 farmer1 casterpw1");
        Setting("PHONE_REMOTE_CONFIG", "remote-config.txt", "fw_version_g2_esp 1.3.0.0\nfw_version_g2_nxp 1.1.0.0\nfw_version_g2_boot 1.0.0.5");
        Environment.SetEnvironmentVariable("PHONE_NETWORK", "on");
        _device.Start();
    }

    private void Setting(string variable, string file, string text)
    {
        File.WriteAllText(Path.Combine(_dir, file), text + "\n");
        Environment.SetEnvironmentVariable(variable, Path.Combine(_dir, file));
    }

    private void Start(bool connect)
    {
        _app.Start(_dir, Device, _device.Port, Address);
        // With connect, the device button must be found and tapped before the device's rows can be
        // waited for.
        if (connect) Assert.True(Host.Tap("buttonDevice"));
    }

    private static bool OpenLink(string from, string token) => Host.OpenIntent("android.intent.action.VIEW", "gtools://open", from,
        [new("RefreshToken", token), new("DeviceName", Device), new("DeviceAddress", Address)]);

    public void Dispose()
    {
        PhoneApp.Leave();
        _device.Dispose();
        foreach (var variable in new[] { "PHONE_ACCOUNTS", "PHONE_REMOTE_CONFIG", "PHONE_NETWORK" })
            Environment.SetEnvironmentVariable(variable, null);
    }

    [Fact]
    public void TheNavigationAppsLinkSignsInAndOpensTheDevice()
    {
        Start(connect: false);
        var statuses = new List<NetworkStatusEnum>();
        // The handler may run off the test thread, so the list is locked on both sides.
        Session.NetworkStatusChanged += (sender, e) => { lock (statuses) statuses.Add(Session.NetworkStatus); };

        Assert.True(OpenLink(Navi, "rt-farmer-1"));
        WaitFor("[AgriBusGToolsSettingActivity]");
        WaitUntil(() => Session.IsSignedIn, "signed in");

        // Only the last two statuses are checked: after signing in the session reports SignedIn
        // and then Up.
        lock (statuses) Assert.Equal([NetworkStatusEnum.SignedIn, NetworkStatusEnum.Up], statuses.TakeLast(2));
        var caster = AgriBusCaster.GetMountPointAndPassword(Session.GetUserInfo());
        Assert.Equal(("farmer1", "casterpw1"), (caster.Username, caster.Password));
    }

    [Fact]
    public void OtherCallersAndUnknownTokensDoNotSignIn()
    {
        Start(connect: false);

        // The intent is taken, but from an unknown caller no token file is written and no
        // connecting state shows.
        Assert.True(OpenLink("com.other.app", "rt-farmer-1"));
        Assert.False(File.Exists(TokenFile));
        Assert.DoesNotContain("Connecting", Host.Screen());

        OpenLink(Navi, "rt-unknown");
        WaitFor("[AgriBusGToolsSettingActivity]");
        // Gives the rejected sign-in time to finish before checking that the token was kept but
        // the session stayed signed out and online.
        Thread.Sleep(2500);
        Assert.Equal("rt-unknown", File.ReadAllText(TokenFile).Trim());
        Assert.False(Session.IsSignedIn);
        Assert.Equal(NetworkStatusEnum.Up, Session.NetworkStatus);
    }

    [Fact]
    public void ThePageRowsOpenTheBrowserOnlyWhenOnline()
    {
        Start(connect: true);
        WaitFor("relativeLayoutManual");
        // The network follows this variable, so turning it off drives the session to Down.
        Environment.SetEnvironmentVariable("PHONE_NETWORK", "off");
        WaitUntil(() => Session.NetworkStatus == NetworkStatusEnum.Down, "offline");

        foreach (var row in new[] { "relativeLayoutManual", "relativeLayoutProductDetails" })
        {
            // Clearing events first means the wait sees only the alert raised by this tap.
            _app.ClearEvents();
            Assert.True(Host.Tap(row));
            _app.WaitForEvent("ALERT: The phone is not online.");
            Host.Tap("positive");
        }

        Environment.SetEnvironmentVariable("PHONE_NETWORK", "on");
        WaitUntil(() => Session.NetworkStatus == NetworkStatusEnum.Up, "online");
        Host.Tap("relativeLayoutManual");
        // Back online, the same row sends a view intent out of the app with the manual's address.
        _app.WaitForEvent("INTENT to outside: android.intent.action.VIEW https://manual.example/g2");
    }

    // The host is checked in any letter case; the plan bought here is taken back at the end.
    [Fact]
    public void TheMakersCasterNeedsASignedInUserWithAStandardPlan()
    {
        Start(connect: true);
        WaitFor("relativeLayoutNtrip");
        Host.Tap("relativeLayoutNtrip");
        Host.Type("editTextHost", AgriBusCaster.Host);
        Host.Type("editTextPort", "2101");
        Host.Type("editTextMountPoint", "farmer1");
        Host.Type("editTextPassword", "casterpw1");

        Host.Tap("buttonSet");
        // While signed out, the caster host is refused with a sign-in alert.
        _app.WaitForEvent("ALERT: Sign in to your AgriBus account to use the caster.");
        Host.Tap("positive");
        Host.Tap("relativeLayoutNtrip");
        Host.Type("editTextHost", "Caster.Ntrip-Service.Example");
        Host.Type("editTextPort", "2101");
        Host.Type("editTextMountPoint", "farmer1");
        Host.Type("editTextPassword", "casterpw1");
        // Writing the token file lets the session sign in without a link.
        File.WriteAllText(TokenFile, "rt-farmer-1");
        WaitUntil(() => Session.IsSignedIn, "signed in");

        Host.Tap("buttonSet");
        _app.WaitForEvent("ALERT: The caster needs a Standard plan.");
        // The plan check stops the settings before anything is written to the device.
        Assert.Null(_device.Value(MessageTypeEnum.GnssCorrectionServiceSettings, AddressEnum.NtripSettings));

        var accounts = new AgriBusManagerClient();
        accounts.ReplaceAndroidPurchases(new AndroidPurchases { ProductId = "standard" }, "phone", Session.AccessToken);
        try
        {
            Host.Tap("positive");
            Host.Tap("buttonSet");
            _app.WaitForEvent("ALERT: The caster is set.");
            // The mount point field is padded with NUL characters, which are trimmed before
            // comparing.
            Assert.Equal("farmer1", _device.Read<GnssCorrectionSettingsMessage>(MessageTypeEnum.GnssCorrectionServiceSettings, AddressEnum.NtripSettings)!.Path.TrimEnd('\0'));
        }
        finally
        {
            accounts.ReplaceAndroidPurchases(new AndroidPurchases { ProductId = null }, "phone", Session.AccessToken);
        }
    }
}
