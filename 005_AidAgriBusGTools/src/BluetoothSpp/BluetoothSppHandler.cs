/*
 * Turns connection notifications from BluetoothSppService into UI changes. A successful connection
 * closes the progress dialog and opens the settings screen. A failed one closes the dialog and
 * shows a toast, and a lost link closes the settings screen and shows a toast.
 */
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Android.Widget;
using Aid.AgriBusGTools;
using Bluetooth.Classic.SPP;

namespace BluetoothSpp
{
	/// <summary>
	/// Bluetooth 接続制御サービスのHandlerの実装
	/// </summary>
	public class BluetoothSppHandler : Handler
	{
		private AgriBusGToolsApplication GToolsApplication {get; set;}
		private AgriBusGToolsService GToolsService {get; set;}


		/// <summary>
		/// コンストラクタ
		/// </summary>
        public BluetoothSppHandler(AgriBusGToolsService AgriBusGToolsService, AgriBusGToolsApplication GToolsApplication) : base(Looper.MainLooper)
		{
            // Passing the main looper to the base Handler makes HandleMessage run on the UI
            // thread, where the activity calls below belong.
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = AgriBusGToolsService;
		}

		//====================
		/// <summary>
		/// Handlerにメッセージが来た時に共通処理
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void HandleMessage(Message msg)
		{
			switch (msg.What)
			{
				//--------------------
				case BluetoothSppService.MESSAGE_CONNECTED:
					GToolsApplication.GToolsMainActivity.DismissProgressDialog();

					Intent settingIntent = new Intent(GToolsApplication, typeof(AgriBusGToolsSettingActivity));
					GToolsApplication.GToolsMainActivity.StartActivity(settingIntent);
					break;

				//--------------------
				case BluetoothSppService.MESSAGE_FAIL:
					GToolsApplication.GToolsMainActivity.DismissProgressDialog();
					GToolsApplication.GToolsMainActivity.ShowCustomToast(GToolsApplication.GetString(Resource.String.msgSppConnectFail), ToastLength.Long);
					break;

				//--------------------
				case BluetoothSppService.MESSAGE_LOST:
					GToolsApplication.GToolsSettingActivity.Finish();
					GToolsApplication.GToolsMainActivity.ShowCustomToast(GToolsApplication.GetString(Resource.String.msgSppLost), ToastLength.Long);
					break;

				//--------------------
				default:
					// Any other msg.What value is ignored.
					break;
			}
		}

	}
}
