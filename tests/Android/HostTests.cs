using Android.App;
using Android.OS;
using Android.StandIn;
using Android.Widget;
using AndroidX.AppCompat.App;
using R = _Microsoft.Android.Resource.Designer.ResourceConstant;

namespace Aid.Tests.Android;

[Application]
public class TinyApp : Application
{
}

[Activity(MainLauncher = true)]
public class TinyActivity : AppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SetContentView(R.Layout.tiny_main);
        FindViewById<Button>(R.Id.send)!.Click += (_, _) =>
        {
            FindViewById<TextView>(R.Id.label)!.Text = FindViewById<EditText>(R.Id.input)!.Text;
            Toast.MakeText(this, R.String.tiny_sent, ToastLength.Short).Show();
        };
    }
}

/// <summary>The host starts an app, inflates its layout by generated id, and taps and types by id name.</summary>
public class HostTests
{
    [Fact]
    public void StartsTheLauncherAndDrivesItsLayout()
    {
        var events = new List<string>();
        Host.Output = events.Add;
        Host.Start(typeof(TinyApp).Assembly, Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid()));
        Assert.Contains("label TextView \"Hello\"", Host.Screen());

        Assert.True(Host.Type("input", "typed"));
        Assert.True(Host.Tap("send"));

        var screen = Host.Screen();
        Assert.StartsWith("[TinyActivity]", screen);
        Assert.Contains("label TextView \"typed\"", screen);
        Assert.DoesNotContain("hidden", screen);
        Assert.Equal(["TOAST: Sent"], events);
    }
}
