using Aid.AgriBusGTools;
using Aid.Messages.AgriBus;
using Android.StandIn;
using Device.StandIn;
using Aid.Tests.Support;
using static Aid.Tests.Support.PhoneApp;

namespace Aid.Tests.App;

/// <summary>The phone's host is one per process: these tests run alone, after the others.</summary>
[CollectionDefinition("Phone", DisableParallelization = true)]
public class PhoneCollection
{
}

/// <summary>The app on the phone stand-in against a device on loopback: link, settings rows, commands, input checks.</summary>
[Collection("Phone")]
public class AppTests : IDisposable
{
    private readonly PhoneApp _app = new();
    /// <summary>
    /// This is set only by Seed. Dispose uses ?. because the refused-connection test never seeds a
    /// device.
    /// </summary>
    private DeviceStandIn _device = null!;

    /// <summary>A G2 (in base mode unless told) with its cellular modem and satellites, or a GMiniR in base mode with WiFi.</summary>
    private void Seed(bool gminir, string mode = "Base")
    {
        // Each sat line's second and third numbers show up in the GNSS dialog as id:value pairs,
        // for example "5 193 46 …" shows as 193:46.
        _device = new DeviceStandIn(gminir
            ? "product GMiniR\nserial_number AGB-SN-000123\nfw.MAIN 1.2.0.0\nrtk_mode Base\nntrip_status Connected\nwifi.state Connected\nwifi.ap -48 3 FarmNet\nwifi.ap -67 3 Barn Office\n"
            : $"product G2\nserial_number AGB-SN-000123\nfw.ESP 1.2.0.0\nfw.NXP 1.1.0.0\nboot.NXP 1.0.0.5\nrtk_mode {mode}\nntrip_status Connected\n"
                + "imei 356938035643809\nimsi 440101234567890\nsat.GNSS_1 0 5 44 62 48 1\nsat.GNSS_1 5 193 46 70 172 1\nsat.GNSS_2 0 13 40 35 210 1\n");
        _device.Start();
    }

    /// <summary>
    /// A new GUID directory per start keeps each run from seeing data saved by another test.
    /// </summary>
    private void StartApp(string deviceName, int port) =>
        _app.Start(Path.Combine(Path.GetTempPath(), "app-test-" + Guid.NewGuid()), deviceName, port);

    /// <summary>
    /// The mode default matches Seed's, so a test changes both together, as the Rover test does.
    /// </summary>
    private void Connect(string deviceName, string mode = "Base")
    {
        StartApp(deviceName, _device.Port);
        Assert.Contains($"buttonDevice Button \"{deviceName}\"", Host.Screen());
        Assert.True(Host.Tap("buttonDevice"));
        WaitFor($"textViewModeState TextView \"{mode}\"");
    }

    public void Dispose()
    {
        PhoneApp.Leave();
        _device?.Dispose();
    }

    [Fact]
    public void TappingTheBondedDeviceOpensItsSettings()
    {
        Seed(gminir: false);
        Connect("AGBG2-BT-0001");

        var screen = WaitFor("textViewFirmwareNxpState2 TextView \"1.1.0.0\"");
        Assert.StartsWith("[AgriBusGToolsSettingActivity]", screen);
        Assert.Contains("textViewFirmwareEspState2 TextView \"1.2.0.0\"", screen);
        Assert.Contains("textViewBootloaderNxpState2 TextView \"1.0.0.5\"", screen);
        // On a base with ntrip_status Connected, the NTRIP row reads "Sending corrections".
        Assert.Contains("textViewNtripState1 TextView \"Sending corrections\"", screen);
    }

    [Fact]
    public void TheInfoDialogsShowWhatTheDeviceReports()
    {
        Seed(gminir: false, "Rover");
        Connect("AGBG2-BT-0001", "Rover");

        Assert.True(Host.Tap("relativeLayoutSerialNumber"));
        Assert.Contains("textViewSerialNumber TextView \"AGB-SN-000123\"", Host.Screen());
        Host.Back();
        // After Back, the row is tapped only once the settings list is showing again.
        WaitFor("relativeLayout3GStatus");
        Assert.True(Host.Tap("relativeLayout3GStatus"));
        var screen = Host.Screen();
        Assert.Contains("imsiText TextView \"440101234567890\"", screen);
        Assert.Contains("imeiText TextView \"356938035643809\"", screen);
        Host.Back();
        Assert.True(Host.Tap("relativeLayoutGnssStatus"));
        // GNSS_1's two seeded lines give "5:44 193:46"; GNSS_2's single line gives "13:40".
        screen = WaitFor("textViewGnss1Satellites TextView \"5:44 193:46\"");
        Assert.Contains("textViewGnss2Satellites TextView \"13:40\"", screen);
        Host.Back();
        Assert.True(Host.Tap("relativeLayoutReleaseNotes"));
        Assert.Contains("textViewAppVersion TextView \"1.0.0\"", Host.Screen());
    }

    // A survey-in of at least 3 s to 1 m: the row shows it surveying, then done; a fixed base at 15 mm shows that.
    [Fact]
    public void SurveyInAndAFixedBaseReachTheDeviceAndTheRowFollows()
    {
        Seed(gminir: false);
        Connect("AGBG2-BT-0001");
        WaitFor("relativeLayoutSurveyIn");

        Assert.True(Host.Tap("relativeLayoutSurveyIn"));
        Host.Type("editTextSvinMinDur", "3");
        Host.Type("editTextSvinAccLimit", "1000");
        Host.Tap("buttonSurveyIn");
        // The device's stored command is read only after the app reports the setting done.
        _app.WaitForEvent("ALERT: The survey-in is set.");
        var command = _device.Value(MessageTypeEnum.DeviceSurveyIn, AddressEnum.Device)!;
        // Layout: byte 0 is the mode, the uint at 1 is the minimum duration in seconds, and the
        // uint at 5 is the limit. The typed 1000 mm is sent as 10000, so the unit is a tenth of a
        // millimetre.
        Assert.Equal(((byte)DeviceSurveyInModeEnum.SurveyIn, 3u, 10000u), (command[0], BitConverter.ToUInt32(command, 1), BitConverter.ToUInt32(command, 5)));
        Host.Tap("positive");
        // The row has to pass through Surveying before the device reports the position fixed.
        WaitFor("textViewSurveyInState1 TextView \"Surveying\"");
        WaitFor("textViewSurveyInState1 TextView \"Position fixed\"");

        Assert.True(Host.Tap("relativeLayoutSurveyIn"));
        Host.Type("editTextLat", "43.0621");
        Host.Type("editTextLon", "141.3544");
        Host.Type("editTextAcc", "15");
        // Without this, the alert from the first survey-in would satisfy the next WaitForEvent
        // before the fixed base is even sent.
        _app.ClearEvents();
        Host.Tap("buttonFix");
        _app.WaitForEvent("ALERT: The survey-in is set.");
        command = _device.Value(MessageTypeEnum.DeviceSurveyIn, AddressEnum.Device)!;
        // The fixed accuracy is at offset 25, and the typed 15 mm is sent as 150 in the same
        // tenth-millimetre unit.
        Assert.Equal(((byte)DeviceSurveyInModeEnum.Fix, 150u), (command[0], BitConverter.ToUInt32(command, 25)));
        Host.Tap("positive");
        WaitFor("textViewSurveyInState2 TextView \"15mm\"");
    }

    [Fact]
    public void TheWiFiSearchListsTheDevicesNetworksAndTheChosenOneIsSet()
    {
        Seed(gminir: true);
        Connect("AGBGMR-BT-0002");
        WaitFor("relativeLayoutWiFi RelativeLayout");

        Assert.True(Host.Tap("relativeLayoutWiFi"));
        // The search list comes from the seed's wifi.ap lines, and the network is then tapped by
        // its button text.
        WaitFor("buttonNetwork Button \"Barn Office\"");
        Assert.True(Host.Tap("Barn Office"));
        Host.Type("editTextPassword", "barn-office-1");
        Host.Tap("buttonSet");
        _app.WaitForEvent("ALERT: The WiFi is set.");
        Assert.Equal("Barn Office", _device.Read<WiFiConfigsMessage>(MessageTypeEnum.WiFiConfigs, AddressEnum.WiFi)!.SSID);
        Host.Tap("positive");
        WaitFor("textViewWiFiState2 TextView \"Barn Office\"");
    }

    [Fact]
    public void SettingTheModeReachesTheDevice()
    {
        Seed(gminir: false);
        Connect("AGBG2-BT-0001");

        Assert.True(Host.Tap("relativeLayoutMode"));
        Assert.True(Host.Tap("buttonRover"));
        _app.WaitForEvent("ALERT: The mode is set.");
        Assert.Equal(DeviceModeEnum.Rover, _device.Read<RtkModeMessage>(MessageTypeEnum.DeviceRtkMode, AddressEnum.Device)!.Mode);
        Assert.True(Host.Tap("positive"));
        WaitFor("textViewModeState TextView \"Rover\"");
    }

    [Fact]
    public void BadWiFiAndCasterInputGetsTheAlertAndSendsNothing()
    {
        Seed(gminir: true);
        Connect("AGBGMR-BT-0002");
        WaitFor("relativeLayoutWiFi RelativeLayout");

        Assert.True(Host.Tap("relativeLayoutWiFi"));
        // Each bad input needs its alert dismissed with positive before the next attempt. The
        // checks cover an empty SSID, a 5-character password, an empty host, and port 70000, which
        // is above 65535.
        Assert.True(Host.Tap("buttonSet"));
        _app.WaitForEvent("ALERT: Enter the SSID.");
        Host.Tap("positive");
        Host.Type("editTextSsid", "field-ap");
        Host.Type("editTextPassword", "short");
        Host.Tap("buttonSet");
        _app.WaitForEvent("ALERT: The password needs at least 8 characters.");
        Host.Tap("positive");
        // This returns to the settings list so the NTRIP row can be tapped.
        Host.Back();

        Assert.True(Host.Tap("relativeLayoutNtrip"));
        Host.Tap("buttonSet");
        _app.WaitForEvent("ALERT: Enter the caster host (at most 79 characters).");
        Host.Tap("positive");
        Host.Type("editTextHost", "caster.example");
        Host.Type("editTextPort", "70000");
        Host.Tap("buttonSet");
        _app.WaitForEvent("ALERT: Enter a port from 1 to 65535.");

        // The device holds no value for either message, so no refused input was sent.
        Assert.Null(_device.Value(MessageTypeEnum.WiFiConfigs, AddressEnum.WiFi));
        Assert.Null(_device.Value(MessageTypeEnum.GnssCorrectionServiceSettings, AddressEnum.NtripSettings));
    }

    [Fact]
    public void ADroppedLinkClosesTheSettings()
    {
        Seed(gminir: false);
        Connect("AGBG2-BT-0001");

        // Disposing the device drops the link. The app then shows the toast and returns to the
        // main screen.
        _device.Dispose();
        _app.WaitForEvent("TOAST: The connection to the device was lost.");
        WaitFor("[AgriBusGToolsMainActivity]");
    }

    [Fact]
    public void ARefusedConnectionGetsTheFailureToast()
    {
        // A listener on port 0 picks a free port. Stopping it leaves nothing listening there, so
        // the app's connection is refused.
        var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        closed.Start();
        int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        StartApp("AGBG2-BT-0001", port);

        Assert.True(Host.Tap("buttonDevice"));
        _app.WaitForEvent("TOAST: Could not connect to the device.");
        Assert.StartsWith("[AgriBusGToolsMainActivity]", WaitFor("linearLayoutDevices"));
    }
}
