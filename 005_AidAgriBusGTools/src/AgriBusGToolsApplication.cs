using Android.App;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// The app: holds the one AgriBusGToolsService, and the main and settings screens that the
    /// Bluetooth link handler reports to.
    /// </summary>
    [Application]
    public class AgriBusGToolsApplication : Application
    {
        public AgriBusGToolsService GToolsService { get; private set; }

        public AgriBusGToolsMainActivity GToolsMainActivity { get; set; }

        public AgriBusGToolsSettingActivity GToolsSettingActivity { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();
            GToolsService = new AgriBusGToolsService(this);
        }
    }
}
