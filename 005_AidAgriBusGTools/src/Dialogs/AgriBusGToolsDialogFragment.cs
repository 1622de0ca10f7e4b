using AndroidX.Fragment.App;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Base of the settings screen's dialogs: the screen that shows them and its service.
    /// </summary>
    public class AgriBusGToolsDialogFragment : DialogFragment
    {
        protected AgriBusGToolsBaseActivity BaseActivity => (AgriBusGToolsBaseActivity)Activity;

        protected AgriBusGToolsService GToolsService => BaseActivity.GToolsService;
    }
}
