using Aid.AgriBusGTools;
using Android.StandIn;
using Device.StandIn;
using static Aid.AgriBusGTools.AgriBusGToolsService;

namespace Aid.Tests.Firmware;

/// <summary>Firmware updates from the settings screen, through the dialogs and the service, against the device stand-in.</summary>
[Collection("Phone")]
public class FirmwareTests : IDisposable
{
    private const string G2 = "product G2\nfw.ESP 1.4.0.0\nfw.NXP 2.1.0.0\nboot.NXP 1.0.0.0\nupdated_fw.ESP 1.5.0.0\n"
        + "updated_fw.NXP 2.2.0.0\nupdated_boot.NXP 1.1.0.0\napp_mode.NXP Firmware\nrtk_mode Rover\n";
    private const string NxpAsset = "G2_NXP_2.2.0.0_6F0E3A03.zip";
    private const string BootAsset = "G2_BOOT_1.1.0.0_A511C156.zip";

    private readonly List<string> _events = new();
    private readonly List<string> _deviceLog = new();
    private DeviceStandIn? _device;

    private static AgriBusGToolsService Service => ((AgriBusGToolsApplication)global::Android.App.Application.Context).GToolsService;

    /// <summary>Starts the device from the seed and the app on the phone, and opens the device's settings.</summary>
    private void Connect(string seed)
    {
        _device = new DeviceStandIn(seed);
        _device.Log += line => { lock (_deviceLog) _deviceLog.Add(line); };
        _device.Start();
        var dir = Path.Combine(Path.GetTempPath(), "fw-test-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        var bluetooth = Path.Combine(dir, "bluetooth.txt");
        File.WriteAllLines(bluetooth, ["enabled on", $"{(seed.StartsWith("product G2") ? "AGBG2" : "AGBGMR")}-BT-0001 00:11:22:33:44:01 127.0.0.1:{_device.Port}"]);
        Host.Output = e => { lock (_events) _events.Add(e); };
        Host.Start(typeof(AgriBusGToolsApplication).Assembly, dir, bluetooth);
        Assert.True(Host.Tap("buttonDevice"));
        WaitFor("textViewFirmwareEspState2 TextView");
    }

    private static string WaitFor(string text, int ms = 10000)
    {
        for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(50))
        {
            Host.Idle();
            if (Host.Screen() is var screen && screen.Contains(text)) return screen;
        }
        throw new Xunit.Sdk.XunitException($"not shown: {text}\n{Host.Screen()}");
    }

    /// <summary>The unzipped image of an app asset.</summary>
    private static byte[] Image(string asset)
    {
        var path = Path.Combine(Path.GetDirectoryName(typeof(AgriBusGToolsApplication).Assembly.Location)!, "Assets", asset);
        using var zip = System.IO.Compression.ZipFile.OpenRead(path);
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
        Assert.Equal((uint)update.Image.Length, update.AnnouncedLength);
    }

    public void Dispose()
    {
        for (int i = 0; i < 4 && !Host.Screen().StartsWith("[home"); i++) Host.Back();
        Thread.Sleep(300);
        Host.Idle();
        _device?.Dispose();
    }

    [Fact]
    public async Task InBootloaderModeTheNxpFirmwareGoesStraightInAndTheBootloaderIsRefused()
    {
        Connect(G2.Replace("app_mode.NXP Firmware", "app_mode.NXP Bootloader"));
        WaitFor("textViewFirmwareNxpState2 TextView");

        Assert.Equal(NxpUpdateErrorCode.BootloaderOnlyUpdateFirmware, await Service.NxpUpdateBootLoader(BootAsset, CancellationToken.None));
        Assert.Null(_device!.LastUpdate);
        Assert.Equal(NxpUpdateErrorCode.NoError, await Service.NxpUpdateFirmware(NxpAsset, CancellationToken.None));
        AssertReceived("NXP firmware", NxpAsset);
        lock (_deviceLog) Assert.DoesNotContain(_deviceLog, line => line.Contains("Reboot"));
    }
}
