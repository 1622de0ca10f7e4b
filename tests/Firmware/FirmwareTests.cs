using Aid.AgriBusGTools;
using Aid.Messages.AgriBus;
using Android.StandIn;
using Device.StandIn;
using Aid.Tests.Support;
using static Aid.Tests.Support.PhoneApp;
using static Aid.AgriBusGTools.AgriBusGToolsService;

namespace Aid.Tests.Firmware;

/// <summary>Firmware updates from the settings screen, through the dialogs and the service, against the device stand-in.</summary>
[Collection("Phone")]
public class FirmwareTests : IDisposable
{
    /// <summary>
    /// The installed versions are older than those in Latest, so each row starts as Update
    /// available.
    /// </summary>
    private const string G2 = "product G2\nfw.ESP 1.4.0.0\nfw.NXP 2.1.0.0\nboot.NXP 1.0.0.0\nupdated_fw.ESP 1.5.0.0\n"
        + "updated_fw.NXP 2.2.0.0\nupdated_boot.NXP 1.1.0.0\napp_mode.NXP Firmware\nrtk_mode Rover\n";
    /// <summary>
    /// Both correction services start on, so the test can see the update switch them off.
    /// </summary>
    private const string GMiniR = "product GMiniR\nfw.MAIN 1.4.0.0\nupdated_fw.MAIN 1.5.0.0\nrtk_mode Base\nonoff.NTRIP on\nonoff.NTRIP_CASTER on\n";
    private const string Latest = "fw_version_g2_esp 1.5.0.0\nfw_version_gminir 1.5.0.0\nfw_version_g2_nxp 2.2.0.0\nfw_version_g2_boot 1.1.0.0\n";
    /// <summary>
    /// Each asset name holds its kind, version and a checksum part; the MD5 test shows that a name
    /// whose checksum part does not fit the image is refused.
    /// </summary>
    private const string EspAsset = "G2_ESP_1.5.0.0_6EB42948.zip";
    private const string NxpAsset = "G2_NXP_2.2.0.0_6F0E3A03.zip";
    private const string BootAsset = "G2_BOOT_1.1.0.0_A511C156.zip";

    private readonly PhoneApp _app = new();
    /// <summary>
    /// Filled from the device's Log event, possibly on another thread, so each access takes the
    /// lock.
    /// </summary>
    private readonly List<string> _deviceLog = new();
    private DeviceStandIn? _device;

    private static AgriBusGToolsService Service => ((AgriBusGToolsApplication)global::Android.App.Application.Context).GToolsService;

    private static string AssetsDir => Path.Combine(Path.GetDirectoryName(typeof(AgriBusGToolsApplication).Assembly.Location)!, "Assets");

    /// <summary>
    /// Starts the device from the seed and the app on the phone, with remote config naming the latest versions, and
    /// opens the device's settings.
    /// </summary>
    private void Connect(string seed, string latest = Latest)
    {
        _device = new DeviceStandIn(seed);
        // Hooked before Start so no line logged during startup is lost.
        _device.Log += line => { lock (_deviceLog) _deviceLog.Add(line); };
        _device.Start();
        var dir = Path.Combine(Path.GetTempPath(), "fw-test-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "remote-config.txt"), latest);
        Environment.SetEnvironmentVariable("PHONE_REMOTE_CONFIG", Path.Combine(dir, "remote-config.txt"));
        // The device name prefix follows the seed's product.
        _app.Start(dir, $"{(seed.StartsWith("product G2") ? "AGBG2" : "AGBGMR")}-BT-0001", _device.Port);
        Assert.True(Host.Tap("buttonDevice"));
        WaitFor("textViewFirmwareEspState2 TextView");
    }

    private void WaitForAlert(string text) => _app.WaitForEvent(e => e == "ALERT: " + text, text, 15);

    /// <summary>
    /// Matches any failure alert whose text ends with the given error code.
    /// </summary>
    private void WaitForFailure(int errorCode) =>
        _app.WaitForEvent(e => e.StartsWith("ALERT: The update failed.") && e.EndsWith($"Error code({errorCode})"), $"failed alert ({errorCode})", 15);

    /// <summary>Opens the row's dialog and confirms the update.</summary>
    private static void Update(string row)
    {
        Assert.True(Host.Tap("relativeLayout" + row));
        Assert.True(Host.Tap("buttonUpdate"));
    }

    /// <summary>The unzipped image of an app asset.</summary>
    private static byte[] Image(string asset)
    {
        // Only the first entry of the zip is taken as the image.
        using var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(AssetsDir, asset));
        using var entry = zip.Entries[0].Open();
        var image = new MemoryStream();
        entry.CopyTo(image);
        return image.ToArray();
    }

    /// <summary>The device took the whole image of the asset, with the announced length (and MD5) matching.</summary>
    private void AssertReceived(string kind, string asset)
    {
        var update = _device!.LastUpdate;
        Assert.NotNull(update);
        Assert.Equal((kind, true), (update.Kind, update.Accepted));
        Assert.Equal(Image(asset), update.Image);
        // Besides the bytes, the length the app announced up front must equal the length of the
        // image it sent.
        Assert.Equal((uint)update.Image.Length, update.AnnouncedLength);
    }

    public void Dispose()
    {
        PhoneApp.Leave();
        _device?.Dispose();
        Environment.SetEnvironmentVariable("PHONE_REMOTE_CONFIG", null);
    }

    [Theory]
    [InlineData("FirmwareEsp", "ESP firmware", EspAsset, "1.5.0.0")]
    [InlineData("FirmwareNxp", "NXP firmware", NxpAsset, "2.2.0.0")]
    [InlineData("BootloaderNxp", "NXP bootloader", BootAsset, "1.1.0.0")]
    public void AnOlderG2IsUpdatedToTheLatestVersion(string row, string kind, string asset, string latest)
    {
        Connect(G2);
        WaitFor($"textView{row}State1 TextView \"Update available\"");

        Update(row);
        WaitForAlert("The update is done.");
        AssertReceived(kind, asset);
        // Once the done alert is dismissed, the second text view shows the new version and the
        // first reads Up to date.
        Host.Tap("positive");
        var screen = WaitFor($"textView{row}State2 TextView \"{latest}\"");
        Assert.Contains($"textView{row}State1 TextView \"Up to date\"", screen);
    }

    [Fact]
    public void AGMiniRSwitchesItsCorrectionServicesOffAndTakesItsMainFirmware()
    {
        Connect(GMiniR);

        Update("FirmwareEsp");
        WaitForAlert("The update is done.");
        AssertReceived("ESP firmware", "GMiniR_ESP_1.5.0.0_D981269E.zip");
        // After the update the device holds OFF for both the WiFi and the NTRIP com settings,
        // although the seed had the services on.
        Assert.Equal([(byte)OnOffEnum.OFF], _device!.Value(MessageTypeEnum.ComSetting, AddressEnum.WiFi));
        Assert.Equal([(byte)OnOffEnum.OFF], _device.Value(MessageTypeEnum.ComSetting, AddressEnum.NtripSettings));
    }

    [Fact]
    public void ADeviceAtTheLatestVersionNeedsNoUpdate()
    {
        Connect(G2.Replace("fw.ESP 1.4.0.0", "fw.ESP 1.5.0.0"));
        WaitFor("textViewFirmwareEspState1 TextView \"Up to date\"");

        Update("FirmwareEsp");
        WaitForAlert("The device already has the latest version.");
        Assert.Null(_device!.LastUpdate);
    }

    [Fact]
    public void AnImageWhoseMd5DoesNotMatchItsNameIsNotSent()
    {
        var broken = Path.Combine(AssetsDir, "G2_ESP_1.6.0.0_00000000.zip");
        File.Copy(Path.Combine(AssetsDir, EspAsset), broken, true);
        try
        {
            Connect(G2, Latest.Replace("fw_version_g2_esp 1.5.0.0", "fw_version_g2_esp 1.6.0.0"));

            Update("FirmwareEsp");
            WaitForFailure((int)EspUpdateErrorCode.MD5);
            lock (_deviceLog) Assert.DoesNotContain(_deviceLog, line => line.StartsWith("ESP update"));
        }
        finally
        {
            // The copy sits in the app's asset folder, so it is deleted even when the test fails.
            File.Delete(broken);
        }
    }

    [Fact]
    public void ADeviceThatStopsAckingFailsTheTransfer()
    {
        Connect(G2);
        // The device stops acknowledging after the first chunk, so progress stalls partway and the
        // transfer ends with a TransferData failure.
        _device!.StopAckingAfterChunks = 1;

        Update("FirmwareEsp");
        WaitFor("textViewProgress TextView \"40%\"");
        WaitForFailure((int)EspUpdateErrorCode.TransferData);
        Assert.Null(_device.LastUpdate);
    }

    [Fact]
    public void CancellingStopsTheTransferAndTellsTheDevice()
    {
        Connect(G2);
        // Acking stops after three chunks, which holds the transfer at a point where Cancel can be
        // tapped.
        _device!.StopAckingAfterChunks = 3;

        Update("FirmwareNxp");
        WaitFor("textViewProgress TextView \"39%\"");
        Assert.True(Host.Tap("buttonCancel"));
        WaitForFailure((int)NxpUpdateErrorCode.OtherErrors);
        lock (_deviceLog) Assert.Contains("NXP update canceled", _deviceLog);
        Assert.Null(_device.LastUpdate);
    }

    [Fact]
    public async Task InBootloaderModeTheNxpFirmwareGoesStraightInAndTheBootloaderIsRefused()
    {
        Connect(G2.Replace("app_mode.NXP Firmware", "app_mode.NXP Bootloader"));
        WaitFor("textViewFirmwareNxpState2 TextView");

        // The service is called directly. In bootloader mode the bootloader image is refused
        // before anything reaches the device, and the NXP firmware is taken with no reboot logged.
        Assert.Equal(NxpUpdateErrorCode.BootloaderOnlyUpdateFirmware, await Service.NxpUpdateBootLoader(BootAsset, CancellationToken.None));
        Assert.Null(_device!.LastUpdate);
        Assert.Equal(NxpUpdateErrorCode.NoError, await Service.NxpUpdateFirmware(NxpAsset, CancellationToken.None));
        AssertReceived("NXP firmware", NxpAsset);
        lock (_deviceLog) Assert.DoesNotContain(_deviceLog, line => line.Contains("Reboot"));
    }
}
